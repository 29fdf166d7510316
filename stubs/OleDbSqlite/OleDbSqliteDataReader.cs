// Part of the OLE DB stand-in over SQLite (see OleDbSqliteFactory.cs): the reader, which answers
// with the CLR types of the declared column types, as Jet and SQL Server do.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Mono.Data.Sqlite;

namespace OleDbSqlite
{
	/// <summary>
	/// Lector OLE DB sobre SQLite. Cada columna tiene el tipo de .NET de su tipo declarado (INTEGER,
	/// SMALLINT o COUNTER: int; DOUBLE, FLOAT o NUMERIC: double; VARCHAR o TEXT: string; IMAGE o
	/// BLOB: byte[]; BIT: bool; DATE: DateTime), y las expresiones sin tipo declarado, el del valor
	/// (los enteros que caben en int, como int). Los Get* convierten el valor a lo que piden.
	/// </summary>
	public sealed class OleDbSqliteDataReader : DbDataReader
	{
		private readonly SqliteDataReader m_oInner;
		private readonly OleDbSqliteConnection m_oCloseConnection;

		internal OleDbSqliteDataReader(SqliteDataReader oInner, OleDbSqliteConnection oCloseConnection)
		{
			m_oInner = oInner;
			m_oCloseConnection = oCloseConnection;
		}

		public override int Depth { get { return m_oInner.Depth; } }
		public override int FieldCount { get { return m_oInner.FieldCount; } }
		public override bool HasRows { get { return m_oInner.HasRows; } }
		public override bool IsClosed { get { return m_oInner.IsClosed; } }
		public override int RecordsAffected { get { return m_oInner.RecordsAffected; } }
		public override object this[int i] { get { return GetValue(i); } }
		public override object this[string sName] { get { return GetValue(GetOrdinal(sName)); } }

		public override bool Read() { return m_oInner.Read(); }
		public override bool NextResult() { return m_oInner.NextResult(); }
		public override string GetName(int i) { return m_oInner.GetName(i); }
		public override int GetOrdinal(string sName) { return m_oInner.GetOrdinal(sName); }
		public override string GetDataTypeName(int i) { return m_oInner.GetDataTypeName(i); }
		public override DataTable GetSchemaTable() { return m_oInner.GetSchemaTable(); }
		public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }

		public override void Close()
		{
			m_oInner.Close();
			if (m_oCloseConnection != null)
				m_oCloseConnection.Close();
		}

		/// <summary>
		/// El tipo de .NET del tipo declarado de la columna, o null si no lo tiene o no se conoce.
		/// </summary>
		public static Type TypeOfDeclared(string sDeclared)
		{
			string s = (sDeclared ?? string.Empty).ToUpperInvariant();
			if (s.Length == 0)
				return null;
			if (Has(s, "CHAR", "TEXT", "CLOB", "MEMO", "STRING"))
				return typeof(string);
			if (Has(s, "BLOB", "IMAGE", "BINARY", "OLEOBJECT"))
				return typeof(byte[]);
			if (Has(s, "BIGINT"))
				return typeof(long);
			if (Has(s, "INT", "COUNTER", "IDENTITY", "LONG"))
				return typeof(int);
			if (Has(s, "BIT", "BOOL", "YESNO", "LOGICAL"))
				return typeof(bool);
			if (Has(s, "DATE", "TIME"))
				return typeof(DateTime);
			if (Has(s, "REAL", "FLOA", "DOUB", "NUM", "DEC", "CURRENCY", "MONEY", "SINGLE"))
				return typeof(double);
			return null;
		}

		private static bool Has(string s, params string[] pParts)
		{
			return Array.Exists(pParts, sPart => s.Contains(sPart));
		}

		public override Type GetFieldType(int i)
		{
			Type oType = TypeOfDeclared(m_oInner.GetDataTypeName(i));
			if (oType != null)
				return oType;
			object oValue = null;
			try
			{
				oValue = SafeValue(i);
			}
			catch (InvalidOperationException)
			{
				// No current row (a schema-only reader).
			}
			return oValue == null || oValue is DBNull ? typeof(object) : oValue.GetType();
		}

