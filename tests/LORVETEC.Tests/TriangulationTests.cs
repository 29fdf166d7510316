using System;
using System.Collections.Generic;
using System.IO;
using LORVETEC.Graphics.GeomEngine;
using Xunit;

namespace LORVETEC.Tests
{
	public class TriangulationTests : IDisposable
	{
		private readonly string m_sFolder = Path.Combine(Path.GetTempPath(), "mesh_" + Guid.NewGuid().ToString("N"));

		public TriangulationTests()
		{
			Directory.CreateDirectory(m_sFolder);
		}

		public void Dispose()
		{
			Directory.Delete(m_sFolder, true);
		}

		#region Helpers

		private static cElement Element(eGeometryTypes eType, int idFeature, params tPoint3D[][] pParts)
		{
			cElement oElement = new cElement();
			oElement.Type = eType;
			oElement.idFeature = idFeature;
			foreach (tPoint3D[] p in pParts)
				oElement.Geometry.Add(p, true);
			return oElement;
		}

		private static tPoint3D P(double x, double y, double z = 0)
		{
			return new tPoint3D(x, y, z);
		}

		/// <summary>
		/// Square 0..10 (clockwise, feature 1) with the counter-clockwise hole 6..8, the breakline (1,1,0)-(9,4,8)
		/// (feature 2), points around it, one in the hole and one outside the square at (12, 5).
		/// </summary>
		private static cElements Terrain()
		{
			cElements oElements = new cElements(new cElement[] {
				Element(eGeometryTypes.Polygon, 1,
					new[] { P(0, 0), P(0, 10), P(10, 10), P(10, 0), P(0, 0) },
					new[] { P(6, 6), P(8, 6), P(8, 8), P(6, 8), P(6, 6) }),
				Element(eGeometryTypes.Line, 2, new[] { P(1, 1, 0), P(9, 4, 8) }) });
			foreach (tPoint3D p in new[] { P(5, 2.4, 1), P(5, 2.7, 1), P(3, 1.5, 1), P(3, 2, 1), P(2, 6, 1), P(4, 8, 1), P(9, 8, 1), P(7, 7, 1), P(12, 5, 1) })
				oElements.Add(p.ToElement());
			return oElements;
		}

		private static double Cross(tPoint3D a, tPoint3D b, tPoint3D c)
		{
			return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
		}

		private static double Area(cMesh oMesh)
		{
			double d = 0;
			for (int i = 0; i < oMesh.NumIndexes; i += 3)
				d += Cross(oMesh.Vertices[oMesh.Indexes[i]], oMesh.Vertices[oMesh.Indexes[i + 1]], oMesh.Vertices[oMesh.Indexes[i + 2]]) / 2;
			return d;
		}

		private static double RingArea(tPoint3D[] p)
		{
			double d = 0;
			for (int i = 0; i + 1 < p.Length; i++)
				d += p[i].x * p[i + 1].y - p[i + 1].x * p[i].y;
			return d / 2;
		}

		private static void AssertSameTriangles(cMesh oExpected, cMesh oRead)
		{
			Assert.Equal(oExpected.NumTriangles, oRead.NumTriangles);
			for (int i = 0; i < oExpected.NumIndexes; i++)
				Assert.Equal(oExpected.Vertices[oExpected.Indexes[i]], oRead.Vertices[oRead.Indexes[i]]);
		}

		#endregion

		#region Triangulation

