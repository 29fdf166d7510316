/*
 * Exercises cGisFile against real files in a temporary folder made for each test: memory
 * recordsets, shapefiles, DXF, KML, XYZ, MDT and .bin sources, a provider assembly compiled at run
 * time, and a SQLite table. Most tests follow one order: Create or Open, then Append, Update or
 * Delete with or without an immediate flush, then Save and Close, and finally reopen and compare.
 * Helpers supply a shared two-field schema (name, pop), square rings and a four-square fixture
 * whose layout the spatial tests count on. The class owns the folder and deletes it in Dispose.
 */
using System;
using System.Collections;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using LORVETEC.Graphics.GeomEngine;
using Microsoft.CSharp;
using Xunit;

namespace LORVETEC.Tests
{
	public class GisFileTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own uniquely named
		/// folder under the temp path. FullName is stored so that Path.Combine yields absolute
		/// paths.
		/// </summary>
		private readonly string m_sDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gis_" + Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose()
		{
			// A file that a failed test left open is finalized (and closed) while its folder is still there.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			// The recursive delete also removes the side files a source writes next to itself,
			// such as the .tl3x index.
			Directory.Delete(m_sDir, true);
		}

		#region Helpers

		/// <summary>
		/// The shared schema has a 20-character string "name" and a 9-digit integer "pop". It is
		/// static, so every test that uses it reads the same definition instance.
		/// </summary>
		private static readonly cFieldsDef ms_oDef = new cFieldsDef(new cFieldDef("name", ePropertyTypes.String, 20), new cFieldDef("pop", ePropertyTypes.Integer, 9));

		private static tPoint3D[] Pts(params double[] xy)
		{
			// Values come as x, y pairs, so Pts(0, 0, 10, 10) gives two points.
			return TestPoints.Pts(0, xy);
		}

		/// <summary>A closed square ring of side d from (x, y).</summary>
		private static tPoint3D[] Square(double x, double y, double d)
		{
			// Vertices go from (x, y) up, across, down and back to the start. Square(0, 0, 10)
			// yields (0,0), (0,10), (10,10), (10,0), (0,0): five points, with the first repeated
			// as the last to close the ring, traversed clockwise.
			return Pts(x, y, x, y + d, x + d, y + d, x + d, y, x, y);
		}

		private static cElement Named(cElement oElement, string sName, int iPop)
		{
			// Values must match ms_oDef, a string for name and an int for pop. Returning the
			// element lets calls nest inside AppendElement.
			oElement.SetProperty("name", sName);
			oElement.SetProperty("pop", iPop);
			return oElement;
		}

		private static string[] Names(IEnumerable oElements)
		{
			// Names are sorted so assertions compare sets, whatever order a search or recordset
			// returns them in. The cast throws if a name value is not a string.
			return oElements.Cast<cElement>().Select(o => (string)o.GetProperty("name").Value).OrderBy(s => s).ToArray();
		}

		/// <summary>A polygon shapefile of squares of side 10: a (0,0) pop 5, b (20,0) pop 15, c (0,20) pop 25, d (40,40) pop 15.</summary>
		private string Squares()
		{
			string sShp = Path.Combine(m_sDir, "cuadros.shp");
			cGisFile oFile = new cGisFile();
			Assert.True(oFile.Create(sShp, eShapeFileType.Polygon, ms_oDef, null));
			// Each row is name, x, y, pop. The squares sit at (0,0), (20,0), (0,20) and (40,40)
			// with side 10, so a, b and c are 10 apart and d stands alone. Appending with false
			// queues the writes for Save.
			foreach (object[] p in new[] { new object[] { "a", 0, 0, 5 }, new object[] { "b", 20, 0, 15 }, new object[] { "c", 0, 20, 25 }, new object[] { "d", 40, 40, 15 } })
				oFile.AppendElement(Named(oFile.MakePolygon(Square((int)p[1], (int)p[2], 10)), (string)p[0], (int)p[3]), false);
			// Save writes the records and the .tl3x index. DeleteQuadTree then removes that index,
			// so a later Open with indexing must build its own, and an Open without indexing
			// leaves QuadTree null.
			Assert.True(oFile.Save());
			oFile.Close();
			cGisFile.DeleteQuadTree(sShp);
			return sShp;
		}

		/// <summary>The SeedFile parameter of a DXF target: an empty drawing.</summary>
		private Hashtable DxfSeed()
		{
			string sSeed = Path.Combine(m_sDir, "semilla.dxf");
			// The seed is a minimal drawing in DXF's group-code/value line pairs: a HEADER with
			// zero $EXTMIN/$EXTMAX and an empty ENTITIES section.
			File.WriteAllText(sSeed, "0\nSECTION\n2\nHEADER\n9\n$EXTMIN\n10\n0.0\n20\n0.0\n30\n0.0\n9\n$EXTMAX\n10\n0.0\n20\n0.0\n30\n0.0\n0\nENDSEC\n0\nSECTION\n2\nENTITIES\n0\nENDSEC\n0\nEOF\n");
			// This is passed as the parameter Hashtable to Create and SaveAs, which look the seed
			// up under the "SeedFile" key.
			return new Hashtable { { "SeedFile", sSeed } };
		}

		#endregion

		#region Memory sources

