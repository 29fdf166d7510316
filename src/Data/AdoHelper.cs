using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;

namespace LORVETEC.Data
{
	/// <summary>
	/// Acceso a bases de datos con las interfaces genéricas de ADO.NET. Las conexiones salen de
	/// DbProviderFactories según la cadena de conexión: con "Provider=" (Jet, SQLOLEDB...), del
	/// proveedor System.Data.OleDb; con "Driver=" o "Dsn=", de System.Data.Odbc; sin ninguno, de
	/// System.Data.SqlClient. Así trabaja el proveedor registrado con ese nombre en la configuración.
	/// </summary>
	public static class AdoHelper
	{
		/// <summary>
		/// Abre y devuelve una conexión con la cadena de conexión dada.
		/// </summary>
		public static IDbConnection OpenConnection(string sConnection)
		{
			IDbConnection oConnection = GetFactory(GetProviderName(sConnection)).CreateConnection();
			try
			{
				oConnection.ConnectionString = sConnection;
				oConnection.Open();
			}
			catch
			{
				oConnection.Dispose();
				throw;
			}
			return oConnection;
		}

		/// <summary>Las fábricas ya resueltas, por nombre invariante: la configuración no cambia en la sesión.</summary>
		private static readonly Dictionary<string, DbProviderFactory> ms_oFactories = new Dictionary<string, DbProviderFactory>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// La fábrica del proveedor: la registrada con ese nombre en la sección system.data del archivo
		/// de configuración de la aplicación (Mono pone delante sus propios OleDb, SqlClient... y descarta
		/// los configurados con el mismo nombre) o, si no la hay, la del sistema.
		/// </summary>
		private static DbProviderFactory GetFactory(string sInvariantName)
		{
			DbProviderFactory oFactory;
			lock (ms_oFactories)
				if (ms_oFactories.TryGetValue(sInvariantName, out oFactory))
					return oFactory;
			string sConfigFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
			if (sConfigFile != null && System.IO.File.Exists(sConfigFile))
			{
				System.Xml.XmlDocument oConfig = new System.Xml.XmlDocument();
				oConfig.Load(sConfigFile);
				foreach (System.Xml.XmlElement oAdd in oConfig.SelectNodes("/configuration/system.data/DbProviderFactories/add"))
				{
					if (string.Compare(oAdd.GetAttribute("invariant"), sInvariantName, true) != 0)
						continue;
					Type tFactory = Type.GetType(oAdd.GetAttribute("type"));
					System.Reflection.FieldInfo oInstance = tFactory != null ? tFactory.GetField("Instance", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static) : null;
					oFactory = oInstance != null ? oInstance.GetValue(null) as DbProviderFactory : null;
					if (oFactory != null)
						break;
				}
			}
			if (oFactory == null)
				oFactory = DbProviderFactories.GetFactory(sInvariantName);
			lock (ms_oFactories)
				ms_oFactories[sInvariantName] = oFactory;
			return oFactory;
		}

		/// <summary>
		/// El nombre invariante del proveedor que corresponde a la cadena de conexión.
		/// </summary>
		private static string GetProviderName(string sConnection)
		{
			if (Regex.IsMatch(sConnection, @"(^|;)\s*provider\s*=", RegexOptions.IgnoreCase))
				return "System.Data.OleDb";
			if (Regex.IsMatch(sConnection, @"(^|;)\s*(driver|dsn)\s*=", RegexOptions.IgnoreCase))
				return "System.Data.Odbc";
			return "System.Data.SqlClient";
		}

		/// <summary>
		/// Ejecuta la consulta en la conexión y devuelve el lector abierto.
		/// </summary>
		public static IDataReader OpenRecordset(IDbConnection oConnection, string sSQL)
		{
			IDbCommand oCommand = oConnection.CreateCommand();
			oCommand.CommandType = CommandType.Text;
			oCommand.CommandText = sSQL;
			return oCommand.ExecuteReader();
		}

		/// <summary>
		/// Ejecuta la consulta sobre la tabla de su FROM enlazada con la tabla externa (Lk) que
		/// describe oLkTableDef (sin ella, la consulta tal cual): la consulta puede así usar los
		/// campos enlazados ("[Lk].[campo]"). oLkTableDef es la definición de la tabla enlazada:
		/// TableName es su nombre; su PrimaryKey (o, si no tiene, su primera columna), el campo de
		/// enlace de esa tabla; y ExtendedProperties["AttrbName"], el campo de la tabla principal con
		/// el que se enlaza (si falta, el del mismo nombre). La tabla enlazada se une con LEFT JOIN, y
		/// "SELECT *" pasa a ser "SELECT [principal].*", así que las columnas siguen siendo las de la
		/// tabla principal. La tabla enlazada debe estar en la misma base de datos.
		/// </summary>
		public static IDataReader OpenRecordset(IDbConnection oConnection, string sSQL, DataTable oLkTableDef)
		{
			return OpenRecordset(oConnection, JoinLkTable(sSQL, oLkTableDef));
		}

