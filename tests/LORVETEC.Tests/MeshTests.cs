/*
 * Exercises cMesh end to end, the way a caller would use it. It builds triangulations from points,
 * elements and line meshes, adds triangles and segments, converts meshes to elements, translates
 * them and applies the gorg transform, saves and reads mesh files, and looks heights up in an MDT
 * written from a mesh. xUnit builds one instance per test, so each test gets its own temporary
 * folder, and Dispose deletes it. The helpers read Vertices and Indexes as consecutive index
 * triples and measure signed areas and crossings from them.
 */
using System;
using System.IO;
using LORVETEC.Graphics.GeomEngine;
using Xunit;

namespace LORVETEC.Tests
{
	/// <summary>The TIN jobs of cMesh as a caller runs them: triangulate, edit, convert, save and look heights up.</summary>
	public class MeshTests : IDisposable
	{
		/// <summary>
		/// Offsets put the coordinates far from the origin; in EditConvertAndMoveAMesh the gorg
		/// transform takes them back off with the same point.
		/// </summary>
		private const double X0 = 450000, Y0 = 4500000;
		/// <summary>
		/// The Guid makes the folder unique to this instance, so tests running side by side never
		/// share a file.
		/// </summary>
		private readonly string m_sFolder = Path.Combine(Path.GetTempPath(), "tin_" + Guid.NewGuid().ToString("N"));

		public MeshTests()
		{
			Directory.CreateDirectory(m_sFolder);
		}

		public void Dispose()
		{
			// A recursive delete, so the .ele files written next to a .node go as well.
			Directory.Delete(m_sFolder, true);
		}

		#region Helpers

		private static tPoint3D P(double x, double y, double z = 0)
		{
			return new tPoint3D(x, y, z);
		}

		/// <summary>
		/// Each array becomes one part, in order; for polygons the tests pass the outer ring first
		/// and the inner rings after it.
		/// </summary>
		private static cElement Element(eGeometryTypes eType, int idFeature, params tPoint3D[][] pParts)
		{
			cElement oElement = new cElement();
			oElement.Type = eType;
			oElement.idFeature = idFeature;
			foreach (tPoint3D[] p in pParts)
				oElement.Geometry.Add(p, true);
			return oElement;
		}

		private static double Cross(tPoint3D a, tPoint3D b, tPoint3D c)
		{
			// The z of (b - a) × (c - a) is positive when a, b, c turn counter-clockwise; for
			// (0,0), (1,0), (0,1) it is 1·1 − 0·0 = 1.
			return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
		}

		/// <summary>Signed area of the mesh's triangles (positive: counter-clockwise).</summary>
		private static double Area(cMesh oMesh)
		{
			double d = 0;
			// Half of each triple's cross product is that triangle's signed area; the i + 2 guard
			// skips an incomplete last triple.
			for (int i = 0; i + 2 < oMesh.NumIndexes; i += 3)
				d += Cross(oMesh.Vertices[oMesh.Indexes[i]], oMesh.Vertices[oMesh.Indexes[i + 1]], oMesh.Vertices[oMesh.Indexes[i + 2]]) / 2;
			return d;
		}

		private static double RingArea(tPoint3D[] p)
		{
			double d = 0;
			// Shoelace over consecutive pairs; rings here repeat their first point at the end, so
			// no wrap-around term is needed. For (0,0), (0,10), (10,10), (10,0), (0,0) the terms
			// are 0, −100, −100 and 0, giving −100 (clockwise).
			for (int i = 0; i + 1 < p.Length; i++)
				d += p[i].x * p[i + 1].y - p[i + 1].x * p[i].y;
			return d / 2;
		}

		/// <summary>The triangle i of the mesh as its three corners.</summary>
		private static tPoint3D[] Triangle(cMesh oMesh, int i)
		{
			return new[] { oMesh.Vertices[oMesh.Indexes[3 * i]], oMesh.Vertices[oMesh.Indexes[3 * i + 1]], oMesh.Vertices[oMesh.Indexes[3 * i + 2]] };
		}

		private static bool ProperlyCross(tPoint3D a, tPoint3D b, tPoint3D c, tPoint3D d)
		{
			// Strict crossing: each segment's ends must lie on opposite sides of the other. A side
			// that only touches a line or runs along it doesn't count.
			return Cross(a, b, c) * Cross(a, b, d) < -1e-9 && Cross(c, d, a) * Cross(c, d, b) < -1e-9;
		}

		#endregion

		#region Jobs

