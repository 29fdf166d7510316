using System;
using System.IO;
using System.Reflection;

namespace LORVETEC.Data
{
	/// <summary>
	/// Acceso a los recursos de la librería: archivos incrustados en el ensamblado o situados junto a él.
	/// </summary>
	public static class ResourceHelper
	{
		/// <summary>
		/// Devuelve un stream con posicionamiento del recurso de ese nombre: el incrustado en el ensamblado,
		/// o si no lo hay, el archivo del mismo nombre junto al ensamblado. Null si no existe ninguno.
		/// </summary>
		public static Stream GetFile(string sName)
		{
			Assembly oAssembly = typeof(ResourceHelper).Assembly;
			foreach (string sResource in oAssembly.GetManifestResourceNames())
			{
				if (string.Compare(sResource, sName, true) == 0 || sResource.EndsWith("." + sName, StringComparison.OrdinalIgnoreCase))
				{
					Stream oStream = oAssembly.GetManifestResourceStream(sResource);
					MemoryStream oMemory = new MemoryStream();
					oStream.CopyTo(oMemory);
					oStream.Close();
					oMemory.Position = 0;
					return oMemory;
				}
			}

			string sFileName = Path.Combine(Path.GetDirectoryName(oAssembly.Location), sName);
			if (File.Exists(sFileName))
				return new FileStream(sFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
			return null;
		}
	}
}
