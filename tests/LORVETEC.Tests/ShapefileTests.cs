/*
 * Round-trips shapefiles through cShpFileIO and cGisFile inside a temporary folder owned by each
 * test instance. The helpers build elements whose four attributes come from one integer code,
 * write them with matching .dbf fields and read records back by index. The tests cover every shape
 * family, create, save and reopen through cGisFile, in-place and end-of-file updates with
 * deletion, ring closing and orientation, how an open shape type is fixed by the first element,
 * and the byte layout of the .shp and .shx. TestPoints.Pts and AssertSame supply the points and
 * the read-back comparison.
 */
using System;
using System.IO;
using System.Linq;
using LORVETEC.Graphics.GeomEngine;
using Xunit;
using static LORVETEC.Tests.TestPoints;

namespace LORVETEC.Tests
{
	/// <summary>
	/// xUnit builds one instance per test and calls Dispose afterwards, so each test gets its own
	/// folder, which is then deleted.
	/// </summary>
	public class ShapefileTests : IDisposable
	{
		private readonly string m_sFolder = Path.Combine(Path.GetTempPath(), "shp_" + Guid.NewGuid().ToString("N"));

		public ShapefileTests() { Directory.CreateDirectory(m_sFolder); }

		public void Dispose() { Directory.Delete(m_sFolder, true); }

		#region Helpers

		private static cElement Element(eGeometryTypes eType, int iCode, params tPoint3D[][] pParts)
		{
			cElement oElement = new cElement();
			oElement.Type = eType;
			foreach (tPoint3D[] p in pParts)
				oElement.Geometry.Add(p, true);
			// Attributes all derive from iCode: code 3 gives Codigo 3, Valor 3.25, Nombre
			// "elemento 3" and Activo false.
			oElement.pProperties = new cProperty[] {
				new cProperty("Codigo", ePropertyTypes.Integer, iCode), new cProperty("Valor", ePropertyTypes.Double, iCode + 0.25),
				new cProperty("Nombre", ePropertyTypes.String, "elemento " + iCode), new cProperty("Activo", ePropertyTypes.Boolean, iCode % 2 == 0) };
			return oElement;
		}

		/// <summary>Creates the shapefile with the four attribute fields and appends the elements.</summary>
		private string Write(string sName, eShapeFileType eType, params cElement[] pElements)
		{
			string sPath = Path.Combine(m_sFolder, sName + ".shp");
			// Disposal closes the files before the path is returned and reopened.
			using (cShpFileIO oShp = new cShpFileIO())
			{
				Assert.True(oShp.Create(sPath, eType));
				oShp.AddField("Codigo", ePropertyTypes.Integer, 9, 0);
				oShp.AddField("Valor", ePropertyTypes.Double, 12, 3);
				oShp.AddField("Nombre", ePropertyTypes.String, 30, 0);
				oShp.AddField("Activo", ePropertyTypes.Boolean, 1, 0);
				// Even with null as the property argument, the element's own pProperties end up in
				// the .dbf, as the read-back checks show; each call returns the new record's
				// index.
				for (int i = 0; i < pElements.Length; i++)
					Assert.Equal(i, oShp.AppendElement(pElements[i], null));
			}
			return sPath;
		}

		private static cElement Read(IGisRecordset oRecordset, int index)
		{
			cElement oElement = new cElement();
			Assert.True(oRecordset.GetElement(index, oElement, true));
			return oElement;
		}

		#endregion

