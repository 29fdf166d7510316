/*
 * Round-trip tests for the CAD/GIS format readers. Most tests write a source through its format's
 * recordset or by hand, reopen it through cGisFile without a spatial index, and compare geometry
 * and properties. They then update, delete, save and read the source again. xUnit makes a new
 * instance for each test, so each test gets its own temporary folder: the constructor creates it
 * and Dispose removes it with every sidecar file. Shared helpers build elements and typed property
 * arrays from loose values, load and compare elements, and write DXF text and UTM-sized points.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using LORVETEC.Graphics.GeomEngine;
using Xunit;
using static LORVETEC.Tests.TestPoints;

namespace LORVETEC.Tests
{
	/// <summary>
	/// Each format as a caller uses it: written by its reader (or by hand), opened with cGisFile (no spatial
	/// index), read back, updated and deleted through it and read again; then the rules the readers rest on.
	/// </summary>
	public class FileFormatsTests : IDisposable
	{
		/// <summary>
		/// The "N" format gives the GUID as 32 hex digits without dashes, so each test instance
		/// gets a distinct folder under the temp path.
		/// </summary>
		private readonly string m_sFolder = Path.Combine(Path.GetTempPath(), "fmt_" + Guid.NewGuid().ToString("N"));

		public FileFormatsTests() { Directory.CreateDirectory(m_sFolder); }

		/// <summary>
		/// Recursive delete also removes the sidecars the writers leave beside the main file (.dbf,
		/// .shx, .dbt, .binorg and the rest).
		/// </summary>
		public void Dispose() { Directory.Delete(m_sFolder, true); }

		#region Helpers

		private string PathOf(string sName) { return Path.Combine(m_sFolder, sName); }

		/// <summary>
		/// The flags in eState are OR-ed onto whatever State a new cElement starts with. Each part
		/// is added with the second argument true. pProperties is stored as given, and the DXF
		/// expectations pass null.
		/// </summary>
		private static cElement Element(eGeometryTypes eType, eGeometryStates eState, cProperty[] pProperties, params tPoint3D[][] pParts)
		{
			cElement oElement = new cElement();
			oElement.Type = eType;
			oElement.State |= eState;
			foreach (tPoint3D[] p in pParts)
				oElement.Geometry.Add(p, true);
			oElement.pProperties = pProperties;
			return oElement;
		}

		/// <summary>
		/// Reads alternating name/value items, and a trailing odd item is dropped by the integer
		/// division: five items give two properties. The type comes from the value's runtime type.
		/// An int 1 becomes Integer and a double 1.0 becomes Double. A string, or any type not
		/// listed, falls to String.
		/// </summary>
		private static cProperty[] Props(params object[] pNameValues)
		{
			cProperty[] p = new cProperty[pNameValues.Length / 2];
			for (int i = 0; i < p.Length; i++)
			{
				object oValue = pNameValues[2 * i + 1];
				ePropertyTypes eType = oValue is int ? ePropertyTypes.Integer : oValue is double ? ePropertyTypes.Double : oValue is bool ? ePropertyTypes.Boolean
					: oValue is int[] ? ePropertyTypes.IntegerP : oValue is double[] ? ePropertyTypes.DoubleP : oValue is string[] ? ePropertyTypes.StringP : ePropertyTypes.String;
				p[i] = new cProperty((string)pNameValues[2 * i], eType, oValue);
			}
			return p;
		}

		/// <summary>Opens the source with cGisFile (no spatial index) and loads every element with its properties.</summary>
		private static cElement[] ReadAll(string sPath, out cGisFile oFile, bool bReadOnly = true)
		{
			oFile = new cGisFile();
			bool bOpen = false;
			// A file that did not open has nothing to close: its finalizer is not left to run on a half-made reader.
			try { bOpen = oFile.Open(sPath, bReadOnly, false); }
			finally { if (!bOpen) GC.SuppressFinalize(oFile); }
			Assert.True(bOpen);
			// Elements are fetched by position from 0 to NumElements - 1. The second argument true
			// is what loads their properties along with the geometry.
			cElement[] pElements = new cElement[oFile.FeatureCursor.NumElements];
			for (int i = 0; i < pElements.Length; i++)
				pElements[i] = oFile.FeatureCursor.GetElement(i, true);
			return pElements;
		}

		/// <summary>
		/// For checks that need no further edits: the file is closed before the elements are
		/// returned.
		/// </summary>
		private static cElement[] ReadAll(string sPath)
		{
			cGisFile oFile;
			cElement[] pElements = ReadAll(sPath, out oFile);
			oFile.Close();
			return pElements;
		}

		/// <summary>
		/// Compares type, point count, part count and every coordinate. Coordinates are rounded to
		/// iDecimals places before comparing, so with 3 decimals 101.125 and 101.1249 both round to
		/// 101.125 and pass. State and properties are not compared here.
		/// </summary>
		private static void AssertGeometry(cElement oExpected, cElement oRead, int iDecimals = 6)
		{
			Assert.Equal(oExpected.Type, oRead.Type);
			Assert.Equal(oExpected.Geometry.NumPoints, oRead.Geometry.NumPoints);
			Assert.Equal(oExpected.Geometry.GetSafeNumParts(), oRead.Geometry.GetSafeNumParts());
			for (int i = 0; i < oExpected.Geometry.NumPoints; i++)
			{
				Assert.Equal(oExpected.Geometry.pPoints[i].x, oRead.Geometry.pPoints[i].x, iDecimals);
				Assert.Equal(oExpected.Geometry.pPoints[i].y, oRead.Geometry.pPoints[i].y, iDecimals);
				Assert.Equal(oExpected.Geometry.pPoints[i].z, oRead.Geometry.pPoints[i].z, iDecimals);
			}
		}

		/// <summary>
		/// Values are compared with xUnit's Assert.Equal, so arrays match by content. Scalars must
		/// carry the runtime type the reader returns: an int 2 does not equal a double 2.0.
		/// </summary>
		private static void AssertProperties(cElement oRead, params object[] pNameValues)
		{
			for (int i = 0; i < pNameValues.Length; i += 2)
				Assert.Equal(pNameValues[i + 1], oRead.GetProperty((string)pNameValues[i]).Value);
		}

		#endregion

		#region DBF and shapefile attributes

		[Fact]
		public void Dbf_WritesReadsDeletesAndRestructuresItsFields()
		{
			string sPath = PathOf("tabla.dbf");
			// The rows cover every DBF type: negative numbers, an empty string, a twenty-element
			// int array and arrays of one to three items.
			object[][] pRows = {
				new object[] { 1, 1.25, "uno", true, new[] { 1, 2, 3 }, new[] { 0.5 }, new[] { "a", "bc" } },
				new object[] { -22, -3.5, "dos", false, new[] { 7 }, new[] { 1.5, 2.5, 1e6 }, new[] { "xyz" } },
				new object[] { 333, 0.0, "", true, new int[20], new[] { -1.0 }, new[] { "p", "q", "r" } } };
			string[] pNames = { "Codigo", "Valor", "Nombre", "Activo", "Enteros", "Reales", "Textos" };
			using (cDbfFileIO oDbf = new cDbfFileIO())
			{
				Assert.True(oDbf.Create(sPath));
				ePropertyTypes[] pTypes = { ePropertyTypes.Integer, ePropertyTypes.Double, ePropertyTypes.String, ePropertyTypes.Boolean,
					ePropertyTypes.IntegerP, ePropertyTypes.DoubleP, ePropertyTypes.StringP };
				// AddField returns the new field's index, so the seven calls must return 0 to 6 in
				// order. Width 20 goes to the string field, 1 to the boolean, and 0 to everything
				// else.
				for (int i = 0; i < pNames.Length; i++)
					Assert.Equal(i, oDbf.AddField(pNames[i], pTypes[i], i == 2 ? 20 : i == 3 ? 1 : 0, 0));
				foreach (object[] pRow in pRows)
				{
					Assert.True(oDbf.CreateRecord());
					for (int i = 0; i < pRow.Length; i++)
						oDbf.SetFieldValue(pNames[i], pRow[i]);
					Assert.True(oDbf.SaveRecord());
				}
				// Fields go only into a table without records.
				Assert.Equal(-1, oDbf.AddField("Tarde", ePropertyTypes.Integer, 5, 0));
			}
			// The array fields are stored outside the .dbf, and the memo file with the .dbt
			// extension must exist once the table is closed.
			Assert.True(File.Exists(Path.ChangeExtension(sPath, ".dbt")));

			using (cDbfFileIO oDbf = new cDbfFileIO())
			{
				Assert.True(oDbf.Open(sPath, false));
				// The field order and the StringP type of "Textos" must survive closing and
				// reopening.
				Assert.Equal(pNames, oDbf.GetTableDef().GetFieldNames());
				Assert.Equal(ePropertyTypes.StringP, oDbf.GetTableDef()["Textos"].Type);
				Assert.Equal(3, oDbf.GetRecordCount());
				for (int r = 0; r < pRows.Length; r++)
				{
					oDbf.MoveTo(r);
					for (int i = 0; i < pNames.Length; i++)
						Assert.Equal(pRows[r][i], oDbf.GetFieldValue(i));
				}

				// A deleted record keeps its place, and a record created after reading it is neither deleted
				// nor a copy of it.
				Assert.True(oDbf.DeleteRecord(1));
				Assert.True(oDbf.IsRecordDeleted(1));
				// Moving onto the deleted record before CreateRecord checks that the new record
				// does not inherit its deleted mark or its values.
				oDbf.MoveTo(1);
				Assert.True(oDbf.CreateRecord());
				oDbf.SetFieldValue("Codigo", 4);
				Assert.True(oDbf.SaveRecord());
				oDbf.MoveTo(3);
				Assert.False(oDbf.IsRecordDeleted(3));
				// Only Codigo was set on record 3. Every other field reads back as a default: 0.0,
				// "", false, and one-element arrays holding 0, 0.0 or "".
				Assert.Equal(new object[] { 4, 0.0, "", false, new int[1], new double[1], new[] { "" } }, pNames.Select((s, i) => oDbf.GetFieldValue(i)));

				// Restructuring keeps the values, the memo arrays and the deleted mark.
				Assert.True(oDbf.AppendField("Extra", ePropertyTypes.String, 10, 0));
				// A name that is already a field is refused.
				Assert.False(oDbf.AppendField("Codigo", ePropertyTypes.Integer, 9, 0));
				Assert.True(oDbf.DeleteField("Valor"));
				// Deleting "Valor" shifts the later fields down one place, and the appended
				// "Extra" is last.
				Assert.Equal(new[] { "Codigo", "Nombre", "Activo", "Enteros", "Reales", "Textos", "Extra" }, oDbf.GetTableDef().GetFieldNames());
				// The count still includes the deleted record 1.
				Assert.Equal(4, oDbf.GetRecordCount());
				Assert.True(oDbf.IsRecordDeleted(1));
				oDbf.MoveTo(2);
				// Record 2 keeps its values without the 1.25-style "Valor" column, and "Extra"
				// reads back as an empty string at index 6.
				Assert.Equal(new object[] { 333, "", true, new int[20], new[] { -1.0 }, new[] { "p", "q", "r" }, "" }, Enumerable.Range(0, 7).Select(i => oDbf.GetFieldValue(i)));
			}
		}

		[Fact]
		public void Dbf_AnEmptyTableIsRestructured_AndEditingRightAfterOpeningChangesTheFirstRecord()
		{
			string sEmpty = PathOf("vacia.dbf"), sPath = PathOf("datos.dbf");
			using (cDbfFileIO oDbf = new cDbfFileIO())
			{
				Assert.True(oDbf.Create(sEmpty));
				// Leaves a table with one field and no records for the restructuring below.
				oDbf.AddField("Codigo", ePropertyTypes.Integer, 9, 0);
			}
			using (cDbfFileIO oDbf = new cDbfFileIO())
			{
				Assert.True(oDbf.Open(sEmpty, false));
				// Restructuring must also work when there are no records to copy.
				Assert.True(oDbf.AppendField("Nombre", ePropertyTypes.String, 10, 0));
				Assert.True(oDbf.DeleteField("Codigo"));
				Assert.Equal(new[] { "Nombre" }, oDbf.GetTableDef().GetFieldNames());
				Assert.Equal(0, oDbf.GetRecordCount());
			}

			using (cDbfFileIO oDbf = new cDbfFileIO())
			{
				Assert.True(oDbf.Create(sPath));
				oDbf.AddField("Codigo", ePropertyTypes.Integer, 9, 0);
				oDbf.AddField("Nombre", ePropertyTypes.String, 10, 0);
				Assert.True(oDbf.CreateRecord());
				oDbf.SetFieldValue("Codigo", 1);
				oDbf.SetFieldValue("Nombre", "uno");
				Assert.True(oDbf.SaveRecord());
			}
			using (cDbfFileIO oDbf = new cDbfFileIO())
			{
				Assert.True(oDbf.Open(sPath, false));
				// EditRecord is called with no MoveTo or MoveFirst after Open, and the change must
				// land on the first record.
				Assert.True(oDbf.EditRecord());
				oDbf.SetFieldValue("Codigo", 2);
				Assert.True(oDbf.SaveRecord());
			}
			using (cDbfFileIO oDbf = new cDbfFileIO())
			{
				Assert.True(oDbf.Open(sPath, true));
				oDbf.MoveFirst();
				// Codigo changed from 1 to 2 while Nombre, which was not set during the edit,
				// keeps "uno".
				Assert.Equal(new object[] { 2, "uno" }, new[] { oDbf.GetFieldValue(0), oDbf.GetFieldValue(1) });
			}
		}

		[Fact]
		public void Shapefile_AttributesOfEachDbfType_RoundTripThroughGisFile_AndUpdateAndDelete()
		{
			string sPath = PathOf("atributos.shp");
			// One attribute of every DBF type per point, including the three array types.
			cElement[] pElements = {
				Element(eGeometryTypes.Point, 0, Props("Codigo", 1, "Valor", 2.5, "Nombre", "uno", "Activo", true, "Enteros", new[] { 1, 2 }, "Reales", new[] { 0.25, 8.0 }, "Textos", new[] { "a", "b" }), Pts(0, 10, 20)),
				Element(eGeometryTypes.Point, 0, Props("Codigo", 2, "Valor", -1.0, "Nombre", "dos", "Activo", false, "Enteros", new[] { 5 }, "Reales", new[] { 3.0 }, "Textos", new[] { "c" }), Pts(0, 30, 40)) };
			using (cShpFileIO oShp = new cShpFileIO())
			{
				Assert.True(oShp.Create(sPath, eShapeFileType.Point));
				// Fields are added before any element is appended.
				oShp.AddField("Codigo", ePropertyTypes.Integer, 9, 0);
				oShp.AddField("Valor", ePropertyTypes.Double, 12, 3);
				oShp.AddField("Nombre", ePropertyTypes.String, 30, 0);
				oShp.AddField("Activo", ePropertyTypes.Boolean, 1, 0);
				oShp.AddField("Enteros", ePropertyTypes.IntegerP, 0, 0);
				oShp.AddField("Reales", ePropertyTypes.DoubleP, 0, 0);
				oShp.AddField("Textos", ePropertyTypes.StringP, 0, 0);
				foreach (cElement oElement in pElements)
					Assert.NotEqual(-1, oShp.AppendElement(oElement, null));
			}

			cGisFile oFile;
			// Opened writable (bReadOnly false) because the elements are updated and deleted
			// below.
			cElement[] pRead = ReadAll(sPath, out oFile, false);
			Assert.Equal(2, pRead.Length);
			for (int i = 0; i < 2; i++)
			{
				AssertGeometry(pElements[i], pRead[i]);
				// Every property written is looked up by name on the element read back.
				foreach (cProperty oProperty in pElements[i].pProperties)
					Assert.Equal(oProperty.Value, pRead[i].GetProperty(oProperty.Name).Value);
			}
			cElement oMoved = pRead[0].Clone();
			oMoved.Geometry.pPoints[0] = new tPoint3D(11, 21, 0);
			// The DoubleP array grows from two values to three, so the update has to rewrite the
			// memo data and not just overwrite it in place.
			oMoved.SetProperty("Reales", new[] { 9.5, 9.75, 10.0 });
			oFile.UpdateElement(0, oMoved, false);
			Assert.True(oFile.DeleteElement(1, false));
			Assert.True(oFile.Save());
			oFile.Close();

			pRead = ReadAll(sPath);
			// After Save the deleted element is gone from the file, not only marked.
			Assert.Single(pRead);
			AssertGeometry(oMoved, pRead[0]);
			// The untouched "Textos" array keeps its old value next to the replaced "Reales".
			AssertProperties(pRead[0], "Codigo", 1, "Reales", new[] { 9.5, 9.75, 10.0 }, "Textos", new[] { "a", "b" });
		}

		#endregion

		#region DXF

		/// <summary>A DXF text from "code|value|..." pairs.</summary>
		private static string Dxf(params string[] pGroups) { return string.Join("|", pGroups).Replace('|', '\n') + "\n"; }

		/// <summary>
		/// DXF group codes per the DXF format: 0 entity type, 8 layer, 62 colour index, 10/20/30
		/// and 11/21/31 coordinates, 40 height or radius, 50 and 51 angles, 66 vertices follow, 70
		/// polyline flags. The entities are a point, a line drawn from (50,60) to (20,80), an open
		/// three-vertex polyline, a closed four-vertex polyline (70=1), a text, an arc and a
		/// circle.
		/// </summary>
		private const string DXF_ENTITIES = "0|POINT|8|1|62|3|10|100|20|200|30|5|" +
			"0|LINE|8|1|10|50|20|60|30|0|11|20|21|80|31|0|" +
			"0|POLYLINE|8|2|66|1|70|0|0|VERTEX|10|10|20|10|0|VERTEX|10|20|20|10|0|VERTEX|10|20|20|20|0|SEQEND|" +
			"0|POLYLINE|8|2|66|1|70|1|0|VERTEX|10|10|20|30|0|VERTEX|10|10|20|40|0|VERTEX|10|20|20|40|0|VERTEX|10|20|20|30|0|SEQEND|" +
			"0|TEXT|8|3|1|Hola|40|2.5|50|30|10|15|20|15|30|0|" +
			"0|ARC|8|3|10|30|20|30|30|0|40|5|50|10|51|57|" +
			"0|CIRCLE|8|3|10|100|20|100|30|0|40|2";

		/// <summary>What the reader gives for DXF_ENTITIES.</summary>
		private static cElement[] DxfEntities()
		{
			// The arc runs from 10° to 57°, given here in radians as π/18 and 57π/180, with radius
			// 5 around (30,30). The circle has radius 2 around (100,100).
			cElement oArc = cEllipse.CreateArc(new tPoint3D(30, 30, 0), 5, Math.PI / 18, Math.PI * 57 / 180), oCircle = cEllipse.CreateCircle(new tPoint3D(100, 100, 0), 2, true);
			// The closed polyline comes back as a Polygon with its first vertex repeated (five
			// points). The text comes back as a Labeled point at its insertion point, the arc as
			// an Arced line and the circle as a Circled polygon.
			return new[] {
				Element(eGeometryTypes.Point, 0, null, new[] { new tPoint3D(100, 200, 5) }),
				Element(eGeometryTypes.Line, 0, null, Pts(0, 50, 60, 20, 80)),
				Element(eGeometryTypes.Line, 0, null, Pts(0, 10, 10, 20, 10, 20, 20)),
				Element(eGeometryTypes.Polygon, 0, null, Pts(0, 10, 30, 10, 40, 20, 40, 20, 30, 10, 30)),
				Element(eGeometryTypes.Point, eGeometryStates.Labeled, null, Pts(0, 15, 15)),
				Element(eGeometryTypes.Line, eGeometryStates.Arced, null, oArc.Geometry.pPoints),
				Element(eGeometryTypes.Polygon, eGeometryStates.Circled, null, oCircle.Geometry.pPoints) };
		}

		[Fact]
		public void Dxf_FileWrittenByHand_ReadsEveryEntityWithItsExtentAndProperties()
		{
			string sPath = PathOf("mano.dxf");
			// The file has only an ENTITIES section and no header.
			File.WriteAllText(sPath, Dxf("0|SECTION|2|ENTITIES|" + DXF_ENTITIES + "|0|ENDSEC|0|EOF"));
			cGisFile oFile;
			cElement[] pRead = ReadAll(sPath, out oFile);
			cElement[] pExpected = DxfEntities();
			Assert.Equal(pExpected.Length, pRead.Length);
			for (int i = 0; i < pExpected.Length; i++)
			{
				AssertGeometry(pExpected[i], pRead[i]);
				// Only the Labeled, Arced and Circled flags are compared. Other state bits the
				// reader may set are ignored.
				Assert.Equal(pExpected[i].State & (eGeometryStates.Labeled | eGeometryStates.Arced | eGeometryStates.Circled), pRead[i].State & (eGeometryStates.Labeled | eGeometryStates.Arced | eGeometryStates.Circled));
				// The extent of each element is in order, a leftward line's too.
				cExtent oExtent = pExpected[i].GetExtent();
				Assert.Equal(new[] { oExtent.xLow, oExtent.yLow, oExtent.xHigh, oExtent.yHigh }, new[] { pRead[i].pExtent.xLow, pRead[i].pExtent.yLow, pRead[i].pExtent.xHigh, pRead[i].pExtent.yHigh });
			}
			// The layer comes back as the string "1" and the colour as the integer 3.
			AssertProperties(pRead[0], "layer", "1", "color", 3, "feature", 100303);
			AssertProperties(pRead[4], "text", "Hola", "height", 2.5, "rotation", 30.0);
			// The file extent is the union of the elements', whatever the order of the entities.
			cExtent oBounds = oFile.pBounds;
			// Traced from the entities: the x and y minimum of 10 come from the polylines, and x
			// 102 is the circle's 100 + 2. The y maximum of 200 and z maximum of 5 come from the
			// point, and z minimum 0 from the planar entities.
			Assert.Equal(new[] { 10.0, 10, 0, 102, 200, 5 }, new[] { oBounds.xLow, oBounds.yLow, oBounds.zLow, oBounds.xHigh, oBounds.yHigh, oBounds.zHigh });
			oFile.Close();
		}

		[Fact]
		public void Dxf_AnEntityWithoutAColourGroup_TakesItsLayersColour()
		{
			string sPath = PathOf("capa.dxf");
			File.WriteAllText(sPath, Dxf("0|SECTION|2|TABLES|0|TABLE|2|LAYER|0|LAYER|2|vias|70|0|62|1|6|CONTINUOUS|0|ENDTAB|0|ENDSEC|" +
				"0|SECTION|2|ENTITIES|0|LINE|8|vias|10|0|20|0|30|0|11|5|21|5|31|0|0|ENDSEC|0|EOF"));
			cElement[] pRead = ReadAll(sPath);
			Assert.Single(pRead);
			// The line has no group 62, and colour index 1 from the "vias" layer comes back as
			// rgbcolor ToRGB(255, 0, 0).
			AssertProperties(pRead[0], "layer", "vias", "rgbcolor", ClassHelper.ToRGB(255, 0, 0));
		}

		[Fact]
		public void Dxf_CreatedFromTheTemplateOrASeed_RoundTripsAndUpdatesAndDeletes()
		{
			// The seed is the same hand-written file as above, so a seeded file starts with its
			// seven entities.
			string sSeed = PathOf("semilla.dxf");
			File.WriteAllText(sSeed, Dxf("0|SECTION|2|ENTITIES|" + DXF_ENTITIES + "|0|ENDSEC|0|EOF"));
			cElement[] pElements = DxfEntities();
			for (int i = 0; i < pElements.Length; i++)
				pElements[i].pProperties = Props("layer", "C" + i, "color", i + 1, "text", "texto " + i, "height", 1.5, "rotation", 45.0);
			// Only the circle gets a radius property, on top of the five shared ones.
			pElements[6].pProperties = pElements[6].pProperties.Concat(Props("radius", 2.0)).ToArray();

			// Two passes: null parameters create from the template, and a "SeedFile" entry creates
			// from the seed file. iSeed is the number of records already present after Create: 0
			// for the template, 7 for the seed.
			foreach (Hashtable oParameters in new[] { null, new Hashtable { { "SeedFile", sSeed } } })
			{
				string sPath = PathOf(oParameters == null ? "plantilla.dxf" : "consemilla.dxf");
				int iSeed = oParameters == null ? 0 : pElements.Length;
				// The recordset is chosen from the path's extension.
				IGisRecordset oDxf = IGisRecordset.RcstOfSource(sPath);
				Assert.True(oDxf.Create(sPath, null, oParameters));
				Assert.Equal(iSeed, oDxf.GetRecordCount());
				foreach (cElement oElement in pElements)
					Assert.NotEqual(-1, oDxf.AppendElement(oElement, null));
				oDxf.Close();
				// The same reader opens it again.
				Assert.True(oDxf.Open(sPath, true));
				Assert.Equal(iSeed + pElements.Length, oDxf.GetRecordCount());
				oDxf.Close();

				cGisFile oFile;
				cElement[] pRead = ReadAll(sPath, out oFile, false);
				Assert.Equal(iSeed + pElements.Length, pRead.Length);
				for (int i = 0; i < pElements.Length; i++)
				{
					// The appended elements come after the seed's, at positions iSeed to iSeed +
					// 6.
					AssertGeometry(pElements[i], pRead[iSeed + i]);
					AssertProperties(pRead[iSeed + i], "layer", "C" + i, "color", i + 1);
				}
				AssertProperties(pRead[iSeed + 4], "text", "texto 4", "height", 1.5, "rotation", 45.0);
				if (oParameters == null)
				{
					cExtent oBounds = oFile.pBounds;
					// The same geometry as the hand-written file gives the same 10, 10, 102, 200
					// bounds.
					Assert.Equal(new[] { 10.0, 10, 102, 200 }, new[] { oBounds.xLow, oBounds.yLow, oBounds.xHigh, oBounds.yHigh });
				}

				// The three-point polyline is replaced by a six-point line, so the new record is
				// longer than the one it replaces.
				cElement oLonger = pRead[iSeed + 2].Clone();
				oLonger.Geometry = new cParts();
				oLonger.Geometry.Add(Pts(0, 1, 1, 2, 2, 3, 1, 4, 2, 5, 1), true);
				oLonger.SetProperty("layer", "Nueva");
				oFile.UpdateElement(iSeed + 2, oLonger, false);
				// Deleting the LINE at iSeed + 1 shifts every later element down one position when
				// read back.
				Assert.True(oFile.DeleteElement(iSeed + 1, false));
				// A text made with the fields' default values goes to layer "0", as a TEXT in code page 1252.
				cElement oAdded = oFile.MakeText("Peñalara", new tPoint3D(7, 7, 0), 30, 2.5, 7);
				oFile.AppendElement(oAdded, false);
				Assert.True(oFile.Save());
				oFile.Close();

				pRead = ReadAll(sPath);
				// One deletion and one addition leave the count unchanged. For the template pass,
				// the replaced polyline moves to index 1 and elements 3 to 6 move to indexes 2 to
				// 5. The new text is last at index 6.
				Assert.Equal(iSeed + pElements.Length, pRead.Length);
				AssertGeometry(pElements[0], pRead[iSeed]);
				AssertGeometry(oLonger, pRead[iSeed + 1]);
				AssertProperties(pRead[iSeed + 1], "layer", "Nueva");
				for (int i = 3; i < pElements.Length; i++)
					AssertGeometry(pElements[i], pRead[iSeed + i - 1]);
				AssertGeometry(oAdded, pRead[iSeed + pElements.Length - 1]);
				AssertProperties(pRead[iSeed + pElements.Length - 1], "layer", "0", "text", "Peñalara", "height", 2.5, "rotation", 30.0);
			}
		}

		[Fact]
		public void Dxf_DeletedRecordsStayMarked_AndTheHeaderExtentIsRewrittenInPlace()
		{
			string sPath = PathOf("marcas.dxf");
			IGisRecordset oDxf = IGisRecordset.RcstOfSource(sPath);
			Assert.True(oDxf.Create(sPath, null, null));
			// Three lines from (i,i) to (i+1,i+1) give an extent from 0 to 3.
			for (int i = 0; i < 3; i++)
				oDxf.AppendElement(Element(eGeometryTypes.Line, 0, Props("layer", "0"), Pts(0, i, i, i + 1, i + 1)), null);
			// LoadFposArray allocates and fills the array through the ref argument, and pFpos
			// holds the file positions of the records.
			int[] pFpos = null;
			// Writing the extent in the header moves every record...
			Assert.True(oDxf.LoadFposArray(ref pFpos, true));
			Assert.True(oDxf.DeleteElement(1));
			// ... and so does rewriting a record before a deleted one, which stays deleted.
			Assert.NotEqual(-1, oDxf.UpdateElement(0, Element(eGeometryTypes.Line, 0, Props("layer", "0"), Pts(0, -1, -1, 0, 0, 1, 1)), null));
			Assert.True(oDxf.LoadFposArray(ref pFpos, true));
			// A deleted record's position reads as -1.
			Assert.Equal(-1, pFpos[1]);
			cElement oRead = new cElement();
			oRead.pExtent = new cExtent();
			// GetElementDef fills the extent of a live record. For the deleted record 1 it returns
			// false.
			Assert.True(oDxf.GetElementDef(2, oRead));
			Assert.Equal(3, oRead.pExtent.xHigh);
			Assert.False(oDxf.GetElementDef(1, oRead));
			oDxf.Close();
			// The header extent comes from the live records only. EXTMIN -1,-1,0 is the start of
			// the rewritten record 0, and EXTMAX 3,3,0 is the end of record 2. The group codes are
			// right-aligned (" 10", "  9"), and $HANDLING follows directly.
			Assert.Contains("$EXTMIN\n 10\n-1\n 20\n-1\n 30\n0\n  9\n$EXTMAX\n 10\n3\n 20\n3\n 30\n0\n  9\n$HANDLING\n", File.ReadAllText(sPath));

			cElement[] pRead = ReadAll(sPath, out cGisFile oFile);
			Assert.Equal(2, pRead.Length);
			// cGisFile reports the same -1 to 3 bounds after reopening.
			Assert.Equal(new[] { -1.0, -1, 3, 3 }, new[] { oFile.pBounds.xLow, oFile.pBounds.yLow, oFile.pBounds.xHigh, oFile.pBounds.yHigh });
			oFile.Close();
		}

		#endregion

		#region DIGI

		/// <summary>
		/// With Y0 = 4,500,000, y × 1000 is 4.5e9, above Int32.MaxValue 2,147,483,647.
		/// </summary>
		private const double X0 = 450000, Y0 = 4500000;

		/// <summary>Points from x,y,z triples, offset to UTM-sized coordinates.</summary>
		private static tPoint3D[] Utm(params double[] xyz)
		{
			// Reads x,y,z triples, so a trailing incomplete triple is dropped. Only x and y get
			// the offsets.
			tPoint3D[] p = new tPoint3D[xyz.Length / 3];
			for (int i = 0; i < p.Length; i++)
				p[i] = new tPoint3D(X0 + xyz[3 * i], Y0 + xyz[3 * i + 1], xyz[3 * i + 2]);
			return p;
		}

		[Fact]
		public void Digi_LinesPolygonsAndTextsRoundTripThroughTheBinorgOrigin_AndUpdateAndDelete()
		{
			string sPath = PathOf("digi.bin");
			// The line carries mslink, mstable and an extra feature through a "feature_2"
			// property. The text point carries its text fields with capitalised names.
			cElement[] pElements = {
				Element(eGeometryTypes.Line, 0, Props("mslink", 55, "mstable", 7, "feature_2", 300), Utm(0, 0, 100, 10.5, 2.25, 101.125, 20, 0, 102)),
				Element(eGeometryTypes.Polygon, 0, Props("Nombre", "parcela"), Utm(0, 0, 50, 0, 10, 50, 10, 10, 50, 10, 0, 50, 0, 0, 50)),
				Element(eGeometryTypes.Point, eGeometryStates.Text, Props("Text", "Hola", "Height", 2.5, "Justification", (int)eAlignmentTypes.CB, "Rotation", 30.0), Utm(5, 5, 0)) };
			for (int i = 0; i < pElements.Length; i++)
				pElements[i].idFeature = 120 + 10 * i;
			IGisRecordset oDigi = IGisRecordset.RcstOfSource(sPath);
			Assert.True(oDigi.Create(sPath, null, null));
			foreach (cElement oElement in pElements)
				Assert.NotEqual(-1, oDigi.AppendElement(oElement, null));
			oDigi.Close();
			// y * 1000 does not fit an Int32: the writer moved the origin, and it comes back from "digi.binorg".
			Assert.NotEqual(0.0, double.Parse(File.ReadAllLines(sPath + "org")[1], System.Globalization.CultureInfo.InvariantCulture));

			cGisFile oFile;
			cElement[] pRead = ReadAll(sPath, out oFile, false);
			Assert.Equal(3, pRead.Length);
			for (int i = 0; i < 3; i++)
			{
				// Coordinates are compared at three decimals, so 101.125 must come back exactly to
				// that precision.
				AssertGeometry(pElements[i], pRead[i], 3);
				// The element's idFeature comes back as the "feature" property.
				Assert.Equal(120 + 10 * i, pRead[i].GetProperty("feature").Value);
			}
			// A row per feature ("feature_" properties too) and one for mstable and mslink.
			AssertProperties(pRead[0], "mslink", 55, "attributes", new[] { 1, 120, 1, 300, 7, 55 });
			Assert.NotEqual((eGeometryStates)0, pRead[2].State & eGeometryStates.Text);
			// Property names come back in lower case.
			AssertProperties(pRead[2], "text", "Hola", "height", 2.5, "rotation", 30.0, "justification", (int)eAlignmentTypes.CB);
			// Geometry alone is a successful read too.
			cElement oDef = new cElement();
			oDef.pExtent = new cExtent();
			Assert.True(oFile.Recordset.GetElementDef(0, oDef));
			// GetElementDef gives the point count, and the caller allocates pPoints of that size
			// before GetElement. The argument false skips the properties.
			oDef.Geometry.pPoints = new tPoint3D[oDef.Geometry.NumPoints];
			Assert.True(oFile.Recordset.GetElement(0, oDef, false));
			AssertGeometry(pElements[0], oDef, 3);

			// An update marks the old record deleted and appends the new one at the end.
			cElement oMoved = pRead[0].Clone();
			oMoved.Geometry = new cParts();
			oMoved.Geometry.Add(Utm(1, 1, 1, 2, 2, 2), true);
			oFile.UpdateElement(0, oMoved, false);
			// Without properties to write, the update is refused and the old record stays.
			cElement oBare = pRead[2].Clone();
			oBare.pProperties = null;
			// Called on the recordset directly, so the refusal is seen as -1.
			Assert.Equal(-1, oFile.Recordset.UpdateElement(2, oBare, null));
			Assert.True(oFile.DeleteElement(1, false));
			Assert.True(oFile.Save());
			oFile.Close();
			pRead = ReadAll(sPath);
			// Records 0 and 1 are gone. The text, untouched, comes first and the updated line,
			// appended at the end, comes second.
			Assert.Equal(2, pRead.Length);
			AssertGeometry(pElements[2], pRead[0], 3);
			AssertGeometry(oMoved, pRead[1], 3);
			// The clone keeps the feature and mslink of the line it replaces.
			AssertProperties(pRead[1], "feature", 120, "mslink", 55);
		}

		[Fact]
		public void Digi_AttributeRowsPast127_KeepTheRecordsThatFollow()
		{
			string sPath = PathOf("filas.bin");
			// 130 properties "feature_0" to "feature_129", valued 0 to 129.
			object[] pFeatures = Enumerable.Range(0, 130).SelectMany(i => new object[] { "feature_" + i, i }).ToArray();
			cElement oMany = Element(eGeometryTypes.Line, 0, Props(pFeatures), Utm(0, 0, 0, 1, 1, 0));
			cElement oNext = Element(eGeometryTypes.Line, 0, Props("Nombre", "siguiente"), Utm(5, 5, 0, 6, 7, 0));
			IGisRecordset oDigi = IGisRecordset.RcstOfSource(sPath);
			Assert.True(oDigi.Create(sPath, null, null));
			oDigi.AppendElement(oMany, null);
			oDigi.AppendElement(oNext, null);
			oDigi.Close();

			cElement[] pRead = ReadAll(sPath);
			Assert.Equal(2, pRead.Length);
			// 131 rows of two ints: one per feature property and one more.
			Assert.Equal(2 * 131, ((int[])pRead[0].GetProperty("attributes").Value).Length);
			// The record after the long attribute block must still be read at its right position.
			AssertGeometry(oNext, pRead[1], 3);
		}

		#endregion

		#region DVS

		[Fact]
		public void Dvs_FourShapefilesBehindOneName_RoundTripAndUpdateAndDelete()
		{
			string sPath = PathOf("mapa.dvs");
			// One element per kind: point, line, polygon and text, the text with a non-ASCII
			// string.
			cElement[] pElements = {
				Element(eGeometryTypes.Point, 0, Props("Object", 1, "Feature", 11), Pts(0, 1, 2)),
				Element(eGeometryTypes.Line, 0, Props("Object", 2, "Feature", 12), Pts(0, 0, 0, 5, 5, 10, 0)),
				Element(eGeometryTypes.Polygon, 0, Props("Object", 3, "Feature", 13), Pts(0, 0, 0, 0, 10, 10, 10, 10, 0, 0, 0)),
				Element(eGeometryTypes.Point, eGeometryStates.Text, Props("Object", 4, "Feature", 14, "Text", "Rótulo", "Size", 2.5), Pts(0, 3, 3)) };
			IGisRecordset oDvs = IGisRecordset.RcstOfSource(sPath);
			Assert.True(oDvs.Create(sPath, null, null));
			foreach (cElement oElement in pElements)
				Assert.NotEqual(-1, oDvs.AppendElement(oElement, null));
			oDvs.Close();
			// Each kind goes to its own shapefile named from the base name plus "pt", "ln", "rc"
			// or "tx". The .dbf and .shx sidecars are filtered out, and the ordinal sort puts
			// "mapa.dvs" first because '.' comes before letters.
			Assert.Equal(new[] { "mapa.dvs", "mapaln.shp", "mapapt.shp", "maparc.shp", "mapatx.shp" }, Directory.GetFiles(m_sFolder, "mapa*").Where(s => s.EndsWith(".dvs") || s.EndsWith(".shp")).Select(Path.GetFileName).OrderBy(s => s, StringComparer.Ordinal));

			// Opened again, it takes new elements after the ones it has.
			oDvs = IGisRecordset.RcstOfSource(sPath);
			Assert.True(oDvs.Open(sPath, false));
			cElement oExtra = Element(eGeometryTypes.Point, 0, Props("Object", 5, "Feature", 15), Pts(0, 7, 7));
			// The extra point goes into the existing point shapefile, and the total becomes 5.
			Assert.NotEqual(-1, oDvs.AppendElement(oExtra, null));
			Assert.Equal(5, oDvs.GetRecordCount());
			oDvs.Close();

			cGisFile oFile;
			cElement[] pRead = ReadAll(sPath, out oFile, false);
			// Reading goes through the points, then the line, polygon and text, so the extra point
			// is second and not last.
			cElement[] pExpected = { pElements[0], oExtra, pElements[1], pElements[2], pElements[3] };
			Assert.Equal(5, pRead.Length);
			for (int i = 0; i < 5; i++)
			{
				AssertGeometry(pExpected[i], pRead[i]);
				AssertProperties(pRead[i], "Object", pExpected[i].GetProperty("Object").Value, "Feature", pExpected[i].GetProperty("Feature").Value);
			}
			Assert.NotEqual((eGeometryStates)0, pRead[4].State & eGeometryStates.Text);
			AssertProperties(pRead[4], "Text", "Rótulo", "Size", 2.5);

			cElement oMoved = pRead[2].Clone();
			oMoved.Geometry = new cParts();
			oMoved.Geometry.Add(Pts(0, 1, 1, 2, 2), true);
			// Index 2 is the line and index 0 is the first point.
			oFile.UpdateElement(2, oMoved, false);
			Assert.True(oFile.DeleteElement(0, false));
			Assert.True(oFile.Save());
			oFile.Close();
			pRead = ReadAll(sPath);
			Assert.Equal(4, pRead.Length);
			// With the first point deleted, the extra point comes first and the updated line
			// second.
			AssertGeometry(oExtra, pRead[0]);
			AssertGeometry(oMoved, pRead[1]);
			AssertProperties(pRead[1], "Object", 2);
		}

		#endregion

		#region XYZ

		[Fact]
		public void Xyz_BothLayoutsWithCommaDecimals_ReadEditAndRewriteWithThreeDecimals()
		{
			string sPlain = PathOf("puntos.xyz"), sIds = PathOf("ids.xyz"), sNew = PathOf("nuevo.xyz");
			// Plain x y z layout with comma decimals, a blank line and a tab as a separator.
			File.WriteAllText(sPlain, "1,5 2,25 3\n\n10\t20 30,125\n");
			// Layout with an id column first, mixing a comma and a point as decimal separators on
			// one line.
			File.WriteAllText(sIds, "P1 100,5 200.25 3\nP2 101 201 4\n");
			cElement[] pRead = ReadAll(sPlain);
			AssertGeometry(Element(eGeometryTypes.Point, 0, null, new[] { new tPoint3D(1.5, 2.25, 3) }), pRead[0]);
			AssertGeometry(Element(eGeometryTypes.Point, 0, null, new[] { new tPoint3D(10, 20, 30.125) }), pRead[1]);
			// The plain layout gives an empty id, and the second point, after the blank line, has
			// mslink 1.
			AssertProperties(pRead[1], "id", "", "mslink", 1);

			cGisFile oFile;
			pRead = ReadAll(sIds, out oFile, false);
			Assert.Equal(2, pRead.Length);
			AssertGeometry(Element(eGeometryTypes.Point, 0, null, new[] { new tPoint3D(100.5, 200.25, 3) }), pRead[0]);
			AssertProperties(pRead[1], "id", "P2");
			cElement oMoved = pRead[0].Clone();
			// Values chosen to show rounding to three decimals: 0.00001 is written as 0.000 and
			// 7.0004 as 7.000.
			oMoved.Geometry.pPoints[0] = new tPoint3D(0.00001, 7.0004, 8);
			oFile.UpdateElement(0, oMoved, false);
			Assert.True(oFile.DeleteElement(1, false));
			// Properties are taken from the file's own table definition so the id field exists to
			// be set.
			cElement oNew = Element(eGeometryTypes.Point, 0, oFile.GetTableDef().ToProperties(), new[] { new tPoint3D(5, 6, -7.25) });
			oNew.SetProperty("id", "P3");
			oFile.AppendElement(oNew, false);
			oFile.AppendElement(Element(eGeometryTypes.Point, 0, oFile.GetTableDef().ToProperties(), new[] { new tPoint3D(1, 1, 1) }), false);
			Assert.True(oFile.Save());
			oFile.Close();
			// Every line starts with a space, then the id and three decimals per coordinate. P2 is
			// gone after the delete. The point whose id was never set is written with -9999.
			Assert.Equal(new[] { " P1 0.000 7.000 8.000", " P3 5.000 6.000 -7.250", " -9999 1.000 1.000 1.000" }, File.ReadAllLines(sIds));

			// A new file takes the id column when its seed has a field for it.
			IGisRecordset oSeed = IGisRecordset.RcstOfSource(sIds), oXyz = IGisRecordset.RcstOfSource(sNew);
			Assert.True(oSeed.Open(sIds, true));
			// The seed must stay open while Create reads its table definition, and only then is it
			// closed.
			Assert.True(oXyz.Create(sNew, oSeed, null));
			oSeed.Close();
			// The first record appended to a new file gets index 0.
			Assert.Equal(0, oXyz.AppendElement(Element(eGeometryTypes.Point, 0, Props("id", "A 1"), new[] { new tPoint3D(1, 2, 3) }), null));
			oXyz.Close();
			// The space in the id "A 1" is removed on writing.
			Assert.Equal(new[] { " A1 1.000 2.000 3.000" }, File.ReadAllLines(sNew));
		}

		#endregion

		#region KML (cKmlFileIO rests on IMemRecordset)

		[Fact]
		public void Kml_PointsLinesAndPolygonsWithHoles_AndTheSchemaFields_RoundTripAndUpdateAndDelete()
		{
			string sSeed = PathOf("semilla.shp"), sPath = PathOf("capas.kml");
			IGisRecordset oKml = IGisRecordset.RcstOfSource(sPath);
			cFieldsDef oFields;
			using (cShpFileIO oSeed = new cShpFileIO())
			{
				Assert.True(oSeed.Create(sSeed, eShapeFileType.Point));
				oSeed.AddField("Codigo", ePropertyTypes.Integer, 9, 0);
				oSeed.AddField("Valor", ePropertyTypes.Double, 12, 3);
				oSeed.AddField("Nombre", ePropertyTypes.String, 30, 0);
				oSeed.AddField("Activo", ePropertyTypes.Boolean, 1, 0);
				// The field definition is copied while the seed is still open, so it can be used
				// after the using block disposes the seed.
				oFields = new cFieldsDef(oSeed.GetTableDef());
				Assert.True(oKml.Create(sPath, oSeed, null));
			}
			// For element i the values are Codigo i, Valor i + 0.5, Nombre "elemento i" and Activo
			// true when i is even. For example, i = 2 gives 2, 2.5, "elemento 2" and true.
			Func<int, cProperty[]> Attributes = i => oFields.ToProperties(Props("Codigo", i, "Valor", i + 0.5, "Nombre", "elemento " + i, "Activo", i % 2 == 0));
			cElement[] pElements = {
				Element(eGeometryTypes.Point, 0, Attributes(1), Pts(0, -3.70379, 40.41678)),
				Element(eGeometryTypes.Line, 0, Attributes(2), Pts(650, -3.7, 40.4, -3.6, 40.5, -3.5, 40.4), Pts(700, -3, 41, -2.9, 41.1)),
				// A clockwise outer ring and a counter-clockwise hole.
				Element(eGeometryTypes.Polygon, 0, Attributes(3), Pts(0, 0, 0, 0, 1, 1, 1, 1, 0, 0, 0), Pts(0, 0.25, 0.25, 0.75, 0.25, 0.75, 0.75, 0.25, 0.75, 0.25, 0.25)) };
			foreach (cElement oElement in pElements)
				Assert.NotEqual(-1, oKml.AppendElement(oElement, null));
			oKml.Close();

			cGisFile oFile;
			cElement[] pRead = ReadAll(sPath, out oFile, false);
			// The KML table starts with a "shape" field followed by the seed's four fields in
			// their order.
			Assert.Equal(new[] { "shape", "Codigo", "Valor", "Nombre", "Activo" }, oFile.GetTableDef().GetFieldNames().Take(5));
			Assert.Equal(3, pRead.Length);
			for (int i = 0; i < 3; i++)
			{
				AssertGeometry(pElements[i], pRead[i], 5);
				// Element i was built with Attributes(i + 1), so Valor is i + 1.5 and Activo is
				// true when i + 1 is even, that is when i is odd.
				AssertProperties(pRead[i], "Codigo", i + 1, "Valor", i + 1.5, "Nombre", "elemento " + (i + 1), "Activo", i % 2 == 1);
			}
			cElement oMoved = pRead[0].Clone();
			oMoved.Geometry.pPoints[0] = new tPoint3D(2.17, 41.38, 0);
			oFile.UpdateElement(0, oMoved, false);
			Assert.True(oFile.DeleteElement(1, false));
			Assert.True(oFile.Save());
			oFile.Close();
			// (the writer puts each feature in a folder of its own, in the order of their ids)
			pRead = ReadAll(sPath);
			Assert.Equal(2, pRead.Length);
			// Elements are found by type because the order read back after the save is not
			// asserted.
			AssertGeometry(oMoved, pRead.Single(o => o.Type == eGeometryTypes.Point), 5);
			AssertGeometry(pElements[2], pRead.Single(o => o.Type == eGeometryTypes.Polygon), 5);
		}

		[Fact]
		public void Kml_ANamedCounterclockwiseRing_AndABooleanLeftEmpty_SurviveTwoSaves()
		{
			string sSeed = PathOf("semilla.shp"), sPath = PathOf("parcela.kml");
			IGisRecordset oKml = IGisRecordset.RcstOfSource(sPath);
			using (cShpFileIO oSeed = new cShpFileIO())
			{
				Assert.True(oSeed.Create(sSeed, eShapeFileType.Polygon));
				oSeed.AddField("Activo", ePropertyTypes.Boolean, 1, 0);
				Assert.True(oKml.Create(sPath, oSeed, null));
			}
			// The ring (0,0), (1,0), (1,1), (0,1) runs counterclockwise, as the next assert
			// confirms.
			cElement oRing = Element(eGeometryTypes.Polygon, 0, Props("name", "parcela"), Pts(0, 0, 0, 1, 0, 1, 1, 0, 1, 0, 0));
			Assert.True(oRing.Geometry[0].IsCCW());
			Assert.NotEqual(-1, oKml.AppendElement(oRing, null));
			oKml.Close();

			cGisFile oFile;
			// Two rounds of read, update unchanged and save, so the second save starts from a file
			// this writer produced.
			for (int i = 0; i < 2; i++)
			{
				cElement[] pRead = ReadAll(sPath, out oFile, false);
				Assert.Single(pRead);
				Assert.Equal(5, pRead[0].Geometry.NumPoints);
				// "Activo" was never set on the element, and it must read back as false both
				// times.
				AssertProperties(pRead[0], "name", "parcela", "Activo", false);
				oFile.UpdateElement(0, pRead[0].Clone(), false);
				Assert.True(oFile.Save());
				oFile.Close();
			}
		}

		[Fact]
		public void Kml_FromOtherWriters_SpaceSeparatedAnd2DTuplesAndNoSchema()
		{
			string sPath = PathOf("otro.kml");
			// The line's tuples are 2D and separated by a space and a newline. The outer ring has
			// z 1, and the hole is again 2D. There is no schema.
			File.WriteAllText(sPath, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><kml xmlns:gx=\"http://www.google.com/kml/ext/2.2\" xmlns=\"http://www.opengis.net/kml/2.2\"><Document>" +
				"<Placemark><name>ruta</name><LineString><coordinates>1,2 3,4\n5,6</coordinates></LineString></Placemark>" +
				"<Placemark><name>zona</name><Polygon><outerBoundaryIs><LinearRing><coordinates>0,0,1 10,0,1 10,10,1 0,10,1 0,0,1</coordinates></LinearRing></outerBoundaryIs>" +
				"<innerBoundaryIs><LinearRing><coordinates>2,2 2,4 4,4 4,2 2,2</coordinates></LinearRing></innerBoundaryIs></Polygon></Placemark>" +
				"</Document></kml>");
			cGisFile oFile;
			cElement[] pRead = ReadAll(sPath, out oFile);
			// The geometry tags do not become fields.
			Assert.Equal(new[] { "shape", "feature", "mslink", "name" }, oFile.GetTableDef().GetFieldNames());
			oFile.Close();
			AssertGeometry(Element(eGeometryTypes.Line, 0, null, Pts(0, 1, 2, 3, 4, 5, 6)), pRead[0]);
			// The expected rings list the file's vertices in reverse order, both the outer ring
			// and the hole.
			AssertGeometry(Element(eGeometryTypes.Polygon, 0, null, Pts(1, 0, 0, 0, 10, 10, 10, 10, 0, 0, 0), Pts(0, 2, 2, 4, 2, 4, 4, 2, 4, 2, 2)), pRead[1]);
			// The second placemark has mslink 1.
			AssertProperties(pRead[1], "name", "zona", "mslink", 1);
		}

		#endregion

		#region Names without a folder

		[Fact]
		public void BareNames_AreMadeAndReadInTheCurrentFolder_WithTheirSidecars()
		{
			string sCurrent = Directory.GetCurrentDirectory();
			// The current directory is process-wide, so it is restored in the finally block even
			// when an assert fails.
			Directory.SetCurrentDirectory(m_sFolder);
			try
			{
				cGisFile oFile = new cGisFile();
				Assert.True(oFile.Create("parcelas.shp", eShapeFileType.Polygon, null, null));
				oFile.Close();
				// The same cGisFile is reused for another Create after Close.
				Assert.True(oFile.Create("red.dvs", eShapeFileType.PolyLine, null, null));
				oFile.AppendElement(oFile.MakeLine(new tPoint3D(0, 0, 0), new tPoint3D(5, 5, 0)), true);
				oFile.Close();
				Assert.Single(ReadAll("red.dvs"));
				// Without a seed, as the other formats; the origin beside it is read too.
				Assert.True(oFile.Create("puntos.xyz", (IGisRecordset)null, null));
				oFile.AppendElement(oFile.MakePoint(new tPoint3D(1, 2, 3)), true);
				oFile.Close();
				// The origin file is written after the XYZ file, and reading adds it to x and y:
				// (1, 2, 3) comes back as (101, 202, 3).
				File.WriteAllText("puntos.xyzorg", "100\n200\n0\n1\n");
				AssertGeometry(Element(eGeometryTypes.Point, 0, null, new[] { new tPoint3D(101, 202, 3) }), ReadAll("puntos.xyz")[0]);
				// DIGI takes its symbols and its palette from beside it.
				File.WriteAllText("lineas.tab", "210 1 2 0 3 0 0\n");
				File.WriteAllText("lineas.pal", "0 0 0\n10 10 10\n200 100 50\n");
				Assert.True(oFile.Create("lineas.bin", eShapeFileType.PolyLine, null, null));
				cElement oLine = oFile.MakeLine(new tPoint3D(0, 0, 0), new tPoint3D(5, 5, 0));
				oLine.SetProperty("feature", 210);
				oFile.AppendElement(oLine, true);
				oFile.Close();
				// The line's feature 210 matches the row in "lineas.tab". It reads back with
				// colour 2 and weight 3, and rgbcolor comes from the palette's third line (index
				// 2), 200 100 50.
				AssertProperties(ReadAll("lineas.bin")[0], "color", 2, "weight", 3, "rgbcolor", ClassHelper.ToRGB(200, 100, 50));
				// Beside the files written by the test, the writers left only "lineas.binorg" and,
				// for the DVS made through cGisFile, the line and text shapefiles. The .dbf and
				// .shx sidecars are filtered out.
				Assert.Equal(new[] { "lineas.bin", "lineas.binorg", "lineas.pal", "lineas.tab", "parcelas.shp", "puntos.xyz", "puntos.xyzorg", "red.dvs", "redln.shp", "redtx.shp" }, Directory.GetFiles(m_sFolder).Select(Path.GetFileName).Where(s => !s.EndsWith(".dbf") && !s.EndsWith(".shx")).OrderBy(s => s, StringComparer.Ordinal));
			}
			finally { Directory.SetCurrentDirectory(sCurrent); }
		}

		#endregion

		#region Wrong files

		[Fact]
		public void WrongFiles_FailTheWayTheReadersReportIt()
		{
			string sShp = PathOf("texto.shp"), sBin = PathOf("texto.bin"), sDxf = PathOf("sinentidades.dxf");
			File.WriteAllText(sShp, "esto no es un shapefile\n");
			File.WriteAllText(sBin, "esto tampoco es un fichero DIGI\n");
			// Assert.Throws requires exactly System.Exception, not a derived type.
			Exception oError = Assert.Throws<Exception>(() => new cGisFile().Open(sShp, true, false));
			Assert.Equal("No ha sido posible abrir el shapefile (" + sShp + ")\nError=cabecera de shapefile no válida", oError.Message);
			oError = Assert.Throws<Exception>(() => new cGisFile().Open(sBin, true, false));
			Assert.Equal("No ha sido posible abrir el fichero BIN (" + sBin + ")\nError=Formato de fichero BIN '" + sBin + "' incorrecto", oError.Message);
			// An empty path matches no reader. The message keeps two spaces where the name would
			// go.
			oError = Assert.Throws<Exception>(() => new cGisFile().Open("", true, false));
			Assert.Equal("IO de formato CAD/GIS para  no implementado todavía", oError.Message);
			// A DVS name with none of its shapefiles opens nothing and stays closed.
			IGisRecordset oDvs = IGisRecordset.RcstOfSource(PathOf("solo.dvs"));
			Assert.False(oDvs.Open(PathOf("solo.dvs"), true));
			Assert.False(oDvs.IsOpen());

			// A DXF without an ENTITIES section opens empty and takes no element: nothing is written over its header.
			string sText = Dxf("0|SECTION|2|HEADER|9|$ACADVER|1|AC1009|0|ENDSEC|0|EOF");
			File.WriteAllText(sDxf, sText);
			cGisFile oFile;
			Assert.Empty(ReadAll(sDxf, out oFile, false));
			// Appending to the DXF without an ENTITIES section is refused with -1.
			Assert.Equal(-1, oFile.Recordset.AppendElement(Element(eGeometryTypes.Line, 0, Props("layer", "0"), Pts(0, 0, 0, 1, 1)), null));
			oFile.Close();
			// The file must be byte-for-byte the text written above.
			Assert.Equal(sText, File.ReadAllText(sDxf));
		}

		#endregion
	}
}
