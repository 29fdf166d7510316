using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LORVETEC.Graphics.Win32
{
	/// <summary>
	/// Llamadas al API de Windows.
	/// </summary>
	public static class Win32
	{
		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern int GetShortPathName(string sLongPath, StringBuilder oShortPath, int iBufferLength);

		/// <summary>
		/// Devuelve la ruta corta (8.3) de un archivo o directorio existente. Donde no hay nombres
		/// cortos (Mono fuera de Windows) o no se puede obtener, devuelve la ruta tal cual.
		/// </summary>
		public static string GetShortPathName2(string sPath)
		{
			if (string.IsNullOrEmpty(sPath) || Environment.OSVersion.Platform != PlatformID.Win32NT)
				return sPath;
			try
			{
				StringBuilder oBuffer = new StringBuilder(260);
				int iLength = GetShortPathName(sPath, oBuffer, oBuffer.Capacity);
				if (iLength > oBuffer.Capacity)
				{
					oBuffer = new StringBuilder(iLength);
					iLength = GetShortPathName(sPath, oBuffer, oBuffer.Capacity);
				}
				return iLength > 0 ? oBuffer.ToString() : sPath;
			}
			catch (DllNotFoundException)
			{
				return sPath;
			}
			catch (EntryPointNotFoundException)
			{
				return sPath;
			}
		}
	}
}
