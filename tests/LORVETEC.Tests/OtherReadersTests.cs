/*
 * Tests the recordset factory IGisRecordset.RcstOfSource and cGisFile on formats other than
 * shapefiles, each test in a fresh temporary folder or with files that are never created. The
 * first test writes two triangles to an .mdt file, checks that a non-triangle is refused, and
 * reopens the file to compare every vertex. It then asks cGisFile for interpolated heights inside
 * and outside the triangles. The second test checks which reader, or which exact error message,
 * each extension gets from the factory and from cGisFile.
 */
using System;
using System.Collections;
using System.IO;
using LORVETEC.Graphics.GeomEngine;
using Xunit;

namespace LORVETEC.Tests
{
	public class OtherReadersTests
	{
		/// <summary>
		/// Offsets that push test coordinates to UTM size: y * 1000 gives about 4,500,010,000,
		/// above Int32.MaxValue of 2,147,483,647, which is the overflow the .mdtorg check below
		/// relies on.
		/// </summary>
		private const double X0 = 450000, Y0 = 4500000;

		/// <summary>A clockwise 3D triangle as a closed 4-point ring, offset to UTM-sized coordinates.</summary>
		private static cElement Triangle(params double[] xyz)
		{
			cElement oElement = new cElement();
			oElement.Type = eGeometryTypes.Polygon;
			// Three values per vertex plus one closing slot: 9 values give 4 points, and the
			// 12-value square gives 5.
			tPoint3D[] p = new tPoint3D[xyz.Length / 3 + 1];
			for (int i = 0; i < p.Length - 1; i++)
				p[i] = new tPoint3D(X0 + xyz[3 * i], Y0 + xyz[3 * i + 1], xyz[3 * i + 2]);
			// Repeating the first vertex closes the ring.
			p[p.Length - 1] = p[0];
			oElement.Geometry.Add(p, true);
			return oElement;
		}

		[Fact]
		public void Mdt_TrianglesRoundTripThroughTheMdtorgSidecarAndGiveHeights()
		{
			// A GUID folder keeps parallel runs apart; the finally block deletes it even when an
			// assertion fails.
			string sDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			string sMdt = Path.Combine(Directory.CreateDirectory(sDirectory).FullName, "terreno.mdt");
			cElement[] pTriangles = { Triangle(0, 0, 100, 10, 10, 120, 10, 0, 110), Triangle(0, 0, 100, 0, 10, 130, 10, 10, 120) };
			try
			{
				IGisRecordset oMdt = IGisRecordset.RcstOfSource(sMdt);
				Assert.IsType<cMdtFileIO>(oMdt);
				Assert.Equal(eShapeFileType.PolygonZ, oMdt.GetShapeType());
				Assert.True(oMdt.Create(sMdt, null, null));
				foreach (cElement oTriangle in pTriangles)
					Assert.NotEqual(-1, oMdt.AppendElement(oTriangle, new cProperty[0]));
				// Only triangles: a square ring is refused and nothing is written.
				cElement oSquare = Triangle(0, 0, 0, 0, 10, 0, 10, 10, 0, 10, 0, 0);
				// Assert.Throws requires the exact type System.Exception, not a subclass.
				Assert.Throws<Exception>(() => oMdt.AppendElement(oSquare, new cProperty[0]));
				oMdt.Close();
				// y * 1000 overflows Int32, so the writer moved the origin; it has to come back from
				// "terreno.mdtorg" or the coordinates read back shifted.
				Assert.True(File.Exists(sMdt + "org"));

				oMdt = IGisRecordset.RcstOfSource(sMdt);
				Assert.True(oMdt.Open(sMdt, true));
				Assert.Equal(2, oMdt.GetRecordCount());
				for (int i = 0; i < 2; i++)
				{
					cElement oRead = new cElement();
					oRead.pExtent = new cExtent();
					// GetElementDef fills in the type and NumPoints, so the caller can size
					// pPoints before GetElement fills the coordinates.
					Assert.True(oMdt.GetElementDef(i, oRead));
					Assert.Equal(eGeometryTypes.Polygon, oRead.Type);
					oRead.Geometry.pPoints = new tPoint3D[oRead.Geometry.NumPoints];
					oMdt.GetElement(i, oRead, false);
					Assert.Equal(4, oRead.Geometry.NumPoints);
					for (int j = 0; j < 4; j++)
					{
						// Coordinates are compared to 3 decimals, allowing for the rounding the
						// test's y * 1000 comment implies.
						Assert.Equal(pTriangles[i].Geometry.pPoints[j].x, oRead.Geometry.pPoints[j].x, 3);
						Assert.Equal(pTriangles[i].Geometry.pPoints[j].y, oRead.Geometry.pPoints[j].y, 3);
						Assert.Equal(pTriangles[i].Geometry.pPoints[j].z, oRead.Geometry.pPoints[j].z, 3);
					}
				}
				oMdt.Close();

				cGisFile oFile = new cGisFile();
				Assert.True(oFile.Open(sMdt, true, false));
				double z;
				// (7.5, 2.5) lies in the first triangle, whose plane is z = 100 + x + y, so z =
				// 100 + 7.5 + 2.5 = 110.
				Assert.True(oFile.SearchMdtZ(X0 + 7.5, Y0 + 2.5, out z));
				Assert.Equal(110, z, 6);
				// (2.5, 7.5) lies in the second triangle, with plane z = 100 - x + 3y, so z = 100
				// - 2.5 + 22.5 = 120.
				Assert.True(oFile.SearchMdtZ(X0 + 2.5, Y0 + 7.5, out z));
				Assert.Equal(120, z, 6);
				// x = 20 is outside both triangles, so no height is found.
				Assert.False(oFile.SearchMdtZ(X0 + 20, Y0 + 5, out z));
				oFile.Close();
			}
			finally { Directory.Delete(sDirectory, true); }
		}

		[Fact]
		public void DwgWithoutComponentDxfAndFicc_GoWhereTheFactorySends()
		{
			// No DWG component: a .dwg has no reader, so cGisFile reports the format unknown, while
			// a .dxf still goes to the DXF reader.
			Assert.False(cDwgFileIO.CheckComponentHandler(true));
			Assert.Null(IGisRecordset.RcstOfSource("plano.dwg"));
			Exception oError = Assert.Throws<Exception>(() => new cGisFile().Open("plano.dwg", true, false));
			// The message text is compared exactly, so a change to its wording breaks this test.
			Assert.Equal("Formato de fichero CAD/GIS no reconocido plano.dwg", oError.Message);
			Assert.IsType<cDxfFileIO>(IGisRecordset.RcstOfSource("plano.dxf"));
			// Used directly, without the component, the DWG reader throws instead of returning
			// false.
			Assert.Throws<Exception>(() => new cDwgFileIO().Open("plano.dwg", true));

			oError = Assert.Throws<Exception>(() => new cGisFile().Open("hoja.a", true, false));
			Assert.Equal("IO de formato CAD/GIS para hoja.a no implementado todavía", oError.Message);
		}
	}
}
