using System.Windows.Forms;
using LORVETEC.Forms;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Diálogo de elección de una capa (feature class) de la base de datos: las capas versionadas
	/// ("base/version") cuelgan de su tabla base.
	/// </summary>
	public class DbmsFeaturesDlg : ListItemsDlg
	{
		/// <summary>
		/// oOwner es la ventana sobre la que se centra el diálogo (la de la conexión).
		/// </summary>
		public DbmsFeaturesDlg(IWin32Window oOwner)
		{
			this.Name = "DbmsFeaturesDlg";
			this.Text = "Capas";
			Control oOwnerCtrl = oOwner as Control;
			if (oOwnerCtrl != null && oOwnerCtrl.TopLevelControl is Form)
			{
				this.Owner = (Form)oOwnerCtrl.TopLevelControl;
				this.StartPosition = FormStartPosition.CenterParent;
			}
		}

		/// <summary>La etiqueta del mensaje sobre la lista.</summary>
		public Label Message
		{
			get { return lblMessage; }
		}

		/// <summary>El nombre de la capa elegida ("base/version" si es una versión), o null.</summary>
		public string Selected
		{
			get { return this.SelectedItem; }
		}
	}
}
