/*
 * Runs the data layer end to end on the SQLite-backed OLE DB provider. It covers personal
 * geodatabases, point tables, ArcSDE layers in SQL Server catalogs, versioned tables, linked
 * tables and the shared table methods, then rules and error paths. Each test gets a fresh
 * temporary folder, and LORVETEC_SQLSERVER_FOLDER points at it, so a SQL Server Data Source and
 * Initial Catalog open <folder>/<server>/<catalog>.db. Dispose restores the variable and the
 * culture and removes the folder. Databases are made from templates that ResourceHelper saves,
 * filled through the library's own calls, and read back with Read.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using LORVETEC.Data;
using LORVETEC.Graphics.GeomEngine;
using Xunit;
using static LORVETEC.Tests.TestPoints;

namespace LORVETEC.Tests
{
	public class DatabaseTests : IDisposable
	{
		/// <summary>
		/// A unique folder per instance; xUnit builds one instance per test, so tests do not share
		/// files.
		/// </summary>
		private readonly string m_sFolder = Path.Combine(Path.GetTempPath(), "db_" + Guid.NewGuid().ToString("N"));
		private readonly CultureInfo m_oCulture = Thread.CurrentThread.CurrentCulture;

		/// <summary>
		/// The runner (-noappdomain) reads its own configuration, not this assembly's app.config: the
		/// providers that app.config registers are put in the place of the system's ones.
		/// </summary>
		public DatabaseTests()
		{
			Directory.CreateDirectory(m_sFolder);
			// The provider's connection reads this variable, ahead of the appSettings key, each
			// time it resolves a catalog file, so setting it here is enough.
			Environment.SetEnvironmentVariable("LORVETEC_SQLSERVER_FOLDER", m_sFolder);
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("LORVETEC_SQLSERVER_FOLDER", null);
			// Puts back the culture a test may switch, as the es-ES versioning test does.
			Thread.CurrentThread.CurrentCulture = m_oCulture;
			Directory.Delete(m_sFolder, true);
		}

		#region Helpers

		/// <summary>
		/// Builds an element of the given type with one geometry part per point array and three
		/// properties matching the Seed fields: code 2 gives Codigo 2, Nombre "elemento 2", Valor
		/// 2.25.
		/// </summary>
		private static cElement Element(eGeometryTypes eType, int iCode, params tPoint3D[][] pParts)
		{
			cElement oElement = new cElement();
			oElement.Type = eType;
			foreach (tPoint3D[] p in pParts)
				oElement.Geometry.Add(p, true);
			oElement.pProperties = new cProperty[] {
				new cProperty("Codigo", ePropertyTypes.Integer, iCode), new cProperty("Nombre", ePropertyTypes.String, "elemento " + iCode),
				new cProperty("Valor", ePropertyTypes.Double, iCode + 0.25) };
			return oElement;
		}

		/// <summary>An open, empty shapefile with the attribute fields, as the seed of a new table.</summary>
		private cShpFileIO Seed(eShapeFileType eType)
		{
			cShpFileIO oSeed = new cShpFileIO();
			// The shape type number in the file name keeps seeds of different types apart in the
			// one folder.
			Assert.True(oSeed.Create(Path.Combine(m_sFolder, "seed" + (int)eType + ".shp"), eType));
			// Field names must match the properties Element sets: Codigo has 9 digits, Nombre 30
			// characters, Valor 12 digits with 3 decimals.
			oSeed.AddField("Codigo", ePropertyTypes.Integer, 9, 0);
			oSeed.AddField("Nombre", ePropertyTypes.String, 30, 0);
			oSeed.AddField("Valor", ePropertyTypes.Double, 12, 3);
			return oSeed;
		}

		/// <summary>
		/// Reads an element in two steps: GetElementDef fills the counts and the extent, then the
		/// arrays are sized from those counts and GetElement fills them.
		/// </summary>
		private static cElement Read(IGisRecordset oRecordset, int index)
		{
			cElement oElement = new cElement();
			oElement.pExtent = new cExtent();
			Assert.True(oRecordset.GetElementDef(index, oElement));
			// Must come after GetElementDef, which gives NumPoints; pIxParts is made only when
			// there is more than one part.
			oElement.Geometry.pPoints = new tPoint3D[oElement.Geometry.NumPoints];
			if (oElement.Geometry.NumParts > 1)
				oElement.Geometry.pIxParts = new int[oElement.Geometry.NumParts];
			Assert.True(oRecordset.GetElement(index, oElement, true));
			return oElement;
		}

		/// <summary>A geodatabase class "Parcelas" with the elements; returns its source name.</summary>
		private string Geodatabase(string sName, params cElement[] pElements)
		{
			// The source name of the class Parcelas in <sName>.mdb in the test folder.
			string sSource = cGmdbFileIO.GetFeatureConnectionName(Path.Combine(m_sFolder, sName + ".mdb"), "Parcelas");
			// The polygon seed gives the shape type and fields; the seed and the geodatabase are
			// both disposed after the appends.
			using (cShpFileIO oSeed = Seed(eShapeFileType.Polygon))
			using (cGmdbFileIO oGmdb = new cGmdbFileIO())
			{
				Assert.True(oGmdb.Create(sSource, oSeed, null));
				foreach (cElement oElement in pElements)
					Assert.True(oGmdb.AppendElement(oElement, null) > 0);
			}
			return sSource;
		}

		private static object[] Codes(IGisRecordset oRecordset)
		{
			// Sorted, so the comparison does not depend on row order after updates, deletes or
			// appends.
			return Enumerable.Range(0, oRecordset.GetRecordCount()).Select(i => Read(oRecordset, i).GetProperty("Codigo").Value).OrderBy(o => o).ToArray();
		}

		/// <summary>Runs the statements on the database of the connection string.</summary>
		private static void Execute(string sConnection, params string[] pSQL)
		{
			// One connection and one command run all the statements in the order given, so a later
			// statement can use a table an earlier one created.
			using (IDbConnection oConnection = AdoHelper.OpenConnection(sConnection))
			using (IDbCommand oCommand = oConnection.CreateCommand())
				foreach (string sSQL in pSQL)
				{
					oCommand.CommandText = sSQL;
					oCommand.ExecuteNonQuery();
				}
		}

		/// <summary>A closed 10 x 10 square from (x, 0).</summary>
		private static cElement Square(int iCode, double x)
		{
			// Pts takes z first, then x, y pairs: Square(1, 0) is (0,0), (0,10), (10,10), (10,0),
			// (0,0) at z 0.
			return Element(eGeometryTypes.Polygon, iCode, Pts(0, x, 0, x, 10, x + 10, 10, x + 10, 0, x, 0));
		}

		/// <summary>The geodatabase template as the SQL Server catalog of an ArcSDE database.</summary>
		private void SdeCatalog(string sServer, string sCatalog)
		{
			// Writes the template where the provider looks for Data Source sServer and Initial
			// Catalog sCatalog: <folder>/<server>/<catalog>.db.
			Directory.CreateDirectory(Path.Combine(m_sFolder, sServer));
			Assert.True(ResourceHelper.SaveFile("GmdbTemplate.mdb", Path.Combine(m_sFolder, sServer, sCatalog + ".db")));
		}

		#endregion

		#region One test per job

		[Fact]
		public void PersonalGeodatabase_CreatesAppendsReadsUpdatesDeletesAndSearches()
		{
			// Element 2 has two rings, 100..110 and 200..210, so multi-part polygons are written
			// and read.
			cElement[] pElements = { Square(1, 0), Element(eGeometryTypes.Polygon, 2, Pts(0, 100, 100, 100, 110, 110, 110, 100, 100), Pts(0, 200, 200, 200, 210, 210, 210, 200, 200)) };
			string sSource = Geodatabase("datos", pElements);
			using (cGmdbFileIO oGmdb = new cGmdbFileIO())
			{
				Assert.True(oGmdb.Open(sSource, false));
				Assert.Equal(2, oGmdb.GetRecordCount());
				Assert.Equal(eShapeFileType.Polygon, oGmdb.GetShapeType());
				for (int i = 0; i < 2; i++)
					AssertSame(pElements[i], Read(oGmdb, i));
				Assert.Equal(new[] { "Parcelas" }, cGmdbFileIO.AvailableFeatures(Path.Combine(m_sFolder, "datos.mdb")));
				// Distinct values of a field; with the "> 1" condition on Codigo only 2 remains.
				Assert.Equal(new object[] { "elemento 1", "elemento 2" }, oGmdb.GetDistinctFieldValues("Nombre").ToArray());
				Assert.Equal(new object[] { 2 }, oGmdb.GetDistinctFieldValues("Codigo", "> 1", null).ToArray());

				// An element as read, with its key, changed.
				cElement oChanged = Read(oGmdb, 0);
				// Element 1 becomes a 20..30 square with code 5, and the extent read with it is
				// dropped.
				oChanged.Geometry = Element(eGeometryTypes.Polygon, 5, Pts(0, 20, 20, 20, 30, 30, 30, 30, 20, 20, 20)).Geometry;
				oChanged.pExtent = null;
				oChanged.SetProperty("Codigo", 5);
				oChanged.SetProperty("Nombre", "elemento 5");
				Assert.True(oGmdb.UpdateElement(0, oChanged, null) > 0);
				AssertSame(oChanged, Read(oGmdb, 0));
				// The box 105..106 lies inside element 2's first ring and away from the moved
				// element, so only code 2 is found.
				cElements oFound = oGmdb.ResolveSpatialSQL(null, new cExtent(105, 105, 106, 106, 0, 0), null);
				Assert.Equal(new object[] { 2 }, oFound.Cast<cElement>().Select(o => o.GetProperty("Codigo").Value));
				oFound = oGmdb.ResolveQuerySQL(null, "[Nombre] = 'elemento 5'", null);
				Assert.Equal(new object[] { 5 }, oFound.Cast<cElement>().Select(o => o.GetProperty("Codigo").Value));
				// Deletes record 1 (code 2); reopening below shows one record left.
				Assert.True(oGmdb.DeleteElement(1));
			}
			using (cGmdbFileIO oGmdb = new cGmdbFileIO())
			{
				Assert.True(oGmdb.Open(sSource, true));
				Assert.Equal(1, oGmdb.GetRecordCount());
			}
		}

		[Fact]
		public void PointTable_ReadsRowsAsPointsAndWritesNewOnes()
		{
			string sDatabase = Path.Combine(m_sFolder, "puntos.mdb");
			string sConnection = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + sDatabase + ";";
			Assert.True(ResourceHelper.SaveFile("MdbTemplate.mdb", sDatabase));
			// Id is the key, and CoordX, CoordY and Cota become each point's x, y and z.
			Execute(sConnection, "CREATE TABLE [Estaciones] ([Id] INTEGER, [Nombre] VARCHAR(20), [CoordX] DOUBLE, [CoordY] DOUBLE, [Cota] DOUBLE, PRIMARY KEY ([Id]))",
				"INSERT INTO [Estaciones] VALUES (7, 'Norte', 500100.5, 4400200.25, 650.5)", "INSERT INTO [Estaciones] VALUES (9, 'Sur', 500300, 4400000, 610)");
			// Names the key and the x, y and z columns; because a z column is given, the shape
			// type is PointZ.
			string sSource = cGpntFileIO.GetFeatureConnectionName(sDatabase, "Estaciones", "Id", "CoordX", "CoordY", "Cota");

			using (cGpntFileIO oPoints = new cGpntFileIO())
			{
				Assert.True(oPoints.Open(sSource, false));
				Assert.Equal(2, oPoints.GetRecordCount());
				Assert.Equal(eShapeFileType.PointZ, oPoints.GetShapeType());
				cElement oNorth = Read(oPoints, 0);
				Assert.Equal(eGeometryTypes.Point, oNorth.Type);
				Assert.Equal(new tPoint3D(500100.5, 4400200.25, 650.5), oNorth.Geometry.pPoints[0]);
				Assert.Equal("Norte", oNorth.GetProperty("Nombre").Value);

				cElement oNew = Element(eGeometryTypes.Point, 0, Pts(700, 500200, 4400100));
				oNew.pProperties = new[] { new cProperty("Nombre", ePropertyTypes.String, "Centro") };
				// The new element gives no Id; the test expects 10, one past the largest existing
				// key, 9.
				Assert.Equal(10, oPoints.AppendElement(oNew, null));
			}
			using (cGpntFileIO oPoints = new cGpntFileIO())
			{
				Assert.True(oPoints.Open(sSource, true));
				// Row index 2 is the appended row.
				cElement oRead = Read(oPoints, 2);
				Assert.Equal(new tPoint3D(500200, 4400100, 700), oRead.Geometry.pPoints[0]);
				Assert.Equal(10, oRead.GetProperty("Id").Value);
				Assert.Equal("Centro", oRead.GetProperty("Nombre").Value);
			}
		}

		[Fact]
		public void SdeLayer_WritesThroughTheShapeCodecReadsBackAndLists()
		{
			SdeCatalog("srv", "car");
			// Server "srv", catalog "car", layer "car.parcelas"; the database is the file
			// SdeCatalog wrote.
			string sSource = cDbmsFileIO.GetFeatureConnectionName("srv", "car", "usuario", "clave", "car.parcelas");
			// The first ring of the second element is left open: the layer closes it, at the start
			// of the ring it writes reversed (D C B A D, read back as D A B C D).
			cElement[] pElements = { Element(eGeometryTypes.Polygon, 1, Pts(0, 500000, 4400000, 500000, 4400010, 500010, 4400010, 500010, 4400000, 500000, 4400000)),
				Element(eGeometryTypes.Polygon, 2, Pts(0, 500100, 4400000, 500100, 4400010, 500110, 4400010, 500110, 4400000), Pts(0, 500200, 4400000, 500200, 4400010, 500210, 4400010, 500200, 4400000)) };
			// z for all 8 points of element 2: 4 in the open first ring, 4 in the closed second
			// ring.
			double[] pZ = { 600, 601.5, 603, 604.5, 606, 607.5, 609, 606 };
			for (int i = 0; i < pZ.Length; i++)
				pElements[1].Geometry.pPoints[i].z = pZ[i];
			using (cShpFileIO oSeed = Seed(eShapeFileType.PolygonZ))
			using (cDbmsFileIO oDbms = new cDbmsFileIO())
			{
				Assert.True(oDbms.Create(sSource, oSeed, null));
				foreach (cElement oElement in pElements)
					Assert.True(oDbms.AppendElement(oElement, null) > 0);
			}
			// Builds what is expected back. The first ring reads as D A B C D with D = (500110,
			// 4400000), so its z are 604.5 (D's), 600, 601.5, 603 and 604.5; the second ring is
			// unchanged.
			pElements[1].Geometry = new cParts();
			pElements[1].Geometry.Add(Pts(0, 500110, 4400000, 500100, 4400000, 500100, 4400010, 500110, 4400010, 500110, 4400000), true);
			pElements[1].Geometry.Add(Pts(0, 500200, 4400000, 500200, 4400010, 500210, 4400010, 500200, 4400000), true);
			pZ = new[] { 604.5, 600, 601.5, 603, 604.5, 606, 607.5, 609, 606 };
			for (int i = 0; i < pZ.Length; i++)
				pElements[1].Geometry.pPoints[i].z = pZ[i];

			using (cDbmsFileIO oDbms = new cDbmsFileIO())
			{
				Assert.True(oDbms.Open(sSource, true));
				Assert.Equal(2, oDbms.GetRecordCount());
				for (int i = 0; i < 2; i++)
					AssertSame(pElements[i], Read(oDbms, i));
			}
			// Made again under another case, the layer is the one there is: it is not registered twice.
			using (cShpFileIO oSeed = Seed(eShapeFileType.PolygonZ))
			using (cDbmsFileIO oDbms = new cDbmsFileIO())
				Assert.True(oDbms.Create(cDbmsFileIO.GetFeatureConnectionName("srv", "car", "usuario", "clave", "car.Parcelas"), oSeed, null));
			// Only the name given at the first Create, in lower case, is listed.
			Assert.Equal(new[] { "car.parcelas" }, cDbmsFileIO.AvailableFeatures("srv", "car", "usuario", "clave"));
		}

		[Fact]
		public void SdeLayer_LayersOfTwoCatalogsAreMadeAndReadWithTheirOwnMetadata()
		{
			SdeCatalog("srv", "obras");
			SdeCatalog("srv", "riegos");
			string[] pSources = { cDbmsFileIO.GetFeatureConnectionName("srv", "obras", "usuario", "clave", "obras.parcelas"),
				cDbmsFileIO.GetFeatureConnectionName("srv", "riegos", "usuario", "clave", "riegos.balsas") };
			// Each catalog holds one square at a different x, so each layer can be matched to its
			// own element.
			cElement[] pElements = { Square(1, 500000), Square(2, 450000) };
			for (int i = 0; i < 2; i++)
				using (cShpFileIO oSeed = Seed(eShapeFileType.Polygon))
				using (cDbmsFileIO oDbms = new cDbmsFileIO())
				{
					Assert.True(oDbms.Create(pSources[i], oSeed, null));
					Assert.True(oDbms.AppendElement(pElements[i], null) > 0);
				}
			// A listing that fails drops the metadata read so far, as a new process starts without it.
			Assert.ThrowsAny<Exception>(() => cDbmsFileIO.AvailableFeatures("srv", "nada", "usuario", "clave"));
			for (int i = 0; i < 2; i++)
				using (cDbmsFileIO oDbms = new cDbmsFileIO())
				{
					// After the failed listing, each layer is opened again and must still read its
					// own element.
					Assert.True(oDbms.Open(pSources[i], true));
					AssertSame(pElements[i], Read(oDbms, 0));
				}
		}

		[Fact]
		public void VersionedTable_ChildEditedReadAndCombinedWithParent()
		{
			// A base class with squares 1 and 2; the child version Parcelas/Revision lives in the
			// same database.
			string sBase = Geodatabase("versiones", Square(1, 0), Square(2, 20));
			string sChild = IGisRecordset.ReplaceTableName(sBase, "Parcelas/Revision");
			using (cGmdbFileIO oBase = new cGmdbFileIO())
			{
				Assert.True(oBase.Open(sBase, false));
				// The Hashtable carries the child's description.
				Assert.True(Versioning.CreateVersionedRecordset(sChild, oBase, new Hashtable { { "Description", "Revisión de campo" } }));
				// The parent is listed before the child.
				Assert.Equal(new[] { "Parcelas", "Parcelas/Revision" }, oBase.AvailableVersions(false));
			}

			// RcstOfSource picks the recordset class for the source; for a child version the test
			// expects cGvrsFileIO.
			cGvrsFileIO oChild = (cGvrsFileIO)IGisRecordset.RcstOfSource(sChild);
			Assert.True(oChild.Open(sChild, false));
			Assert.Equal(new object[] { 1, 2 }, Codes(oChild));
			// Edits in the child: code 1 becomes 10, code 2 is deleted and code 3 appended, giving
			// 3 and 10 after reopening.
			cElement oChanged = Read(oChild, 0);
			oChanged.SetProperty("Codigo", 10);
			Assert.True(oChild.UpdateElement(0, oChanged, null) >= 0);
			Assert.True(oChild.DeleteElement(1));
			Assert.True(oChild.AppendElement(Square(3, 40), null) >= 0);
			// Like any recordset, the view keeps a row deleted in this session as an unreadable slot until it is opened again.
			Assert.False(oChild.GetElementDef(1, new cElement()));
			oChild.Close();
			Assert.True(oChild.Open(sChild, false));
			Assert.Equal(new object[] { 3, 10 }, Codes(oChild));
			using (cGmdbFileIO oBase = new cGmdbFileIO())
			{
				Assert.True(oBase.Open(sBase, true));
				// The base still holds 1 and 2: the child's edits stay in the child until
				// combined.
				Assert.Equal(new object[] { 1, 2 }, Codes(oBase));
			}

			// After combining, the base shows the child's rows, 3 and 10.
			Assert.True(oChild.CombineVersioningWithParent(false));
			oChild.Close();
			using (cGmdbFileIO oBase = new cGmdbFileIO())
			{
				Assert.True(oBase.Open(sBase, true));
				Assert.Equal(new object[] { 3, 10 }, Codes(oBase));
			}
		}

		[Fact]
		public void LinkedTable_PropertiesReadAndWrittenThroughTheKey()
		{
			string sSource = Geodatabase("principal", Square(1, 0));
			// The linked table lives in a second .mdb made from the plain template.
			string sLinked = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + Path.Combine(m_sFolder, "titulares.mdb") + ";";
			Assert.True(ResourceHelper.SaveFile("MdbTemplate.mdb", Path.Combine(m_sFolder, "titulares.mdb")));
			Execute(sLinked, "CREATE TABLE [Titulares] ([Clave] INTEGER, [Titular] VARCHAR(40), PRIMARY KEY ([Clave]))", "INSERT INTO [Titulares] VALUES (1, 'Ana')");
			// Links the table's Clave to the element's Codigo, so the square with Codigo 1 matches
			// row 1, Ana.
			cRelGeoDBInfo oLink = new cRelGeoDBInfo(sLinked, "Titulares", "Clave", "Codigo");
			cRelGeoDBInfo.CreateLkConnection(oLink);
			// After CreateLkConnection, the table definition includes the Titular field.
			Assert.NotNull(oLink.GetTableDef()["Titular"]);

			using (cGmdbFileIO oGmdb = new cGmdbFileIO())
			{
				Assert.True(oGmdb.Open(sSource, false));
				cElement oElement = Read(oGmdb, 0);
				oLink.LoadLkElementProps(oElement);
				Assert.Equal("Ana", oElement.GetProperty("Titular").Value);
				oElement.SetProperty("Titular", "Luis");
				// With false, the existing row 1 is changed to Luis; with true, below, row 2 for
				// the new element is added with Eva.
				oLink.UpdateElementProps(oElement, oGmdb, false);

				cElement oNew = Square(2, 50);
				oNew.pProperties = oNew.pProperties.Concat(new[] { new cProperty("Titular", ePropertyTypes.String, "Eva") }).ToArray();
				Assert.True(oGmdb.AppendElement(oNew, null) > 0);
				oLink.UpdateElementProps(oNew, oGmdb, true);
			}
			using (IDbConnection oConnection = AdoHelper.OpenConnection(sLinked))
			using (IDataReader oReader = AdoHelper.OpenRecordset(oConnection, "SELECT [Clave], [Titular] FROM [Titulares] ORDER BY [Clave]"))
			{
				// Evaluated lazily: each item calls Read and then reads that row, so row order and
				// row values are checked together.
				Assert.Equal(new[] { "1 Luis", "2 Eva" }, Enumerable.Range(0, 2).Select(i => oReader.Read() ? oReader.GetInt32(0) + " " + oReader.GetString(1) : null));
				Assert.False(oReader.Read());
			}
		}

		[Fact]
		public void CommonDatabaseMethods_CreateTableInsertUpdateAndDelete()
		{
			string sDatabase = Path.Combine(m_sFolder, "tabla.mdb");
			Assert.True(ResourceHelper.SaveFile("MdbTemplate.mdb", sDatabase));
			cFieldsDef oTableDef = new cFieldsDef(new cFieldDef("Clave", ePropertyTypes.Integer), new cFieldDef("Nombre", ePropertyTypes.String, 20),
				new cFieldDef("Valor", ePropertyTypes.Double), new cFieldDef("Forma", ePropertyTypes.Geometry));
			using (IDbConnection oConnection = AdoHelper.OpenConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + sDatabase))
			{
				// Creates table Datos with key Clave; its Forma column is Geometry-typed and holds
				// bytes.
				Assert.True(IGisRecordset.CreateTable(oTableDef, oConnection, "Datos", "Clave", true, false, "Nombre"));
				string sError;
				cProperty[] pKeys = new cProperty[3];
				for (int i = 0; i < 3; i++)
				{
					// A key property with a null value: each insert fills it, giving 1, 2 and 3.
					pKeys[i] = new cProperty("Clave", ePropertyTypes.Integer, null);
					// The quote in O'Donnell and the question mark in ¿Ana? check that text values
					// are stored exactly as given.
					cProperty[] pRow = { pKeys[i], new cProperty("Nombre", ePropertyTypes.String, i == 2 ? "O'Donnell" : "¿Ana?"),
						new cProperty("Valor", ePropertyTypes.Double, i + 0.5), new cProperty("Forma", ePropertyTypes.Geometry, new byte[] { 1, 2, (byte)i }) };
					Assert.True(IGisRecordset.UpdateDbProperties(pRow, null, oConnection, true, "Datos", "Clave", pKeys[i], out sError), sError);
					Assert.Equal(i + 1, pKeys[i].Value);
				}
				// Updates only Valor and Forma of the row with key 1; its Nombre stays "¿Ana?".
				Assert.True(IGisRecordset.UpdateDbProperties(new[] { new cProperty("Clave", ePropertyTypes.Integer, 1), new cProperty("Valor", ePropertyTypes.Double, 9.75),
					new cProperty("Forma", ePropertyTypes.Geometry, new byte[] { 7 }) }, null, oConnection, false, "Datos", "Clave", null, out sError), sError);
				// Deletes by a text value containing a quote, which removes row 3.
				Assert.True(IGisRecordset.DeleteDbRecord(oConnection, "Datos", "Nombre", "O'Donnell"));
				using (IDataReader oReader = AdoHelper.OpenRecordset(oConnection, "SELECT * FROM [Datos] ORDER BY [Clave]"))
				{
					Assert.True(oReader.Read());
					// Compared with exact CLR types (int, string, double, byte[]), which the
					// SQLite-backed reader gives from the declared column types.
					Assert.Equal(new object[] { 1, "¿Ana?", 9.75, new byte[] { 7 } }, Enumerable.Range(0, 4).Select(oReader.GetValue));
					Assert.True(oReader.Read());
					Assert.Equal(2, oReader.GetInt32(0));
					Assert.False(oReader.Read());
				}
			}
		}

		#endregion

		#region Rules and error paths

		[Fact]
		public void Geodatabase_HoldsSeveralClassesAndMultiPointsWithZ()
		{
			string sDatabase = Path.Combine(m_sFolder, "varias.mdb");
			// Three points, (1,2), (3,4) and (5,6), with z set to 100, 101 and 102.
			cElement oWells = Element(eGeometryTypes.Point, 3, Pts(0, 1, 2, 3, 4, 5, 6));
			for (int i = 0; i < 3; i++)
				oWells.Geometry.pPoints[i].z = 100 + i;
			// Each class makes its key index: index names are per table in Jet, per database in SQLite.
			using (cShpFileIO oSeed = Seed(eShapeFileType.Polygon))
			using (cGmdbFileIO oGmdb = new cGmdbFileIO())
				Assert.True(oGmdb.Create(cGmdbFileIO.GetFeatureConnectionName(sDatabase, "Parcelas"), oSeed, null));
			using (cShpFileIO oSeed = Seed(eShapeFileType.MultiPointZ))
			using (cGmdbFileIO oGmdb = new cGmdbFileIO())
			{
				Assert.True(oGmdb.Create(cGmdbFileIO.GetFeatureConnectionName(sDatabase, "Pozos"), oSeed, null));
				Assert.True(oGmdb.AppendElement(oWells, null) > 0);
			}
			// Both classes of the one database are listed.
			Assert.Equal(new[] { "Parcelas", "Pozos" }, cGmdbFileIO.AvailableFeatures(sDatabase));

			// ShapeType 2 is how ESRI registers a multipoint class.
			Execute("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + sDatabase, "UPDATE [GDB_GeomColumns] SET ShapeType = 2, HasZ = 1 WHERE TableName = 'Pozos'");
			using (cGmdbFileIO oGmdb = new cGmdbFileIO())
			{
				// Reopened after its registry row changed, the class must still be multipoint with
				// z, readable and appendable.
				Assert.True(oGmdb.Open(cGmdbFileIO.GetFeatureConnectionName(sDatabase, "Pozos"), false));
				Assert.Equal(eShapeFileType.MultiPointZ, oGmdb.GetShapeType());
				AssertSame(oWells, Read(oGmdb, 0));
				// The same element appended again is read back at index 1.
				Assert.True(oGmdb.AppendElement(oWells, null) > 0);
				AssertSame(oWells, Read(oGmdb, 1));
			}
		}

		[Fact]
		public void Geodatabase_SearchSkipsRowsAnotherUserAppended()
		{
			string sSource = cGmdbFileIO.GetFeatureConnectionName(Path.Combine(m_sFolder, "compartida.mdb"), "Parcelas");
			using (cShpFileIO oSeed = Seed(eShapeFileType.Point))
			using (cGmdbFileIO oMine = new cGmdbFileIO())
			using (cGmdbFileIO oTheirs = new cGmdbFileIO())
			{
				Assert.True(oMine.Create(sSource, oSeed, null));
				Assert.True(oMine.AppendElement(Element(eGeometryTypes.Point, 1, Pts(0, 5, 5)), null) > 0);
				// A second recordset on the same class, open at the same time as oMine; the
				// provider's WAL mode lets both connections write.
				Assert.True(oTheirs.Open(sSource, false));
				Assert.True(oTheirs.AppendElement(Element(eGeometryTypes.Point, 2, Pts(0, 6, 6)), null) > 0);
				// oMine's search returns only its own code 1, not code 2, which oTheirs appended.
				Assert.Equal(new object[] { 1 }, oMine.ResolveQuerySQL(null, "[Codigo] > 0", null).Cast<cElement>().Select(o => o.GetProperty("Codigo").Value));
			}
		}

		[Fact]
		public void Versioning_RegistersTheChildWithItsParentsOwnerAndTheDate()
		{
			// A Spanish short date (13/12/2025) is no date literal to the engine.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");
			string sBase = Geodatabase("registro", Square(1, 0));
			using (cGmdbFileIO oBase = new cGmdbFileIO())
			{
				Assert.True(oBase.Open(sBase, false));
				// A grandchild under the child: Parcelas/Hija/Nieta.
				Assert.True(Versioning.CreateVersionedRecordset(IGisRecordset.ReplaceTableName(sBase, "Parcelas/Hija"), oBase, null));
				Assert.True(Versioning.CreateVersionedRecordset(IGisRecordset.ReplaceTableName(sBase, "Parcelas/Hija/Nieta"), oBase, null));
			}
			// The source starts with the database's connection string; the part before
			// "GmdbFeature" opens the database itself.
			using (IDbConnection oConnection = AdoHelper.OpenConnection(sBase.Substring(0, sBase.IndexOf("GmdbFeature"))))
			using (IDataReader oReader = AdoHelper.OpenRecordset(oConnection, "SELECT name, owner, parent_name, parent_owner, parent_version_id, creation_time FROM GDB_FeatureVersions ORDER BY version_id"))
			{
				string sOwner = System.ApplicationHelper.UserDomainName;
				// Expected name, parent name and parent version id for each row, in version_id
				// order; the root has an empty parent and an empty parent owner.
				foreach (object[] pExpected in new[] { new object[] { "Parcelas", "", 0 }, new object[] { "Hija", "Parcelas", 1 }, new object[] { "Nieta", "Hija", 2 } })
				{
					Assert.True(oReader.Read());
					Assert.Equal(new object[] { pExpected[0], sOwner, pExpected[1], pExpected[1].Equals("") ? "" : sOwner, pExpected[2] }, Enumerable.Range(0, 5).Select(oReader.GetValue));
					// Each creation time must be today, which only holds if the date was written
					// in a form the engine reads.
					Assert.Equal(DateTime.Today, oReader.GetDateTime(5).Date);
				}
				// The reader is closed before the connection runs another query.
				oReader.Close();
				// Lists from Nieta up to the root.
				Assert.Equal(new[] { "Parcelas/Hija/Nieta", "Parcelas/Hija", "Parcelas" }, Versioning.AvailableVersions(oConnection, "Nieta", true));
			}
		}

		[Fact]
		public void SdeLayer_VersionStateIsReadFromTheAttributeTable()
		{
			SdeCatalog("srv", "versionado");
			string sSource = cDbmsFileIO.GetFeatureConnectionName("srv", "versionado", "usuario", "clave", "versionado.calles");
			using (cShpFileIO oSeed = Seed(eShapeFileType.Line))
			using (cDbmsFileIO oDbms = new cDbmsFileIO())
			{
				// A state field in the attribute table, which is read when UseVersionState is set.
				oSeed.AddField(Versioning.STATE_FDID, ePropertyTypes.Integer, 9, 0);
				Assert.True(oDbms.Create(sSource, oSeed, null));
				foreach (Versioning.eVersionStates eState in new[] { Versioning.eVersionStates.Appened, Versioning.eVersionStates.Deleted })
				{
					cElement oElement = Element(eGeometryTypes.Line, 1, Pts(0, 500000, 4400000, 500010, 4400010));
					// Marks the element with the state before it is appended.
					Versioning.RedefineVersionedElement(oElement, eState);
					Assert.True(oDbms.AppendElement(oElement, null) > 0);
				}
			}
			using (cDbmsFileIO oDbms = new cDbmsFileIO())
			{
				oDbms.UseVersionState = true;
				Assert.True(oDbms.Open(sSource, true));
				int[] pPositions = null;
				Assert.True(oDbms.LoadFposArray(ref pPositions, true));
				// 1 for the appended row and -2 for the deleted one: a deleted row's position
				// comes back negative.
				Assert.Equal(new[] { 1, -2 }, pPositions);
			}
		}

		[Fact]
		public void Databases_MissingOnesAreNotCreated()
		{
			string sDatabase = Path.Combine(m_sFolder, "falta.mdb");
			using (cGmdbFileIO oGmdb = new cGmdbFileIO())
				Assert.Contains("falta.mdb", Assert.ThrowsAny<Exception>(() => oGmdb.Open(cGmdbFileIO.GetFeatureConnectionName(sDatabase, "Parcelas"), true)).Message);
			Assert.False(File.Exists(sDatabase));
			// For SQL Server the provider quotes the catalog in its message, 'nada'; no file for
			// that catalog exists under srv.
			using (cDbmsFileIO oDbms = new cDbmsFileIO())
				Assert.Contains("'nada'", Assert.ThrowsAny<Exception>(() => oDbms.Open(cDbmsFileIO.GetFeatureConnectionName("srv", "nada", "u", "c", "nada.capa"), true)).Message);
		}

		#endregion
	}
}
