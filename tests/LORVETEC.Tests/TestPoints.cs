using LORVETEC.Graphics.GeomEngine;
using Xunit;

namespace LORVETEC.Tests
{
	/// <summary>Points for the tests' geometries, and the check of an element read back.</summary>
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

		/// <summary>The same type, geometry and values of the expected element's properties.</summary>
		public static void AssertSame(cElement oExpected, cElement oRead)
		{
			Assert.Equal(oExpected.Type, oRead.Type);
			Assert.True(oExpected.Geometry.AreEquals(oRead.Geometry));
			foreach (cProperty oProperty in oExpected.pProperties)
				Assert.Equal(oProperty.Value, oRead.GetProperty(oProperty.Name).Value);
		}
	}
}