		[Fact]
		public void CreateMeshFromPoints_CoversTheHullWithItsBoundary()
		{
			// A hull with a point in the middle of its bottom side, an inner point given twice.
			tPoint3D[] p = { P(0, 0, 0), P(4, 0, 8), P(8, 0, 16), P(8, 4, 20), P(0, 4, 4), P(2, 2, 6), P(6, 1, 13), P(2, 2, 6) };
			// The repeated (2,2,6) is merged, leaving 7 vertices over the 8 × 4 hull of area 32.
			cMesh oMesh = cMesh.CreateMesh("", p);

			Assert.Equal(eGeometryTypes.polygon, oMesh.GeometryType);
			Assert.Equal(7, oMesh.NumVertices);
			Assert.Equal(32, Area(oMesh), 9);
			for (int i = 0; i < oMesh.NumTriangles; i++)
			{
				tPoint3D[] t = Triangle(oMesh, i);
				// Every triangle winds counter-clockwise.
				Assert.True(Cross(t[0], t[1], t[2]) > 0);
			}
			// The boundary is the hull, clockwise and closed, through the point on its side.
			tPoint3D[] pRing = oMesh.Boundary.Geometry.pPoints;
			Assert.Equal(eGeometryTypes.polygon, oMesh.Boundary.Type);
			// Negative, so the boundary winds opposite to the triangles.
			Assert.Equal(-32, RingArea(pRing), 9);
			Assert.Equal(pRing[0], pRing[pRing.Length - 1]);
			Assert.Contains(P(4, 0, 8), pRing);
			// The 5 hull points, including (4,0) on the bottom side, plus the closing repeat.
			Assert.Equal(6, pRing.Length);
		}

		[Fact]
		public void CreateMeshFromElements_KeepsBreaklinesOutOfTheHole()
		{
			// Square 0..20 with a U-shaped counter-clockwise hole, whose centroid (10, 9.43) falls in its notch.
			tPoint3D[] pHole = { P(4, 4), P(16, 4), P(16, 16), P(12, 16), P(12, 8), P(8, 8), P(8, 16), P(4, 16), P(4, 4) };
			// Each line is 18 long. The vertical ones have z = y − 1, and the one at y = 18 has z
			// 17, so their crossings at (2,18) and (18,18) agree on z 17.
			tPoint3D[][] pLines = { new[] { P(2, 1, 0), P(2, 19, 18) }, new[] { P(18, 1, 0), P(18, 19, 18) }, new[] { P(1, 18, 17), P(19, 18, 17) } };
			cMesh oMesh = cMesh.CreateMesh("pz", new[] {
				Element(eGeometryTypes.polygon, 1, new[] { P(0, 0), P(0, 20), P(20, 20), P(20, 0), P(0, 0) }, pHole),
				Element(eGeometryTypes.line, 5, pLines[0]), Element(eGeometryTypes.line, 5, pLines[1]), Element(eGeometryTypes.line, 7, pLines[2]) });

			Assert.Equal(400 - 112, Area(oMesh), 6);
			cElement oHole = Element(eGeometryTypes.polygon, 0, pHole);
			double[] pLength = new double[3];
			// i walks every corner; i / 3 is its triangle, and the side goes from corner i % 3 to
			// the next one.
			for (int i = 0; i < oMesh.NumIndexes; i++)
			{
				tPoint3D[] t = Triangle(oMesh, i / 3);
				Assert.False(oHole.IsPointContained(P((t[0].x + t[1].x + t[2].x) / 3, (t[0].y + t[1].y + t[2].y) / 3)), "triángulo en el hueco");
				tPoint3D a = t[i % 3], b = t[(i + 1) % 3];
				foreach (tPoint3D[] l in pLines)
					Assert.False(ProperlyCross(a, b, l[0], l[1]), "lado que cruza una línea de ruptura");
				// Breaklines.Indexes runs parallel to Indexes, one code per side: −1 for none,
				// otherwise a group number. Group 0 is the polygon of feature 1, so the check is
				// limited to codes above 0.
				int iCode = oMesh.Breaklines.Indexes[i];
				if (iCode > 0)
				{
					// Feature 5 lines are vertical (x 2 or 18), the feature 7 one is y = 18.
					Assert.True(iCode == 1 ? a.x == b.x && (a.x == 2 || a.x == 18) : a.y == 18 && b.y == 18);
					// These lines lie inside the mesh, so two triangles see each side; halving
					// counts it once. The two vertical lines give 18 + 18 = 36, and the y = 18
					// line gives 18.
					pLength[iCode] += Math.Sqrt((b.x - a.x) * (b.x - a.x) + (b.y - a.y) * (b.y - a.y)) / 2;
				}
			}
			Assert.Equal(36, pLength[1], 9);
			Assert.Equal(18, pLength[2], 9);
			// One group per feature, in order of first appearance, counting its elements.
			Assert.Equal(3, oMesh.Breaklines.Count);
			Assert.Equal(new[] { 1, 5, 7 }, new[] { oMesh.Breaklines[0].idFeature, oMesh.Breaklines[1].idFeature, oMesh.Breaklines[2].idFeature });
			Assert.Equal(new[] { 1, 2, 1 }, new[] { oMesh.Breaklines[0].NumElements, oMesh.Breaklines[1].NumElements, oMesh.Breaklines[2].NumElements });
			// The crossings of the lines are vertices with their z.
			Assert.Contains(P(2, 18, 17), oMesh.Vertices);
			Assert.Contains(P(18, 18, 17), oMesh.Vertices);
		}