		[Fact]
		public void EachShapeType_RoundTripsGeometryPartsAndAttributes()
		{
			// Each row goes with the shape type at the same index in pTypes; the last row is a
			// single Point element of three points, written as MultiPoint.
			cElement[][] pCases = {
				new[] { Element(eGeometryTypes.Point, 1, Pts(0, 1, 2)), Element(eGeometryTypes.Point, 2, Pts(0, -3.5, 4)) },
				new[] { Element(eGeometryTypes.Line, 3, Pts(0, 0, 0, 5, 5, 10, 0), Pts(0, 20, 20, 30, 30)) },
				// An island with a hole, and a second island, already clockwise/counter-clockwise and closed.
				new[] { Element(eGeometryTypes.Polygon, 4, Pts(0, 0, 0, 0, 10, 10, 10, 10, 0, 0, 0), Pts(0, 4, 4, 6, 4, 6, 6, 4, 6, 4, 4), Pts(0, 20, 0, 20, 5, 25, 5, 20, 0)) },
				new[] { Element(eGeometryTypes.Polygon, 5, Pts(7.5, 0, 0, 0, 10, 10, 10, 0, 0)) },
				new[] { Element(eGeometryTypes.Point, 6, Pts(0, 1, 1, 2, 2, 3, 1)) } };
			eShapeFileType[] pTypes = { eShapeFileType.Point, eShapeFileType.PolyLine, eShapeFileType.Polygon, eShapeFileType.PolygonZ, eShapeFileType.MultiPoint };
			// Giving one vertex z = 12 makes the PolygonZ case carry differing heights, not only a
			// constant z.
			pCases[3][0].Geometry.pPoints[1].z = 12;

			for (int t = 0; t < pTypes.Length; t++)
			{
				string sPath = Write("tipo" + t, pTypes[t], pCases[t]);
				using (cShpFileIO oShp = new cShpFileIO())
				{
					Assert.True(oShp.Open(sPath, true));
					Assert.Equal(pTypes[t], oShp.GetShapeType());
					// The geometry appears as a leading "shape" field ahead of the .dbf fields.
					Assert.Equal(new[] { "shape", "Codigo", "Valor", "Nombre", "Activo" }, oShp.GetTableDef().GetFieldNames());
					Assert.Equal(pCases[t].Length, oShp.GetRecordCount());
					for (int i = 0; i < pCases[t].Length; i++)
						AssertSame(pCases[t][i], Read(oShp, i));
				}
			}
		}

		[Fact]
		public void GisFile_CreatesAppendsSavesAndReopensAShapefile()
		{
			string sPath = Path.Combine(m_sFolder, "gis.shp");
			cFieldsDef oTableDef = new cFieldsDef(new cFieldDef("Codigo", ePropertyTypes.Integer, 9), new cFieldDef("Valor", ePropertyTypes.Double, 12, 3),
				new cFieldDef("Nombre", ePropertyTypes.String, 30), new cFieldDef("Activo", ePropertyTypes.Boolean, 1));
			cElement[] pElements = { Element(eGeometryTypes.Line, 1, Pts(0, 0, 0, 1, 1)), Element(eGeometryTypes.Line, 2, Pts(0, 5, 5, 6, 7, 8, 9)) };
			cGisFile oFile = new cGisFile();
			Assert.True(oFile.Create(sPath, eShapeFileType.PolyLine, oTableDef, null));
			foreach (cElement oElement in pElements)
				oFile.AppendElement(oElement.Clone(), false);
			Assert.True(oFile.Save());
			oFile.Close();

			cGisFile oRead = new cGisFile();
			Assert.True(oRead.Open(sPath, true, false));
			Assert.Equal(eShapeFileType.PolyLine, oRead.Recordset.GetShapeType());
			Assert.Equal(2, oRead.FeatureCursor.NumElements);
			for (int i = 0; i < pElements.Length; i++)
				AssertSame(pElements[i], oRead.FeatureCursor.GetElement(i, true));
			oRead.Close();
		}

		[Fact]
		public void GisFile_CreatesAPointFileNotAMultipointOne()
		{
			string sPath = Path.Combine(m_sFolder, "puntos.shp");
			cGisFile oFile = new cGisFile();
			Assert.True(oFile.Create(sPath, eShapeFileType.Point, new cFieldsDef(new cFieldDef("Codigo", ePropertyTypes.Integer, 9)), null));
			Assert.Equal(eShapeFileType.Point, oFile.Recordset.GetShapeType());
			oFile.Close();
		}

