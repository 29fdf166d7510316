/*
 * Exercises the catalogue reader, its error handler and the topology builder by writing small
 * catalogue, palette and shapefile fixtures into a per-instance temporary folder and checking what
 * comes back. The helper region builds version-0 feature lines column by column and computes the
 * checksum the reader expects, so a test can produce a valid catalogue or spoil it on purpose.
 * Catalogue tests open those files and look features up by id, name, IDCR or element symbology.
 * Error tests append errors to elements, save them in each serializing mode and reload them onto
 * the elements. Topology tests node overlapping boundary lines and close polygons around
 * centroids.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using LORVETEC.Catalog.GeoModel;
using LORVETEC.Graphics.GeomEngine;
using Xunit;
using Errors = LORVETEC.Catalog.GeoModel.cEcfConfiguration.cErrorsHandler;

namespace LORVETEC.Tests
{
	public class EcfTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own GUID-named folder
		/// and file names such as "no.ecf" or "c.xml" never collide between tests.
		/// </summary>
		private readonly string m_sFolder = Path.Combine(Path.GetTempPath(), "ecf_" + Guid.NewGuid().ToString("N"));

		public EcfTests() { Directory.CreateDirectory(m_sFolder); }

		/// <summary>
		/// Deletes the folder recursively, taking every catalogue, palette and shapefile a test
		/// wrote with it.
		/// </summary>
		public void Dispose() { Directory.Delete(m_sFolder, true); }

		#region Helpers

		// Columns of a version-0 feature line, in the order cFeature reads them (145 in all).
		private const int LEVEL = 1, COLOR = 2, STYLE = 3, WEIGHT = 4, HEIGHT = 8, TYPE = 11, PROGRAM = 15, ID = 123, IO = 124,
			MAINENUM = 127, TYPEGIS = 133, IDCR = 134, COMPOSERS = 135, CONTINUITY = 136;

		/// <summary>A version-0 feature line: a line-string feature on level 1, colour/style/weight 0, unless pSet says otherwise.</summary>
		private static string[] V0(int id, string sDescription, params (int, string)[] pSet)
		{
			// Every column starts as "0", so a test only overrides the columns it cares about.
			string[] c = Enumerable.Repeat("0", 145).ToArray();
			c[0] = sDescription;
			c[LEVEL] = "1";
			c[TYPE] = "11";
			// Height -1 is written for every version-0 feature unless a test overrides it.
			c[HEIGHT] = "-1";
			c[ID] = id.ToString();
			// These four columns are emptied rather than left at "0"; tests that need them set
			// them through pSet, which is applied after this line.
			c[TYPEGIS] = c[COMPOSERS] = c[CONTINUITY] = c[MAINENUM] = string.Empty;
			foreach ((int i, string s) in pSet)
				c[i] = s;
			return c;
		}

		/// <summary>
		/// The checksum the reader builds: 123, plus for the k-th feature the first character of its level and k times the
		/// first characters of colour, style, weight and type, plus each program code times its slot (minus from 15000 up).
		/// </summary>
		private static int Checksum(int iPrograms, string[][] pFeatures)
		{
			int iSum = 123;
			for (int k = 0; k < pFeatures.Length; k++)
			{
				string[] c = pFeatures[k];
				// Worked example for feature k=1 with level "1", colour/style/weight "0" and type
				// "11": 49 + 1*(48+48+48+49) = 242. For k=0 the factor is zero, so only the level
				// counts.
				iSum += First(c[LEVEL]) + k * (First(c[COLOR]) + First(c[STYLE]) + First(c[WEIGHT]) + First(c[TYPE]));
				for (int s = 0; s < iPrograms; s++)
				{
					int v = int.Parse(c[PROGRAM + s]);
					// For the IDCR catalogue's feature 10, PROG1 is 120 and adds 120*1, while
					// Prog2 is 16000, which is at least 15000 and so subtracts 16000*2 = 32000.
					iSum += (v < 15000 ? v : -v) * (s + 1);
				}
			}
			return iSum;
		}

		/// <summary>
		/// An empty column adds nothing, which is why V0 can blank the GIS columns without changing
		/// the checksum terms for level, colour, style, weight and type.
		/// </summary>
		private static int First(string s) { return s.Length > 0 ? s[0] : 0; }

		/// <summary>Writes a catalogue the way the reader reads it (UTF-7).</summary>
		private string Write(string sName, params string[] pLines)
		{
			string sPath = Path.Combine(m_sFolder, sName);
			// Written in UTF-7 to match the reader's encoding, so the accented descriptions and
			// the header come back as written.
			File.WriteAllLines(sPath, pLines, Encoding.UTF7);
			return sPath;
		}

		/// <summary>
		/// A version-0 catalogue: a comment, the header with programs PROG1 and Prog2 (an entry before '|' and one starting
		/// with '_' are not programs), the features, a scale line and the checksum line (iChecksum if given).
		/// </summary>
		private string WriteV0(string sName, string[][] pFeatures, int? iChecksum = null)
		{
			// The checksum is computed for two program columns because the header declares exactly
			// two programs; PROGRAM maps to PROG1 and PROGRAM + 1 to Prog2, in header order.
			return Write(sName, new[] { "// catálogo de prueba", "ECF;Catálogo;|PROG1*Programa uno#2Capa@5;_OCULTO*x;Prog2*Programa dos" }
				.Concat(pFeatures.Select(c => string.Join(";", c)))
				.Concat(new[] { "escala=500", "|" + (iChecksum ?? Checksum(2, pFeatures)) }).ToArray());
		}

		/// <summary>Region 11, centroid 12 and boundary 10 share IDCR 7.</summary>
		private string WriteIdcrCatalogue()
		{
			// Feature 10 is the boundary (TYPEGIS "B"), 11 the region ("R") and 12 the centroid
			// ("C"). Feature 10 also carries the two program codes the lookup test reads back.
			return WriteV0("idcr.ecf", new[] {
				V0(10, "Red/Línea Alta", (COLOR, "3"), (PROGRAM, "120"), (PROGRAM + 1, "16000"), (TYPEGIS, "B"), (IDCR, "7")),
				V0(11, "Recinto", (TYPE, "6"), (TYPEGIS, "R"), (IDCR, "7")),
				V0(12, "Etiqueta", (TYPE, "17"), (TYPEGIS, "C"), (IDCR, "7"), (PROGRAM, "5")) });
		}

		/// <summary>
		/// xy holds x,y pairs; the integer division drops a trailing odd value. Helpers pass -9999
		/// as the feature id when the test does not rely on a stored feature.
		/// </summary>
		private static cElement Element(eGeometryTypes eType, int idFeature, params double[] xy)
		{
			cElement oElement = new cElement();
			oElement.Type = eType;
			oElement.idFeature = idFeature;
			tPoint3D[] p = new tPoint3D[xy.Length / 2];
			for (int i = 0; i < p.Length; i++)
				p[i] = new tPoint3D(xy[2 * i], xy[2 * i + 1]);
			oElement.Geometry.Add(p, true);
			return oElement;
		}

		/// <summary>An element with the DGN symbology properties and any others.</summary>
		private static cElement Symbology(eGeometryTypes eType, eGeometryStates eState, int iLevel, int iColor, int iStyle, int iWeight, params cProperty[] pMore)
		{
			// The fixed three-point geometry only gives the element a shape; the symbology tests
			// compare properties, not coordinates.
			cElement oElement = Element(eType, -9999, 0, 0, 1, 1, 2, 0);
			oElement.State = eState;
			// Level comes first on purpose: the DXF-style test drops it with Skip(1) and keeps
			// colour, style, weight and any extra properties.
			oElement.pProperties = new[] { new cProperty("level", ePropertyTypes.Integer, iLevel), new cProperty("color", ePropertyTypes.Integer, iColor),
				new cProperty("style", ePropertyTypes.Integer, iStyle), new cProperty("weight", ePropertyTypes.Integer, iWeight) }.Concat(pMore).ToArray();
			return oElement;
		}

		private static cProperty Prop(string sName, object oValue)
		{
			// The property type follows the CLR type, so Prop("height", 2.5) is a Double and
			// Prop("idfont", 2) an Integer.
			return new cProperty(sName, oValue is string ? ePropertyTypes.String : oValue is double ? ePropertyTypes.Double : ePropertyTypes.Integer, oValue);
		}

		/// <summary>
		/// ECF_RS_2: a line feature, a polygon feature on layer EDIF, a cell, a text and a line on DGN levels and weights
		/// past 63 and 15.
		/// </summary>
		private string WriteSymbologyCatalogue()
		{
			// Features take the ids 0 to 6 in line order. A range such as 1-3 accepts any value in
			// it, and -1 accepts any value (see the colour and style checks below). The last line
			// leaves its symbology empty for the GetBasicSymbology failure case.
			return Write("simbologia.ecf", "ECF_RS_2",
				"11;1-3;-1;0;0-1;0;0;0;-1;0;Red/Carretera",
				"6;5;3;-1;-1;0;0;0;-1;0;Edificio@@@LAYER=EDIF",
				"2;1;-1;-1;-1;ARBOL;0;0;-1;0;Árbol",
				"7;10;-1;-1;-1;0;1-2;0;2.5;0-3;Rótulo",
				"11;100;-1;-1;20-31;0;0;0;-1;0;Alta tensión",
				"11;1;1;6;2;0;0;0;-1;0;Linea discontinua",
				"3;;;;;0;0;0;-1;0;Sin simbología");
		}

		/// <summary>
		/// Line i runs from (10i, 0) to (10i + 10, 10) and stores i in Codigo. The file is saved,
		/// closed and opened again, so the returned file reads from disk; the caller must close it.
		/// </summary>
		private cGisFile WriteLines(string sName, int iCount)
		{
			string sPath = Path.Combine(m_sFolder, sName);
			cGisFile oFile = new cGisFile();
			Assert.True(oFile.Create(sPath, eShapeFileType.PolyLine, new cFieldsDef(new cFieldDef("Codigo", ePropertyTypes.Integer, 9)), null));
			for (int i = 0; i < iCount; i++)
			{
				cElement oLine = Element(eGeometryTypes.Line, -9999, 10 * i, 0, 10 * i + 10, 10);
				oLine.pProperties = new[] { new cProperty("Codigo", ePropertyTypes.Integer, i) };
				oFile.AppendElement(oLine, false);
			}
			Assert.True(oFile.Save());
			oFile.Close();
			Assert.True(oFile.Open(sPath, false, false));
			return oFile;
		}

		#endregion

		#region Catalogues

		[Fact]
		public void Version0_OpensWithItsChecksumAndLooksFeaturesUp()
		{
			// The constructor with a path opens the file at once, and the checksum built by
			// WriteV0 lets it pass.
			using (cEcfConfiguration oEcf = new cEcfConfiguration(WriteIdcrCatalogue()))
			{
				Assert.True(oEcf.IsOpen());
				// The 500 comes from the "escala=500" line that WriteV0 writes just before the
				// checksum.
				Assert.Equal(500, oEcf.Scale);
				Assert.Equal("Recinto", oEcf.GetFeature(11).Description);
				// Program names are found whatever their case.
				Assert.Equal(120, oEcf.GetProgramCode("prog1", 10).Value);
				Assert.Equal(16000, oEcf.GetProgramCode("PROG2", 10).Value);
				// The same lookup works with the feature object instead of its id; feature 12
				// stores 5 for PROG1.
				Assert.Equal(5, oEcf.GetProgramCode("Prog1", oEcf.GetFeature(12)).Value);
				// Null, not an exception, for a header entry starting with '_', which is not a
				// program.
				Assert.Null(oEcf.GetProgramCode("_OCULTO", 10));
				// A name lookup matches the part after '/' in "Red/Línea Alta", ignoring case.
				Assert.Equal(10, oEcf.GetFeature("línea alta").id);
				// Region, centroid and boundary are told apart by their TYPEGIS letters R, C and B
				// under the same IDCR.
				Assert.True(oEcf.GetFeatureByIDCR(7, out int r, out int c, out int b));
				Assert.Equal((11, 12, 10), (r, c, b));
				Assert.Equal(new[] { 7 }, oEcf.AvailableIDCRs());
			}
		}

		[Fact]
		public void Open_ErrorPaths()
		{
			// Checksum 1 is deliberately wrong, so the constructor throws with the invalid magic
			// number message.
			string sPath = WriteV0("mal.ecf", new[] { V0(1, "Uno") }, 1);
			Exception e = Assert.Throws<Exception>(() => new cEcfConfiguration(sPath));
			Assert.Equal(LORVETEC.Data.ResourceHelper.GetString("EcfHandler.PromptInvalidMagicNumber"), e.Message);

			using (cEcfConfiguration oEcf = new cEcfConfiguration())
			{
				// A missing file makes Open return false instead of throwing.
				Assert.False(oEcf.Open(Path.Combine(m_sFolder, "no.ecf")));
				Assert.False(oEcf.IsOpen());
				File.WriteAllText(Path.Combine(m_sFolder, "c.xml"), "<ECF/>");
				// An .xml catalogue throws with a message containing "Falta implementar".
				Assert.Contains("Falta implementar", Assert.Throws<Exception>(() => oEcf.Open(Path.Combine(m_sFolder, "c.xml"))).Message);
				// A .mdb first needs the OLE DB provider (the SQLite replacement where it is registered), then is not implemented.
				File.WriteAllBytes(Path.Combine(m_sFolder, "c.mdb"), new byte[0]);
				// ThrowsAny because the exception type depends on whether the provider is
				// registered on the machine.
				Assert.ThrowsAny<Exception>(() => oEcf.Open(Path.Combine(m_sFolder, "c.mdb")));
				// Neither failed open leaves the catalogue open.
				Assert.False(oEcf.IsOpen());
			}
		}

		[Fact]
		public void ShortLayouts_ReadTheirColumnsByPosition()
		{
			using (cEcfConfiguration oEcf = new cEcfConfiguration())
			{
				// The comment line is skipped, so the two features still get ids 0 and 1.
				Assert.True(oEcf.Open(Write("v1.ecf", "ECF_RS_1", "// comentario", "11;1;0;0;0;Vías/Camino", "6;2;0;0;0;Parcela#a#b#parcela_rustica")));
				Assert.Equal(new[] { "Camino" }, oEcf.GetFeature(0).FeatureClasses);
				Assert.Equal("Parcela", oEcf.GetFeature(1).Description);
				// The class written as parcela_rustica is found by the name "Parcela Rústica".
				Assert.Equal(1, oEcf.GetFeature("Parcela Rústica").id);

				// Version 3: the id is the larger of the line index and its column, and IO follows it.
				Assert.True(oEcf.Open(Write("v3.ecf", "ECF_RS_3", "11;1;0;0;0;0;0;0;-1;0;40;6;1;Acequia", "11;1;0;0;0;0;0;0;-1;0;0;6;1;Cauce")));
				Assert.Equal("Acequia", oEcf.GetFeature(40).Description);
				Assert.Equal(40, oEcf.GetFeature(40).IAO);
				Assert.Equal(6, oEcf.GetFeature(1).IO);

				// Lines from memory: every line a feature of the template program.
				Assert.True(oEcf.Open(2, new[] { "11;1;0;0;0;0;0;0;-1;0;Uno", "// no", "11;1;0;0;0;0;0;0;-1;0;Dos" }));
				Assert.Equal("__memory__", oEcf.SourceName);
				// "Dos" is id 1 because the comment line between the two features takes no id.
				Assert.Equal("Dos", oEcf.GetFeature(1).Description);
			}
		}

		[Fact]
		public void JoinedFiles_MergeWithTheFirstDefinitionWinning()
		{
			string a = WriteV0("a.ecf", new[] { V0(0, "A0", (PROGRAM, "100")), V0(1, "A1", (PROGRAM, "101")) });
			string b = WriteV0("b.ecf", new[] { V0(1, "B1", (PROGRAM, "201")), V0(2, "B2", (PROGRAM, "202")) });
			// The missing third file is dropped from the join instead of failing it, as SourceName
			// shows.
			using (cEcfConfiguration oEcf = new cEcfConfiguration(a + ";" + b + ";" + Path.Combine(m_sFolder, "no.ecf")))
			{
				Assert.Equal(a + ";" + b, oEcf.SourceName);
				// Feature 1 is in both files; A1 from the first file stays and B1 is ignored,
				// while B2 adds a new id.
				Assert.Equal(new[] { "A0", "A1", "B2" }, new[] { 0, 1, 2 }.Select(i => oEcf.GetFeature(i).Description));
				// A program both files define keeps the codes of the features each one brings.
				Assert.Equal(new object[] { 100, 101, 202 }, new[] { 0, 1, 2 }.Select(i => oEcf.GetProgramCode("PROG1", i).Value));
			}
		}

		[Fact]
		public void ExtensionFile_AddsClassNamesToItsFeatures()
		{
			// The extension is read from the catalogue path with "x" appended.
			string sPath = Write("ext.ecf", "ECF_RS_3", "11;1;0;0;0;0;0;0;-1;0;1;1;0;Uno", "11;1;0;0;0;0;0;0;-1;0;2;1;0;Dos");
			// Feature 1 gets "uno_b" and not "uno_c" (only the first class counts), and its later
			// "UNO" entry is already present. Feature 2's empty entry adds nothing before "dos_b".
			// Feature 9 is not in the catalogue and is ignored without an error.
			File.WriteAllText(sPath + "x", "<ExtensionECF><Feature IdFeature=\"1\"><FeatureClass Name=\"uno_b\"/><FeatureClass Name=\"uno_c\"/></Feature>"
				+ "<Feature IdFeature=\"2\"/><Feature IdFeature=\"1\"><FeatureClass Name=\"UNO\"></FeatureClass></Feature>"
				+ "<Feature IdFeature=\"9\"><FeatureClass Name=\"nueve\"/></Feature><Feature IdFeature=\"2\"><FeatureClass Name=\"dos_b\"/></Feature></ExtensionECF>");
			using (cEcfConfiguration oEcf = new cEcfConfiguration(sPath))
			{
				// The first class of each Feature is added unless the feature has it already (in any case).
				Assert.Equal(new[] { "Uno", "uno_b" }, oEcf.GetFeature(1).FeatureClasses);
				Assert.Equal(new[] { "Dos", "dos_b" }, oEcf.GetFeature(2).FeatureClasses);
				// Classes added by the extension take part in name lookups, ignoring case.
				Assert.Equal(2, oEcf.GetFeature("DOS_B").id);
			}
			// A different root element makes the constructor throw the invalid format message.
			File.WriteAllText(sPath + "x", "<Otro/>");
			Assert.Equal(LORVETEC.Data.ResourceHelper.GetString("EcfHandler.PromptInvalidFormat"), Assert.Throws<Exception>(() => new cEcfConfiguration(sPath)).Message);
		}

		[Fact]
		public void GetFeature_MatchesEachKindOfSymbology()
		{
			using (cEcfConfiguration oEcf = new cEcfConfiguration(WriteSymbologyCatalogue()))
			{
				// Level 2 is within 1-3, weight 1 within 0-1, and colour -1 accepts 7.
				cElement oLine = Symbology(eGeometryTypes.Line, 0, 2, 7, 0, 1);
				Assert.Equal(0, oEcf.GetFeature(oLine).id);
				// A match also writes the feature's class into the element's Name.
				Assert.Equal("Carretera", oLine.Name);
				// Level 4 falls outside 1-3; the next line fails because the geometry type
				// differs.
				Assert.Null(oEcf.GetFeature(Symbology(eGeometryTypes.Line, 0, 4, 7, 0, 1)));
				Assert.Null(oEcf.GetFeature(Symbology(eGeometryTypes.Polygon, 0, 2, 7, 0, 1)));
				// The layer stands in for the level; colour, style and weight still count.
				Assert.Equal(1, oEcf.GetFeature(Symbology(eGeometryTypes.Polygon, 0, 9, 3, 5, 9, Prop("layer", "edif"))).id);
				// Colour 4 differs from the feature's 3, so the layer match alone is not enough.
				Assert.Null(oEcf.GetFeature(Symbology(eGeometryTypes.Polygon, 0, 9, 4, 5, 9, Prop("layer", "edif"))));
				// An element with a layer and no level, as a DXF gives it.
				cElement oNoLevel = Symbology(eGeometryTypes.Polygon, 0, 9, 3, 5, 9, Prop("layer", "edif"));
				oNoLevel.pProperties = oNoLevel.pProperties.Skip(1).ToArray();
				Assert.Equal(1, oEcf.GetFeature(oNoLevel).id);
				Assert.Equal(2, oEcf.GetFeature(Symbology(eGeometryTypes.Point, eGeometryStates.Symbol, 1, 0, 0, 0, Prop("symbol", "arbol"))).id);
				Assert.Equal(3, oEcf.GetFeature(Symbology(eGeometryTypes.Point, eGeometryStates.Text, 10, 0, 0, 0, Prop("height", 2.5), Prop("idfont", 2), Prop("justification", 3))).id);
				Assert.Null(oEcf.GetFeature(Symbology(eGeometryTypes.Point, eGeometryStates.Text, 10, 0, 0, 0, Prop("height", 3.0), Prop("idfont", 2), Prop("justification", 3))));
				// DGN levels past 63 and weights up to 31 are listed; values past any list are simply not in it.
				Assert.Equal(4, oEcf.GetFeature(Symbology(eGeometryTypes.Line, 0, 100, 0, 0, 25)).id);
				// Level 5000, style 0x7FFFFF00 and weight 40 give null without throwing.
				Assert.Null(oEcf.GetFeature(Symbology(eGeometryTypes.Line, 0, 5000, 0, 0x7FFFFF00, 40)));
				// Versions 1 and 2 do not trust the element's stored feature.
				Assert.Null(oEcf.GetFeature(Element(eGeometryTypes.Line, 3)));
			}
		}

		[Fact]
		public void NormalizeProperties_WritesTheFeatureSymbologyAndPaletteColour()
		{
			// 768 bytes make 256 RGB triplets; i % 251 keeps each byte distinct within the first
			// entries.
			byte[] pPalette = new byte[768];
			for (int i = 0; i < pPalette.Length; i++)
				pPalette[i] = (byte)(i % 251);
			string sPalette = Path.Combine(m_sFolder, "paleta.pal");
			File.WriteAllBytes(sPalette, pPalette);
			using (cEcfConfiguration oEcf = new cEcfConfiguration(WriteSymbologyCatalogue(), sPalette))
			{
				// Entry 3 starts at byte 9, so its bytes are 9, 10 and 11, packed red | green << 8
				// | blue << 16.
				Assert.Equal(9 | 10 << 8 | 11 << 16, oEcf.ColorPalette[3]);
				cElement oPolygon = Element(eGeometryTypes.Polygon, -9999, 0, 0, 1, 1, 1, 0);
				// The table's field order sets the order of the properties written back, and it is
				// the order the next assertion checks.
				cFieldsDef oTable = new cFieldsDef(new[] { Prop("shape", 0), Prop("Feature", 0), Prop("Level", 0), Prop("Color", 0), Prop("Style", 7), Prop("Weight", 7), Prop("Layer", ""), Prop("rgbcolor", 0) });
				Assert.True(oEcf.GetFeature(1).NormalizeProperties(oPolygon, oTable));
				// Feature 1 is level 5 and colour 3. Its style and weight -1 come out as 0, the
				// layer is upper-cased to "EDIF", and rgbcolor takes palette entry 3.
				Assert.Equal(new object[] { eGeometryTypes.Polygon, 1, 5, 3, 0, 0, "EDIF", 9 | 10 << 8 | 11 << 16 }, oPolygon.pProperties.Select(p => p.Value));

				cElement oText = Element(eGeometryTypes.Point, -9999, 0, 0);
				oText.State = eGeometryStates.Text;
				oText.pProperties = new[] { Prop("font", "Courier"), Prop("idfont", 0), Prop("justification", 9), Prop("height", 1.0) };
				// With no table, the element keeps its own properties in their own order.
				Assert.True(oEcf.GetFeature(3).NormalizeProperties(oText, (cFieldsDef)null));
				// The font becomes "Arial". Idfont and justification take the first values of
				// their ranges 1-2 and 0-3, and height is the feature's 2.5.
				Assert.Equal(new object[] { "Arial", 1, 0, 2.5 }, oText.pProperties.Select(p => p.Value));
			}
		}

		[Fact]
		public void GetBasicSymbology_TakesTheFirstValuesAndConvertsDgnStyles()
		{
			using (cEcfConfiguration oEcf = new cEcfConfiguration(WriteSymbologyCatalogue()))
			{
				Assert.True(oEcf.GetFeature(5).GetBasicSymbology(out int l, out int c, out int s, out int w));
				Assert.Equal((1, 1, 6, 2), (l, c, s, w));
				Assert.True(oEcf.GetFeature(5).GetBasicSymbology(true, out l, out c, out s, out w));
				// With the DGN flag, style 6 comes back as 4; level, colour and weight are left as
				// they were.
				Assert.Equal(4, s);
				Assert.False(oEcf.GetFeature(6).GetBasicSymbology(out l, out c, out s, out w));
				// Failure still sets the outputs, leaving level 1 and zeros.
				Assert.Equal((1, 0, 0, 0), (l, c, s, w));
			}
		}

		[Fact]
		public void Continuities_MatchTheOtherFeaturesObjectAndMainEnumeration()
		{
			string[][] pFeatures = {
				V0(1, "Regla", (CONTINUITY, "2-1*5*0-3*7*35")),
				V0(2, "Objeto 5", (IO, "5")),
				V0(3, "Objeto 7 enumerado", (IO, "7"), (MAINENUM, "35")),
				V0(4, "Objeto 7 otro", (IO, "7"), (MAINENUM, "34")) };
			using (cEcfConfiguration oEcf = new cEcfConfiguration(WriteV0("cont.ecf", pFeatures)))
			{
				cEcfConfiguration.cFeature oRule = oEcf.GetFeature(1);
				// Feature 2 matches on IO 5. Feature 3 matches on IO 7 with main enumeration 35,
				// while feature 4 has IO 7 but enumeration 34 and gets None.
				Assert.Equal(new[] { cEcfConfiguration.cFeature.eContinuityTypes.Analytical3D, cEcfConfiguration.cFeature.eContinuityTypes.Single2D, cEcfConfiguration.cFeature.eContinuityTypes.None },
					new[] { 2, 3, 4 }.Select(i => oRule.GetContinuityType(oEcf.GetFeature(i))).ToArray());
				// The check is one-way: feature 2 has no continuity rule of its own, so asking it
				// about the rule feature gives None.
				Assert.Equal(cEcfConfiguration.cFeature.eContinuityTypes.None, oEcf.GetFeature(2).GetContinuityType(oRule));
			}
		}

		[Fact]
		public void Attributes_DecodeFeatureIdsForTheIdcrSearch()
		{
			// Two records (high 1 low 5, then 10), a record whose fourth word is not 2, and a record cut short at the end.
			int[] pAttributes = { 0x1000, 24721, 0xf81, 2, 5, 1, 0, 0, 0x1000, 6513, 0xf81, 2, 10, 0, 0, 0, 0x1000, 14664, 0xf81, 3, 8, 0, 0, 0, 0x1000, 24162, 0xf81, 2, 12 };
			// The third record is skipped because its fourth word is 3, and the truncated last
			// record adds nothing.
			Assert.Equal(new[] { 65541, 10 }, cEcfConfiguration.GetFeaturesFromAttributes(pAttributes));
			Assert.Empty(cEcfConfiguration.GetFeaturesFromAttributes(null));

			using (cEcfConfiguration oEcf = new cEcfConfiguration(WriteIdcrCatalogue()))
			{
				cElement oTagged = Element(eGeometryTypes.Line, -9999, 0, 0, 1, 1);
				oTagged.pProperties = new[] { new cProperty("attributes", ePropertyTypes.Integer, pAttributes) };
				cElement oLabel = Element(eGeometryTypes.Point, 12, 0, 0), oOther = Element(eGeometryTypes.Line, 3, 0, 0, 1, 1);
				// oTagged has no feature id of its own, but its attributes decode to 10, the
				// boundary, so it lands in oLines. oLabel is the centroid 12 and lands in oTexts.
				// oOther, feature 3, belongs to neither list.
				Assert.True(oEcf.GetElementsByIDCR(7, new cElements(new[] { oTagged, oLabel, oOther }), false, true, out cElements oLines, out cElements oTexts, out int iRegion));
				// iRegion reports 11, the region feature of IDCR 7.
				Assert.Equal((oTagged, oLabel, 11), (oLines.Cast<cElement>().Single(), oTexts.Cast<cElement>().Single(), iRegion));
				// IDCR 8 is not in the catalogue, so the call fails even on an empty element set.
				Assert.False(oEcf.GetElementsByIDCR(8, new cElements(), false, true, out oLines, out oTexts));
			}
		}

		#endregion

		#region Errors

		/// <summary>Error features: 0 a line (point figures), 1 an ellipse (circles), 2 a polygon (envelopes).</summary>
		private static cEcfConfiguration ErrorCatalogue()
		{
			cEcfConfiguration oEcf = new cEcfConfiguration();
			// Layout 1 takes ids from line order, so the three error features are 0, 1 and 2. The
			// second line's level 2 and colour 4 reappear on the circle figure below.
			Assert.True(oEcf.Open(1, new[] { "11;1;-1;-1;-1;Error puntual", "15;2;4;0;0;Error circular", "6;3;-1;-1;-1;Error de área" }));
			return oEcf;
		}

		[Fact]
		public void ErrorsHandler_AppendsEachFigureAndRaisesTheEvents()
		{
			using (cEcfConfiguration oEcf = ErrorCatalogue())
			{
				Errors oErrors = oEcf.ErrorsHandler;
				int iAdded = 0;
				// Cancelling every Warning in OnAddingError is what makes the last AppendError
				// below return false.
				oErrors.OnAddingError += (ecf, el, code, st, loc, fig, e) => e.Cancel = st == Errors.eErrorStates.Warning;
				oErrors.OnAddedError += (ecf, el, code, st, loc, fig) => iAdded++;
				cElement oLine = Element(eGeometryTypes.Line, -9999, 0, 0, 10, 10);
				tPoint3D oAt = new tPoint3D(5, 5, 0);

				// Adding an error appends its figure built from the error feature, and
				// OnAddedError counts it.
				Assert.True(oErrors.AppendError(oLine, 0, Errors.eErrorStates.Normal, oAt));
				Assert.True(oErrors.AppendError(oLine, 1, Errors.eErrorStates.Fictitious, oAt));
				Assert.True(oErrors.AppendError(oLine, 2, Errors.eErrorStates.Normal));
				// The same element, code, state and location again is refused as a duplicate.
				Assert.False(oErrors.AppendError(oLine, 0, Errors.eErrorStates.Normal, oAt));
				Assert.False(oErrors.AppendError(oLine, 0, Errors.eErrorStates.Warning, new tPoint3D(1, 1, 0)));
				// Three added: one duplicate and one cancelled warning were refused, and neither
				// raised OnAddedError.
				Assert.Equal((3, 3), (iAdded, oErrors.TotalErrorsCount));

				cEcfConfiguration.cErrorItem[] pItems = oErrors.GetErrors(oLine);
				Assert.Equal(new[] { 0, 1, 2 }, pItems.Select(i => i.Code));
				// A 2-unit square closed at (4,4) and ending at the location; a circle of radius 1; the element's envelope.
				Assert.Equal(new[] { new tPoint3D(4, 4, 0), new tPoint3D(4, 6, 0), new tPoint3D(6, 6, 0), new tPoint3D(6, 4, 0), new tPoint3D(4, 4, 0), oAt }, pItems[0].Figure.Geometry.pPoints);
				// The circle's first point lies one unit right of the location, so its radius is
				// 1.
				Assert.Equal(1, pItems[1].Figure.Geometry.pPoints[0].x - oAt.x, 9);
				Assert.Equal(eGeometryTypes.Line, pItems[2].Figure.Type);
				// With no location, error 2 takes the element's envelope, whose x values are 0 and
				// 10 for the line from (0,0) to (10,10).
				Assert.Equal(new[] { 0.0, 10.0 }, pItems[2].Figure.Geometry.pPoints.Select(p => p.x).Distinct().OrderBy(x => x));
				// The figures carry the error feature's symbology.
				Assert.Equal(new object[] { 1, 2, 4 }, new[] { "Feature", "Level", "Color" }.Select(s => pItems[1].Figure.GetProperty(s).Value));
				// Filtering by state returns only the Fictitious code-1 error.
				Assert.Single(oErrors.GetErrors(oLine, Errors.eErrorStates.Fictitious));

				// An unknown error code throws, with {0} filled by the code and {1} by the
				// catalogue's source name.
				Assert.Equal(LORVETEC.Data.ResourceHelper.GetString("EcfConfiguration.PromptInvalidErrorID").Replace("{0}", "9").Replace("{1}", "__memory__"),
					Assert.Throws<Exception>(() => oErrors.AppendError(oLine, 9, Errors.eErrorStates.Normal)).Message);
				// Removing by code leaves the other two errors; removing without a code clears the
				// element.
				Assert.True(oErrors.RemoveErrors(oLine, 1));
				Assert.Equal(2, oErrors.TotalErrorsCount);
				Assert.True(oErrors.RemoveErrors(oLine));
				Assert.Empty(oErrors.AvaliableElementsWithErrors());
			}
		}

		[Fact]
		public void ErrorsHandler_SavesEachModeAndReloadsOntoTheElements()
		{
			cGisFile oFile = WriteLines("red.shp", 3);
			string sSource = oFile.SourceName;
			string sErrorFile = Path.Combine(m_sFolder, "red.error.shp"), sGlobal = Path.Combine(m_sFolder, "global.error.shp");
			try
			{
				using (cEcfConfiguration oEcf = ErrorCatalogue())
				{
					Errors oErrors = oEcf.ErrorsHandler;
					// A deleted element keeps its slot until the source is saved and opened again.
					Assert.True(oFile.DeleteElement(0, true));
					Assert.True(oErrors.AppendError(oFile.FeatureCursor.GetElement(1, true), 0, Errors.eErrorStates.Warning, new tPoint3D(12, 3, 0)));
					Assert.True(oErrors.AppendError(oFile.FeatureCursor.GetElement(2, true), 2, Errors.eErrorStates.Normal));
					// This Resolved error is not saved: the callback below counts 2, and element 2
					// reloads with code 2 only.
					Assert.True(oErrors.AppendError(oFile.FeatureCursor.GetElement(2, true), 0, Errors.eErrorStates.Resolved, new tPoint3D(25, 5, 0)));

					oErrors.SerializingMode = Errors.eSerializingModes.SkipSaving;
					// SkipSaving makes SaveAs write nothing and return false.
					Assert.False(oErrors.SaveAs(oFile, false, null));
					oErrors.SerializingMode = Errors.eSerializingModes.OneToOne;
					int iSaved = 0;
					Assert.True(oErrors.SaveAs(oFile, false, (ecf, el, code, st, loc, fig) => iSaved++));
					Assert.Equal(2, iSaved);
					// OneToOne writes one error file named after the source, next to it; no global
					// file appears.
					Assert.True(File.Exists(sErrorFile));
					Assert.False(File.Exists(sGlobal));

					Action<string> AssertReloaded = sWhen =>
					{
						// Clearing first ensures the errors checked next come from the file, not
						// from memory.
						oErrors.Clear();
						Assert.True(oErrors.LoadFromFile(oFile, null), sWhen);
						cElement[] pElements = oErrors.AvaliableElementsWithErrors().OrderBy(e => e.id).ToArray();
						Assert.Equal(new object[] { 1, 2 }, pElements.Select(e => e.GetProperty("Codigo").Value));
						cEcfConfiguration.cErrorItem oWarning = oErrors.GetErrors(pElements[0]).Single();
						Assert.Equal((0, Errors.eErrorStates.Warning, new tPoint3D(12, 3, 0)), (oWarning.Code, oWarning.State, oWarning.Location));
						Assert.Equal(2, oErrors.GetErrors(pElements[1]).Single().Code);
					};
					AssertReloaded("in the same session");
					// Closing and reopening the source shows the errors reattach to elements read
					// again from disk.
					oFile.Close();
					Assert.True(oFile.Open(sSource, false, false));
					AssertReloaded("after opening the source again");

					oErrors.SerializingMode = Errors.eSerializingModes.AllToOne;
					// AllToOne writes the shared global file, and reloading from it yields the
					// same errors.
					Assert.True(oErrors.SaveAs(oFile, false, null));
					Assert.True(File.Exists(sGlobal));
					AssertReloaded("from the global file");
				}
			}
			finally
			{
				// Closed in finally so the source shapefile is released even when an assertion
				// fails.
				oFile.Close();
			}
		}

		#endregion

		#region Topology

		/// <summary>
		/// A 20x10 rectangle split by a line that overshoots it at x=10 (no shared vertices: the lines must be noded), an
		/// island square 2..4 in its left half (a closed line, or an open-ringed polygon), and a dangling line.
		/// </summary>
		private static cElement[] Boundaries(int idFeature, eGeometryTypes eIsland)
		{
			// A line island repeats its first point to close; a polygon island leaves the ring
			// open and relies on polygon closure.
			cElement oIsland = eIsland == eGeometryTypes.Line ? Element(eIsland, idFeature, 2, 2, 4, 2, 4, 4, 2, 4, 2, 2) : Element(eIsland, idFeature, 2, 2, 4, 2, 4, 4, 2, 4);
			return new[] { Element(eGeometryTypes.Line, idFeature, 0, 0, 0, 10, 20, 10, 20, 0, 0, 0), Element(eGeometryTypes.Line, idFeature, 10, -2, 10, 12),
				oIsland, Element(eGeometryTypes.Line, idFeature, 20, 5, 30, 5) };
		}

		private static cElement Centroid(double x, double y, int idFeature, string sName)
		{
			cElement oCentroid = Element(eGeometryTypes.Point, idFeature, x, y);
			oCentroid.Name = sName;
			oCentroid.pProperties = new[] { new cProperty("shape", ePropertyTypes.System, eGeometryTypes.Point), new cProperty("Feature", ePropertyTypes.Integer, idFeature), Prop("Nombre", sName) };
			return oCentroid;
		}

		[Fact]
		public void CreateTopology_ClosesThePolygonsAroundEachCentroid()
		{
			cElement[] pCentroids = { Centroid(6, 5, 1, "izquierda"), Centroid(3, 3, 1, "isla"), Centroid(15, 5, 1, "derecha"), Centroid(16, 6, 1, "repetido"), Centroid(30, 30, 1, "fuera") };
			// Boundaries carry feature 5 while the centroids carry 1; the polygons take the
			// centroid's feature.
			cElements oPolygons = new cTopology().CreateTopology(pCentroids.Concat(Boundaries(5, eGeometryTypes.Line)).ToArray());

			// "repetido" falls in the same right half as "derecha" and adds no polygon, and
			// "fuera" at (30,30) lies outside every ring.
			Assert.Equal(new[] { "izquierda", "isla", "derecha" }, oPolygons.Cast<cElement>().Select(p => p.Name));
			// Left half 10x10 = 100 minus the 2x2 island = 96, the island itself 4, and the right
			// half 100. The overshoot and the dangling line add no area.
			Assert.Equal(new[] { 96.0, 4.0, 100.0 }, oPolygons.Cast<cElement>().Select(p => Math.Round(p.GetArea(), 9)));
			cElement oLeft = oPolygons[0];
			Assert.Equal((eGeometryTypes.Polygon, 1, 2), (oLeft.Type, oLeft.idFeature, oLeft.Geometry.GetSafeNumParts()));
			// The outer ring is clockwise and the hole counter-clockwise, which is why (3,3) in
			// the island is not contained.
			Assert.Equal(new[] { false, true }, new[] { oLeft.Geometry[0].IsCCW(), oLeft.Geometry[1].IsCCW() });
			Assert.True(oLeft.IsPointContained(new tPoint3D(6, 5, 0)) && !oLeft.IsPointContained(new tPoint3D(3, 3, 0)));
			Assert.Equal(new object[] { eGeometryTypes.Polygon, 1, "izquierda" }, oLeft.pProperties.Select(p => p.Value));
			// The polygon gets its own copy of each property, so changing it does not touch the
			// centroid.
			Assert.NotSame(pCentroids[0].pProperties[1], oLeft.pProperties[1]);

			Assert.Empty(new cTopology().CreateTopology((cElements)null));
			// Centroids with no boundaries give no polygons.
			Assert.Empty(new cTopology().CreateTopology(new cElements(pCentroids), new cElements()));
		}

		[Fact]
		public void CreateTopology_ByIdcr_BuildsTheRegionsOfEachRule()
		{
			using (cEcfConfiguration oEcf = new cEcfConfiguration(WriteIdcrCatalogue()))
			{
				cElement[] pElements = new[] { Centroid(6, 5, 12, "A"), Centroid(15, 5, 3, "otra entidad"), Centroid(16, 6, 12, "ignorado") }.Concat(Boundaries(10, eGeometryTypes.Polygon)).ToArray();
				// The predicate excludes "ignorado", and "otra entidad" has feature 3, which is in
				// no IDCR rule, so only centroid "A" forms a region.
				cElements oRegions = new cTopology().CreateTopology(new cElements(pElements), oEcf, e => e.Name == "ignorado");

				cElement oRegion = oRegions.Cast<cElement>().Single();
				// The region takes feature 11 from IDCR 7, the name of centroid "A" and the left
				// half's 96 units.
				Assert.Equal((11, 11, "A", 96.0), (oRegion.idFeature, oRegion.GetProperty("Feature").Value, oRegion.Name, oRegion.GetArea()));
				// The centroid keeps its own Feature value of 12.
				Assert.Equal(12, pElements[0].GetProperty("Feature").Value);
				// Without a catalogue no rule applies, so the result is empty.
				Assert.Empty(new cTopology().CreateTopology(new cElements(pElements), (cEcfConfiguration)null));
			}
		}

		#endregion
	}
}