		[Fact]
		public void EditConvertAndMoveAMesh()
		{
			// Two triangles over the square: 4 vertices and 6 indexes.
			cMesh oMesh = cMesh.CreateMesh("", new[] { P(0, 0, 0), P(10, 0, 10), P(0, 10, 10), P(10, 10, 20) });
			Assert.Equal(10, oMesh.GetExtent().xHigh);
			oMesh.AddTriangle(P(10, 0, 10), P(20, 0, 20), P(10, 10, 20));
			oMesh.AddTriangle(P(20, 0, 20), P(20, 10, 30), P(10, 10, 20));

			// Each added triangle points at its own new vertices, after the 4 + 3 there were.
			Assert.Equal(10, oMesh.NumVertices);
			// The second added triangle holds index positions 9..11. It points at vertices 7..9,
			// because every added triangle takes three vertices of its own: 4 + 3 + 3 = 10.
			Assert.Equal(new[] { 7, 8, 9 }, new[] { oMesh.Indexes[9], oMesh.Indexes[10], oMesh.Indexes[11] });
			Assert.Equal(20, oMesh.GetExtent().xHigh);
			cElements oTriangles = oMesh.ToElements();
			Assert.Equal(4, oTriangles.Count);
			for (int i = 0; i < oTriangles.Count; i++)
			{
				cElement oTriangle = oTriangles[i];
				tPoint3D[] p = oTriangle.Geometry.pPoints;
				Assert.Equal(eGeometryTypes.polygon, oTriangle.Type);
				Assert.Equal(eGeometryTypes.polygon, (eGeometryTypes)oTriangle.GetProperty("shape").Value);
				Assert.Equal(i, oTriangle.id);
				Assert.Equal(4, oTriangle.Geometry.NumPoints);
				Assert.Equal(p[0], p[3]);
				// Each triangle has area 50 and comes back as a clockwise closed ring; every
				// corner was made with z = x + y.
				Assert.Equal(-50, RingArea(p), 9);
				foreach (tPoint3D v in p)
					Assert.Equal(v.x + v.y, v.z);
			}
			// The counter-clockwise corners (20,0), (20,10), (10,10) come back reversed and
			// closed: c, b, a, c.
			Assert.Equal(new[] { P(10, 10, 20), P(20, 10, 30), P(20, 0, 20), P(10, 10, 20) }, oTriangles[3].Geometry.pPoints);

			// Translate moves vertices and extent; the gorg transform goes to the origin and back.
			oMesh.Translate(X0, Y0, 100);
			// Vertices[8] is that triangle's (20,10,30).
			Assert.Equal(P(X0 + 20, Y0 + 10, 130), oMesh.Vertices[8]);
			Assert.Contains(P(X0 + 10, Y0 + 10, 120), oMesh.Boundary.Geometry.pPoints);
			cExtent oExtent = oMesh.GetExtent();
			Assert.Equal(new[] { X0, Y0, 100, X0 + 20, Y0 + 10, 130 }, new[] { oExtent.xLow, oExtent.yLow, oExtent.zLow, oExtent.xHigh, oExtent.yHigh, oExtent.zHigh });
			// Subtracting the given point brings the vertices, boundary and extent back to local
			// values; ResetGorgTransform adds the point again.
			oMesh.ApplyGorgTransform(0, 0, P(X0, Y0, 100));
			Assert.Equal(P(20, 10, 30), oMesh.Vertices[8]);
			Assert.Contains(P(10, 10, 20), oMesh.Boundary.Geometry.pPoints);
			Assert.Equal(20, oMesh.GetExtent().xHigh);
			oMesh.ResetGorgTransform(0, 0, P(X0, Y0, 100));
			Assert.Equal(P(X0 + 20, Y0 + 10, 130), oMesh.Vertices[8]);

			// A line mesh: a new segment also gets its own vertices.
			cMesh oLines = new cMesh(eGeometryTypes.line, new[] { P(0, 0), P(1, 0), P(1, 1) }, new[] { 0, 1, 1, 2 });
			oLines.AddSegment(P(5, 5, 1), P(6, 5, 2));
			Assert.Equal(new[] { 0, 1, 1, 2, 3, 4 }, oLines.Indexes);
			cElements oSegments = oLines.ToElements();
			Assert.Equal(3, oSegments.Count);
			Assert.Equal(new[] { P(5, 5, 1), P(6, 5, 2) }, oSegments[2].Geometry.pPoints);
			Assert.Equal(eGeometryTypes.line, (eGeometryTypes)oSegments[2].GetProperty("shape").Value);
		}