		/// <summary>
		/// El valor de SQLite, o su texto si SQLite no lo puede leer como su tipo declarado (una
		/// fecha escrita en otro formato).
		/// </summary>
		private object SafeValue(int i)
		{
			try
			{
				return Narrow(m_oInner.GetValue(i));
			}
			catch (FormatException)
			{
				return m_oInner.GetString(i);
			}
		}

		/// <summary>
		/// Un entero de SQLite (Int64) que cabe en int, como int.
		/// </summary>
		internal static object Narrow(object oValue)
		{
			return oValue is long && (long)oValue >= int.MinValue && (long)oValue <= int.MaxValue ? (object)(int)(long)oValue : oValue;
		}

		public override object GetValue(int i)
		{
			object oValue = SafeValue(i);
			Type oType = TypeOfDeclared(m_oInner.GetDataTypeName(i));
			if (oValue is DBNull || oType == null || oType.IsInstanceOfType(oValue))
				return oValue;
			try
			{
				return Convert(oValue, oType);
			}
			catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
			{
				return oValue;
			}
		}

		private static object Convert(object oValue, Type oType)
		{
			if (oType == typeof(DateTime) && oValue is string)
				return DateTime.Parse((string)oValue, CultureInfo.InvariantCulture);
			if (oType == typeof(byte[]) && oValue is string)
				return System.Text.Encoding.UTF8.GetBytes((string)oValue);
			return System.Convert.ChangeType(oValue, oType, CultureInfo.InvariantCulture);
		}

		private T Get<T>(int i)
		{
			object oValue = GetValue(i);
			if (oValue is DBNull)
				throw new InvalidCastException(string.Format("La columna {0} es nula.", GetName(i)));
			return oValue is T ? (T)oValue : (T)Convert(oValue, typeof(T));
		}

		public override int GetValues(object[] pValues)
		{
			int n = Math.Min(pValues.Length, FieldCount);
			for (int i = 0; i < n; i++)
				pValues[i] = GetValue(i);
			return n;
		}

		public override bool IsDBNull(int i) { return m_oInner.IsDBNull(i); }
		public override bool GetBoolean(int i) { return Get<bool>(i); }
		public override byte GetByte(int i) { return Get<byte>(i); }
		public override char GetChar(int i) { return Get<char>(i); }
		public override DateTime GetDateTime(int i) { return Get<DateTime>(i); }
		public override decimal GetDecimal(int i) { return Get<decimal>(i); }
		public override double GetDouble(int i) { return Get<double>(i); }
		public override float GetFloat(int i) { return Get<float>(i); }
		public override Guid GetGuid(int i) { object oValue = GetValue(i); return oValue is Guid ? (Guid)oValue : new Guid(oValue.ToString()); }
		public override short GetInt16(int i) { return Get<short>(i); }
		public override int GetInt32(int i) { return Get<int>(i); }
		public override long GetInt64(int i) { return Get<long>(i); }
		public override string GetString(int i) { return Get<string>(i); }

		public override long GetBytes(int i, long lOffset, byte[] pBuffer, int iBufferOffset, int iLength)
		{
			byte[] pData = Get<byte[]>(i);
			if (pBuffer == null)
				return pData.Length;
			int n = (int)Math.Max(0, Math.Min(iLength, pData.Length - lOffset));
			Array.Copy(pData, lOffset, pBuffer, iBufferOffset, n);
			return n;
		}

		public override long GetChars(int i, long lOffset, char[] pBuffer, int iBufferOffset, int iLength)
		{
			string sData = GetString(i);
			if (pBuffer == null)
				return sData.Length;
			int n = (int)Math.Max(0, Math.Min(iLength, sData.Length - lOffset));
			sData.CopyTo((int)lOffset, pBuffer, iBufferOffset, n);
			return n;
		}
	}
}
