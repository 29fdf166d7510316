using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace System
{
	/// <summary>
	/// Conversiones de valores y manejo de buffers de bytes.
	/// </summary>
	public static class ClassHelper
	{
		/// <summary>
		/// Cultura invariante (punto decimal) para escribir y leer números en los archivos.
		/// </summary>
		public static readonly CultureInfo EngCultureInfo = CultureInfo.InvariantCulture;

		/// <summary>
		/// Codificación ANSI de los textos de los archivos (Windows-1252).
		/// </summary>
		private static readonly Encoding ms_oAnsiEncoding = Encoding.GetEncoding(1252);

		/// <summary>
		/// Copia iCount BYTES de pSrc (desde el byte iSrcIndex) a pDst (desde el byte iDstIndex).
		/// El destino puede ser un array de estructuras, como tPoint2D[].
		/// </summary>
		public static void Copy(Array pSrc, int iSrcIndex, Array pDst, int iDstIndex, int iCount)
		{
			if (pSrc.GetType().GetElementType().IsPrimitive && pDst.GetType().GetElementType().IsPrimitive)
			{
				Buffer.BlockCopy(pSrc, iSrcIndex, pDst, iDstIndex, iCount);
				return;
			}
			GCHandle hSrc = GCHandle.Alloc(pSrc, GCHandleType.Pinned);
			GCHandle hDst = GCHandle.Alloc(pDst, GCHandleType.Pinned);
			try
			{
				byte[] pBytes = new byte[iCount];
				Marshal.Copy(IntPtr.Add(hSrc.AddrOfPinnedObject(), iSrcIndex), pBytes, 0, iCount);
				Marshal.Copy(pBytes, 0, IntPtr.Add(hDst.AddrOfPinnedObject(), iDstIndex), iCount);
			}
			finally
			{
				hSrc.Free();
				hDst.Free();
			}
		}

		/// <summary>
		/// Escribe los bytes ANSI del texto en el buffer desde iOffset, rellenando con ceros o cortando a iWidth bytes.
		/// </summary>
		public static void CopyString(string s, byte[] pDst, int iOffset, int iWidth)
		{
			byte[] pBytes = ms_oAnsiEncoding.GetBytes(s ?? string.Empty);
			int iCount = Math.Min(pBytes.Length, iWidth);
			Buffer.BlockCopy(pBytes, 0, pDst, iOffset, iCount);
			for (int i = iCount; i < iWidth; i++)
				pDst[iOffset + i] = 0;
		}

		/// <summary>
		/// Escribe los bytes ANSI de todo el texto en el buffer desde iOffset.
		/// </summary>
		public static void CopyString(string s, byte[] pDst, int iOffset)
		{
			byte[] pBytes = ms_oAnsiEncoding.GetBytes(s ?? string.Empty);
			Buffer.BlockCopy(pBytes, 0, pDst, iOffset, Math.Min(pBytes.Length, pDst.Length - iOffset));
		}

		/// <summary>
		/// Corrige un texto leído con la página de códigos OEM (850) en lugar de la ANSI.
		/// </summary>
		public static string FixPageCode(string s)
		{
			if (s == null)
				return null;
			return Encoding.GetEncoding(850).GetString(ms_oAnsiEncoding.GetBytes(s));
		}

		/// <summary>
		/// Indica si el objeto es del tipo dado o de uno derivado de él (falso para null).
		/// </summary>
		public static bool IsDerivedOfType(object o, Type t)
		{
			return o != null && t.IsInstanceOfType(o);
		}

		/// <summary>
		/// Indica si el tipo implementa el interfaz.
		/// </summary>
		public static bool IsInterfaceOfType(Type t, Type tInterface)
		{
			return t != null && tInterface.IsInterface && tInterface.IsAssignableFrom(t) && t != tInterface;
		}

		/// <summary>
		/// Rellena iCount bytes desde iOffset con el valor dado.
		/// </summary>
		public static void Memset(byte[] p, int iOffset, int iCount, byte b)
		{
			for (int i = 0; i < iCount; i++)
				p[iOffset + i] = b;
		}

		/// <summary>
		/// Devuelve un array del mismo tipo con la nueva longitud. Con bKeepAtEnd el contenido anterior queda al final
		/// del nuevo array (el espacio nuevo queda delante); si no, queda al principio. Un array null cuenta como un
		/// byte[] vacío (el buffer de cabecera de una tabla DBF nueva crece así desde null).
		/// </summary>
		public static Array Realloc(Array p, int iNewLength, bool bKeepAtEnd = false)
		{
			if (p == null)
				return new byte[iNewLength];
			Array pNew = Array.CreateInstance(p.GetType().GetElementType(), iNewLength);
			int iCount = Math.Min(p.Length, iNewLength);
			if (bKeepAtEnd)
				Array.Copy(p, p.Length - iCount, pNew, iNewLength - iCount, iCount);
			else
				Array.Copy(p, 0, pNew, 0, iCount);
			return pNew;
		}

		/// <summary>
		/// Los bytes en memoria de un array de valores primitivos, desde el byte iOffset.
		/// </summary>
		public static byte[] ToBytes(Array p, int iOffset, int iCount)
		{
			byte[] pBytes = new byte[iCount];
			Buffer.BlockCopy(p, iOffset, pBytes, 0, iCount);
			return pBytes;
		}

		/// <summary>
		/// Conversión a double: los textos se leen con punto decimal; null, DBNull y los textos vacíos o no
		/// numéricos dan 0.
		/// </summary>
		public static double ToDouble(object o)
		{
			if (o == null || o is DBNull)
				return 0.0;
			if (o is string)
				return ToDouble((string)o);
			try
			{
				return Convert.ToDouble(o, EngCultureInfo);
			}
			catch (Exception)
			{
				return ToDouble(o.ToString());
			}
		}

		/// <summary>
		/// Texto a double con punto decimal (se admite también la coma); 0 si no es numérico.
		/// </summary>
		public static double ToDouble(this string s)
		{
			double d;
			if (s == null)
				return 0.0;
			s = s.Trim();
			if (double.TryParse(s, NumberStyles.Float, EngCultureInfo, out d))
				return d;
			if (s.IndexOf(',') >= 0 && s.IndexOf('.') < 0 && double.TryParse(s.Replace(',', '.'), NumberStyles.Float, EngCultureInfo, out d))
				return d;
			return 0.0;
		}

		/// <summary>
		/// Conversión a int: null, DBNull y los textos vacíos o no numéricos dan 0; los decimales se redondean.
		/// </summary>
		public static int ToInt32(object o)
		{
			if (o == null || o is DBNull)
				return 0;
			if (o is string)
				return ToInt32((string)o);
			if (o is bool)
				return (bool)o ? 1 : 0;
			try
			{
				return Convert.ToInt32(o, EngCultureInfo);
			}
			catch (Exception)
			{
				return ToInt32(o.ToString());
			}
		}

		/// <summary>
		/// Texto a int; los textos con decimales se redondean y los no numéricos dan 0.
		/// </summary>
		public static int ToInt32(this string s)
		{
			int i;
			if (s == null)
				return 0;
			s = s.Trim();
			if (int.TryParse(s, NumberStyles.Integer, EngCultureInfo, out i))
				return i;
			double d = ToDouble(s);
			if (d >= int.MinValue && d <= int.MaxValue)
				return (int)Math.Round(d);
			return 0;
		}

		/// <summary>
		/// Texto u objeto a float, con las reglas de ToDouble.
		/// </summary>
		public static float ToSingle(object o)
		{
			return (float)ToDouble(o);
		}

		/// <summary>
		/// Compone un color con la disposición COLORREF: r | g &lt;&lt; 8 | b &lt;&lt; 16.
		/// </summary>
		public static int ToRGB(int r, int g, int b)
		{
			return (r & 0xFF) | ((g & 0xFF) << 8) | ((b & 0xFF) << 16);
		}

		/// <summary>
		/// Bytes ANSI a texto, hasta el primer NUL.
		/// </summary>
		public static string ToString(byte[] p)
		{
			return ToString(p, 0);
		}

		/// <summary>
		/// Bytes ANSI a texto desde iOffset, hasta el primer NUL.
		/// </summary>
		public static string ToString(byte[] p, int iOffset)
		{
			int iEnd = iOffset;
			while (iEnd < p.Length && p[iEnd] != 0)
				iEnd++;
			return ms_oAnsiEncoding.GetString(p, iOffset, iEnd - iOffset);
		}

		/// <summary>
		/// Bytes ANSI a texto: exactamente iCount bytes desde iOffset (campos de ancho fijo).
		/// </summary>
		public static string ToString(byte[] p, int iOffset, int iCount)
		{
			return ms_oAnsiEncoding.GetString(p, iOffset, iCount);
		}
	}
}