		[Fact]
		public void MemorySource_SaveFollowsEachElementState_AndRaisesTheElementEvents()
		{
			cElements oList = new cElements();
			// Wraps an in-memory cElements list with ms_oDef. The recordset is cast to
			// IMemRecordset to read records by index and count them.
			cGisFile oFile = new cGisFile(oList, false, ms_oDef, false);
			IMemRecordset oRecordset = (IMemRecordset)oFile.Recordset;
			foreach (string s in new[] { "a", "b", "c" })
				oFile.AppendElement(Named(oFile.MakePoint(new tPoint3D(s[0], 0, 0)), s, 1), true);
			Assert.Equal(3, oRecordset.GetRecordCount());
			Assert.False(oFile.NeedFlushing);

			List<string> oLog = new List<string>();
			// The handler sets e.Cancel to refuse the element named "no", so AppendElement returns
			// null for it.
			oFile.OnAddingElement += (o, i, n, e) => { oLog.Add("adding " + o.GetProperty("name").Value); e.Cancel = (string)o.GetProperty("name").Value == "no"; };
			oFile.OnAddedElement += (o, i, n) => oLog.Add("added " + i);
			oFile.OnUpdatedElement += (o, i, n) => oLog.Add("updated " + i);
			oFile.OnDeletedElement += (o, i, n) => oLog.Add("deleted " + i);
			oFile.OnSaving += (s, e) => oLog.Add("saving");
			oFile.OnSaved += (s, e) => oLog.Add("saved");

			Assert.Null(oFile.AppendElement(Named(oFile.MakePoint(new tPoint3D(9, 9, 0)), "no", 0), false));
			// These edits stay pending: update 0, delete 1, append at 3 and then replace it,
			// append at 4 and then delete it. None is flushed, so the recordset still holds 3
			// records.
			oFile.UpdateElement(0, Named(oFile.MakePoint(new tPoint3D(1, 1, 0)), "a2", 2), false);
			oFile.DeleteElement(1, false);
			oFile.AppendElement(Named(oFile.MakeLine(new tPoint3D(0, 0, 0), new tPoint3D(5, 5, 0)), "nueva", 3), false);
			oFile.AppendElement(Named(oFile.MakeText("rotulo", new tPoint3D(7, 7, 0), 2.5), "fugaz", 4), false);
			oFile.DeleteElement(4, false);
			oFile.UpdateElement(3, Named(oFile.MakePolygon(Square(0, 0, 4)), "nueva2", 5), false);
			Assert.True(oFile.NeedFlushing);
			Assert.Equal(3, oRecordset.GetRecordCount());
			oLog.Clear();

			Assert.True(oFile.Save());
			// Save replays the queue in index order. The update and delete of existing records
			// raise Updated and Deleted. Slot 3, never written, is appended as its latest version
			// nueva2 and raises Adding and then Added. The append and delete at 4 raise nothing.
			Assert.Equal(new[] { "saving", "updated 0", "deleted 1", "adding nueva2", "added 3", "saved" }, oLog);
			Assert.False(oFile.NeedFlushing);
			// "fugaz", created and deleted before the save, never reaches the recordset and leaves its slot.
			Assert.Equal(4, oFile.FeatureCursor.NumElements);
			// Deleted records stay in the recordset with the Deleted flag. The count is therefore
			// 4 (three originals plus nueva2), not 3.
			Assert.Equal(4, oRecordset.GetRecordCount());
			Assert.Equal("a2", oRecordset[0].GetProperty("name").Value);
			Assert.True(oRecordset[1].HasFlagState(eGeometryStates.Deleted));
			Assert.Equal(eGeometryTypes.Polygon, oRecordset[3].Type);
			Assert.Equal(5, oRecordset[3].GetProperty("pop").Value);

			// Flushed at once, without a save; an element created and replaced before it is written is appended.
			oFile.UpdateElement(2, Named(oFile.MakePoint(new tPoint3D(3, 3, 0)), "c2", 6), true);
			Assert.Equal("c2", oRecordset[2].GetProperty("name").Value);
			oFile.DeleteElement(2, true);
			Assert.True(oRecordset[2].HasFlagState(eGeometryStates.Deleted));
			oFile.AppendElement(Named(oFile.MakePoint(new tPoint3D(8, 8, 0)), "tarde", 7), false);
			// Index 4 now holds tarde, still unwritten. Updating it with a flush appends tarde2 as
			// record 4, bringing the count to 5.
			oFile.UpdateElement(4, Named(oFile.MakePoint(new tPoint3D(9, 9, 0)), "tarde2", 8), true);
			Assert.Equal(5, oRecordset.GetRecordCount());
			Assert.Equal("tarde2", oRecordset[4].GetProperty("name").Value);
			oFile.Close();
		}

		[Fact]
		public void CancelFlushing_DropsThePendingEdits_AndInvalidatesTheTree()
		{
			string sXyz = Path.Combine(m_sDir, "cancelar.xyz");
			// Each line holds an id, x, y and z separated by spaces.
			File.WriteAllLines(sXyz, new[] { "p1 0 0 1", "p2 10 10 2" });
			cGisFile oFile = new cGisFile();
			// The second argument false opens the source writable; the third, true, asks for a
			// spatial index.
			Assert.True(oFile.Open(sXyz, false, true));
			oFile.AppendElement(oFile.MakePoint(new tPoint3D(5, 5, 0)), false);
			Assert.True(oFile.NeedFlushing);
			oFile.CancelFlushing();
			Assert.False(oFile.NeedFlushing);
			Assert.True(oFile.FeatureCursor.QuadTree.Invalid);
			// Once the queue is cancelled, Save returns false because nothing is pending. The
			// source keeps its 2 records and no index file is written beside it.
			Assert.False(oFile.Save());
			Assert.Equal(2, oFile.Recordset.GetRecordCount());
			Assert.False(File.Exists(sXyz + ".tl3x"));
			oFile.Close();
		}

		[Fact]
		public void MemorySource_BuildersAndRecordsets()
		{
			cGisFile oFile = new cGisFile(new cElements(), false, ms_oDef, false);
			// MakeRecordset builds a recordset owned by this file, which AppendElements accepts.
			// It holds a circle, a cell (symbol arbol at (5,0), rotation 30, scales 2 and 3) and a
			// three-point line.
			IMemRecordset oOwned = oFile.MakeRecordset(new cElements(new ArrayList {
				Named(oFile.MakeCircle(new tPoint3D(0, 0, 0), 2), "circulo", 1),
				Named(oFile.MakeCell("arbol", new tPoint3D(5, 0, 0), 30, 2, 3), "celda", 2),
				Named(oFile.MakeLine(Pts(0, 0, 10, 10, 20, 0)), "linea", 3) }));
			Assert.True(oFile.AppendElements(oOwned, false));
			Assert.Equal(3, oFile.FeatureCursor.NumElements);

			// A recordset that no file owns only gets its elements flagged.
			IMemRecordset oFree = new IMemRecordset(new cElements(oFile.MakePoint(new tPoint3D(1, 1, 0))), false, ms_oDef);
			Assert.False(oFile.AppendElements(oFree, false));
			Assert.Equal(3, oFile.FeatureCursor.NumElements);
			// The free recordset's element is only marked updated and flushable; the file's
			// element count stays at 3.
			Assert.True(oFree[0].HasFlagState(eGeometryStates.GEOMSTATE_UPDATED | eGeometryStates.GEOMSTATE_FLUSHABLE));

			Assert.True(oFile.Save());
			cElement oCell = oFile.FeatureCursor[1];
			// After Save, the cell reads back as an element with the Symbol flag. Its symbol name
			// and transform are stored as the symbol, xscale, yscale and rotation properties.
			Assert.True(oCell.HasFlagState(eGeometryStates.Symbol));
			Assert.Equal("arbol", oCell.GetProperty("symbol").Value);
			Assert.Equal(new[] { 2.0, 3, 30 }, new[] { "xscale", "yscale", "rotation" }.Select(s => (double)oCell.GetProperty(s).Value));
			Assert.Equal(3, oFile.ToMemRecordset().GetRecordCount());
			// Passing the line's idFeature limits the copy to elements of that feature, which here
			// is only linea.
			IMemRecordset oLines = oFile.ToMemRecordset(oFile.FeatureCursor[2].idFeature);
			Assert.Equal(new[] { "linea" }, Names(Enumerable.Range(0, oLines.GetRecordCount()).Select(i => oLines[i])));
			oFile.Close();
		}