		[Fact]
		public void SaveAsEachMeshFormatAndReadBackEqual()
		{
			// Two triangles over the square 0..10 and one added with vertices of its own.
			cMesh oMesh = cMesh.CreateMesh("", new[] { P(0, 0, 0), P(10, 0, 10), P(0, 10, 10), P(10, 10, 20) });
			oMesh.AddTriangle(P(10, 0, 10), P(20, 0, 20), P(10, 10, 20));
			// The fractional offset must survive every format, because the read triangles are
			// compared with exact equality.
			oMesh.Translate(X0 + 0.123456789, Y0, 0.1);
			foreach (string sExtension in new[] { ".node", ".poly", ".smesh", ".stl" })
			{
				string sPath = Path.Combine(m_sFolder, "tin" + sExtension);
				Assert.Equal(eSourceTypes.MeshFile, IGisRecordset.TypeOfSource(sPath));
				Assert.True(oMesh.SaveAs(sPath), sExtension);
				// The constructor and CreateMesh(path) must both read every format.
				foreach (cMesh oRead in new[] { new cMesh(sPath), cMesh.CreateMesh(sPath) })
				{
					Assert.Equal(eGeometryTypes.polygon, oRead.GeometryType);
					Assert.Equal(oMesh.NumTriangles, oRead.NumTriangles);
					for (int i = 0; i < oMesh.NumTriangles; i++)
						Assert.Equal(Triangle(oMesh, i), Triangle(oRead, i));
					// STL keeps no vertex list: the vertices shared by coordinates become one.
					Assert.Equal(sExtension == ".stl" ? 5 : 7, oRead.NumVertices);
				}
			}
		}

		[Fact]
		public void HeightLookupOverTheMeshSavedAsAnMdt()
		{
			// Points on the plane z = 100 + x / 2 + y / 4 (x, y from the origin), triangulated and saved as MDT
			// triangles. The recordset writes them: cGisFile.Create would give the new file a cTempTree.
			Func<double, double, double> fnZ = (x, y) => 100 + x / 2 + y / 4;
			// All points lie on one plane, so interpolating inside any triangle gives the plane's
			// z; the lookups below compare to 3 decimals.
			double[][] pXY = { new[] { 0.0, 0 }, new[] { 40.0, 0 }, new[] { 40.0, 40 }, new[] { 0.0, 40 }, new[] { 13.0, 9 }, new[] { 25.0, 31 }, new[] { 31.0, 14 } };
			tPoint3D[] p = new tPoint3D[pXY.Length];
			for (int i = 0; i < p.Length; i++)
				p[i] = P(X0 + pXY[i][0], Y0 + pXY[i][1], fnZ(pXY[i][0], pXY[i][1]));
			cMesh oMesh = cMesh.CreateMesh("", p);
			string sMdt = Path.Combine(m_sFolder, "terreno.mdt");
			IGisRecordset oMdt = IGisRecordset.RcstOfSource(sMdt);
			Assert.True(oMdt.Create(sMdt, null, null));
			foreach (cElement oTriangle in oMesh.ToElements())
				Assert.NotEqual(-1, oMdt.AppendElement(oTriangle, null));
			// The file is closed before cGisFile opens it.
			oMdt.Close();

			cGisFile oFile = new cGisFile();
			Assert.True(oFile.Open(sMdt, true, false));
			try
			{
				Assert.Equal(oMesh.NumTriangles, oFile.Recordset.GetRecordCount());
				double z;
				foreach (double[] xy in new[] { new[] { 1.0, 1 }, new[] { 20.0, 20 }, new[] { 39.5, 3 }, new[] { 13.0, 9 }, new[] { 30, 38.5 } })
				{
					Assert.True(oFile.SearchMdtZ(X0 + xy[0], Y0 + xy[1], out z));
					Assert.Equal(fnZ(xy[0], xy[1]), z, 3);
				}
				// x 41 lies outside the 0..40 hull, so the lookup fails and sets z to -9999.
				Assert.False(oFile.SearchMdtZ(X0 + 41, Y0 + 5, out z));
				Assert.Equal(-9999, z);
				double[] pZ;
				// With a line element, the lookup returns one z per vertex of the line.
				Assert.True(oFile.SearchMdtZ(Element(eGeometryTypes.line, 1, new[] { P(X0 + 5, Y0 + 35), P(X0 + 35, Y0 + 5) }), out pZ));
				Assert.Equal(new[] { fnZ(5, 35), fnZ(35, 5) }, new[] { Math.Round(pZ[0], 3), Math.Round(pZ[1], 3) });
			}
			finally
			{
				oFile.Close();
			}
		}

