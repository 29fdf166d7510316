using System;
using System.IO;
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace LORVETEC.Data
{
	/// <summary>
	/// Acceso a los recursos de la librería: la tabla de textos en español (Strings.resx) y los
	/// archivos incrustados en el ensamblado o situados junto a él.
	/// </summary>
	public static class ResourceHelper
	{
		/// <summary>
		/// Nombre base de la tabla de textos (el LogicalName de Strings.resx, sin ".resources").
		/// </summary>
		private const string ks_sStringTable = "LORVETEC.Data.Strings";

		/// <summary>
		/// La tabla de textos, cargada al iniciar o con el primer texto pedido.
		/// </summary>
		private static ResourceManager ms_oStrings;

		/// <summary>
		/// El espacio de nombres con el que se inició el acceso; null mientras no se inicie.
		/// </summary>
		private static string ms_sNamespace;

		/// <summary>
		/// Inicia el acceso a los textos para el espacio de nombres que los pide. Todos los espacios
		/// de nombres de la librería comparten la misma tabla.
		/// </summary>
		public static void InitResourceHelper(string sNamespace)
		{
			if (ms_oStrings == null)
				ms_oStrings = new ResourceManager(ks_sStringTable, typeof(ResourceHelper).Assembly);
			ms_sNamespace = sNamespace ?? string.Empty;
		}

		/// <summary>
		/// Indica si ya se llamó a InitResourceHelper.
		/// </summary>
		public static bool IsInitiated()
		{
			return ms_sNamespace != null;
		}

		/// <summary>
		/// Devuelve el texto de la clave; si la tabla no la tiene, devuelve la propia clave.
		/// </summary>
		public static string GetString(string sKey)
		{
			if (string.IsNullOrEmpty(sKey))
				return string.Empty;
			ResourceManager oStrings = ms_oStrings ?? (ms_oStrings = new ResourceManager(ks_sStringTable, typeof(ResourceHelper).Assembly));
			string sText = null;
			try
			{
				sText = oStrings.GetString(sKey, CultureInfo.InvariantCulture);
			}
			catch (MissingManifestResourceException)
			{
			}
			return sText ?? sKey;
		}

		/// <summary>
		/// Guarda en un archivo el recurso de ese nombre (ver GetFile), sobrescribiéndolo si existe.
		/// Devuelve false si no hay tal recurso o no se puede escribir el archivo.
		/// </summary>
		public static bool SaveFile(string sResName, string sFileName)
		{
			using (Stream oStream = GetFile(sResName))
			{
				if (oStream == null)
					return false;
				try
				{
					using (FileStream oFile = new FileStream(sFileName, FileMode.Create, FileAccess.Write))
						oStream.CopyTo(oFile);
					return true;
				}
				catch (IOException)
				{
					return false;
				}
				catch (UnauthorizedAccessException)
				{
					return false;
				}
			}
		}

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