		#endregion

		#region SaveAs

		[Fact]
		public void SaveAs_ShapefileToDxf_CopiesTheElementsNotDeleted_WithTheirProperties()
		{
			string sShp = Path.Combine(m_sDir, "lineas.shp"), sDxf = Path.Combine(m_sDir, "lineas.dxf");
			cFieldsDef oDef = new cFieldsDef(new cFieldDef("layer", ePropertyTypes.String, 20), new cFieldDef("color", ePropertyTypes.Integer, 9));
			cGisFile oFile = new cGisFile();
			Assert.True(oFile.Create(sShp, eShapeFileType.PolyLine, oDef, null));
			for (int i = 0; i < 3; i++)
			{
				cElement oLine = oFile.MakeLine(Pts(i, 0, i + 10, 5, i + 20, 0));
				oLine.SetProperty("layer", "capa" + i);
				oLine.SetProperty("color", i + 1);
				oFile.AppendElement(oLine, false);
			}
			oFile.Save();
			// The delete of index 1 (capa1) is left pending, yet SaveAs does not copy that
			// element.
			oFile.DeleteElement(1, false);
			List<int> oSaved = new List<int>();
			// The callback gets each element's index in the target, so the two survivors report 0
			// and 1. With the last argument true, the index is written beside the DXF as .tl3x.
			oFile.SaveAs(sDxf, DxfSeed(), true, (o, i, n) => oSaved.Add(i));
			oFile.Close();
			Assert.Equal(new[] { 0, 1 }, oSaved);
			Assert.True(File.Exists(sDxf + ".tl3x"));

			oFile = new cGisFile();
			Assert.True(oFile.Open(sDxf, true, true));
			// The saved index loads as it is, so it is not Modified.
			Assert.False(oFile.FeatureCursor.QuadTree.Modified);
			cElements oRead = oFile.ToElements();
			Assert.Equal(2, oRead.Count);
			for (int i = 0; i < 2; i++)
			{
				Assert.Equal(eGeometryTypes.Polyline, oRead[i].Type);
				// Target 0 is source 0 and target 1 is source 2, so coordinates shift by 2 i.
				// Element 1 runs (2,0), (12,5), (22,0) with layer capa2 and color 3.
				Assert.Equal(new[] { 2.0 * i, 0, 2 * i + 10, 5, 2 * i + 20, 0 }, oRead[i].Geometry.pPoints.Take(3).SelectMany(p => new[] { p.x, p.y }));
				Assert.Equal("capa" + 2 * i, oRead[i].GetProperty("layer").Value);
				Assert.Equal(2 * i + 1, oRead[i].GetProperty("color").Value);
			}
			// An element whose extent was asked for before its read still takes its definition.
			cElement oUnread = new cElement();
			oUnread.GetExtent();
			// LoadElement fills the element from record 1, and its extent is recomputed from the
			// new points: x 2 to 22, y 0 to 5.
			Assert.True(oFile.LoadElement(oUnread, 1, true));
			Assert.Equal(new[] { 2.0, 0, 22, 5 }, new[] { oUnread.pExtent.xLow, oUnread.pExtent.yLow, oUnread.pExtent.xHigh, oUnread.pExtent.yHigh });
			oFile.Close();
		}

		[Fact]
		public void SaveAs_DxfToShapefile_TakesTheDxfFields()
		{
			string sDxf = Path.Combine(m_sDir, "puntos.dxf"), sShp = Path.Combine(m_sDir, "puntos.shp");
			cGisFile oFile = new cGisFile();
			// Creates a DXF from the seed with no recordset to copy a schema from; the layer
			// property is still accepted.
			Assert.True(oFile.Create(sDxf, (IGisRecordset)null, DxfSeed()));
			for (int i = 0; i < 3; i++)
			{
				cElement oPoint = oFile.MakePoint(new tPoint3D(i * 10, i * 20, 0));
				oPoint.SetProperty("layer", "nivel" + i);
				oFile.AppendElement(oPoint, false);
			}
			oFile.Save();
			oFile.Close();

			Assert.True(oFile.Open(sDxf, true, false));
			// With no schema given, the shapefile takes the DXF's fields and, from the points, the
			// Point shape type.
			oFile.SaveAs(sShp, null, false);
			oFile.Close();
			Assert.True(oFile.Open(sShp, true, false));
			Assert.Equal(eShapeFileType.Point, oFile.Recordset.GetShapeType());
			cElements oRead = oFile.ToElements();
			Assert.Equal(new[] { "nivel0", "nivel1", "nivel2" }, oRead.Cast<cElement>().Select(o => o.GetProperty("layer").Value));
			// x values come first, then y, so the points are (0,0), (10,20) and (20,40).
			Assert.Equal(new[] { 0.0, 10, 20, 0, 20, 40 }, oRead.Cast<cElement>().Select(o => o.Geometry.pPoints[0].x).Concat(oRead.Cast<cElement>().Select(o => o.Geometry.pPoints[0].y)));
			oFile.Close();
		}