		#endregion

		#region Rules

		[Fact]
		public void Triangulation_LineMeshesInnerRingsAndEmptyInput()
		{
			// A line mesh: its pairs are constraints, and its breakline groups come back per triangle side.
			cMesh oLines = new cMesh(eGeometryTypes.line, new[] { P(0, 0, 3), P(10, 0, 3), P(10, 1, 0), P(0, 1, 0), P(5, -3, 0), P(5, 4, 7) }, new[] { 4, 5, 0, 1 });
			// Indexes[0] = 0 puts the first pair, the vertical one, in group 0 (feature 42). The
			// check below expects only sides on x = 5 to carry that code and all others −1.
			oLines.Breaklines = new cMesh._cBreaklines(1, 2);
			oLines.Breaklines.Add(new cMesh._cBreakline(42, 1));
			oLines.Breaklines.Indexes[0] = 0;
			cMesh oMesh = cMesh.CreateMesh("", oLines);
			Assert.Equal(eGeometryTypes.polygon, oMesh.GeometryType);
			Assert.Equal(42, oMesh.Breaklines[0].idFeature);
			Assert.Equal(oMesh.NumIndexes, oMesh.Breaklines.Indexes.Length);
			for (int i = 0; i < oMesh.NumIndexes; i++)
			{
				// The corner after i, wrapping from the third corner back to the first.
				tPoint3D a = oMesh.Vertices[oMesh.Indexes[i]], b = oMesh.Vertices[oMesh.Indexes[i % 3 == 2 ? i - 2 : i + 1]];
				Assert.False(ProperlyCross(a, b, P(5, -3), P(5, 4)), "lado que cruza el tramo");
				Assert.Equal(a.x == 5 && b.x == 5 ? 0 : -1, oMesh.Breaklines.Indexes[i]);
			}
			// The crossing of the pairs is a vertex, with their z there.
			Assert.Contains(P(5, 0, 3), oMesh.Vertices);

			// A clockwise inner ring is no hole: only counter-clockwise parts give seeds.
			cElement oSquare = Element(eGeometryTypes.polygon, 1, new[] { P(0, 0), P(0, 10), P(10, 10), P(10, 0), P(0, 0) }, new[] { P(4, 4), P(4, 6), P(6, 6), P(6, 4), P(4, 4) });
			Assert.Equal(100, Area(cMesh.CreateMesh("", oSquare)), 9);
			oSquare.Geometry.pPoints = new[] { P(0, 0), P(0, 10), P(10, 10), P(10, 0), P(0, 0), P(4, 4), P(6, 4), P(6, 6), P(4, 6), P(4, 4) };
			Assert.Equal(96, Area(cMesh.CreateMesh("", oSquare)), 9);

			// Empty element lists and empty meshes give an error-type mesh rather than throwing.
			Assert.Equal(eGeometryTypes.error, cMesh.CreateMesh("", new cElements()).GeometryType);
			Assert.Equal(eGeometryTypes.error, cMesh.CreateMesh("", new cMesh(eGeometryTypes.polygon)).GeometryType);
		}