		[Fact]
		public void UpdateAndDelete_RewriteInPlaceOrAtTheEnd_AndDeletedRecordsDropOnReopen()
		{
			string sPath = Write("editar", eShapeFileType.PolyLine, Element(eGeometryTypes.Line, 1, Pts(0, 0, 0, 1, 1)),
				Element(eGeometryTypes.Line, 2, Pts(0, 2, 2, 3, 3)), Element(eGeometryTypes.Line, 3, Pts(0, 4, 4, 5, 5)));
			// Four points are more than record 0's two, so the record is rewritten at the old end
			// of file, as pAfter[0] == iEnd shows.
			cElement oGrown = Element(eGeometryTypes.Line, 7, Pts(0, 0, 0, 1, 1, 2, 0, 3, 1));
			// The same point count as record 1 lets it be rewritten in place at pFpos[1]; it
			// carries no properties, so only Valor is given, and Nombre keeps "elemento 2".
			cElement oMoved = new cElement();
			oMoved.Type = eGeometryTypes.Line;
			oMoved.Geometry.Add(Pts(0, 8, 8, 9, 9), true);
			using (cShpFileIO oShp = new cShpFileIO())
			{
				// Opened with false, the file accepts updates; opened with true, as at 247,
				// AppendElement returns -1.
				Assert.True(oShp.Open(sPath, false));
				int[] pFpos = null;
				Assert.True(oShp.LoadFposArray(ref pFpos, true));
				int iEnd = (int)new FileInfo(sPath).Length;
				Assert.Equal(0, oShp.UpdateElement(0, oGrown, null));
				Assert.Equal(1, oShp.UpdateElement(1, oMoved, new[] { new cProperty("Valor", ePropertyTypes.Double, 9.5) }));
				Assert.True(oShp.DeleteElement(2));
				// A second delete of the same record returns false.
				Assert.False(oShp.DeleteElement(2));

				int[] pAfter = null;
				oShp.LoadFposArray(ref pAfter, true);
				Assert.Equal(new[] { iEnd, pFpos[1], -1 }, pAfter);
				// The deleted record still counts while the file stays open; after reopening there
				// are 2.
				Assert.Equal(3, oShp.GetRecordCount());
			}

			using (cShpFileIO oShp = new cShpFileIO())
			{
				Assert.True(oShp.Open(sPath, true));
				Assert.Equal(2, oShp.GetRecordCount());
				AssertSame(oGrown, Read(oShp, 0));
				cElement oRead = Read(oShp, 1);
				Assert.True(oMoved.Geometry.AreEquals(oRead.Geometry));
				Assert.Equal(9.5, oRead.GetProperty("Valor").Value);
				Assert.Equal("elemento 2", oRead.GetProperty("Nombre").Value);
				Assert.Equal(-1, oShp.AppendElement(oMoved, null));
			}
		}

		[Fact]
		public void Polygons_AreClosedAndOrientedLikeShapefiles()
		{
			// Outer ring counter-clockwise and open, hole clockwise.
			cElement oPolygon = Element(eGeometryTypes.Polygon, 1, Pts(0, 0, 0, 10, 0, 10, 10, 0, 10), Pts(0, 4, 4, 4, 6, 6, 6, 6, 4, 4, 4));
			using (cShpFileIO oShp = new cShpFileIO())
			{
				Assert.True(oShp.Open(Write("orientar", eShapeFileType.Polygon, oPolygon), true));
				cElement oRead = Read(oShp, 0);
				Assert.Equal(10, oRead.Geometry.NumPoints);
				// After writing, the outer ring is closed to 5 points, giving 10 in total and part
				// ends 5 and 10.
				Assert.Equal(new[] { 5, 10 }, oRead.Geometry.pIxParts);
				Assert.True(oRead.Geometry[0].IsClosed());
				Assert.False(oRead.Geometry[0].IsCCW());
				Assert.True(oRead.Geometry[1].IsCCW());
			}
			// The caller's element is left as it was.
			Assert.Equal(9, oPolygon.Geometry.NumPoints);
			Assert.True(oPolygon.Geometry[0].IsCCW());
		}