		[Fact]
		public void CreateMesh_FromPoints_IsDelaunayOverTheHull()
		{
			Random oRandom = new Random(7);
			List<tPoint3D> pPoints = new List<tPoint3D> { P(0, 0, 0), P(10, 0, 10), P(10, 10, 20), P(0, 10, 10), P(0, 0, 0) };
			for (int i = 0; i < 40; i++)
			{
				double x = 10 * oRandom.NextDouble(), y = 10 * oRandom.NextDouble();
				pPoints.Add(P(x, y, x + y));
			}
			int iDone = 0, iCount = -1;
			cGpcProgressDlg.PercentDoneEventHandler fnProgress = (i, n) => { iDone = i; iCount = n; };
			cMesh.OnPercentDone += fnProgress;
			cMesh oMesh;
			try
			{
				oMesh = cMesh.CreateMesh("zQ", pPoints.ToArray());
			}
			finally
			{
				cMesh.OnPercentDone -= fnProgress;
			}

			Assert.Equal(eGeometryTypes.polygon, oMesh.GeometryType);
			Assert.True(iCount > 0 && iDone == iCount);
			// The repeated corner is merged; every vertex keeps its z.
			Assert.Equal(44, oMesh.NumVertices);
			foreach (tPoint3D v in oMesh.Vertices)
				Assert.Equal(v.x + v.y, v.z, 9);
			Assert.Equal(100, Area(oMesh), 6);
			Assert.Equal(-100, RingArea(oMesh.Boundary.Geometry.pPoints), 6);
			for (int t = 0; t < oMesh.NumIndexes; t += 3)
			{
				tPoint3D a = oMesh.Vertices[oMesh.Indexes[t]], b = oMesh.Vertices[oMesh.Indexes[t + 1]], c = oMesh.Vertices[oMesh.Indexes[t + 2]];
				Assert.True(Cross(a, b, c) > 0);
				// Empty circumcircle: the in-circle determinant of (a, b, c) is not positive for any vertex.
				foreach (tPoint3D d in oMesh.Vertices)
				{
					double ax = a.x - d.x, ay = a.y - d.y, bx = b.x - d.x, by = b.y - d.y, cx = c.x - d.x, cy = c.y - d.y;
					double dDet = (ax * ax + ay * ay) * (bx * cy - cx * by) - (bx * bx + by * by) * (ax * cy - cx * ay) + (cx * cx + cy * cy) * (ax * by - bx * ay);
					Assert.True(dDet < 1e-6, "vértice dentro del círculo de un triángulo");
				}
			}
		}

		[Fact]
		public void CreateMesh_WithBreaklineBoundaryAndHole_RespectsThem()
		{
			cMesh oMesh = cMesh.CreateMesh("pz", Terrain());
			tPoint3D oFrom = P(1, 1, 0), oTo = P(9, 4, 8);

			// The square less the hole: the outside point and the triangles in the hole are gone.
			Assert.Equal(96, Area(oMesh), 6);
			Assert.Equal(-100, RingArea(oMesh.Boundary.Geometry.pPoints), 6);
			double dBreaklineLength = 0;
			for (int i = 0; i < oMesh.NumIndexes; i++)
			{
				int t = i - i % 3;
				tPoint3D a = oMesh.Vertices[oMesh.Indexes[i]], b = oMesh.Vertices[oMesh.Indexes[i % 3 == 2 ? t : i + 1]], c = oMesh.Vertices[oMesh.Indexes[i % 3 == 0 ? i + 2 : i - 1]];
				double cx = (a.x + b.x + c.x) / 3, cy = (a.y + b.y + c.y) / 3;
				Assert.False(cx > 6 && cx < 8 && cy > 6 && cy < 8, "triángulo en el hueco");
				// No edge crosses the breakline.
				Assert.False(Cross(oFrom, oTo, a) * Cross(oFrom, oTo, b) < -1e-9 && Cross(a, b, oFrom) * Cross(a, b, oTo) < -1e-9, "lado que cruza la línea de ruptura");
				// Breakline edges carry its group (1; the polygon is group 0), each seen from the triangles on both sides.
				if (oMesh.Breaklines.Indexes[i] == 1)
				{
					Assert.True(Math.Abs(Cross(oFrom, oTo, a)) < 1e-9 && Math.Abs(Cross(oFrom, oTo, b)) < 1e-9);
					dBreaklineLength += Math.Sqrt((b.x - a.x) * (b.x - a.x) + (b.y - a.y) * (b.y - a.y)) / 2;
				}
			}
			Assert.Equal(Math.Sqrt(64 + 9), dBreaklineLength, 9);
			Assert.Equal(new[] { 1, 2 }, new[] { oMesh.Breaklines[0].idFeature, oMesh.Breaklines[1].idFeature });
			Assert.Equal(oMesh.NumIndexes, oMesh.Breaklines.Indexes.Length);
			// Vertices on the breakline, the ones added there too, take its z.
			foreach (tPoint3D v in oMesh.Vertices)
				if (Math.Abs(Cross(oFrom, oTo, v)) < 1e-9 && v.x >= 1 && v.x <= 9)
					Assert.Equal((v.x - 1), v.z, 9);

			// With 'c' the convex hull stays (the outside point adds 10) but the hole is still removed.
			Assert.Equal(106, Area(cMesh.CreateMesh("pc", Terrain())), 6);
		}

