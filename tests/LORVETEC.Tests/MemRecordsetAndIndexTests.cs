/*
 * Exercises cGisFile over an in-memory IMemRecordset and over ".xyz" sources with a quadtree
 * index, with one temporary folder per test that is removed again in Dispose. Helpers build named
 * point elements and reduce search results to sorted "x y" strings, so assertions do not depend on
 * the order Search returns. The tests check several things. Edits made through the file reach the
 * recordset only on Save. The index file beside the source is written by Save, reused on the next
 * open while it is newer than the source, and rebuilt when older. Its numbering follows both
 * dropped and deleted elements.
 */
using System;
using System.IO;
using System.Linq;
using LORVETEC.Graphics.GeomEngine;
using Xunit;

namespace LORVETEC.Tests
{
	public class MemRecordsetAndIndexTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for every test, so each test gets its own empty folder.
		/// </summary>
		private readonly string m_sDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose()
		{
			// The delete is recursive, so sources and index files written by a test go with the
			// folder.
			Directory.Delete(m_sDir, true);
		}

		#region Helpers

		private static cElement Point(cFieldsDef oDef, double x, double y, string sName, int id)
		{
			cElement o = new cElement();
			o.Type = eGeometryTypes.Point;
			o.id = id;
			o.Geometry.Add(new[] { new tPoint3D(x, y, 0) }, true);
			// Filling pProperties from the definition first gives the element every field of oDef
			// before "name" is set.
			o.pProperties = oDef.ToProperties();
			o.SetProperty("name", sName);
			return o;
		}

		/// <summary>"x y" of the first point of each element, sorted.</summary>
		private static string[] Coords(cElements oElements)
		{
			// The sort is on the text, so "15 25" comes before "5 5" because '1' sorts before '5';
			// that is why the expected arrays below list them in that order.
			return oElements.Cast<cElement>().Select(o => o.Geometry.pPoints[0].x + " " + o.Geometry.pPoints[0].y).OrderBy(s => s).ToArray();
		}

		private static string[] SearchBox(cGisFile oFile, double x1, double y1, double x2, double y2)
		{
			// The box has a zero z range and no attribute filter.
			return Coords(oFile.Search(new cExtent(x1, y1, x2, y2, 0, 0), eSearchingModes.INTERSECTS, ""));
		}

		private static cGisFile OpenIndexed(string sSource, bool bReadOnly)
		{
			cGisFile oFile = new cGisFile();
			// Every caller passes true as the third argument, and the next assert requires a
			// quadtree to exist after opening.
			Assert.True(oFile.Open(sSource, bReadOnly, true));
			Assert.NotNull(oFile.FeatureCursor.QuadTree);
			return oFile;
		}

		#endregion

