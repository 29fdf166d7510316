using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using LORVETEC.Catalog.GeoSQL;
using LORVETEC.Data;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Enlace de los elementos de una capa con una tabla alfanumérica externa (la tabla "Lk") de una base de datos: la
	/// propiedad AttrbName del elemento guarda la clave, que en la tabla TableName de la base LkDatabase (cadena de
	/// conexión de AdoHelper) es el campo FieldName. Las demás columnas de la fila enlazada se cargan como propiedades
	/// del elemento (campos IsGeoDB de GetTableDef) y se escriben de vuelta al guardarlo. La aplicación lo crea y lo da
	/// a cGisFile (Open, Create o el evento OnGettingLkHandler); abre una conexión, que guarda para todas sus consultas,
	/// y pasa los valores como parámetros.
	/// </summary>
	public class cRelGeoDBInfo
	{
		/// <summary>La propiedad del elemento que guarda la clave.</summary>
		public string AttrbName;
		/// <summary>El campo clave de la tabla enlazada.</summary>
		public string FieldName;
		/// <summary>La tabla enlazada.</summary>
		public string TableName;
		/// <summary>La cadena de conexión de la base de datos de la tabla enlazada.</summary>
		public string LkDatabase;

		private IDbConnection m_oConnection;
		/// <summary>Las columnas de la tabla enlazada, con la clave como PrimaryKey (se lee una vez).</summary>
		private DataTable m_oSchema;
		/// <summary>Las mismas columnas menos la clave, como campos IsGeoDB.</summary>
		private cFieldsDef m_oTableDef;

		public cRelGeoDBInfo(string sLkDatabase, string sTableName, string sFieldName, string sAttrbName)
		{
			LkDatabase = sLkDatabase;
			TableName = sTableName;
			FieldName = sFieldName;
			AttrbName = sAttrbName;
		}

		/// <summary>Indica si se puede consultar la tabla enlazada con SQL (hay base de datos y tabla).</summary>
		public bool CanResolveLkSQLs()
		{
			return !string.IsNullOrEmpty(LkDatabase) && !string.IsNullOrEmpty(TableName);
		}

		/// <summary>Indica si EvalIxSQL puede resolver condiciones en la tabla enlazada (además, hay campo y atributo clave).</summary>
		public bool CanResolveIxSQLs()
		{
			return CanResolveLkSQLs() && !string.IsNullOrEmpty(FieldName) && !string.IsNullOrEmpty(AttrbName);
		}

		/// <summary>Abre la conexión con la base de datos enlazada, si no está ya abierta.</summary>
		public static void CreateLkConnection(cRelGeoDBInfo o)
		{
			lock (o)
			{
				if (o.m_oConnection != null && o.m_oConnection.State == ConnectionState.Open)
					return;
				AdoHelper.DisposeConnection(o.m_oConnection);
				o.m_oConnection = null;
				o.m_oConnection = AdoHelper.OpenConnection(o.LkDatabase);
			}
		}

		/// <summary>Los campos de la tabla enlazada menos la clave, como campos IsGeoDB (una copia).</summary>
		public cFieldsDef GetTableDef()
		{
			LoadSchema();
			return new cFieldsDef(m_oTableDef);
		}

		/// <summary>
		/// La definición de la tabla enlazada que AdoHelper.OpenRecordset une a la tabla sTable de una consulta: su
		/// nombre, sus columnas con la clave como PrimaryKey, y en ExtendedProperties["AttrbName"] el campo de sTable que
		/// guarda la clave. null si el enlace no está completo o si sTable es la propia tabla enlazada.
		/// </summary>
		public DataTable GetLkDataTableDef(string sTable)
		{
			if (!CanResolveIxSQLs() || string.Compare(sTable, TableName, true) == 0)
				return null;
			LoadSchema();
			DataTable oTableDef = m_oSchema.Clone();
			oTableDef.ExtendedProperties["AttrbName"] = AttrbName;
			return oTableDef;
		}

		/// <summary>
		/// Da al elemento los valores de su fila enlazada: cambia las propiedades que ya tiene con esos nombres y añade las
		/// demás. Sin clave o sin fila, las columnas enlazadas quedan a null.
		/// </summary>
		public void LoadLkElementProps(cElement oElement)
		{
			LoadSchema();
			object oKey = GetKey(oElement);
			object[] pValues = new object[m_oTableDef.Count];
			if (oKey != null && pValues.Length > 0)
			{
				lock (this)
				{
					using (IDbCommand oCommand = GetConnection().CreateCommand())
					{
						StringBuilder o = new StringBuilder("SELECT ");
						for (int i = 0; i < pValues.Length; i++)
							o.Append(i > 0 ? ", " : string.Empty).Append(Quote(m_oTableDef[i].Name));
						o.Append(" FROM ").Append(Quote(TableName)).Append(" WHERE ").Append(Quote(FieldName)).Append(" = ").Append(AddParameter(oCommand, oKey));
						oCommand.CommandText = o.ToString();
						using (IDataReader oReader = oCommand.ExecuteReader())
							if (oReader.Read())
								oReader.GetValues(pValues);
					}
				}
			}

			List<cProperty> pProperties = new List<cProperty>(oElement.pProperties ?? new cProperty[0]);
			for (int i = 0; i < pValues.Length; i++)
			{
				cFieldDef oField = m_oTableDef[i];
				object oValue = (pValues[i] == null || pValues[i] is DBNull ? null : cFieldDef.ToPropertyValue(oField.Type, pValues[i]));
				cProperty oProperty = cProperty.GetProperty(oField.Name, oElement.pProperties);
				if (oProperty != null)
					oProperty.Value = oValue;
				else
					pProperties.Add(new cProperty(oField.Name, oField.Type, oValue));
			}
			oElement.pProperties = pProperties.ToArray();
		}

		/// <summary>
		/// Escribe en la fila enlazada las propiedades del elemento que son columnas de la tabla enlazada: un elemento
		/// nuevo (bIsNew) la inserta; si no, se actualiza, o se inserta si no la había. oRecordset es el origen en el que
		/// se acaba de escribir el elemento: si un elemento nuevo no trae la clave, sale de su último registro (un
		/// contador del origen) y se guarda en el elemento. Sin clave o sin propiedades enlazadas no se escribe nada.
		/// </summary>
		public void UpdateElementProps(cElement oElement, IGisRecordset oRecordset, bool bIsNew)
		{
			LoadSchema();
			object oKey = GetKey(oElement);
			int iLast = (oRecordset != null ? oRecordset.GetRecordCount() - 1 : -1), iField;
			if (oKey == null && bIsNew && iLast >= 0 && (iField = oRecordset.GetTableDef().IndexOf(AttrbName)) != -1)
			{
				oRecordset.MoveTo(iLast);
				oElement.SetProperty(AttrbName, oRecordset.GetFieldValue(iField));
				oKey = GetKey(oElement);
			}

			List<cProperty> pProperties = new List<cProperty>();
			foreach (cFieldDef oField in m_oTableDef)
			{
				cProperty oProperty = oElement.GetProperty(oField.Name);
				if (oProperty != null && cFieldDef.IsNormalType(oProperty.Type))
					pProperties.Add(oProperty);
			}
			if (oKey == null || pProperties.Count == 0)
				return;

			lock (this)
			{
				if (!bIsNew)
				{
					using (IDbCommand oCommand = GetConnection().CreateCommand())
					{
						StringBuilder o = new StringBuilder("UPDATE ").Append(Quote(TableName)).Append(" SET ");
						for (int i = 0; i < pProperties.Count; i++)
							o.Append(i > 0 ? ", " : string.Empty).Append(Quote(pProperties[i].Name)).Append(" = ").Append(AddParameter(oCommand, pProperties[i].Value));
						o.Append(" WHERE ").Append(Quote(FieldName)).Append(" = ").Append(AddParameter(oCommand, oKey));
						oCommand.CommandText = o.ToString();
						if (oCommand.ExecuteNonQuery() > 0)
							return;
					}
				}
				using (IDbCommand oCommand = GetConnection().CreateCommand())
				{
					StringBuilder oNames = new StringBuilder(Quote(FieldName)), oValues = new StringBuilder(AddParameter(oCommand, oKey));
					foreach (cProperty oProperty in pProperties)
					{
						oNames.Append(", ").Append(Quote(oProperty.Name));
						oValues.Append(", ").Append(AddParameter(oCommand, oProperty.Value));
					}
					oCommand.CommandText = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", Quote(TableName), oNames, oValues);
					oCommand.ExecuteNonQuery();
				}
			}
		}

		/// <summary>Borra la fila enlazada del elemento (nada si no tiene clave).</summary>
		public void DeleteLkElementProps(cElement oElement)
		{
			object oKey = GetKey(oElement);
			if (oKey == null)
				return;
			lock (this)
			{
				using (IDbCommand oCommand = GetConnection().CreateCommand())
				{
					oCommand.CommandText = string.Format("DELETE FROM {0} WHERE {1} = {2}", Quote(TableName), Quote(FieldName), AddParameter(oCommand, oKey));
					oCommand.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Los elementos del archivo cuya fila enlazada cumple la condición. Si la condición solo usa campos de la tabla
		/// enlazada (tras la tabla de conversión m), la resuelve la base de datos con una consulta de las claves; si no,
		/// se evalúa elemento a elemento con GeoSQLFilter. Los elementos borrados no se devuelven.
		/// </summary>
		public cElements EvalIxSQL(string sSQLWhere, cGisFile oFile, Hashtable m)
		{
			GeoSQLHandler oHandler = GeoSQLHandler.ResolveSQLWhere(sSQLWhere);
			LoadSchema();
			cFieldsDef oFields = new cFieldsDef(m_oTableDef);
			oFields.Add(new cFieldDef(FieldName, ePropertyTypes.String));
			Hashtable oKeys = null;
			lock (this)
			{
				using (IDbCommand oCommand = GetConnection().CreateCommand())
				{
					string sWhere = (oHandler.SQLDefs.Count == 1 ? oHandler.SQLDef(0).ToSQL(oCommand, m, oFields) : null);
					if (sWhere != null)
					{
						oKeys = new Hashtable();
						oCommand.CommandText = string.Format("SELECT DISTINCT {0} FROM {1} WHERE {2}", Quote(FieldName), Quote(TableName), sWhere);
						using (IDataReader oReader = oCommand.ExecuteReader())
							while (oReader.Read())
								if (!oReader.IsDBNull(0))
									oKeys[KeyText(oReader.GetValue(0))] = null;
					}
				}
			}
			if (oKeys == null)
				return GeoSQLFilter.EvalSQL(sSQLWhere, oFile, this, m);

			cElements oResult = new cElements();
			cFeatureCursor oCursor = oFile.FeatureCursor;
			for (int i = 0, c = oCursor.NumElements; i < c; )
			{
				cElement oElement = oCursor.GetElement(i, true);
				object oKey = GetKey(oElement);
				if ((oElement.State & eGeometryStates.Deleted) == 0 && oKey != null && oKeys.ContainsKey(KeyText(oKey)))
					oResult.Add(oElement);
				GeoSQLFilter.RaisePercentDone(++i, c);
			}
			return oResult;
		}

		#region Ayudas

		private IDbConnection GetConnection()
		{
			CreateLkConnection(this);
			return m_oConnection;
		}

		/// <summary>Lee una vez las columnas de la tabla enlazada.</summary>
		private void LoadSchema()
		{
			lock (this)
			{
				if (m_oSchema != null)
					return;
				DataTable oSchema = new DataTable(TableName);
				cFieldsDef oTableDef = new cFieldsDef();
				using (IDataReader oReader = AdoHelper.GetSchemaTable(GetConnection(), TableName))
				{
					for (int i = 0; i < oReader.FieldCount; i++)
					{
						DataColumn oColumn = oSchema.Columns.Add(oReader.GetName(i), oReader.GetFieldType(i));
						if (string.Compare(oColumn.ColumnName, FieldName, true) == 0)
						{
							oSchema.PrimaryKey = new DataColumn[] { oColumn };
							continue;
						}
						cFieldDef oField = new cFieldDef(oColumn.ColumnName, cFieldDef.GetBasicType(oColumn.DataType));
						oField.IsGeoDB = true;
						oTableDef.Add(oField);
					}
				}
				oSchema.ExtendedProperties["AttrbName"] = AttrbName;
				m_oTableDef = oTableDef;
				m_oSchema = oSchema;
			}
		}

		/// <summary>La clave del elemento (sin espacios a los lados si es texto), o null si no la tiene.</summary>
		private object GetKey(cElement oElement)
		{
			cProperty oProperty = oElement.GetProperty(AttrbName);
			object oKey = (oProperty != null ? oProperty.Value : null);
			if (oKey is string)
				oKey = ((string)oKey).Trim();
			return (oKey == null || oKey is DBNull || "".Equals(oKey) ? null : oKey);
		}

		/// <summary>Una clave como texto comparable: 5, 5.0 y "5" dan lo mismo.</summary>
		private static string KeyText(object oKey)
		{
			return GeoSQLDef.ToText(GeoSQLDef.Norm(oKey)).Trim().ToUpperInvariant();
		}

		/// <summary>Un nombre de tabla o campo entre corchetes.</summary>
		internal static string Quote(string sName)
		{
			return "[" + sName.Replace("]", "]]") + "]";
		}

		/// <summary>
		/// Añade a la orden un parámetro con el valor (null es DBNull) y devuelve su marca en el texto: "@pN" en SQL
		/// Server y "?" (por posición) en OLE DB, ODBC y los demás.
		/// </summary>
		internal static string AddParameter(IDbCommand oCommand, object oValue)
		{
			bool bNamed = (oCommand.GetType().Name == "SqlCommand");
			string sName = (bNamed ? "@p" : "p") + oCommand.Parameters.Count;
			IDataParameter oParameter = AdoHelper.CreateParameter(oCommand, sName, oValue != null ? oValue.GetType() : typeof(string));
			oParameter.Value = oValue ?? DBNull.Value;
			oCommand.Parameters.Add(oParameter);
			return bNamed ? sName : "?";
		}

		#endregion
	}
}