		[Fact]
		public void SaveAs_MemoryToKml_WritesTheElementsWithTheirFields()
		{
			string sKml = Path.Combine(m_sDir, "memoria.kml");
			cGisFile oFile = new cGisFile(new cElements(), false, new cFieldsDef(new cFieldDef("lugar", ePropertyTypes.String, 50)), false);
			cElement oPoint = oFile.MakePoint(new tPoint3D(-3.7, 40.4, 0));
			oPoint.SetProperty("lugar", "Madrid");
			oFile.AppendElement(oPoint, false);
			cElement oLine = oFile.MakeLine(Pts(-8.7, 42.2, -8.5, 42.9));
			oLine.SetProperty("lugar", "Camino");
			oFile.AppendElement(oLine, false);
			cElement oGone = oFile.MakePoint(new tPoint3D(0, 0, 0));
			oGone.SetProperty("lugar", "Borrado");
			oFile.AppendElement(oGone, false);
			// The third element is deleted before saving and must not reach the KML.
			oFile.DeleteElement(2, false);
			// The target's SRS comes with Create, so SaveAs can reproject into it.
			cGisFile oTarget = new cGisFile();
			// Creating from the memory recordset sets up the target's schema. KML's spatial
			// reference is EPSG 4326, longitude and latitude in degrees.
			Assert.True(oTarget.Create(sKml, oFile.Recordset, null));
			Assert.Equal(4326, oTarget.SRS);
			oTarget.Close();
			// SaveAs then writes into the existing target in its SRS. The points here are already
			// longitude, latitude values.
			oFile.SaveAs(sKml, null, false);
			oFile.Close();

			Assert.True(oFile.Open(sKml, true, false));
			Assert.Equal(4326, oFile.SRS);
			cElements oRead = oFile.ToElements();
			Assert.Equal(new[] { "Madrid", "Camino" }, oRead.Cast<cElement>().Select(o => o.GetProperty("lugar").Value));
			Assert.Equal(new[] { eGeometryTypes.Point, eGeometryTypes.Polyline }, oRead.Cast<cElement>().Select(o => o.Type).ToArray());
			// The values are checked to 6 decimals, so they come back unchanged after the write.
			Assert.Equal(-8.5, oRead[1].Geometry.pPoints[1].x, 6);
			Assert.Equal(42.9, oRead[1].Geometry.pPoints[1].y, 6);
			oFile.Close();
		}

		#endregion

		#region Searches

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void SpatialSearch_ByPointElementExtentAndEllipse_ThroughTheIndexOrTheScan(bool bIndexed)
		{
			cGisFile oFile = new cGisFile();
			// bIndexed decides whether Open builds a quadtree. Squares removed the saved index, so
			// without indexing QuadTree is null and searches scan the records; both paths must
			// give the same answers.
			Assert.True(oFile.Open(Squares(), true, bIndexed));
			Assert.Equal(bIndexed, oFile.FeatureCursor.QuadTree != null);
			eSearchingModes e = eSearchingModes.INTERSECTS;
			// The point (5,5) lies only inside a, which spans 0 to 10 on both axes.
			Assert.Equal(new[] { "a" }, Names(oFile.Search(new tPoint3D(5, 5, 0), e, "")));
			cElement oLine = oFile.MakeLine(new tPoint3D(5, 5, 0), new tPoint3D(25, 5, 0));
			// The line from (5,5) to (25,5) crosses a and b. The filter pop > 10 then drops a,
			// whose pop is 5.
			Assert.Equal(new[] { "a", "b" }, Names(oFile.Search(oLine, e, null)));
			Assert.Equal(new[] { "b" }, Names(oFile.Search(oLine, e, "pop > 10")));
			// The extent 5..25 on both axes touches a, b (20..30, 0..10) and c (0..10, 20..30),
			// but not d at 40..50. The filter pop >= 15 keeps b (15) and c (25).
			Assert.Equal(new[] { "a", "b", "c" }, Names(oFile.Search(new cExtent(5, 5, 25, 25, 0, 0), e, "")));
			Assert.Equal(new[] { "b", "c" }, Names(oFile.Search(new cExtent(5, 5, 25, 25, 0, 0), e, "pop >= 15")));
			Assert.Empty(oFile.Search(new cExtent(100, 100, 200, 200, 0, 0), e, ""));
			// A circle of radius 6 at (45,55) passes 5 above d's top edge at y 50, so it reaches d
			// only.
			Assert.Equal(new[] { "d" }, Names(oFile.Search(new cEllipse(new tPoint3D(45, 55, 0), 6), e, "")));

			// Circles and ellipses made by the file: the corners of a, b and c are 7.07 from (15, 15).
			Assert.Equal(new[] { "a", "b", "c" }, Names(oFile.Search(oFile.MakeCircle(new tPoint3D(15, 15, 0), 7.5), e, "")));
			// Radius 6 stops short of the corners at 7.07.
			Assert.Empty(oFile.Search(oFile.MakeCircle(new tPoint3D(15, 15, 0), 6), e, ""));
			// The ellipse at (15,5), with axes 6 and 2 at angle 0, spans x 9 to 21. It reaches a's
			// right edge at 10 and b's left edge at 20; the name filter keeps b.
			Assert.Equal(new[] { "a", "b" }, Names(oFile.Search(oFile.MakeEllipse(new tPoint3D(15, 5, 0), 0, 6, 2), e, "")));
			Assert.Equal(new[] { "b" }, Names(oFile.Search(oFile.MakeEllipse(new tPoint3D(15, 5, 0), 0, 6, 2), e, "name = 'b'")));
			// Turned 90 degrees, the ellipse spans x 13 to 17 and y -1 to 11, inside the gap
			// between a and b and below c.
			Assert.Empty(oFile.Search(oFile.MakeEllipse(new tPoint3D(15, 5, 0), 90, 6, 2), e, ""));
			oFile.Close();
		}