		#endregion

		#region ArcSDE integer codec

		[Fact]
		public void SdeCodec_RoundTripsAndAgreesWithDbmsGeometry()
		{
			int[] pValues = { 0, 1, -1, 63, -63, 64, -64, 8191, 8192, -123456789, int.MaxValue, int.MinValue };
			int[] pSizes = { 1, 1, 1, 1, 1, 2, 2, 2, 3, 4, 5, 5 };
			byte[] pData = new byte[5 * pValues.Length];
			int iPos = 0, numBits = 0;
			for (int i = 0; i < pValues.Length; i++)
			{
				Assert.Equal(pSizes[i], GpcHelper.ConvertInt32ToBits(pValues[i], pData, iPos));
				iPos += pSizes[i];
			}
			iPos = 0;
			for (int i = 0; i < pValues.Length; i++, iPos += numBits)
			{
				Assert.Equal(pValues[i], GpcHelper.ConvertBitsToInt32(pData, iPos, ref numBits));
				Assert.Equal(pSizes[i], numBits);
			}
			// Continuation flag first, sign second; the 3D flag byte (1) reads as bit [7].
			Assert.Equal(new byte[] { 1, 1, 0, 0, 0, 0, 0, 1 }, GpcHelper.ConvertByteTo8Bits((byte)(0xC1)));

			// A 3D line written by cDbmsFileIO, decoded the way its reader does.
			tPoint3D[] pPoints = { P(500002.5, 4000001.25, 10), P(500001, 4000003, 12.5), P(499000, 4000000, -3) };
			int iNumPoints;
			byte[] pShape = cDbmsFileIO.WriteGeometryToBytes(Element(eGeometryTypes.Line, 1, pPoints), 500000, 4000000, 1000, 0, 100, out iNumPoints);
			Assert.Equal(pShape.Length - 8, GpcHelper.ConvertBitsToInt32(pShape, 0, ref numBits));
			Assert.Equal(1, GpcHelper.ConvertByteTo8Bits(pShape[5])[7]);
			int x = 0, y = 0, z = 0;
			iPos = 8;
			for (int i = pPoints.Length - 1; i >= 0; i--)
			{
				x += GpcHelper.ConvertBitsToInt32(pShape, iPos, ref numBits);
				iPos += numBits;
				y += GpcHelper.ConvertBitsToInt32(pShape, iPos, ref numBits);
				iPos += numBits;
				Assert.Equal(pPoints[i].x, 500000 + x / 1000.0, 6);
				Assert.Equal(pPoints[i].y, 4000000 + y / 1000.0, 6);
			}
			for (int i = pPoints.Length - 1; i >= 0; i--, iPos += numBits)
			{
				z += GpcHelper.ConvertBitsToInt32(pShape, iPos, ref numBits);
				Assert.Equal(pPoints[i].z, z / 100.0, 6);
			}
			Assert.Equal(pShape.Length, iPos);
		}

		#endregion

		#region Mesh files

