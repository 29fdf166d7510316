using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using LORVETEC.Data;
using LORVETEC.Graphics.GeomEngine;
using Xunit;

namespace LORVETEC.Tests
{
	public class DatabaseTests : IDisposable
	{
		private readonly string m_sFolder = Path.Combine(Path.GetTempPath(), "db_" + Guid.NewGuid().ToString("N"));

		/// <summary>
		/// The runner (-noappdomain) reads its own configuration, not this assembly's app.config: the
		/// providers that app.config registers are put in the place of the system's ones.
		/// </summary>
		static DatabaseTests()
		{
			string sConfig = typeof(DatabaseTests).Assembly.Location + ".config";
			DataTable oTable = (DataTable)typeof(DbProviderFactories).GetMethod("GetProviderTable", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			foreach (XElement oAdd in XDocument.Load(sConfig).Descendants("DbProviderFactories").Elements("add"))
			{
				DataRow oRow = oTable.Rows.Find((string)oAdd.Attribute("invariant"));
				object[] pItems = oRow.ItemArray;
				pItems[oTable.Columns.IndexOf("AssemblyQualifiedName")] = (string)oAdd.Attribute("type");
				oTable.Rows.Remove(oRow);
				oTable.Rows.Add(pItems);
			}
		}

		public DatabaseTests()
		{
			Directory.CreateDirectory(m_sFolder);
			Environment.SetEnvironmentVariable("LORVETEC_SQLSERVER_FOLDER", m_sFolder);
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("LORVETEC_SQLSERVER_FOLDER", null);
			Directory.Delete(m_sFolder, true);
		}

		#region Helpers

		private static tPoint3D[] Pts(double z, params double[] xy)
		{
			tPoint3D[] p = new tPoint3D[xy.Length / 2];
			for (int i = 0; i < p.Length; i++)
				p[i] = new tPoint3D(xy[2 * i], xy[2 * i + 1], z);
			return p;
		}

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
			Assert.True(oSeed.Create(Path.Combine(m_sFolder, "seed" + (int)eType + ".shp"), eType));
			oSeed.AddField("Codigo", ePropertyTypes.Integer, 9, 0);
			oSeed.AddField("Nombre", ePropertyTypes.String, 30, 0);
			oSeed.AddField("Valor", ePropertyTypes.Double, 12, 3);
			return oSeed;
		}

		private static cElement Read(IGisRecordset oRecordset, int index)
		{
			cElement oElement = new cElement();
			oElement.pExtent = new cExtent();
			Assert.True(oRecordset.GetElementDef(index, oElement));
			oElement.Geometry.pPoints = new tPoint3D[oElement.Geometry.NumPoints];
			if (oElement.Geometry.NumParts > 1)
				oElement.Geometry.pIxParts = new int[oElement.Geometry.NumParts];
			Assert.True(oRecordset.GetElement(index, oElement, true));
			return oElement;
		}

		private static void AssertSame(cElement oExpected, cElement oRead)
		{
			Assert.Equal(oExpected.Type, oRead.Type);
			Assert.True(oExpected.Geometry.AreEquals(oRead.Geometry));
			foreach (cProperty oProperty in oExpected.pProperties)
				Assert.Equal(oProperty.Value, oRead.GetProperty(oProperty.Name).Value);
		}

		/// <summary>Runs the statements on the database of the connection string.</summary>
		private static void Execute(string sConnection, params string[] pSQL)
		{
			using (IDbConnection oConnection = AdoHelper.OpenConnection(sConnection))
			using (IDbCommand oCommand = oConnection.CreateCommand())
				foreach (string sSQL in pSQL)
				{
					oCommand.CommandText = sSQL;
					oCommand.ExecuteNonQuery();
				}
		}

		#endregion