		[Fact]
		public void AttributeSearch_Validators_Expressions_AndDistinctValues()
		{
			cGisFile oFile = new cGisFile();
			Assert.True(oFile.Open(Squares(), true, false));
			// A filter alone tests every record; an empty filter returns all four.
			Assert.Equal(new[] { "b", "d" }, Names(oFile.Search("pop = 15")));
			Assert.Equal(4, oFile.Search("").Count);
			object oValidator = cGisFile.GetSQLValidator("pop > 10 AND name <> 'd'");
			// The validator is built once and ValidateSQL applies it to each element. a fails on
			// pop 5 and d fails on its name, leaving b and c.
			Assert.Equal(new[] { false, true, true, false }, oFile.ToElements().Cast<cElement>().Select(o => cGisFile.ValidateSQL(oValidator, o)));
			// A null validator gives false rather than passing everything.
			Assert.False(cGisFile.ValidateSQL(null, oFile.FeatureCursor[0]));

			cElement c = oFile.FeatureCursor[2];
			// Expressions read the element's fields. For c, upper of c joined with '-' and 25
			// gives C-25, pop * 2 gives 50, and pop / 2 gives 12.5, so division is not integer
			// division.
			Assert.Equal("C-25", cGisFile.ResolveExpr(cGisFile.GetExprValidator("upper(name) + '-' + pop"), c));
			Assert.Equal(50, cGisFile.ResolveExprAsInt32(cGisFile.GetExprValidator("pop * 2"), c));
			Assert.Equal(12.5, cGisFile.ResolveExprAsDouble("pop / 2", c));

			IGisRecordset oRecordset = oFile.Recordset;
			// Distinct values come back unordered, so they are sorted by length and then by text
			// to put 5 before 15 and 25.
			Assert.Equal(new[] { "5", "15", "25" }, oRecordset.GetDistinctFieldValues("pop").Cast<object>().Select(o => o.ToString()).OrderBy(s => s.Length).ThenBy(s => s));
			Assert.Equal(new[] { "b", "c", "d" }, oRecordset.GetDistinctFieldValues("name", "pop > 10", null).Cast<string>().OrderBy(s => s));
			Assert.Equal(new[] { "a|5", "b|15", "c|25", "d|15" }, oRecordset.GetDistinctFieldValues(new[] { "name", "pop" }).Cast<object[]>().Select(p => p[0] + "|" + p[1]).OrderBy(s => s));
			// The filter is accepted with or without a leading WHERE.
			Assert.Equal(new[] { "b|15", "c|25", "d|15" }, oRecordset.GetDistinctFieldValues(new[] { "name", "pop" }, "WHERE pop > 10", null).Cast<object[]>().Select(p => p[0] + "|" + p[1]).OrderBy(s => s));
			// The shape field gives the geometry type id. All four squares are polygons, so there
			// is a single value.
			Assert.Equal(new object[] { cElement.TypeToID(eGeometryTypes.Polygon) }, oRecordset.GetDistinctFieldValues("shape").ToArray());
			Assert.Equal(new[] { "A15", "A25", "A5" }, oRecordset.GetDistinctFieldValues("\u00a7('A' + pop)").Cast<string>().OrderBy(s => s));
			oFile.Close();
		}

		#endregion

		#region Spatial index

		[Fact]
		public void SpatialIndex_SavedWithTheSource_LoadedOnReopen_RenamedAndDeletedWithIt()
		{
			string sShp = Path.Combine(m_sDir, "indice.shp"), sNew = Path.Combine(m_sDir, "movido.shp");
			cGisFile oFile = new cGisFile();
			Assert.True(oFile.Create(sShp, eShapeFileType.Point, ms_oDef, null));
			for (int i = 0; i < 5; i++)
				oFile.AppendElement(Named(oFile.MakePoint(new tPoint3D(i, i, 0)), "p" + i, i), false);
			oFile.Save();
			oFile.Close();
			// Saving writes the index next to the shapefile as .tl3x.
			Assert.True(File.Exists(sShp + ".tl3x"));

			// RenameSource moves the shapefile with all its side files, the index included, so
			// nothing named indice remains.
			Assert.True(IGisRecordset.RenameSource(sShp, sNew));
			Assert.Empty(Directory.GetFiles(m_sDir, "indice.*"));
			Assert.True(oFile.Open(sNew, true, true));
			// The index travels with the data and is loaded unchanged rather than rebuilt.
			Assert.False(oFile.FeatureCursor.QuadTree.Modified);
			// The points sit at (i,i), so the extent 0.5..2.5 holds p1 and p2.
			Assert.Equal(new[] { "p1", "p2" }, Names(oFile.Search(new cExtent(0.5, 0.5, 2.5, 2.5, 0, 0), eSearchingModes.INTERSECTS, "")));
			oFile.Close();

			// DeleteSource removes the side files too, leaving the folder empty.
			Assert.True(cGisFile.DeleteSource(sNew));
			Assert.Empty(Directory.GetFiles(m_sDir));
		}

		[Fact]
		public void SpatialIndex_RebuiltOverLoadedElements_KeepsTheirFeatureIds()
		{
			cGisFile oFile = new cGisFile();
			Assert.True(oFile.Open(Squares(), true, false));
			// 9999 asks for more elements than exist, so all four load into the cursor. Both calls
			// return four, so building the tree over elements already loaded keeps their feature
			// ids and the cursor still holds exactly four.
			Assert.Equal(4, oFile.ToElements(9999, false).Count);
			Assert.True(oFile.LoadQuadTree(false));
			Assert.Equal(4, oFile.ToElements(9999, false).Count);
			oFile.Close();
		}

		#endregion

		#region Transforms and terrain

		/// <summary>A display transform: the coordinates less an origin that the test moves.</summary>
		private class cOrigin
		{
			/// <summary>
			/// Org is read at each call, so changing it changes every later Apply and Reset.
			/// </summary>
			public tPoint3D Org = new tPoint3D(450000, 4500000, 0);
			/// <summary>
			/// Apply takes source coordinates to display ones by removing Org, and Reset takes them
			/// back.
			/// </summary>
			public IGorgObject Apply(IGorgObject o) { o.ApplyGorgTransform(0, 0, Org); return o; }
			public IGorgObject Reset(IGorgObject o) { o.ResetGorgTransform(0, 0, Org); return o; }
		}

		private static string[] Ids(cElements oElements)
		{
			// Works like Names but on the id field, which here holds each XYZ line's first column.
			return oElements.Cast<cElement>().Select(o => (string)o.GetProperty("id").Value).OrderBy(s => s).ToArray();
		}

