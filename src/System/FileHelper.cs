using System.IO;
using System.Text.RegularExpressions;

namespace System
{
	/// <summary>
	/// Nombres de archivos temporales, directorios y filtros de los diálogos de archivos.
	/// </summary>
	public static class FileHelper
	{
		/// <summary>
		/// Devuelve la ruta de un archivo temporal que aún no existe, con la extensión dada
		/// (se admite con punto o sin él: ".dbf" y "dbf" dan lo mismo).
		/// </summary>
		public static string GetTempFileName(string sExtension)
		{
			sExtension = (sExtension ?? string.Empty).Trim();
			if (sExtension.Length > 0 && sExtension[0] != '.')
				sExtension = "." + sExtension;
			string sFileName;
			do
				sFileName = Path.Combine(Path.GetTempPath(), "tmp" + Guid.NewGuid().ToString("N").Substring(0, 12) + sExtension);
			while (File.Exists(sFileName));
			return sFileName;
		}

		/// <summary>
		/// Devuelve el directorio terminado en separador, listo para añadirle un nombre de archivo.
		/// Un directorio vacío se devuelve vacío (el directorio actual).
		/// </summary>
		public static string NormalizeDirectory(string sDirectory)
		{
			if (string.IsNullOrEmpty(sDirectory))
				return string.Empty;
			char c = sDirectory[sDirectory.Length - 1];
			if (c == Path.DirectorySeparatorChar || c == Path.AltDirectorySeparatorChar || c == '\\')
				return sDirectory;
			return sDirectory + Path.DirectorySeparatorChar;
		}

		/// <summary>
		/// Devuelve el directorio sin separador final (la raíz, como "C:\" o "/", se conserva).
		/// </summary>
		public static string UnnormalizeDirectory(string sDirectory)
		{
			if (string.IsNullOrEmpty(sDirectory))
				return sDirectory;
			string sResult = sDirectory.TrimEnd('\\', '/');
			if (sResult.Length == 0 || sResult[sResult.Length - 1] == ':')
				return sDirectory.Substring(0, sResult.Length + 1);
			return sResult;
		}

		/// <summary>
		/// Devuelve el FilterIndex (desde 1) del filtro de diálogo ("Descripción|*.a;*.b|...") cuyo
		/// patrón corresponde al nombre del archivo. Los patrones genéricos ("*.*", "*") solo valen
		/// si ningún otro corresponde; sin ninguno, devuelve 1.
		/// </summary>
		public static int GetFilterIndex(string sFileName, string sFilter)
		{
			if (string.IsNullOrEmpty(sFileName) || string.IsNullOrEmpty(sFilter))
				return 1;
			string sName = Path.GetFileName(sFileName.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar));
			string[] pParts = sFilter.Split('|');
			int iGeneric = 0;
			for (int i = 1; i < pParts.Length; i += 2)
			{
				foreach (string sPattern in pParts[i].Split(';'))
				{
					string s = sPattern.Trim();
					if (s.Length == 0)
						continue;
					if (s == "*" || s == "*.*")
					{
						if (iGeneric == 0)
							iGeneric = i / 2 + 1;
					}
					else if (Regex.IsMatch(sName, "^" + Regex.Escape(s).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase))
						return i / 2 + 1;
				}
			}
			return iGeneric > 0 ? iGeneric : 1;
		}
	}
}
