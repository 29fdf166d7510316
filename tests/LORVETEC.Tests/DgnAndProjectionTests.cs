/*
 * Tests that write design files through cGisFile, close and reopen them, and check that geometry,
 * feature ids, mslinks, levels, texts, symbols and colors survive, then update and delete elements
 * and read the files again, for both DGN V7 and DGN V8. Each test instance works in its own
 * temporary folder, created by the constructor and removed with everything in it by Dispose. The
 * helpers build elements with feature 40000 + mslink and level 3, find read elements by mslink,
 * and compare points with the per-coordinate tolerance of CmpDp3dTol. Further tests check
 * SystemConverter projections, a shapefile saved as KML into another SRS, and the ustation run on
 * Close.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using LORVETEC.Data;
using LORVETEC.Graphics.GeomEngine;
using Xunit;
using static LORVETEC.Tests.TestPoints;

namespace LORVETEC.Tests
{
	/// <summary>
	/// DGN V7 (cDgnFileIO over the EvneZo stand-in), DGN V8 (cDgnV8FileIO over the TcMgrInteropHelper
	/// stand-in), the ustation stand-in run on Close, and SystemConverter over PROJ.
	/// </summary>
	public class DgnAndProjectionTests : IDisposable
	{
		/// <summary>
		/// A GUID in the folder name keeps each test instance's files apart; xUnit builds a new
		/// instance for every test, so each test gets a fresh folder.
		/// </summary>
		private readonly string m_sFolder = Path.Combine(Path.GetTempPath(), "dgn_" + Guid.NewGuid().ToString("N"));

		public DgnAndProjectionTests() { Directory.CreateDirectory(m_sFolder); }

		/// <summary>
		/// Recursive delete, so every file a test wrote into the folder goes with it.
		/// </summary>
		public void Dispose() { Directory.Delete(m_sFolder, true); }

		#region Helpers

		private string PathOf(string sName) { return Path.Combine(m_sFolder, sName); }

		/// <summary>An element with its feature, mslink and level, the parts given, and other properties as name/value pairs.</summary>
		private static cElement Elem(eGeometryTypes eType, eGeometryStates eState, int iMslink, tPoint3D[][] pParts, params object[] pProps)
		{
			cElement o = new cElement();
			o.Type = eType;
			o.State = eState;
			// A single part of a point or line goes straight into pPoints and NumPoints; polygons,
			// even with one ring, and multipart elements go through Geometry.Add so each ring or
			// part is kept as its own part.
			if (pParts.Length == 1 && eType != eGeometryTypes.Polygon)
			{
				o.Geometry.pPoints = pParts[0];
				o.Geometry.NumPoints = pParts[0].Length;
			}
			else
				foreach (tPoint3D[] p in pParts)
					o.Geometry.Add(p, true);
			// Starts from an empty property list so the element carries only the properties set
			// below.
			o.pProperties = new cProperty[0];
			// The feature id is derived from the mslink: mslink 6 gives 40006, which the
			// round-trip tests expect back as idFeature.
			o.SetProperty("feature", 40000 + iMslink);
			o.SetProperty("mslink", iMslink);
			o.SetProperty("level", 3);
			// pProps holds name/value pairs: the name at each even index and its value at the next
			// one.
			for (int i = 0; i < pProps.Length; i += 2)
				o.SetProperty((string)pProps[i], pProps[i + 1]);
			return o;
		}

		/// <summary>Creates the file through cGisFile; the spatial index is another job, so none is kept.</summary>
		private static cGisFile Create(string sPath, IGisRecordset oSeed, Hashtable oParameters)
		{
			cGisFile oFile = new cGisFile();
			Assert.True(oFile.Create(sPath, oSeed, oParameters));
			// Dropping TempTree right after Create means no spatial index is kept while the test
			// appends elements.
			oFile.FeatureCursor.TempTree = null;
			return oFile;
		}

		private static cGisFile Open(string sPath)
		{
			cGisFile oFile = new cGisFile();
			Assert.True(oFile.Open(sPath, false, false));
			return oFile;
		}

		private static cElement ByMslink(cElements oElements, int iMslink)
		{
			// Single fails the test unless exactly one element has that mslink, so a lost or
			// duplicated element shows up here; Convert.ToInt32 accepts whatever numeric type the
			// reader gives the value.
			return oElements.Cast<cElement>().Single(o => Convert.ToInt32(o.GetProperty("mslink").Value) == iMslink);
		}

		/// <summary>
		/// The element's id is what DeleteElement takes as its index.
		/// </summary>
		private static int IndexOf(cElements oElements, int iMslink) { return ByMslink(oElements, iMslink).id; }

		private static void AssertPoints(tPoint3D[] pExpected, cElement oRead)
		{
			// The point count is checked first, so the loop below never reads past the read
			// geometry; each point must then match within 1e-6 per coordinate.
			Assert.Equal(pExpected.Length, oRead.Geometry.NumPoints);
			for (int i = 0; i < pExpected.Length; i++)
				Assert.True(pExpected[i].CmpDp3dTol(oRead.Geometry.pPoints[i]), "punto " + i);
		}

		/// <summary>The reserved links (tagSet 0x0F81) in attribute words, as (tagProp, value) pairs.</summary>
		private static int[][] Links(int[] w)
		{
			// Walks the attribute words four at a time; a word with bit 0x1000 set whose word two
			// places on is 0x0F81 starts a reserved link, and i + 5 < w.Length makes sure all six
			// words read exist.
			var pLinks = new System.Collections.Generic.List<int[]>();
			for (int i = 0; i + 5 < w.Length; i += 4)
				if ((w[i] & 0x1000) != 0 && w[i + 2] == 0x0F81)
				{
					// tagProp is the low 16 bits of the fourth word and the value joins the low 16
					// bits of the fifth with the sixth shifted up 16: 140000 is 0x222E0, so the
					// fifth word holds 0x22E0 and the sixth holds 2.
					pLinks.Add(new[] { w[i + 3] & 0xFFFF, (w[i + 4] & 0xFFFF) | (w[i + 5] << 16) });
					// Together with the loop step, a found link moves the scan eight words on.
					i += 4;
				}
			return pLinks.ToArray();
		}

		/// <summary>A new copy of the library's 2D seed design file.</summary>
		private string Template()
		{
			// A GUID file name gives each call its own copy, so one test can take several
			// independent templates.
			string sPath = PathOf(Guid.NewGuid().ToString("N") + ".dgn");
			Assert.True(ResourceHelper.SaveFile("DgnTemplate2D.dgn", sPath));
			return sPath;
		}

		private static void AssertExtent(double x0, double y0, double x1, double y1, cExtent o)
		{
			// Compares the four corners with Tolerance, so differences under 1e-6 pass.
			Assert.Equal(new[] { x0, y0, x1, y1 }, new[] { o.xLow, o.yLow, o.xHigh, o.yHigh }, new Tolerance());
		}

		private class Tolerance : System.Collections.Generic.IEqualityComparer<double>
		{
			public bool Equals(double a, double b) { return Math.Abs(a - b) < 1e-6; }
			/// <summary>
			/// Every value shares one hash code, so only Equals decides; a tolerant equality cannot
			/// give equal hashes to close values otherwise.
			/// </summary>
			public int GetHashCode(double a) { return 0; }
		}

		private static tPoint3D[] Ring(double x, double y, double d, bool bClockwise)
		{
			// A closed square of side d with its corner at (x, y): the clockwise ring goes up
			// first, the other goes right first; the tests pair a clockwise outer ring with a
			// counterclockwise inner one for a polygon with a hole.
			return bClockwise ? Pts(0, x, y, x, y + d, x + d, y + d, x + d, y, x, y) : Pts(0, x, y, x + d, y, x + d, y + d, x, y + d, x, y);
		}

		#endregion

		#region DGN V7

		[Fact]
		public void DgnV7_ElementsOfEachKind_RoundTripThenUpdateAndDelete()
		{
			string sPath = PathOf("v7.dgn"), sSeed = PathOf("seed.dgn");
			Assert.True(ResourceHelper.SaveFile("DgnTemplate3D.dgn", sSeed));
			cGisFile oFile = Create(sPath, null, new Hashtable { { "SeedFile", sSeed } });
			Assert.IsType<cDgnFileIO>(oFile.Recordset);

			// A line of 150 vertices with y cycling through 0 to 6 (i % 7) and z = 5, so every
			// vertex and its z must be read back in order.
			tPoint3D[] pLong = Enumerable.Range(0, 150).Select(i => new tPoint3D(1000 + i, 2000 + (i % 7), 5)).ToArray();
			cElement oCircle = cEllipse.CreateCircle(new tPoint3D(500, 500, 0), 10, true), oArc = cEllipse.CreateArc(new tPoint3D(600, 600, 0), 20, 0, Math.PI / 2);
			// The circle and arc borrow the properties of throwaway elements so they carry the
			// feature, mslink and level of mslinks 8 and 9.
			oCircle.pProperties = Elem(eGeometryTypes.Polygon, 0, 8, new[] { Pts(0, 0, 0) }).pProperties;
			oArc.pProperties = Elem(eGeometryTypes.Line, 0, 9, new[] { Pts(0, 0, 0) }).pProperties;
			oArc.State = eGeometryStates.Curve;
			cElement[] pElements = {
				Elem(eGeometryTypes.Point, 0, 1, new[] { Pts(7, 10, 20) }),
				Elem(eGeometryTypes.Line, 0, 2, new[] { Pts(1, 0, 0, 10, 0, 10, 10) }),
				Elem(eGeometryTypes.Line, 0, 3, new[] { pLong }),
				Elem(eGeometryTypes.Polygon, 0, 4, new[] { Ring(100, 100, 50, true) }),
				Elem(eGeometryTypes.Polygon, 0, 5, new[] { Ring(200, 200, 50, true), Ring(210, 210, 10, false) }),
				Elem(eGeometryTypes.Point, eGeometryStates.Text, 6, new[] { Pts(0, 30, 40) }, "text", "Calle Mayor", "height", 2.5, "rotation", 30.0, "justification", 4, "color", 3),
				Elem(eGeometryTypes.Point, eGeometryStates.Symbol, 7, new[] { Pts(0, 50, 60) }, "symbol", "ARBOL"),
				oCircle, oArc };
			foreach (cElement o in pElements)
				oFile.AppendElement(o, true);
			oFile.Close();

			oFile = Open(sPath);
			Assert.IsType<cDgnFileIO>(oFile.Recordset);
			cElements oRead = oFile.ToElements();
			Assert.Equal(pElements.Length, oRead.Count);
			// Only mslinks 1 to 7 are compared point by point; the circle and arc are checked
			// below by radius and end points.
			for (int i = 1; i <= 7; i++)
			{
				cElement o = ByMslink(oRead, i);
				Assert.Equal(pElements[i - 1].Type, o.Type);
				Assert.Equal(40000 + i, o.idFeature);
				Assert.Equal(3, o.GetProperty("level").Value);
				Assert.True(pElements[i - 1].Geometry.AreEquals(o.Geometry), "elemento " + i);
			}
			Assert.Equal(eGeometryStates.Text, ByMslink(oRead, 6).State & eGeometryStates.Text);
			Assert.Equal("Calle Mayor", ByMslink(oRead, 6).GetProperty("text").Value);
			Assert.Equal(2.5, ByMslink(oRead, 6).GetProperty("height").Value);
			// Color index 3 was written for the text, and its rgbcolor on reading is the palette
			// entry 3, which is red.
			Assert.Equal(ClassHelper.ToRGB(255, 0, 0), ByMslink(oRead, 6).GetProperty("rgbcolor").Value);
			Assert.Equal(ClassHelper.ToRGB(255, 0, 0), oFile.Recordset.GetColorPalette()[3]);
			Assert.Equal("ARBOL", ByMslink(oRead, 7).GetProperty("symbol").Value);
			cElement oEllipse = ByMslink(oRead, 8), oReadArc = ByMslink(oRead, 9);
			Assert.True((oEllipse.State & eGeometryStates.Ellipse) != 0 && oEllipse.Type == eGeometryTypes.Polygon);
			// Every point of the circle read back lies within 0.001 of radius 10 around (500,
			// 500).
			Assert.All(oEllipse.Geometry.pPoints, p => Assert.InRange(Math.Sqrt((p.x - 500) * (p.x - 500) + (p.y - 500) * (p.y - 500)), 9.999, 10.001));
			Assert.True((oReadArc.State & eGeometryStates.Curve) != 0 && oReadArc.Type == eGeometryTypes.Line);
			// The arc of radius 20 around (600, 600) from angle 0 to pi/2 starts at (620, 600) and
			// ends at (600, 620).
			Assert.True(oReadArc.Geometry.pPoints[0].CmpDp3dTol(new tPoint3D(620, 600, 0)));
			Assert.True(oReadArc.Geometry.pPoints[oReadArc.Geometry.NumPoints - 1].CmpDp3dTol(new tPoint3D(600, 620, 0)));

			cElement oLine = ByMslink(oRead, 2);
			// Changes the third vertex and the level, rewrites the element in place and deletes
			// mslink 6, so the reopened file must have one element fewer.
			oLine.Geometry.pPoints[2] = new tPoint3D(20, 20, 1);
			oLine.GetProperty("level").Value = 9;
			oFile.UpdateElement(oLine.id, oLine, true);
			Assert.True(oFile.DeleteElement(IndexOf(oRead, 6), true));
			oFile.Close();

			oFile = Open(sPath);
			oRead = oFile.ToElements();
			Assert.Equal(pElements.Length - 1, oRead.Count);
			Assert.DoesNotContain(oRead.Cast<cElement>(), o => Convert.ToInt32(o.GetProperty("mslink").Value) == 6);
			Assert.Equal(9, ByMslink(oRead, 2).GetProperty("level").Value);
			AssertPoints(Pts(1, 0, 0, 10, 0, 20, 20), ByMslink(oRead, 2));
			oFile.Close();
		}

		[Fact]
		public void DgnV7_Seeds_ADesignKeepsItsFileAndGivesItsUnits_AnotherKindGivesTheTemplateOfItsDimension()
		{
			string sSeed = PathOf("seed.dgn");
			// The seed is itself a design created from the 2D template, whose precision is 1000.
			cGisFile oSeed = Create(sSeed, null, new Hashtable { { "SeedFile", Template() } });
			oSeed.AppendElement(Elem(eGeometryTypes.Line, 0, 1, new[] { Pts(0, 0, 0, 3, 4) }), true);
			Assert.Equal(1000, oSeed.Recordset.GetCoordinatesPrecision());

			// With Origin and Precision, the whole seed is copied and the units come from the parameters.
			cGisFile oCopy = Create(PathOf("copy.dgn"), oSeed.Recordset, new Hashtable { { "Origin", "100, 200, 0" }, { "Precision", 100 } });
			// Creating from the seed leaves the seed's file in place.
			Assert.True(File.Exists(sSeed));
			Assert.Equal(100, oCopy.Recordset.GetCoordinatesPrecision());
			Assert.Equal(1, oCopy.Recordset.GetRecordCount());
			oCopy.Close();

			// Without them, the new file is empty, with the seed's units.
			cGisFile oEmpty = Create(PathOf("empty.dgn"), oSeed.Recordset, null);
			Assert.True(File.Exists(sSeed));
			Assert.Equal(0, oEmpty.Recordset.GetRecordCount());
			Assert.Equal(1000, oEmpty.Recordset.GetCoordinatesPrecision());
			oEmpty.Close();
			oSeed.Close();

			// A seed of another kind (a 2D V8 drawing) gives the embedded template of its dimension, so z is not kept.
			cGisFile oV8 = Create(PathOf("plano.dgnv8"), null, null);
			oV8.AppendElement(Elem(eGeometryTypes.Point, 0, 1, new[] { Pts(0, 1, 1) }), true);
			cGisFile oFromV8 = Create(PathOf("from8.dgn"), oV8.Recordset, null);
			Assert.IsType<cDgnFileIO>(oFromV8.Recordset);
			oFromV8.AppendElement(Elem(eGeometryTypes.Point, 0, 2, new[] { Pts(5, 1, 1) }), true);
			oFromV8.Close();
			oV8.Close();
			oFromV8 = Open(PathOf("from8.dgn"));
			// The point was written with a z, but the 2D template gives it back as 0.
			Assert.Equal(new tPoint3D(1, 1, 0), oFromV8.ToElements()[0].Geometry.pPoints[0]);
			oFromV8.Close();
		}

		[Fact]
		public void DgnV7_LinkWordsPastTheSignBit_AndAnExtraFeatureLinkSurviveAnUpdate()
		{
			string sPath = PathOf("links.dgn");
			cGisFile oFile = Create(sPath, null, new Hashtable { { "SeedFile", Template() } });
			// Mslink 100000 gives feature 140000, and the extra feature_2 is 70000; both are
			// larger than 16 bits, so each value has to span two attribute words.
			oFile.AppendElement(Elem(eGeometryTypes.Polygon, 0, 100000, new[] { Ring(0, 0, 10, true) }, "feature_2", 70000), true);
			oFile.Close();

			oFile = Open(sPath);
			cElement o = oFile.ToElements()[0];
			Assert.Equal(100000, o.GetProperty("mslink").Value);
			Assert.Equal(140000, o.idFeature);
			o.GetProperty("level").Value = 5;
			oFile.UpdateElement(o.id, o, true);
			oFile.Close();

			oFile = Open(sPath);
			o = oFile.ToElements()[0];
			Assert.Equal(5, o.GetProperty("level").Value);
			Assert.Equal(100000, o.GetProperty("mslink").Value);
			int[][] pLinks = Links((int[])o.GetProperty("attributes").Value);
			// Both feature links have tagProp 2; sorting them descending makes their order in the
			// file irrelevant.
			Assert.Equal(new[] { 140000, 70000 }, pLinks.Where(p => p[0] == 2).Select(p => p[1]).OrderByDescending(v => v).ToArray());
			// Exactly one reserved link with another tagProp remains after the update, so
			// rewriting the element did not duplicate links.
			Assert.Single(pLinks, p => p[0] != 2);
			oFile.Close();
		}

		[Fact]
		public void DgnV7_OneReaderOpensAnotherDesign_AndAnUpdateIsReadBackOrKeepsTheRecordItCannotReplace()
		{
			string sOne = PathOf("uno.dgn"), sTwo = PathOf("dos.dgn");
			cGisFile oFile = Create(sOne, null, new Hashtable { { "SeedFile", Template() } });
			oFile.AppendElement(Elem(eGeometryTypes.Line, 0, 1, new[] { Pts(0, 0, 0, 5, 5) }), true);
			oFile.Close();
			oFile = Create(sTwo, null, new Hashtable { { "SeedFile", Template() } });
			oFile.AppendElement(Elem(eGeometryTypes.Point, 0, 2, new[] { Pts(0, 1, 1) }), true);
			oFile.AppendElement(Elem(eGeometryTypes.Point, 0, 3, new[] { Pts(0, 2, 2) }), true);
			oFile.Close();

			// One recordset opens the first design, closes it and opens the second; the element at
			// index 1 must then come from the second file.
			IGisRecordset oDgn = IGisRecordset.RcstOfSource(sOne);
			Assert.True(oDgn.Open(sOne, false));
			oDgn.Close();
			Assert.True(oDgn.Open(sTwo, false));
			cElement oRead = new cElement();
			oRead.pExtent = new cExtent();
			Assert.True(oDgn.GetElementDef(1, oRead));
			// GetElementDef gives NumPoints first, so pPoints is sized before GetElement fills it.
			oRead.Geometry.pPoints = new tPoint3D[oRead.Geometry.NumPoints];
			Assert.True(oDgn.GetElement(1, oRead, true));
			AssertPoints(Pts(0, 2, 2), oRead);

			oRead.Geometry.pPoints[0] = new tPoint3D(7, 7, 0);
			// An update that succeeds returns something other than -1 and is read back at once.
			Assert.NotEqual(-1, oDgn.UpdateElement(1, oRead, null));
			Assert.True(oDgn.GetElement(1, oRead, true));
			AssertPoints(Pts(0, 7, 7), oRead);
			oRead.Type = eGeometryTypes.Unknown;
			// With an Unknown type the update returns -1, and the reopened file still has mslinks
			// 2 and 3, so the record it could not replace was kept.
			Assert.Equal(-1, oDgn.UpdateElement(1, oRead, null));
			oDgn.Close();

			oFile = Open(sTwo);
			Assert.Equal(new[] { 2, 3 }, oFile.ToElements().Cast<cElement>().Select(o => Convert.ToInt32(o.GetProperty("mslink").Value)).OrderBy(i => i));
			oFile.Close();
		}

		[Fact]
		public void Dgn_AFileThatIsNoDesign_IsNotOpened()
		{
			string sPath = PathOf("texto.dgn");
			// A text file with the .dgn extension: neither the V8 check nor cGisFile.Open accepts
			// it.
			File.WriteAllText(sPath, "no es un fichero de diseño");
			Assert.False(cDgnV8FileIO.DesignFileIsV8(sPath));
			Assert.False(new cGisFile().Open(sPath, true, false));
		}

		#endregion

		#region DGN V8

		[Fact]
		public void DgnV8_ElementsOfEachKind_RoundTripThenUpdateAndDelete()
		{
			string sPath = PathOf("v8.dgn");
			// The dgnv8 parameter makes Create choose the V8 writer.
			cGisFile oFile = Create(sPath, null, new Hashtable { { "dgnv8", true } });
			Assert.IsType<cDgnV8FileIO>(oFile.Recordset);
			cElement[] pElements = {
				Elem(eGeometryTypes.Point, 0, 1, new[] { Pts(0, 10, 20) }),
				Elem(eGeometryTypes.Line, 0, 2, new[] { Pts(0, 0, 0, 10, 0, 10, 10) }),
				Elem(eGeometryTypes.Line, 0, 3, new[] { Pts(0, 0, 0, 5, 5), Pts(0, 20, 20, 30, 30, 40, 20) }),
				Elem(eGeometryTypes.Polygon, 0, 4, new[] { Ring(200, 200, 50, true), Ring(210, 210, 10, false) }),
				Elem(eGeometryTypes.Point, eGeometryStates.Text, 5, new[] { Pts(0, 30, 40) }, "text", "Plaza", "height", 3.0, "rotation", 90.0),
				Elem(eGeometryTypes.Point, eGeometryStates.Symbol, 6, new[] { Pts(0, 50, 60) }, "symbol", "FAROLA", "xscale", 2.0, "yscale", 3.0, "color", 1),
				Elem(eGeometryTypes.Point, eGeometryStates.Ellipse, 7, new[] { Pts(0, 500, 500) }, "xscale", 20.0, "yscale", 10.0) };
			foreach (cElement o in pElements)
				oFile.AppendElement(o, true);
			oFile.Close();

			oFile = Open(sPath);
			Assert.IsType<cDgnV8FileIO>(oFile.Recordset);
			cElements oRead = oFile.ToElements();
			Assert.Equal(pElements.Length, oRead.Count);
			// Only mslinks 1 to 6 are compared point by point; the ellipse written as a point is
			// read back as a polygon.
			for (int i = 1; i <= 6; i++)
			{
				cElement o = ByMslink(oRead, i);
				Assert.Equal(pElements[i - 1].Type, o.Type);
				Assert.Equal(40000 + i, o.idFeature);
				Assert.True(pElements[i - 1].Geometry.AreEquals(o.Geometry), "elemento " + i);
			}
			Assert.Equal("Plaza", ByMslink(oRead, 5).GetProperty("text").Value);
			Assert.Equal(90.0, (double)ByMslink(oRead, 5).GetProperty("rotation").Value, 9);
			Assert.Equal("FAROLA", ByMslink(oRead, 6).GetProperty("symbol").Value);
			Assert.Equal(ClassHelper.ToRGB(0, 0, 255), ByMslink(oRead, 6).GetProperty("rgbcolor").Value);
			Assert.Equal(ClassHelper.ToRGB(0, 0, 255), oFile.Recordset.GetColorPalette()[1]);
			cElement oEllipse = ByMslink(oRead, 7);
			Assert.Equal(eGeometryTypes.Polygon, oEllipse.Type);
			// Scales 20 and 10 around (500, 500) give the extent 480 to 520 in x and 490 to 510 in
			// y.
			AssertExtent(480, 490, 520, 510, oEllipse.GetExtent(true));

			oEllipse.GetProperty("level").Value = 8;
			oFile.UpdateElement(oEllipse.id, oEllipse, true);
			Assert.True(oFile.DeleteElement(IndexOf(oRead, 1), true));
			oFile.Close();

			oFile = Open(sPath);
			oRead = oFile.ToElements();
			Assert.Equal(pElements.Length - 1, oRead.Count);
			Assert.Equal(8, ByMslink(oRead, 7).GetProperty("level").Value);
			AssertExtent(480, 490, 520, 510, ByMslink(oRead, 7).GetExtent(true));
			oFile.Close();
		}

		[Fact]
		public void DgnV8_ElementsMadeByGisFileWithoutProperties_AndA2DDesignGivesNoZ()
		{
			string sPath = PathOf("plano.dgnv8");
			cGisFile oFile = Create(sPath, null, null);
			oFile.AppendElement(oFile.MakePoint(new tPoint3D(1, 2, 7)), true);
			oFile.AppendElement(oFile.MakeLine(new tPoint3D(0, 0, 7), new tPoint3D(5, 5, 7)), true);
			oFile.Close();

			// The file created under the .dgnv8 name is opened under the .dgn name; all z values
			// of 7 come back as 0 in this 2D design, and so does the bounds' zHigh.
			oFile = Open(Path.ChangeExtension(sPath, ".dgn"));
			cElements oRead = oFile.ToElements();
			Assert.Equal(new[] { new tPoint3D(1, 2, 0), new tPoint3D(0, 0, 0), new tPoint3D(5, 5, 0) }, oRead.Cast<cElement>().SelectMany(o => o.Geometry.pPoints));
			Assert.Equal(0, oFile.pBounds.zHigh);
			oFile.Close();
		}

		[Fact]
		public void DgnV8_FieldsByPosition_AndAppendReturnsTheNewIndex()
		{
			string sPath = PathOf("v8.dgnv8");
			cGisFile oFile = Create(sPath, null, null);
			Assert.IsType<cDgnV8FileIO>(oFile.Recordset);
			oFile.AppendElement(Elem(eGeometryTypes.Point, eGeometryStates.Symbol, 1, new[] { Pts(0, 5, 5) }, "symbol", "POSTE", "xscale", 2.0, "yscale", 3.0), true);
			oFile.AppendElement(Elem(eGeometryTypes.Point, eGeometryStates.Symbol, 2, new[] { Pts(0, 6, 6) }, "symbol", "POSTE", "xscale", 0.5, "yscale", 0.25), true);
			oFile.Close();

			string sDgn = Path.ChangeExtension(sPath, ".dgn");
			Assert.True(cDgnV8FileIO.DesignFileIsV8(sDgn));
			// No .dgnv95 file was written, so the check is false.
			Assert.False(cDgnV8FileIO.DesignFileIsV8(Path.ChangeExtension(sPath, ".dgnv95")));
			IGisRecordset oRecordset = IGisRecordset.RcstOfSource(sDgn);
			Assert.True(oRecordset.Open(sDgn, false));
			cElement oProps = new cElement();
			Assert.True(oRecordset.GetElementProps(0, oProps));
			Assert.Equal(2.0, oProps.GetProperty("xscale").Value);
			Assert.Equal(3.0, oProps.GetProperty("yscale").Value);
			// A scale below one is kept as it is.
			cElement oSmall = new cElement();
			Assert.True(oRecordset.GetElementProps(1, oSmall));
			// Scales of 0.5 and 0.25 come back unchanged.
			Assert.Equal(new object[] { 0.5, 0.25 }, new[] { oSmall.GetProperty("xscale").Value, oSmall.GetProperty("yscale").Value });

			// The index AppendElement returns is the one GetElementDef reads the new line from.
			int index = oRecordset.AppendElement(Elem(eGeometryTypes.Line, 0, 2, new[] { Pts(0, 0, 0, 1, 1) }), null);
			cElement oDef = new cElement();
			Assert.True(oRecordset.GetElementDef(index, oDef));
			Assert.Equal(eGeometryTypes.Line, oDef.Type);
			oRecordset.Close();
		}

		#endregion

		#region SystemConverter over PROJ

		[Fact]
		public void SystemConverter_TransformsPointsArraysExtentsAndElements()
		{
			double x = -3.7, y = 40.4;
			// Longitude -3.7 and latitude 40.4 in EPSG:4326 project to about (440598.08,
			// 4472390.03) in EPSG:25830.
			SystemConverter.TransformSRS(4326, 25830, ref x, ref y);
			Assert.Equal(440598.08, x, 2);
			Assert.Equal(4472390.03, y, 2);

			tPoint3D p = new tPoint3D(440000, 4470000, 0);
			// From ED50 UTM 30N to ETRS89 UTM 30N the point moves between 90 and 130 m west and
			// between 190 and 230 m south.
			SystemConverter.TransformSRS(23030, 25830, ref p);
			Assert.InRange(p.x - 440000, -130, -90);
			Assert.InRange(p.y - 4470000, -230, -190);

			tPoint3D[] pts = { new tPoint3D(-3.7, 40.4, 0), new tPoint3D(-3.6, 40.5, 0) };
			// Out to UTM from EPSG:4258 and back to EPSG:4326, the point returns to within 7
			// decimals.
			SystemConverter.TransformSRS(4258, 25830, pts);
			SystemConverter.TransformSRS(25830, 4326, pts);
			Assert.Equal(-3.6, pts[1].x, 7);
			Assert.Equal(40.5, pts[1].y, 7);

			cExtent oExtent = new cExtent(-3.7, 40.4, -3.6, 40.5, 0, 0);
			SystemConverter.TransformSRS(4326, 25830, oExtent);
			Assert.Equal(440598.08, oExtent.xLow, 2);

			cElement oElement = Elem(eGeometryTypes.Line, 0, 1, new[] { Pts(0, -3.7, 40.4, -3.6, 40.5) });
			// GetExtent fills pExtent first, so the element's extent exists and is projected with
			// its points; its yLow then matches the first point's northing, the lower one.
			oElement.GetExtent();
			SystemConverter.TransformSRS(4326, 25830, oElement);
			Assert.Equal(440598.08, oElement.Geometry.pPoints[0].x, 2);
			Assert.Equal(oElement.Geometry.pPoints[0].y, oElement.pExtent.yLow, 6);

			tPoint3D q = new tPoint3D(1, 2, 3);
			// Code 0 as the source leaves the point unchanged.
			SystemConverter.TransformSRS(0, 25830, ref q);
			Assert.Equal(new tPoint3D(1, 2, 3), q);
		}

		[Fact]
		public void SystemConverter_ListsSystemsAndTheirCodesAndTypes()
		{
			string[] pSystems = SystemConverter.AvailableSystems(true);
			Assert.Equal("EPSG:00000 | ????", pSystems[0]);
			Assert.Contains("EPSG:25830 | ETRS89 / UTM zone 30N", pSystems);
			// Codes are padded to five digits in the list: 4258 appears as 04258.
			Assert.Contains("EPSG:04258 | ETRS89", pSystems);
			Assert.Equal("EPSG:23030 | ED50 / UTM zone 30N", SystemConverter.GetSystemText(23030));
			// An unknown code gives an empty text.
			Assert.Equal(string.Empty, SystemConverter.GetSystemText(99999));
			Assert.Equal(25830, SystemConverter.GetSystemCode("EPSG:25830"));
			Assert.Equal(25830, SystemConverter.GetSystemCodeByNameID("ETRS_1989_UTM_Zone_30N"));
			Assert.Equal(4326, SystemConverter.GetSystemCodeByNameID("GCS_WGS_1984"));
			Assert.Equal(0, SystemConverter.GetSystemCodeByNameID("Sistema_Inexistente"));
			Assert.Equal(1, SystemConverter.GetTransformSystemType(4258));
			Assert.Equal(2, SystemConverter.GetTransformSystemType(23030));
		}

		[Fact]
		public void Shapefile_SavedAsIntoAnotherSrs()
		{
			// A KML target is in EPSG:4326, so SaveAs projects the UTM shapefile's points into it.
			string sSource = PathOf("utm.shp"), sOutput = PathOf("geo.kml");
			// The using block disposes the shapefile so it is finished before cGisFile opens it.
			using (cShpFileIO oShp = new cShpFileIO())
			{
				Assert.True(oShp.Create(sSource, eShapeFileType.Point));
				oShp.AddField("Codigo", ePropertyTypes.Integer, 9, 0);
				oShp.AppendElement(Elem(eGeometryTypes.Point, 0, 1, new[] { Pts(0, 440598.08, 4472390.03) }, "Codigo", 7), null);
			}
			cGisFile oFile = Open(sSource);
			// SRS is set before SaveAs so the source system is known for projecting.
			oFile.SRS = 25830;
			oFile.SaveAs(sOutput, null, false);
			oFile.Close();

			oFile = Open(sOutput);
			Assert.Equal(4326, oFile.SRS);
			cElement o = oFile.ToElements()[0];
			// The point is the projection found above, so it returns to -3.7 and 40.4 within 6
			// decimals.
			Assert.Equal(-3.7, o.Geometry.pPoints[0].x, 6);
			Assert.Equal(40.4, o.Geometry.pPoints[0].y, 6);
			Assert.Equal(7, ClassHelper.ToInt32(o.GetProperty("Codigo").Value));
			oFile.Close();
		}

		#endregion

		#region MicroStation on Close

		[Fact]
		public void DgnV7_CloseRunsUstationWithTheMdlPrograms()
		{
			string sPath = PathOf("us.dgn"), sCells = PathOf("celdas.cel");
			// The ustation.exe used is the one beside the library assembly.
			string sUstation = Path.Combine(Path.GetDirectoryName(typeof(cGisFile).Assembly.Location), "ustation.exe");
			File.Copy(Template(), sCells);
			cGisFile oFile = Create(sPath, null, new Hashtable { { "SeedFile", Template() }, { "UstationFile", sUstation },
				{ "CellFile", sCells }, { "TextsForUsview", "true" } });
			oFile.AppendElement(Elem(eGeometryTypes.Point, eGeometryStates.Symbol, 1, new[] { Pts(0, 1, 1) }, "symbol", "ARBOL"), true);
			oFile.AppendElement(Elem(eGeometryTypes.Point, eGeometryStates.Text, 2, new[] { Pts(0, 2, 2) }, "text", "Norte", "justification", 5), true);
			oFile.Close();

			// procele ran first and its listing was removed; MeldaNia's is left.
			Assert.Equal(new[] { "MeldaNia", sPath, "" }, File.ReadAllLines(PathOf("us.lis")));

			oFile = Open(sPath);
			cElement oText = ByMslink(oFile.ToElements(), 2);
			// Justification 5 was written for this text, and its property reads 2 after the run on
			// Close.
			Assert.Equal(2, oText.GetProperty("justification").Value);
			int[] w = (int[])oText.GetProperty("attributes").Value;
			Assert.Contains(Enumerable.Range(0, w.Length - 3), i => w[i] == 0x1003 && w[i + 1] == 0x6789 && w[i + 2] == 5 && w[i + 3] == 0x9876);
			oFile.Close();
		}

		#endregion
	}
}
