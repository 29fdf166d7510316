using System;
using System.Runtime.InteropServices;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>Vértice de entrada o salida del triangulador (GpcHelper.Triangulate): tres doubles seguidos.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct _gpc_vertex
	{
		public double x;
		public double y;
		public double z;
	}
}