		[Fact]
		public void Conversion_FollowsTheMeshTypeAndItsZ()
		{
			// All z are 0, so Is3D is false until the translation below gives z −2.
			cMesh oPoints = new cMesh(new[] { P(0, 0), P(1, 0), P(0, 1) });
			Assert.False(oPoints.Is3D());
			cElements oElements = oPoints.ToElements();
			Assert.Equal(3, oElements.Count);
			Assert.Equal(eGeometryTypes.point, oElements[2].Type);
			Assert.Equal(eGeometryTypes.point, (eGeometryTypes)oElements[2].GetProperty("shape").Value);
			Assert.Equal(P(0, 1), oElements[2].Geometry.pPoints[0]);
			Assert.Null(new cMesh(eGeometryTypes.error).ToElements());

			cMesh oMesh = cMesh.CreateMesh("", oPoints);
			Assert.False(oMesh.Is3D());
			oMesh.Translate(0, 0, -2);
			Assert.True(oMesh.Is3D());
			// One element over the vertices themselves, the indexes as a property.
			cElement oOne = oMesh.ToOneElement();
			// The element shares the Vertices array itself, so changes to one show in the other.
			Assert.Same(oMesh.Vertices, oOne.Geometry.pPoints);
			Assert.Equal(oMesh.Indexes, (int[])oOne.GetProperty("indexes").Value);
			Assert.Equal(eGeometryTypes.polygon, (eGeometryTypes)oOne.GetProperty("shape").Value);
		}

		[Fact]
		public void MeshFile_RefusesOtherFormatsAndDropsAStaleEle()
		{
			cMesh oMesh = cMesh.CreateMesh("", new[] { P(0, 0, 1), P(1, 0, 2), P(0, 1, 3) });
			// .shp is not a mesh format, and an empty mesh isn't written at all.
			Assert.False(oMesh.SaveAs(Path.Combine(m_sFolder, "tin.shp")));
			Assert.False(new cMesh(eGeometryTypes.polygon).SaveAs(Path.Combine(m_sFolder, "empty.node")));
			string sPath = Path.Combine(m_sFolder, "tin.node");
			Assert.True(oMesh.SaveAs(sPath));
			// Saving as .node also writes the triangles to a .ele beside it.
			Assert.True(File.Exists(Path.ChangeExtension(sPath, ".ele")));
			// The vertices alone over the same name: the old triangles must not come back with them.
			Assert.True(new cMesh(oMesh.Vertices).SaveAs(sPath));
			cMesh oRead = new cMesh(sPath);
			Assert.Equal(eGeometryTypes.point, oRead.GeometryType);
			Assert.Equal(oMesh.Vertices, oRead.Vertices);
			Assert.Null(oRead.Indexes);
		}

		#endregion

		[Fact]
		public void MeshFile_ReadsBinaryStlAndFailsOnBadFiles()
		{
			// Two facets sharing the edge (1,0)-(0,1): 4 vertices after merging.
			string sPath = Path.Combine(m_sFolder, "quad.stl");
			// Binary STL layout: an 80-byte header, a uint32 facet count, then per facet a 12-byte
			// normal, nine floats for three corners and a uint16 attribute.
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
			// Vertices are numbered in order of first appearance, so the second facet's new corner
			// (1,1,3) becomes 3.
			Assert.Equal(new[] { 0, 1, 2, 1, 3, 2 }, oMesh.Indexes);
			Assert.Equal(P(1, 1, 3), oMesh.Vertices[3]);
			// The four outer corners plus the closing repeat.
			Assert.Equal(5, oMesh.Boundary.Geometry.NumPoints);

			string sBad = Path.Combine(m_sFolder, "bad.node");
			// A coordinate that doesn't parse makes the whole read fail.
			File.WriteAllText(sBad, "2 2 1 0\n0 1.5 2 3\n1 abc 2 3\n");
			Assert.Equal(eGeometryTypes.error, new cMesh(sBad).GeometryType);
			File.WriteAllText(sBad, "1 2 1 0\n0 1 2 3\n");
			// The .ele refers to vertices that the one-vertex .node doesn't have, which also
			// yields an error mesh.
			File.WriteAllText(Path.ChangeExtension(sBad, ".ele"), "1 3 0\n0 0 1 5\n");
			Assert.Equal(eGeometryTypes.error, new cMesh(sBad).GeometryType);
			Assert.Equal(eGeometryTypes.error, new cMesh(Path.Combine(m_sFolder, "missing.smesh")).GeometryType);
		}
	}
}
