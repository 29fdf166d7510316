using System.Globalization;

namespace LORVETEC.Utils
{
	/// <summary>
	/// Utilidades de conversión a texto.
	/// </summary>
	public static class TextUtils
	{
		/// <summary>
		/// Escribe el número con el formato dado; con bInvariant, con la cultura invariante (punto
		/// decimal, como en KML), y si no, con la cultura en curso.
		/// </summary>
		public static string ConvertToString(double d, string sFormat, bool bInvariant)
		{
			return d.ToString(sFormat, bInvariant ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture);
		}
	}
}
