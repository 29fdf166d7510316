using System.Windows.Forms;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Página de propiedades que edita un objeto dentro de un cPropertySheet: Initialize carga los
	/// controles desde el objeto, UpdateData le pasa los cambios al aceptar y CancelData deshace lo
	/// que la página hubiera aplicado antes de cancelar.
	/// </summary>
	public abstract class IPropertyPage : UserControl
	{
		/// <summary>El título de la pestaña de la página.</summary>
		public abstract string GetTitle();

		/// <summary>Indica si los controles difieren del objeto editado.</summary>
		public abstract bool IsDirty();

		/// <summary>Carga los controles con los datos del objeto editado.</summary>
		public abstract void Initialize();

		/// <summary>Pasa al objeto editado los datos de los controles.</summary>
		public abstract void UpdateData();

		/// <summary>Descarta los cambios de la página.</summary>
		public abstract void CancelData();

		/// <summary>Indica si la página edita ese objeto.</summary>
		public abstract bool HandleObject(object oRefObject);
	}
}