		[Fact]
		public void Transforms_ShowTheSourceInDisplayCoordinates_WriteItBack_AndTranslate()
		{
			string sXyz = Path.Combine(m_sDir, "utm.xyz");
			File.WriteAllLines(sXyz, new[] { "p1 450010 4500010 1", "p2 450030 4500020 2" });
			cOrigin o = new cOrigin();
			// The file is given the transform pair at construction. It applies them to what it
			// reads and reverses them for what it writes.
			cGisFile oFile = new cGisFile(o.Apply, o.Reset);
			Assert.True(oFile.Open(sXyz, false, true));
			// 450010 - 450000 = 10 and 4500020 - 4500000 = 20, giving bounds of 10..30 by 10..20.
			Assert.Equal(new[] { 10.0, 10, 30, 20 }, new[] { oFile.pBounds.xLow, oFile.pBounds.yLow, oFile.pBounds.xHigh, oFile.pBounds.yHigh });
			cElements oFound = oFile.Search(new cExtent(5, 5, 15, 15, 0, 0), eSearchingModes.INTERSECTS, "");
			Assert.Equal(new[] { "p1" }, Ids(oFound));
			Assert.Equal(10, oFound[0].Geometry.pPoints[0].x);

			// A new element in display coordinates is written in the source's, and stays in display ones.
			cElement oNew = oFile.MakePoint(new tPoint3D(20, 40, 3));
			oNew.SetProperty("id", "p3");
			oFile.AppendElement(oNew, true);
			// After the write the element is still in display coordinates, with y 40, while the
			// file holds 4500040.
			Assert.Equal(40, oNew.Geometry.pPoints[0].y);
			Assert.False(oFile.AssignTransformers(o.Apply, o.Reset));

			// The origin moves 100 east: Translate moves the bounds and the index the same way.
			o.Org = new tPoint3D(450100, 4500000, 0);
			// Translate(-100, 0) shifts the bounds and the index by the origin's move. p1 goes
			// from 10 to -90, p3 from 20 to -80 and p2 from 30 to -70.
			oFile.Translate(-100, 0);
			// Releasing the loaded elements makes the next search load them afresh.
			oFile.FeatureCursor.ReleaseElements();
			Assert.Equal(-90, oFile.pBounds.xLow);
			// x -95..-75 and y 5..45 hold p1 (-90,10) and p3 (-80,40), but not p2 (-70,20).
			Assert.Equal(new[] { "p1", "p3" }, Ids(oFile.Search(new cExtent(-95, 5, -75, 45, 0, 0), eSearchingModes.INTERSECTS, "")));
			oFile.Save();
			oFile.Close();
			// p3 is written in source coordinates, 450020 and 4500040, with three decimals.
			Assert.Contains(File.ReadAllLines(sXyz), s => s.Trim() == "p3 450020.000 4500040.000 3.000");

			// Another file takes these transforms over; the saved index (in source coordinates) is loaded and moved.
			cGisFile oOther = new cGisFile();
			// The other file takes over oFile's transforms, whose origin is now 450100.
			Assert.True(oOther.AssignTransformers(oFile));
			Assert.True(oOther.State.HasFlag(eGeometryStates.GEOMSTATE_TRAFOS));
			Assert.True(oOther.Open(sXyz, true, true));
			Assert.False(oOther.FeatureCursor.QuadTree.Modified);
			// Under origin 450100, p2 is at (-70,20) and p3 at (-80,40), inside x -85..-65 and y
			// 15..45. p1 at -90 falls outside.
			Assert.Equal(new[] { "p2", "p3" }, Ids(oOther.Search(new cExtent(-85, 15, -65, 45, 0, 0), eSearchingModes.INTERSECTS, "")));
			oOther.Close();
		}

		[Fact]
		public void SearchMdtZ_GivesTheHeightsOfALine_AndFailsWhenAPointIsOffTheTerrain()
		{
			string sMdt = Path.Combine(m_sDir, "terreno.mdt");
			cGisFile oFile = new cGisFile();
			// The MDT is created from an empty memory recordset with no schema, and its elements
			// are triangles.
			Assert.True(oFile.Create(sMdt, new IMemRecordset(new cElements(), false, null), null));
			// Two triangles cover the square 0..10. Below the diagonal z = 100 + x + y; above it z
			// = 100 - x + 3y.
			foreach (double[] t in new[] { new double[] { 0, 0, 100, 10, 10, 120, 10, 0, 110 }, new double[] { 0, 0, 100, 0, 10, 130, 10, 10, 120 } })
				oFile.AppendElement(oFile.MakePolygon(new[] { new tPoint3D(t[0], t[1], t[2]), new tPoint3D(t[3], t[4], t[5]), new tPoint3D(t[6], t[7], t[8]), new tPoint3D(t[0], t[1], t[2]) }), false);
			oFile.Save();

			double[] z;
			Assert.True(oFile.SearchMdtZ(oFile.MakeLine(Pts(7.5, 2.5, 2.5, 7.5)), out z));
			// (7.5, 2.5) lies in the first triangle, 100 + 7.5 + 2.5 = 110. (2.5, 7.5) lies in the
			// second, 100 - 2.5 + 22.5 = 120.
			Assert.Equal(new[] { 110.0, 120 }, z.Select(d => Math.Round(d, 6)));
			// The first point lies off the terrain: the heights of the others are still given.
			Assert.False(oFile.SearchMdtZ(oFile.MakeLine(Pts(20, 5, 7.5, 2.5, 2.5, 7.5)), out z));
			// An off-terrain point gets 0 as its height and makes the call return false.
			Assert.Equal(new[] { 0.0, 110, 120 }, z.Select(d => Math.Round(d, 6)));

			// The line given in other coordinates: fnApplyTransform brings it to the terrain's, leaving the line as it was.
			cElement oLine = oFile.MakeLine(Pts(107.5, 102.5, 120, 105));
			cExtent oExtent = oLine.GetExtent().Clone();
			cOrigin o = new cOrigin { Org = new tPoint3D(100, 100, 0) };
			// Org (100,100) takes the points to (7.5, 2.5), height 110, and to (20, 5), which is
			// off the terrain, so the result is false.
			Assert.False(oFile.SearchMdtZ(oLine, o.Apply, out z));
			Assert.Equal(110, z[0], 6);
			Assert.Equal(new[] { oExtent.xLow, oExtent.yLow, oExtent.xHigh }, new[] { oLine.GetExtent().xLow, oLine.GetExtent().yLow, oLine.GetExtent().xHigh });
			oFile.Close();
		}

