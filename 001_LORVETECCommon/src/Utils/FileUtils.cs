using System;
using System.IO;
using System.Runtime.InteropServices;

namespace LORVETEC.Utils
{
	/// <summary>
	/// Utilidades de lectura de archivos.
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
	}
}
