using System;
using System.Runtime.InteropServices;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Punto plano de dos doubles seguidos (16 bytes), tal como se guarda en los bloques binarios.
	/// </summary>
	[Serializable]
	[StructLayout(LayoutKind.Sequential)]
	public struct tPoint2D
	{
		public double x;
		public double y;
	}
}