		/// <summary>The 8 triangles of a 20 x 20 terrain at heights z = 600 + 0.3 x + 0.4 y, each a closed ring.</summary>
		private static tPoint3D[][] Terrain()
		{
			// The terrain is a plane, so the height at any point is known exactly: at (12, 18) it
			// is 600 + 3.6 + 7.2 = 610.8.
			Func<double, double, tPoint3D> p = (x, y) => new tPoint3D(x, y, 600 + 0.3 * x + 0.4 * y);
			List<tPoint3D[]> oTriangles = new List<tPoint3D[]>();
			for (int x = 0; x < 20; x += 10)
				for (int y = 0; y < 20; y += 10)
				{
					// Each 10 x 10 cell splits along its diagonal into two triangles of area 50.
					// Four cells give 8 triangles and a total area of 400.
					oTriangles.Add(new[] { p(x, y), p(x + 10, y), p(x + 10, y + 10), p(x, y) });
					oTriangles.Add(new[] { p(x, y), p(x + 10, y + 10), p(x, y + 10), p(x, y) });
				}
			return oTriangles.ToArray();
		}

		/// <summary>The source reopened: its element count, total area and height at (12, 18).</summary>
		private static string Reopened(string sPath)
		{
			cGisFile oFile = new cGisFile();
			Assert.True(oFile.Open(sPath, true, false));
			cFeatureCursor fc = oFile.FeatureCursor;
			double z;
			oFile.SearchMdtZ(12, 18, out z);
			// Abs keeps the total independent of the sign GetArea gives a ring. The string reads
			// like "8 400 610.8".
			string s = fc.NumElements + " " + Enumerable.Range(0, fc.NumElements).Sum(i => Math.Abs(fc.GetElement(i, true).GetArea())) + " " + Math.Round(z, 3);
			oFile.Close();
			return s;
		}

		[Fact]
		public void Mdt_AnAppendTheWriterRefuses_LeavesTheFileAsItWas()
		{
			string sMdt = Path.Combine(m_sDir, "terreno.mdt");
			cGisFile oFile = new cGisFile();
			Assert.True(oFile.Create(sMdt, new IMemRecordset(new cElements(), false, null), null));
			foreach (tPoint3D[] t in Terrain())
				oFile.AppendElement(oFile.MakePolygon(t), false);
			// The first triangle's three points plus (0,10) before closing make a four-sided ring,
			// which the MDT writer refuses.
			tPoint3D[] pSquare = Terrain()[0].Take(3).Concat(new[] { new tPoint3D(0, 10, 604), new tPoint3D(0, 0, 600) }).ToArray();
			// The refused append throws during its immediate flush and leaves the element count at
			// 8.
			Assert.Throws<Exception>(() => oFile.AppendElement(oFile.MakePolygon(pSquare), true));
			Assert.Equal(8, oFile.FeatureCursor.NumElements);
			Assert.True(oFile.Save());
			oFile.Close();
			// The saved file holds just the 8 triangles, with a total area of 400 and a height of
			// 610.8 at (12,18).
			Assert.Equal("8 400 610.8", Reopened(sMdt));
		}

		[Fact]
		public void DigiAndMdt_ElementsOfSeveralParts_ReadBackEveryPart()
		{
			// DIGI writes one record a part: the terrain's last two triangles as one element, and a square with a hole.
			string sMdt = Path.Combine(m_sDir, "terreno.mdt"), sBin = Path.Combine(m_sDir, "parcela.bin");
			cGisFile oFile = new cGisFile();
			Assert.True(oFile.Create(sMdt, new IMemRecordset(new cElements(), false, null), null));
			tPoint3D[][] pTerrain = Terrain();
			for (int i = 0; i < 6; i++)
				oFile.AppendElement(oFile.MakePolygon(pTerrain[i]), false);
			cElement oTwo = oFile.MakePolygon(pTerrain[6]);
			// The second ring is added as a second part of the same element.
			oTwo.Geometry.Add(pTerrain[7], true);
			oFile.AppendElement(oTwo, false);
			Assert.True(oFile.Save());
			oFile.Close();
			// The two-part element was saved as two triangles, so reopening counts 8 again.
			Assert.Equal("8 400 610.8", Reopened(sMdt));

			Assert.True(oFile.Create(sBin, new IMemRecordset(new cElements(), false, null), null));
			cElement oHoled = oFile.MakePolygon(Square(0, 0, 10));
			// A 2 x 2 hole inside the 10 x 10 square.
			oHoled.Geometry.Add(Pts(4, 4, 6, 4, 6, 6, 4, 6, 4, 4), true);
			oFile.AppendElement(oHoled, false);
			Assert.True(oFile.Save());
			oFile.Close();
			// Each part comes back as its own element: two of them, with absolute areas 100 and 4
			// totalling 104.
			Assert.StartsWith("2 104 ", Reopened(sBin));
		}

		#endregion

		#region Plug-in sources

		/// <summary>
		/// This source is compiled at run time into a provider assembly. The provider gets the
		/// feature name and the Count argument from the connection string. The recordset builds its
		/// points on Open and answers spatial queries itself by extent overlap.
		/// </summary>
		private const string ms_sProvider = @"
using System.Collections;
using LORVETEC.Graphics.GeomEngine;

public class cRiosProvider : IGisRecordsetProvider
{
	public IGisRecordset CreateRecordset(string sFeatureName, Hashtable oArgs) { return new cRios(sFeatureName, int.Parse((string)oArgs[""Count""])); }
	public bool SupportsFeature(string sFeatureName) { return true; }
}

/// Points (10 i, 0) named after the feature, pop i; spatial queries are answered here, by extent.
public class cRios : IMemRecordset
{
	private string m_sFeature;
	private int m_iCount;
	public cRios(string sFeature, int iCount) { m_sFeature = sFeature; m_iCount = iCount; }

	public override bool Open(string sSourceName, bool bReadOnly)
	{
		cElements oElements = new cElements();
		for (int i = 0; i < m_iCount; i++)
		{
			cElement o = new cElement();
			o.Type = eGeometryTypes.Point;
			o.Geometry.Add(new tPoint3D[] { new tPoint3D(10 * i, 0, 0) }, true);
			o.SetProperty(""name"", m_sFeature + i);
			o.SetProperty(""pop"", i);
			oElements.Add(o);
		}
		return Open(oElements, bReadOnly);
	}

	public override bool CanResolveSpatialSQLs() { return true; }

	public override cElements ResolveSpatialSQL(cFeatureCursor oCursor, cExtent oExtent, System.Data.DataTable oLkTableDef)
	{
		cElements oFound = new cElements();
		for (int i = 0; i < GetRecordCount(); i++)
			if (oExtent.Overlaps2D(this[i].GetExtent()))
				oFound.Add(oCursor.GetElement(i, true));
		return oFound;
	}
}";