		[Fact]
		public void AppendElement_OpenTypeIsFixedByTheFirstElement_AndOtherFamiliesNeedHasGeometryState()
		{
			cElement oLine3D = Element(eGeometryTypes.Line, 1, Pts(5, 0, 0, 1, 1));
			cElement oPoint = Element(eGeometryTypes.Point, 2, Pts(0, 3, 3));
			cElement oPolygon = Element(eGeometryTypes.Polygon, 3, Pts(0, 0, 0, 0, 1, 1, 1, 0, 0));
			using (cShpFileIO oShp = new cShpFileIO())
			{
				Assert.True(oShp.Create(Path.Combine(m_sFolder, "mixto.shp"), eShapeFileType.MultiPatch));
				// The first element, a line at z = 5, turns the MultiPatch request into LineZ.
				Assert.Equal(0, oShp.AppendElement(oLine3D, null));
				Assert.Equal(eShapeFileType.LineZ, oShp.GetShapeType());
				Assert.Equal(-1, oShp.AppendElement(oPoint, null));
				// A polygon is accepted into a line file and comes back as a Line.
				Assert.Equal(1, oShp.AppendElement(oPolygon, null));
				Assert.Equal(eGeometryTypes.Line, Read(oShp, 1).Type);

				// With HasGeometryState set, a point is accepted and the file reports MultiPatch.
				oShp.HasGeometryState = true;
				Assert.Equal(2, oShp.AppendElement(oPoint, null));
				Assert.Equal(eShapeFileType.MultiPatch, oShp.GetShapeType());
				Assert.Equal(eGeometryTypes.Point, Read(oShp, 2).Type);
				Assert.True(oPoint.Geometry.AreEquals(Read(oShp, 2).Geometry));
				Assert.Equal(5.0, Read(oShp, 0).Geometry.pPoints[1].z);
				// Without fields of its own, the .dbf gets "Id" so that it keeps one row per record.
				Assert.Equal(new[] { "shape", "Id" }, oShp.GetTableDef().GetFieldNames());
			}
		}

		[Fact]
		public void WriteGeometryToBytes_IsTheShpRecordContent_InTheEsriLayout()
		{
			// Two parts: (0,0),(4,3) at z = 2 and (10,10),(11,12),(13,10) at z = 3, five points in
			// all.
			cElement oLine = Element(eGeometryTypes.Line, 1, Pts(2, 0, 0, 4, 3), Pts(3, 10, 10, 11, 12, 13, 10));
			string sPath = Write("bytes", eShapeFileType.PolyLineZ, oLine);
			byte[] pShp = File.ReadAllBytes(sPath), pShx = File.ReadAllBytes(Path.ChangeExtension(sPath, ".shx"));
			byte[] pContent = cShpFileIO.WriteGeometryToBytes(eShapeFileType.PolyLineZ, oLine);
			// Reads a big-endian Int32; the header's file code, lengths and record numbers use
			// this byte order, other fields are little-endian.
			Func<byte[], int, int> BigEndian = (p, i) => (p[i] << 24) | (p[i + 1] << 16) | (p[i + 2] << 8) | p[i + 3];

			Assert.Equal(9994, BigEndian(pShp, 0));
			// The file length is stored in 16-bit words, hence the factor 2.
			Assert.Equal(pShp.Length, 2 * BigEndian(pShp, 24));
			Assert.Equal(1000, BitConverter.ToInt32(pShp, 28));
			Assert.Equal(13, BitConverter.ToInt32(pShp, 32));
			// Bounding box xmin, ymin, xmax, ymax, zmin, zmax: x spans 0 to 13, y 0 to 12, z 2 to
			// 3.
			Assert.Equal(new[] { 0.0, 0, 13, 12, 2, 3 }, new[] { 0, 1, 2, 3, 4, 5 }.Select(i => BitConverter.ToDouble(pShp, 36 + 8 * i)));
			// The record header holds a 1-based record number and the content length in words, and
			// the content starts at byte 108.
			Assert.Equal(1, BigEndian(pShp, 100));
			Assert.Equal(pContent.Length, 2 * BigEndian(pShp, 104));
			Assert.Equal(pContent, pShp.Skip(108).ToArray());
			// Parts are stored by their start index: 0 and 2.
			Assert.Equal(new[] { 2, 5, 0, 2 }, new[] { 36, 40, 44, 48 }.Select(i => BitConverter.ToInt32(pContent, i)));
			// A 100-byte header plus one 8-byte entry; its offset 50 in words is byte 100 of the
			// .shp.
			Assert.Equal(108, pShx.Length);
			Assert.Equal(new[] { 50, pContent.Length / 2 }, new[] { BigEndian(pShx, 100), BigEndian(pShx, 104) });
		}
	}
}