		[Fact]
		public void MemorySource_EditsReachTheRecordsetOnSave_AndReadBackFromIt()
		{
			cFieldsDef oDef = new cFieldsDef(new cFieldDef("name", ePropertyTypes.String, 20, 0));
			cElements oList = new cElements();
			for (int i = 0; i < 3; i++)
				oList.Add(Point(oDef, 10 * i, 0, "p" + i, i));
			cGisFile oFile = new cGisFile(oList, false, oDef, false);
			IMemRecordset oRecordset = (IMemRecordset)oFile.Recordset;

			oFile.AppendElement(Point(oDef, 30, 0, "nuevo", -1), false);
			oFile.UpdateElement(0, Point(oDef, 0, 5, "movido", 0), false);
			oFile.DeleteElement(1, false);
			// Append, update and delete have not touched the recordset yet: it still holds the
			// three seed records.
			Assert.Equal(3, oRecordset.GetRecordCount());
			Assert.True(oFile.Save());

			// The deleted record keeps its slot, so the file's slots and the records stay aligned.
			Assert.Equal(4, oRecordset.GetRecordCount());
			Assert.True(oRecordset[1].HasFlagState(eGeometryStates.Deleted));
			cExtent oExtent = oRecordset.GetExtent();
			// The moved point (0,5) and the points at x 20 and 30 give x 0 to 30 and y 0 to 5.
			Assert.Equal(new[] { 0.0, 0, 30, 5 }, new[] { oExtent.xLow, oExtent.yLow, oExtent.xHigh, oExtent.yHigh });

			// The records are copies: the file's element is dropped and read again from the recordset.
			cElement oUpdated = oFile.FeatureCursor[0];
			// Unloading forces GetElement to read the element again instead of returning the
			// cached one.
			oFile.UnloadElement(oUpdated, true);
			cElement oRead = oFile.FeatureCursor.GetElement(0, true);
			Assert.NotSame(oUpdated, oRead);
			Assert.Equal(5, oRead.Geometry.pPoints[0].y);
			Assert.Equal("movido", oRead.GetProperty("name").Value);
			// The deleted point (10,0) lies inside the box but is not returned.
			Assert.Equal(new[] { "0 5", "20 0", "30 0" }, SearchBox(oFile, -1, -1, 31, 6));

			// The second argument true makes this recordset read-only, so each edit below is
			// refused with -1 or false.
			IMemRecordset oReadOnly = new IMemRecordset(new cElements(oRead), true, oDef);
			Assert.Equal(-1, oReadOnly.AppendElement(oRead, null));
			Assert.Equal(-1, oReadOnly.UpdateElement(0, oRead, null));
			Assert.False(oReadOnly.DeleteElement(0));
			oFile.Close();
		}

		[Fact]
		public void SpatialIndex_IsBuiltSearchedAndSaved_LoadedOnNextOpen_IgnoredWhenOlderThanSource()
		{
			string sXyz = Path.Combine(m_sDir, "puntos.xyz"), sIndex = sXyz + ".tl3x";
			File.WriteAllLines(sXyz, new[] { "0 0 1", "10 0 2", "20 20 3", "5 5 4", "30 30 5", "15 25 6" });
			string[] pExpected = { "15 25", "5 5" };

			cGisFile oFile = OpenIndexed(sXyz, true);
			// Only (5,5) and (15,25) fall in x 4..16, y 4..26; (10,0) and (0,0) fail on y, and
			// (20,20) and (30,30) fail on x.
			Assert.Equal(pExpected, SearchBox(oFile, 4, 4, 16, 26));
			// Statistics: MaxIndent, elements, levels, then quads and references per level.
			byte[] pBlob = (byte[])oFile.Search("quadtree_get_mapping")[0].pProperties[0].Value;
			int[] pStats = new int[pBlob.Length / 4];
			Buffer.BlockCopy(pBlob, 0, pStats, 0, pBlob.Length);
			Assert.Equal(new[] { 10, 6, (pStats.Length - 3) / 2 }, pStats.Take(3));
			Assert.Equal(1, pStats[3]);
			// After the three leading values, quads and references alternate per level; the
			// references add up to the six elements.
			Assert.Equal(6, pStats.Skip(3).Where((n, i) => i % 2 == 1).Sum());
			// Building the tree writes nothing; only Save produces the index file.
			Assert.False(File.Exists(sIndex));
			oFile.Save();
			oFile.Close();
			Assert.True(File.Exists(sIndex));

			// A current index file is read (and kept); a tree built now would be pending a save.
			oFile = OpenIndexed(sXyz, true);
			Assert.False(oFile.FeatureCursor.QuadTree.Modified);
			Assert.Equal(pExpected, SearchBox(oFile, 4, 4, 16, 26));
			oFile.Close();
			Assert.True(File.Exists(sIndex));

			// Older than its source, it is deleted and the tree is built again.
			File.SetLastWriteTime(sXyz, File.GetLastWriteTime(sIndex).AddMinutes(1));
			oFile = OpenIndexed(sXyz, true);
			Assert.False(File.Exists(sIndex));
			Assert.True(oFile.FeatureCursor.QuadTree.Modified);
			Assert.Equal(pExpected, SearchBox(oFile, 4, 4, 16, 26));
			oFile.Close();
		}