		[Fact]
		public void MeshFile_SavedAndReadBackEqual()
		{
			cMesh oMesh = cMesh.CreateMesh("p", Terrain());
			foreach (string sExtension in new[] { ".poly", ".node", ".smesh", ".stl" })
			{
				string sPath = Path.Combine(m_sFolder, "tin" + sExtension);
				Assert.True(oMesh.SaveAs(sPath));
				cMesh oRead = new cMesh(sPath);
				AssertSameTriangles(oMesh, oRead);
				Assert.True(oMesh.Boundary.Geometry.AreEquals(oRead.Boundary.Geometry));
				if (sExtension == ".stl")
					continue;
				Assert.Equal(oMesh.Vertices, oRead.Vertices);
				Assert.Equal(oMesh.Indexes, oRead.Indexes);
				if (sExtension != ".poly")
					continue;
				Assert.Equal(oMesh.Breaklines.Indexes, oRead.Breaklines.Indexes);
				for (int i = 0; i < oMesh.Breaklines.Count; i++)
					Assert.Equal(new[] { oMesh.Breaklines[i].idFeature, oMesh.Breaklines[i].NumElements }, new[] { oRead.Breaklines[i].idFeature, oRead.Breaklines[i].NumElements });
			}

			// The reset transform applies to what is written, not to the mesh.
			string sMoved = Path.Combine(m_sFolder, "moved.node");
			Assert.True(oMesh.SaveAs(sMoved, o => { tPoint3D p = (tPoint3D)o; p.Translate(P(1000, 0, 5)); return p; }));
			cMesh oMoved = cMesh.CreateMesh(sMoved);
			Assert.Equal(oMesh.Vertices[3].x + 1000, oMoved.Vertices[3].x);
			Assert.Equal(oMesh.Vertices[3].z + 5, oMoved.Vertices[3].z);

			// A line mesh keeps its segments and groups in .poly, and does not fit in the other formats.
			cMesh oLines = new cMesh(eGeometryTypes.line, new[] { P(0, 0, 1), P(1, 0, 2), P(1, 1, 3) }, new[] { 0, 1, 1, 2 });
			oLines.Breaklines = new cMesh._cBreaklines(1, 2);
			oLines.Breaklines.Add(new cMesh._cBreakline(42, 3));
			oLines.Breaklines.Indexes[1] = 0;
			string sLines = Path.Combine(m_sFolder, "lines.poly");
			Assert.True(oLines.SaveAs(sLines));
			cMesh oReadLines = new cMesh(sLines);
			Assert.Equal(eGeometryTypes.line, oReadLines.GeometryType);
			Assert.Equal(oLines.Indexes, oReadLines.Indexes);
			Assert.Equal(new[] { -1, 0 }, oReadLines.Breaklines.Indexes);
			Assert.Equal(42, oReadLines.Breaklines[0].idFeature);
			Assert.False(oLines.SaveAs(Path.Combine(m_sFolder, "lines.stl")));
			Assert.False(oLines.SaveAs(Path.Combine(m_sFolder, "lines.smesh")));
		}

		[Fact]
		public void MeshFile_ReadsBinaryStlAndFailsOnBadFiles()
		{
			// Two facets sharing the edge (1,0)-(0,1): 4 vertices after merging.
			string sPath = Path.Combine(m_sFolder, "quad.stl");
			using (BinaryWriter w = new BinaryWriter(File.Create(sPath)))
			{
				w.Write(new byte[80]);
				w.Write(2u);
				foreach (float[] f in new[] { new float[] { 0, 0, 0, 1, 0, 1, 0, 1, 2 }, new float[] { 1, 0, 1, 1, 1, 3, 0, 1, 2 } })
				{
					w.Write(new byte[12]);
					foreach (float v in f)
						w.Write(v);
					w.Write((ushort)0);
				}
			}
			cMesh oMesh = cMesh.CreateMesh(sPath);
			Assert.Equal(4, oMesh.NumVertices);
			Assert.Equal(new[] { 0, 1, 2, 1, 3, 2 }, oMesh.Indexes);
			Assert.Equal(P(1, 1, 3), oMesh.Vertices[3]);
			Assert.Equal(5, oMesh.Boundary.Geometry.NumPoints);

			string sBad = Path.Combine(m_sFolder, "bad.node");
			File.WriteAllText(sBad, "2 2 1 0\n0 1.5 2 3\n1 abc 2 3\n");
			Assert.Equal(eGeometryTypes.error, new cMesh(sBad).GeometryType);
			File.WriteAllText(sBad, "1 2 1 0\n0 1 2 3\n");
			File.WriteAllText(Path.ChangeExtension(sBad, ".ele"), "1 3 0\n0 0 1 5\n");
			Assert.Equal(eGeometryTypes.error, new cMesh(sBad).GeometryType);
			Assert.Equal(eGeometryTypes.error, new cMesh(Path.Combine(m_sFolder, "missing.smesh")).GeometryType);
		}

		#endregion
	}
}