		[Fact]
		public void PluginSource_TheProviderAssemblyGivesTheRecordset_AndAnswersSpatialSearches()
		{
			string sDll = Path.Combine(m_sDir, "rios.dll");
			// References the framework assemblies the source needs plus the assembly holding
			// cGisFile. The output goes to rios.dll in the test folder.
			CompilerParameters oParameters = new CompilerParameters(new[] { "System.dll", "System.Data.dll", "System.Xml.dll", typeof(cGisFile).Assembly.Location }, sDll);
			CompilerResults oResults = new CSharpCodeProvider().CompileAssemblyFromSource(oParameters, ms_sProvider);
			Assert.Empty(oResults.Errors);

			cGisFile oFile = new cGisFile();
			// The key=value list names the provider assembly. FeatureName and Count are handed to
			// it, Count as a string that CreateRecordset parses.
			Assert.True(oFile.Open("GisProvider=" + sDll + ";FeatureName=rio;Count=4", true, true));
			Assert.Equal(4, oFile.FeatureCursor.NumElements);
			// The recordset answers spatial searches itself, so no quadtree is built even though
			// the Open asked for one.
			Assert.Null(oFile.FeatureCursor.QuadTree);
			// The points are at x 0, 10, 20 and 30. The extent 5..25 holds rio1 and rio2, and pop
			// > 1 then drops rio1.
			Assert.Equal(new[] { "rio1", "rio2" }, Names(oFile.Search(new cExtent(5, -1, 25, 1, 0, 0), eSearchingModes.INTERSECTS, "")));
			Assert.Equal(new[] { "rio2" }, Names(oFile.Search(new cExtent(5, -1, 25, 1, 0, 0), eSearchingModes.INTERSECTS, "pop > 1")));
			Assert.Equal(new[] { "rio3" }, Names(oFile.Search(new tPoint3D(30, 0, 0), eSearchingModes.INTERSECTS, "")));
			// The circle at (5,1) with radius 5.2 passes within 5.10 of (0,0) and (10,0), so it
			// takes rio0 and rio1.
			Assert.Equal(new[] { "rio0", "rio1" }, Names(oFile.Search(oFile.MakeCircle(new tPoint3D(5, 1, 0), 5.2), eSearchingModes.INTERSECTS, "")));
			oFile.Close();
		}

		#endregion

		#region Error paths and database writes

		[Fact]
		public void ErrorPaths_UnknownFormat_MissingFile_AndEditsOfAReadOnlySource()
		{
			cGisFile oFile = new cGisFile();
			string sUnknown = Path.Combine(m_sDir, "datos.abc"), sMissing = Path.Combine(m_sDir, "falta.shp");
			// The exact exception text is asserted, so changing the message breaks this test.
			Assert.Equal("IO de formato CAD/GIS para " + sUnknown + " no implementado todavía", Assert.Throws<Exception>(() => oFile.Open(sUnknown, true, false)).Message);
			// Only the start of the message is checked, since it carries the path.
			Assert.StartsWith("No ha sido posible abrir el shapefile (" + sMissing + ")", Assert.Throws<Exception>(() => oFile.Open(sMissing, true, false)).Message);
			// Neither failed Open leaves the file open.
			Assert.False(oFile.IsOpen());

			// A read-only source takes edits in memory only: nothing is flushed or written.
			string sShp = Squares();
			byte[] pBefore = File.ReadAllBytes(sShp);
			Assert.True(oFile.Open(sShp, true, false));
			oFile.AppendElement(oFile.MakePolygon(Square(60, 60, 1)), false);
			oFile.DeleteElement(0, false);
			// On a read-only source, edits stay in memory. Nothing is queued, Save returns false,
			// an immediate flush writes nothing, and the bytes on disk are unchanged.
			Assert.False(oFile.NeedFlushing);
			Assert.False(oFile.Save());
			oFile.AppendElement(oFile.MakePolygon(Square(70, 70, 1)), true);
			oFile.Close();
			Assert.Equal(pBefore, File.ReadAllBytes(sShp));
		}

		[Fact]
		public void UpdateDbProperties_InsertsOnlyTheColumnsItGivesValuesFor()
		{
			// The SQLite provider is loaded by assembly-qualified name. throwOnError true makes a
			// missing assembly fail the test at once.
			Type tConnection = Type.GetType("Mono.Data.Sqlite.SqliteConnection, Mono.Data.Sqlite, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756", true);
			using (IDbConnection oConnection = (IDbConnection)Activator.CreateInstance(tConnection, "Data Source=" + Path.Combine(m_sDir, "tabla.db")))
			{
				oConnection.Open();
				using (IDbCommand oCommand = oConnection.CreateCommand())
				{
					oCommand.CommandText = "CREATE TABLE parcelas (id INTEGER, name VARCHAR(20), area DOUBLE)";
					oCommand.ExecuteNonQuery();
				}
				// "shape" (a system field) and "activo" (no column type here) carry values that are not written.
				cProperty[] pProperties = { new cProperty("shape", ePropertyTypes.System, eGeometryTypes.Polygon), new cProperty("id", ePropertyTypes.Integer, 7),
					new cProperty("name", ePropertyTypes.String, "O'Brien"), new cProperty("activo", ePropertyTypes.Boolean, true), new cProperty("area", ePropertyTypes.Double, 2.5) };
				string sError;
				// With insert true, a row is added holding only id, name and area. The name
				// contains a single quote, so the value must survive quoting into the statement.
				Assert.True(IGisRecordset.UpdateDbProperties(pProperties, null, oConnection, true, "parcelas", "id", null, out sError), sError);
				pProperties[2].Value = "Lugo";
				// With insert false, the row whose key field id matches 7 is updated, and the new
				// name replaces the old one.
				Assert.True(IGisRecordset.UpdateDbProperties(pProperties, null, oConnection, false, "parcelas", "id", null, out sError), sError);
				using (IDbCommand oCommand = oConnection.CreateCommand())
				{
					oCommand.CommandText = "SELECT id || '|' || name || '|' || area FROM parcelas";
					// A single row with the updated name shows the second call updated the row
					// rather than inserting another.
					Assert.Equal("7|Lugo|2.5", oCommand.ExecuteScalar());
				}
			}
		}

		#endregion
	}
}
