using System;
using System.IO;
using System.Runtime.InteropServices;

namespace LORVETEC.Utils
{
	/// <summary>
	/// Utilidades de lectura y borrado de archivos.
	/// </summary>
	public static class FileUtils
	{
		/// <summary>
		/// Lee exactamente Marshal.SizeOf(tType) bytes del lector y los convierte en la estructura de ese tipo.
		/// </summary>
		public static object ReadStructure(BinaryReader oReader, Type tType)
		{
			int iSize = Marshal.SizeOf(tType);
			byte[] pBuffer = oReader.ReadBytes(iSize);
			if (pBuffer.Length < iSize)
				throw new EndOfStreamException();

			GCHandle hBuffer = GCHandle.Alloc(pBuffer, GCHandleType.Pinned);
			try
			{
				return Marshal.PtrToStructure(hBuffer.AddrOfPinnedObject(), tType);
			}
			finally
			{
				hBuffer.Free();
			}
		}

		/// <summary>
		/// Borra los archivos que corresponden a una ruta con comodines en el nombre ("dir\*.lis");
		/// se admiten los dos separadores. Los archivos que no se pueden borrar se dejan.
		/// </summary>
		public static void DeleteFiles(string sPattern)
		{
			if (string.IsNullOrEmpty(sPattern))
				return;
			sPattern = sPattern.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar);
			string sDirectory = Path.GetDirectoryName(sPattern);
			if (string.IsNullOrEmpty(sDirectory))
				sDirectory = ".";
			if (!Directory.Exists(sDirectory))
				return;
			foreach (string sFileName in Directory.GetFiles(sDirectory, Path.GetFileName(sPattern)))
			{
				try
				{
					File.Delete(sFileName);
				}
				catch (IOException)
				{
				}
				catch (UnauthorizedAccessException)
				{
				}
			}
		}
	}
}
