using LORVETEC.Graphics.GeomEngine;

namespace LORVETEC.Tests
{
	/// <summary>Points for the tests' geometries.</summary>
	internal static class TestPoints
	{
		/// <summary>Points from x,y pairs, all at height z.</summary>
		public static tPoint3D[] Pts(double z, params double[] xy)
		{
			tPoint3D[] p = new tPoint3D[xy.Length / 2];
			for (int i = 0; i < p.Length; i++)
				p[i] = new tPoint3D(xy[2 * i], xy[2 * i + 1], z);
			return p;
		}
	}
}