		[Fact]
		public void SpatialIndex_BuiltWithItsMaxima_GivesTheMostPointsAndTheMostPartsOfAnyElement()
		{
			cGisFile oFile = new cGisFile(new cElements(), false, new cFieldsDef(new cFieldDef("id", ePropertyTypes.String, 32, 0)), false);
			oFile.AppendElement(oFile.MakeLine(Enumerable.Range(0, 10).Select(i => new tPoint3D(i, i % 2, 0)).ToArray()), false);
			cElement oTwoParts = oFile.MakeLine(new tPoint3D(0, 5, 0), new tPoint3D(1, 5, 0));
			oTwoParts.Geometry.Add(new[] { new tPoint3D(2, 5, 0), new tPoint3D(3, 5, 0) }, true);
			oFile.AppendElement(oTwoParts, false);
			int iMaxGeometry, iMaxPoints, iMaxParts;
			// The ten-point line gives iMaxPoints 10 and oTwoParts gives iMaxParts 2.
			Assert.True(oFile.FeatureCursor.BuildQuadTree(oFile.pBounds, 10, false, out iMaxGeometry, out iMaxPoints, out iMaxParts));
			Assert.Equal(new[] { 10, 2 }, new[] { iMaxPoints, iMaxParts });
			oFile.Close();
		}

		[Fact]
		public void EditingSession_IndexFollowsRemovedAndDeletedElements_ThroughSaveAndReload()
		{
			string sXyz = Path.Combine(m_sDir, "nuevo.xyz"), sIndex = sXyz + ".tl3x";
			cFieldsDef oSeedDef = new cFieldsDef(new cFieldDef("id", ePropertyTypes.String, 32, 0));
			cGisFile oFile = new cGisFile();
			// The empty in-memory recordset supplies the "id" field definition for the new file.
			Assert.True(oFile.Create(sXyz, new IMemRecordset(new cElements(), false, oSeedDef), null));
			foreach (string sPoint in new[] { "a 0 0", "b 10 10", "x 5 5", "c 20 20", "d 30 0", "e 15 5" })
			{
				string[] p = sPoint.Split(' ');
				cElement oPoint = oFile.MakePoint(new tPoint3D(double.Parse(p[1]), double.Parse(p[2]), 0));
				oPoint.SetProperty("id", p[0]);
				oFile.AppendElement(oPoint, false);
			}
			// Slot 2 is "x" at (5,5), deleted before anything was written.
			oFile.DeleteElement(2, false);
			// The box takes b (10,10) and e (15,5), but not the deleted x at (5,5).
			Assert.Equal(new[] { "10 10", "15 5" }, SearchBox(oFile, 4, 4, 16, 16));

			// Save drops the never-written "x" from the file's slots: the index must shift c, d, e down.
			oFile.Save();
			Assert.True(File.Exists(sIndex));
			// c (20,20), d (30,0) and e (15,5) are found at their shifted slots.
			Assert.Equal(new[] { "15 5", "20 20", "30 0" }, SearchBox(oFile, 14, -1, 31, 21));

			// Deleting a written record: the saved index drops it and renumbers the later ones.
			oFile.DeleteElement(1, false);
			oFile.Save();
			oFile.Close();
			// Making the index newer than the source lets the next open read it instead of
			// rebuilding it.
			File.SetLastWriteTime(sIndex, File.GetLastWriteTime(sXyz).AddMinutes(1));

			oFile = OpenIndexed(sXyz, true);
			Assert.False(oFile.FeatureCursor.QuadTree.Modified);
			// a, c, d and e remain.
			Assert.Equal(4, oFile.FeatureCursor.NumElements);
			Assert.Equal(new[] { "15 5", "20 20", "30 0" }, SearchBox(oFile, 14, -1, 31, 21));
			// b at (10,10) no longer appears in a box that covers it.
			Assert.Equal(new[] { "0 0", "15 5" }, SearchBox(oFile, -1, -1, 16, 16));
			oFile.Close();
		}
	}
}