		[Fact]
		public void PersonalGeodatabase_CreatesAppendsReadsUpdatesDeletesAndSearches()
		{
			string sDatabase = Path.Combine(m_sFolder, "datos.mdb");
			string sSource = cGmdbFileIO.GetFeatureConnectionName(sDatabase, "Parcelas");
			cElement[] pElements = {
				Element(eGeometryTypes.Polygon, 1, Pts(0, 0, 0, 0, 10, 10, 10, 10, 0, 0, 0)),
				Element(eGeometryTypes.Polygon, 2, Pts(0, 100, 100, 100, 110, 110, 110, 100, 100), Pts(0, 200, 200, 200, 210, 210, 210, 200, 200)) };
			using (cShpFileIO oSeed = Seed(eShapeFileType.Polygon))
			using (cGmdbFileIO oGmdb = new cGmdbFileIO())
			{
				Assert.True(oGmdb.Create(sSource, oSeed, null));
				foreach (cElement oElement in pElements)
					Assert.True(oGmdb.AppendElement(oElement, null) > 0);
			}

			using (cGmdbFileIO oGmdb = new cGmdbFileIO())
			{
				Assert.True(oGmdb.Open(sSource, false));
				Assert.Equal(2, oGmdb.GetRecordCount());
				Assert.Equal(eShapeFileType.Polygon, oGmdb.GetShapeType());
				for (int i = 0; i < 2; i++)
					AssertSame(pElements[i], Read(oGmdb, i));
				Assert.Equal(new[] { "Parcelas" }, cGmdbFileIO.AvailableFeatures(sDatabase));
				Assert.Equal(new object[] { "elemento 1", "elemento 2" }, oGmdb.GetDistinctFieldValues("Nombre").ToArray());
				Assert.Equal(new object[] { 2 }, oGmdb.GetDistinctFieldValues("Codigo", "> 1", null).ToArray());

				// An element as read, with its key, changed.
				cElement oChanged = Read(oGmdb, 0);
				oChanged.Geometry = Element(eGeometryTypes.Polygon, 5, Pts(0, 20, 20, 20, 30, 30, 30, 30, 20, 20, 20)).Geometry;
				oChanged.pExtent = null;
				oChanged.SetProperty("Codigo", 5);
				oChanged.SetProperty("Nombre", "elemento 5");
				Assert.True(oGmdb.UpdateElement(0, oChanged, null) > 0);
				AssertSame(oChanged, Read(oGmdb, 0));
				cElements oFound = oGmdb.ResolveSpatialSQL(null, new cExtent(105, 105, 106, 106, 0, 0), null);
				Assert.Equal(new object[] { 2 }, oFound.Cast<cElement>().Select(o => o.GetProperty("Codigo").Value));
				oFound = oGmdb.ResolveQuerySQL(null, "[Nombre] = 'elemento 5'", null);
				Assert.Equal(new object[] { 5 }, oFound.Cast<cElement>().Select(o => o.GetProperty("Codigo").Value));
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
			Execute(sConnection, "CREATE TABLE [Estaciones] ([Id] INTEGER, [Nombre] VARCHAR(20), [CoordX] DOUBLE, [CoordY] DOUBLE, [Cota] DOUBLE, PRIMARY KEY ([Id]))",
				"INSERT INTO [Estaciones] VALUES (7, 'Norte', 500100.5, 4400200.25, 650.5)", "INSERT INTO [Estaciones] VALUES (9, 'Sur', 500300, 4400000, 610)");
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
				Assert.Equal(10, oPoints.AppendElement(oNew, null));
			}
			using (cGpntFileIO oPoints = new cGpntFileIO())
			{
				Assert.True(oPoints.Open(sSource, true));
				cElement oRead = Read(oPoints, 2);
				Assert.Equal(new tPoint3D(500200, 4400100, 700), oRead.Geometry.pPoints[0]);
				Assert.Equal(10, oRead.GetProperty("Id").Value);
				Assert.Equal("Centro", oRead.GetProperty("Nombre").Value);
			}
		}

		[Fact]
		public void CommonDatabaseMethods_CreateTableWriteUpdateDeleteAndDistinctValues()
		{
			string sDatabase = Path.Combine(m_sFolder, "tabla.mdb");
			Assert.True(ResourceHelper.SaveFile("MdbTemplate.mdb", sDatabase));
			cFieldsDef oTableDef = new cFieldsDef(new cFieldDef("Clave", ePropertyTypes.Integer), new cFieldDef("Nombre", ePropertyTypes.String, 20),
				new cFieldDef("Valor", ePropertyTypes.Double), new cFieldDef("Forma", ePropertyTypes.Geometry));
			using (IDbConnection oConnection = AdoHelper.OpenConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + sDatabase))
			{
				Assert.True(IGisRecordset.CreateTable(oTableDef, oConnection, "Datos", "Clave", true, false, "Nombre"));
				string sError;
				cProperty[] pKeys = new cProperty[3];
				for (int i = 0; i < 3; i++)
				{
					pKeys[i] = new cProperty("Clave", ePropertyTypes.Integer, null);
					cProperty[] pRow = { pKeys[i], new cProperty("Nombre", ePropertyTypes.String, i == 2 ? "O'Donnell" : "Ana"),
						new cProperty("Valor", ePropertyTypes.Double, i + 0.5), new cProperty("Forma", ePropertyTypes.Geometry, new byte[] { 1, 2, (byte)i }) };
					Assert.True(IGisRecordset.UpdateDbProperties(pRow, null, oConnection, true, "Datos", "Clave", pKeys[i], out sError), sError);
					Assert.Equal(i + 1, pKeys[i].Value);
				}
				Assert.True(IGisRecordset.UpdateDbProperties(new[] { new cProperty("Clave", ePropertyTypes.Integer, 1), new cProperty("Valor", ePropertyTypes.Double, 9.75),
					new cProperty("Forma", ePropertyTypes.Geometry, new byte[] { 7 }) }, null, oConnection, false, "Datos", "Clave", null, out sError), sError);
				Assert.True(IGisRecordset.DeleteDbRecord(oConnection, "Datos", "Nombre", "O'Donnell"));
				using (IDataReader oReader = AdoHelper.OpenRecordset(oConnection, "SELECT * FROM [Datos] ORDER BY [Clave]"))
				{
					Assert.True(oReader.Read());
					Assert.Equal(new object[] { 1, "Ana", 9.75, new byte[] { 7 } }, Enumerable.Range(0, 4).Select(oReader.GetValue));
					Assert.True(oReader.Read());
					Assert.Equal(2, oReader.GetInt32(0));
					Assert.False(oReader.Read());
				}
			}
		}
	}
}
