// Stand-in for OLE DB (Jet .mdb and SQL Server through SQLOLEDB), which does not run under Mono.
// OleDbSqliteFactory is a DbProviderFactory registered in the app.config of the tests and of the
// example under the invariant name that LORVETEC.Data.AdoHelper asks for with "Provider=..."
// connection strings ("System.Data.OleDb"):
//
//   <system.data><DbProviderFactories>
//     <remove invariant="System.Data.OleDb" />
//     <add name="OleDb SQLite" invariant="System.Data.OleDb" description="OLE DB sobre SQLite"
//          type="OleDbSqlite.OleDbSqliteFactory, OleDbSqlite" />
//   </DbProviderFactories></system.data>
//
// It hands the work to SQLite (Mono.Data.Sqlite): a ".mdb" Data Source is an SQLite file; SQL
// Server's Data Source and Initial Catalog name the SQLite file <folder>/<Data Source>/<Initial
// Catalog>.db, where <folder> is the environment variable LORVETEC_SQLSERVER_FOLDER or else the
// appSettings key "LORVETEC.SqlServerFolder" (relative to the application folder). Like Jet and SQL
// Server, it does not create missing databases. It takes the SQL the code gives, translating only
// what SQLite does not take (see OleDbSqliteCommand), and answers with the CLR types of the declared
// column types (see OleDbSqliteDataReader).
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace OleDbSqlite
{
	/// <summary>
	/// Fábrica del proveedor OLE DB sobre SQLite.
	/// </summary>
	public sealed class OleDbSqliteFactory : DbProviderFactory
	{
		public static readonly OleDbSqliteFactory Instance = new OleDbSqliteFactory();

		public override DbConnection CreateConnection() { return new OleDbSqliteConnection(); }
		public override DbCommand CreateCommand() { return new OleDbSqliteCommand(); }
		public override DbParameter CreateParameter() { return new SqliteParameter(); }
		public override DbConnectionStringBuilder CreateConnectionStringBuilder() { return new DbConnectionStringBuilder(); }
	}

	/// <summary>
	/// Conexión OLE DB que abre el archivo SQLite que corresponde a la cadena de conexión.
	/// </summary>
	public sealed class OleDbSqliteConnection : DbConnection
	{
		public const string FolderVariable = "LORVETEC_SQLSERVER_FOLDER";
		public const string FolderSetting = "LORVETEC.SqlServerFolder";

		private string m_sConnectionString = string.Empty;
		private string m_sDataSource = string.Empty;
		private string m_sCatalog = string.Empty;
		private SqliteConnection m_oInner;

		public OleDbSqliteConnection() { }
		public OleDbSqliteConnection(string sConnectionString) { ConnectionString = sConnectionString; }

		internal SqliteConnection Inner { get { return m_oInner; } }

		/// <summary>
		/// La cadena de conexión tal como se dio (AdoHelper reconoce en ella el proveedor Jet).
		/// </summary>
		public override string ConnectionString
		{
			get { return m_sConnectionString; }
			set
			{
				if (State != ConnectionState.Closed)
					throw new InvalidOperationException("La conexión está abierta.");
				DbConnectionStringBuilder oBuilder = new DbConnectionStringBuilder();
				oBuilder.ConnectionString = value ?? string.Empty;
				m_sConnectionString = value ?? string.Empty;
				m_sDataSource = Get(oBuilder, "Data Source");
				m_sCatalog = Get(oBuilder, "Initial Catalog");
				if (m_sCatalog.Length == 0)
					m_sCatalog = Get(oBuilder, "Database");
			}
		}

		private static string Get(DbConnectionStringBuilder oBuilder, string sKey)
		{
			object oValue;
			return oBuilder.TryGetValue(sKey, out oValue) && oValue != null ? oValue.ToString().Trim() : string.Empty;
		}

		public override string Database { get { return m_sCatalog.Length > 0 ? m_sCatalog : Path.GetFileNameWithoutExtension(m_sDataSource); } }
		public override string DataSource { get { return m_sDataSource; } }
		public override string ServerVersion { get { return m_oInner != null ? m_oInner.ServerVersion : string.Empty; } }
		public override ConnectionState State { get { return m_oInner != null ? m_oInner.State : ConnectionState.Closed; } }

		/// <summary>
		/// El archivo SQLite de la base de datos: el Data Source de un .mdb, o
		/// &lt;carpeta&gt;/&lt;Data Source&gt;/&lt;Initial Catalog&gt;.db de SQL Server.
		/// </summary>
		public string FileName
		{
			get
			{
				if (m_sDataSource.Length == 0)
					throw new InvalidOperationException("La cadena de conexión no indica el origen de datos (Data Source).");
				if (m_sCatalog.Length == 0)
					return m_sDataSource.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
				return Path.Combine(SqlServerFolder(), SafeName(m_sDataSource), SafeName(m_sCatalog) + ".db");
			}
		}

		/// <summary>
		/// La carpeta de las bases de datos de SQL Server: la variable de entorno o, si no está, la
		/// clave de appSettings, relativa a la carpeta de la aplicación.
		/// </summary>
		public static string SqlServerFolder()
		{
			string sFolder = Environment.GetEnvironmentVariable(FolderVariable);
			if (string.IsNullOrEmpty(sFolder))
				sFolder = ConfigurationManager.AppSettings[FolderSetting];
			if (string.IsNullOrEmpty(sFolder))
				throw new InvalidOperationException(string.Format(
					"No se ha indicado la carpeta de las bases de datos SQL Server (variable {0} o clave {1}).", FolderVariable, FolderSetting));
			return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Environment.ExpandEnvironmentVariables(sFolder)));
		}

		private static string SafeName(string sName)
		{
			foreach (char c in Path.GetInvalidFileNameChars())
				sName = sName.Replace(c, '_');
			return sName.Replace('\\', '_').Replace('/', '_');
		}

		public override void Open()
		{
			if (State != ConnectionState.Closed)
				throw new InvalidOperationException("La conexión ya está abierta.");
			string sFile = FileName;
			if (!File.Exists(sFile))
				throw new InvalidOperationException(string.Format("No existe la base de datos '{0}' ({1}).", m_sCatalog.Length > 0 ? m_sCatalog : m_sDataSource, sFile));
			// WAL: como en Jet, el lector abierto de una conexión no impide escribir a otra.
			SqliteConnection oInner = new SqliteConnection("Data Source=" + sFile + ";Version=3;FailIfMissing=True;Journal Mode=Wal;");
			oInner.Open();
			m_oInner = oInner;
			OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
		}

		public override void Close()
		{
			if (m_oInner == null)
				return;
			m_oInner.Dispose();
			m_oInner = null;
			OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
		}

		protected override void Dispose(bool bDisposing)
		{
			if (bDisposing)
				Close();
			base.Dispose(bDisposing);
		}

		public override void ChangeDatabase(string sDatabaseName)
		{
			bool bOpen = State == ConnectionState.Open;
			Close();
			m_sCatalog = sDatabaseName ?? string.Empty;
			if (bOpen)
				Open();
		}

		protected override DbTransaction BeginDbTransaction(IsolationLevel eLevel)
		{
			if (m_oInner == null)
				throw new InvalidOperationException("La conexión no está abierta.");
			return new OleDbSqliteTransaction(this, m_oInner.BeginTransaction());
		}

		protected override DbCommand CreateDbCommand()
		{
			return new OleDbSqliteCommand { Connection = this };
		}

		public override DataTable GetSchema() { return GetSchema("MetaDataCollections", null); }
		public override DataTable GetSchema(string sCollection) { return GetSchema(sCollection, null); }

		/// <summary>
		/// "Tables" (TABLE_NAME, TABLE_TYPE TABLE o VIEW) y "Columns" (TABLE_NAME, COLUMN_NAME,
		/// ORDINAL_POSITION, DATA_TYPE, IS_NULLABLE) como los da OLE DB, con la restricción del nombre
		/// de la tabla (la tercera); las demás colecciones, las de SQLite.
		/// </summary>
		public override DataTable GetSchema(string sCollection, string[] pRestrictions)
		{
			if (m_oInner == null)
				throw new InvalidOperationException("La conexión no está abierta.");
			string sTable = pRestrictions != null && pRestrictions.Length > 2 ? pRestrictions[2] : null;
			bool bTables = string.Compare(sCollection, "Tables", true) == 0;
			if (!bTables && string.Compare(sCollection, "Columns", true) != 0)
				return pRestrictions == null ? m_oInner.GetSchema(sCollection) : m_oInner.GetSchema(sCollection, pRestrictions);

			DataTable oTable = new DataTable(bTables ? "Tables" : "Columns");
			foreach (string sColumn in new[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", bTables ? "TABLE_TYPE" : "COLUMN_NAME" })
				oTable.Columns.Add(sColumn, typeof(string));
			if (!bTables)
			{
				oTable.Columns.Add("ORDINAL_POSITION", typeof(int));
				oTable.Columns.Add("DATA_TYPE", typeof(string));
				oTable.Columns.Add("IS_NULLABLE", typeof(bool));
			}
			foreach (DataRow oMaster in Query("SELECT name, type FROM sqlite_master WHERE type IN ('table', 'view') AND name NOT LIKE 'sqlite!_%' ESCAPE '!' ORDER BY name").Rows)
			{
				string sName = (string)oMaster[0];
				if (sTable != null && string.Compare(sName, sTable, true) != 0)
					continue;
				if (bTables)
				{
					oTable.Rows.Add(null, null, sName, ((string)oMaster[1]).ToUpperInvariant());
					continue;
				}
				foreach (DataRow oInfo in Query("PRAGMA table_info([" + sName.Replace("]", "]]") + "])").Rows)
					oTable.Rows.Add(null, null, sName, oInfo["name"], Convert.ToInt32(oInfo["cid"]) + 1, oInfo["type"], Convert.ToInt32(oInfo["notnull"]) == 0);
			}
			return oTable;
		}

		private DataTable Query(string sSQL)
		{
			using (SqliteCommand oCommand = m_oInner.CreateCommand())
			{
				oCommand.CommandText = sSQL;
				DataTable oTable = new DataTable();
				using (SqliteDataReader oReader = oCommand.ExecuteReader())
					oTable.Load(oReader);
				return oTable;
			}
		}
	}

	/// <summary>
	/// Transacción de una conexión OLE DB sobre SQLite.
	/// </summary>
	public sealed class OleDbSqliteTransaction : DbTransaction
	{
		private readonly OleDbSqliteConnection m_oConnection;

		internal OleDbSqliteTransaction(OleDbSqliteConnection oConnection, SqliteTransaction oInner)
		{
			m_oConnection = oConnection;
			Inner = oInner;
		}

		internal SqliteTransaction Inner { get; private set; }
		protected override DbConnection DbConnection { get { return m_oConnection; } }
		public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
		public override void Commit() { Inner.Commit(); }
		public override void Rollback() { Inner.Rollback(); }

		protected override void Dispose(bool bDisposing)
		{
			if (bDisposing)
				Inner.Dispose();
			base.Dispose(bDisposing);
		}
	}
}