		/// <summary>
		/// Abre una conexión propia, ejecuta la consulta y devuelve el lector; la conexión sale por
		/// oConnection y se libera con DisposeConnection.
		/// </summary>
		public static IDataReader OpenRecordset(string sConnection, string sSQL, out IDbConnection oConnection)
		{
			return OpenRecordset(sConnection, sSQL, null, out oConnection);
		}

		/// <summary>
		/// Como el anterior, con la tabla enlazada oLkTableDef (ver la sobrecarga con conexión).
		/// </summary>
		public static IDataReader OpenRecordset(string sConnection, string sSQL, DataTable oLkTableDef, out IDbConnection oConnection)
		{
			oConnection = OpenConnection(sConnection);
			try
			{
				return OpenRecordset(oConnection, sSQL, oLkTableDef);
			}
			catch
			{
				DisposeConnection(oConnection);
				oConnection = null;
				throw;
			}
		}

		/// <summary>
		/// Añade a la tabla del FROM de la consulta el LEFT JOIN con la tabla enlazada.
		/// </summary>
		private static string JoinLkTable(string sSQL, DataTable oLkTableDef)
		{
			if (oLkTableDef == null || string.IsNullOrEmpty(oLkTableDef.TableName) || oLkTableDef.Columns.Count == 0)
				return sSQL;
			string sLkTable = "[" + oLkTableDef.TableName.Replace("]", "]]") + "]";
			Match oFrom = Regex.Match(sSQL, @"\bFROM\s+(\[(?:[^\]]|\]\])+\]|[\w.]+)", RegexOptions.IgnoreCase);
			if (!oFrom.Success || string.Compare(oFrom.Groups[1].Value.Trim('[', ']'), oLkTableDef.TableName, true) == 0 ||
				sSQL.IndexOf("JOIN " + sLkTable, StringComparison.OrdinalIgnoreCase) >= 0)
				return sSQL;
			string sTable = oFrom.Groups[1].Value;
			string sLkField = (oLkTableDef.PrimaryKey.Length > 0 ? oLkTableDef.PrimaryKey[0] : oLkTableDef.Columns[0]).ColumnName;
			string sField = oLkTableDef.ExtendedProperties["AttrbName"] as string;
			if (string.IsNullOrEmpty(sField))
				sField = sLkField;
			sSQL = sSQL.Insert(oFrom.Index + oFrom.Length, string.Format(" LEFT JOIN {0} ON {1}.[{2}] = {0}.[{3}]",
				sLkTable, sTable, sField.Replace("]", "]]"), sLkField.Replace("]", "]]")));
			return Regex.Replace(sSQL, @"^(\s*SELECT\s+(?:DISTINCT\s+)?)\*", "${1}" + sTable.Replace("$", "$$") + ".*", RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// Cierra el lector (si se da) y después la conexión, y los libera.
		/// </summary>
		public static void DisposeConnection(IDbConnection oConnection, IDataReader oReader = null)
		{
			if (oReader != null)
			{
				if (!oReader.IsClosed)
					oReader.Close();
				oReader.Dispose();
			}
			if (oConnection != null)
			{
				if (oConnection.State != ConnectionState.Closed)
					oConnection.Close();
				oConnection.Dispose();
			}
		}

		/// <summary>
		/// Crea un parámetro de entrada del proveedor de la orden, con el tipo de datos que
		/// corresponde al tipo de .NET y, si se da, el tamaño. No lo añade a la orden.
		/// </summary>
		public static IDataParameter CreateParameter(IDbCommand oCommand, string sName, Type tType, int iSize = 0)
		{
			IDbDataParameter oParameter = oCommand.CreateParameter();
			oParameter.ParameterName = sName;
			oParameter.Direction = ParameterDirection.Input;
			oParameter.DbType = tType == typeof(byte[]) ? DbType.Binary : tType == typeof(Guid) ? DbType.Guid : ToDbType(Type.GetTypeCode(tType));
			if (iSize > 0)
				oParameter.Size = iSize;
			return oParameter;
		}

		/// <summary>
		/// El tipo de datos de ADO.NET de un tipo básico de .NET (Object si no es ninguno).
		/// </summary>
		private static DbType ToDbType(TypeCode eTypeCode)
		{
			switch (eTypeCode)
			{
				case TypeCode.Boolean: return DbType.Boolean;
				case TypeCode.Byte: return DbType.Byte;
				case TypeCode.Int16: return DbType.Int16;
				case TypeCode.Int32: return DbType.Int32;
				case TypeCode.Int64: return DbType.Int64;
				case TypeCode.Single: return DbType.Single;
				case TypeCode.Double: return DbType.Double;
				case TypeCode.Decimal: return DbType.Decimal;
				case TypeCode.DateTime: return DbType.DateTime;
				case TypeCode.String: return DbType.String;
				default: return DbType.Object;
			}
		}

		/// <summary>
		/// El identificador que el motor dio a la última fila insertada en la conexión
		/// (SELECT @@IDENTITY, en la transacción de la orden dada). Si el motor no lo da, el mayor
		/// valor del campo identificador de la tabla.
		/// </summary>
		public static int GetLastIdentity(IDbConnection oConnection, IDbCommand oCommand, string sTable, string sField)
		{
			IDbTransaction oTransaction = oCommand != null ? oCommand.Transaction : null;
			int iIdentity = 0;
			try
			{
				iIdentity = ClassHelper.ToInt32(ExecuteScalar(oConnection, oTransaction, "SELECT @@IDENTITY"));
			}
			catch (DbException)
			{
			}
			return iIdentity != 0 ? iIdentity : GetMaxFieldValue(oConnection, oTransaction, sTable, sField);
		}

		/// <summary>
		/// El mayor valor del campo en la tabla, como entero (0 si la tabla está vacía).
		/// </summary>
		public static int GetMaxFieldValue(IDbConnection oConnection, string sTable, string sField)
		{
			return GetMaxFieldValue(oConnection, null, sTable, sField);
		}

		/// <summary>
		/// Como el anterior, en la conexión y la transacción de la orden (que no se modifica).
		/// </summary>
		public static int GetMaxFieldValue(IDbCommand oCommand, string sTable, string sField)
		{
			return GetMaxFieldValue(oCommand.Connection, oCommand.Transaction, sTable, sField);
		}

		private static int GetMaxFieldValue(IDbConnection oConnection, IDbTransaction oTransaction, string sTable, string sField)
		{
			return ClassHelper.ToInt32(ExecuteScalar(oConnection, oTransaction,
				string.Format("SELECT MAX([{1}]) FROM [{0}]", sTable.Replace("]", "]]"), sField.Replace("]", "]]"))));
		}

		/// <summary>
		/// Ejecuta en la conexión una consulta de un solo valor, con una orden propia.
		/// </summary>
		private static object ExecuteScalar(IDbConnection oConnection, IDbTransaction oTransaction, string sSQL)
		{
			using (IDbCommand oCommand = oConnection.CreateCommand())
			{
				oCommand.Transaction = oTransaction;
				oCommand.CommandType = CommandType.Text;
				oCommand.CommandText = sSQL;
				return oCommand.ExecuteScalar();
			}
		}

		/// <summary>
		/// Un lector sin filas cuyos campos (GetName, GetFieldType) son las columnas de la tabla.
		/// </summary>
		public static IDataReader GetSchemaTable(IDbConnection oConnection, string sTable)
		{
			IDbCommand oCommand = oConnection.CreateCommand();
			oCommand.CommandType = CommandType.Text;
			oCommand.CommandText = string.Format("SELECT * FROM [{0}]", sTable.Replace("]", "]]"));
			return oCommand.ExecuteReader(CommandBehavior.SchemaOnly);
		}

		/// <summary>
		/// Los nombres de las tablas de usuario de la base de datos (sin vistas ni tablas de sistema),
		/// según GetSchema("Tables").
		/// </summary>
		public static string[] GetTableNames(IDbConnection oConnection)
		{
			DataTable oTables = ((DbConnection)oConnection).GetSchema("Tables");
			DataColumn oTypeColumn = oTables.Columns["TABLE_TYPE"];
			List<string> oNames = new List<string>();
			foreach (DataRow oRow in oTables.Rows)
			{
				string sType = oTypeColumn == null ? "TABLE" : Convert.ToString(oRow[oTypeColumn]).ToUpperInvariant();
				if (sType == "TABLE" || sType == "BASE TABLE")
					oNames.Add(Convert.ToString(oRow["TABLE_NAME"]));
			}
			return oNames.ToArray();
		}

		/// <summary>
		/// Indica si la base de datos tiene una tabla de ese nombre (sin distinguir mayúsculas; de
		/// "esquema.tabla" se busca la tabla).
		/// </summary>
		public static bool HasTableName(IDbConnection oConnection, string sTable)
		{
			string sName = sTable.Substring(sTable.LastIndexOf('.') + 1);
			return Array.Exists(GetTableNames(oConnection), s => string.Compare(s, sTable, true) == 0 || string.Compare(s, sName, true) == 0);
		}

		/// <summary>
		/// Indica si la conexión es de una base de datos Access (Jet/ACE, archivo .mdb o .accdb), cuyo
		/// SQL difiere del estándar (DOUBLE en lugar de DOUBLE PRECISION).
		/// </summary>
		public static bool IsAccessSchemaTable(IDbConnection oConnection)
		{
			string sConnection = (oConnection.ConnectionString ?? string.Empty).ToLowerInvariant();
			return sConnection.Contains("microsoft.jet.oledb") || sConnection.Contains("microsoft.ace.oledb") ||
				Regex.IsMatch(sConnection, @"\.(mdb|accdb)\s*(;|$)");
		}
	}
}
