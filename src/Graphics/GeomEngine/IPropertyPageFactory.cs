namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Objeto que se edita con páginas de propiedades (ver cPropertySheet).
	/// </summary>
	public interface IPropertyPageFactory
	{
		/// <summary>Las páginas que editan el objeto, nuevas en cada llamada.</summary>
		IPropertyPage[] GetPropertyPages();
	}
}
