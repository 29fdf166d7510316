// Part of the OLE DB stand-in over SQLite (see OleDbSqliteFactory.cs): the command, which hands
// the SQL to SQLite after translating only what SQLite does not take.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace OleDbSqlite
{
	/// <summary>
	/// Orden OLE DB sobre SQLite.
	/// </summary>
	public sealed class OleDbSqliteCommand : DbCommand
	{
		private readonly SqliteCommand m_oInner = new SqliteCommand();
		private OleDbSqliteConnection m_oConnection;
		private OleDbSqliteTransaction m_oTransaction;
		private string m_sCommandText = string.Empty;

		public override string CommandText { get { return m_sCommandText; } set { m_sCommandText = value ?? string.Empty; } }
		public override int CommandTimeout { get { return m_oInner.CommandTimeout; } set { m_oInner.CommandTimeout = value; } }
		public override CommandType CommandType { get { return m_oInner.CommandType; } set { m_oInner.CommandType = value; } }
		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get { return m_oInner.UpdatedRowSource; } set { m_oInner.UpdatedRowSource = value; } }
		protected override DbParameterCollection DbParameterCollection { get { return m_oInner.Parameters; } }
		protected override DbParameter CreateDbParameter() { return m_oInner.CreateParameter(); }

		protected override DbConnection DbConnection
		{
			get { return m_oConnection; }
			set { m_oConnection = (OleDbSqliteConnection)value; }
		}

		protected override DbTransaction DbTransaction
		{
			get { return m_oTransaction; }
			set { m_oTransaction = (OleDbSqliteTransaction)value; }
		}

		/// <summary>
		/// SQLite prepara cada orden al ejecutarla; no hay nada que preparar antes.
		/// </summary>
		public override void Prepare() { }
		public override void Cancel() { m_oInner.Cancel(); }
		public override int ExecuteNonQuery() { return Bind().ExecuteNonQuery(); }
		public override object ExecuteScalar() { return OleDbSqliteDataReader.Narrow(Bind().ExecuteScalar()); }

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior eBehavior)
		{
			// CloseConnection would close the inner connection behind the outer one's back.
			return new OleDbSqliteDataReader(Bind().ExecuteReader(eBehavior & ~CommandBehavior.CloseConnection),
				(eBehavior & CommandBehavior.CloseConnection) != 0 ? m_oConnection : null);
		}

		protected override void Dispose(bool bDisposing)
		{
			if (bDisposing)
				m_oInner.Dispose();
			base.Dispose(bDisposing);
		}

		/// <summary>
		/// Prepara la orden de SQLite: la conexión, la transacción y el texto traducido, con los
		/// parámetros posicionales (?) nombrados según el orden de la colección.
		/// </summary>
		private SqliteCommand Bind()
		{
			if (m_oConnection == null || m_oConnection.Inner == null)
				throw new InvalidOperationException("La orden no tiene una conexión abierta.");
			m_oInner.Connection = m_oConnection.Inner;
			m_oInner.Transaction = m_oTransaction != null ? m_oTransaction.Inner : null;
			List<string> oNames = new List<string>();
			for (int i = 0; i < m_oInner.Parameters.Count; i++)
			{
				SqliteParameter oParameter = m_oInner.Parameters[i];
				string sName = (oParameter.ParameterName ?? string.Empty).TrimStart('@', ':', '$');
				if (!Regex.IsMatch(sName, @"^[A-Za-z_]\w*$") || oNames.Contains(sName.ToLowerInvariant()))
					oParameter.ParameterName = sName = "p" + i;
				oNames.Add(sName.ToLowerInvariant());
			}
			m_oInner.CommandText = Translate(m_sCommandText, oNames);
			return m_oInner;
		}

		/// <summary>
		/// El SQL de Jet o SQL Server en el de SQLite. Solo cambia lo que SQLite no toma: ? pasa a
		/// @nombre del parámetro de esa posición; SELECT @@IDENTITY, al último rowid; los tipos
		/// COUNTER e INTEGER IDENTITY, a INTEGER (con la clave primaria, el rowid autonumérico); y los
		/// nombres de índice, que en SQLite son de la base de datos y no de la tabla, llevan delante el
		/// de su tabla. Los literales y los nombres entre corchetes pasan tal cual.
		/// </summary>
		public static string Translate(string sSQL, IList<string> pParameterNames)
		{
			// Literals and bracketed names are set aside, so the rules below see only the code.
			List<string> oQuoted = new List<string>();
			StringBuilder oCode = new StringBuilder();
			int iParameter = 0;
			for (int i = 0; i < sSQL.Length; i++)
			{
				char c = sSQL[i];
				if (c == '\'' || c == '[' || c == '"')
				{
					char cEnd = c == '[' ? ']' : c;
					int j = i + 1;
					while (j < sSQL.Length && (sSQL[j] != cEnd || (j + 1 < sSQL.Length && sSQL[j + 1] == cEnd && ++j > 0)))
						j++;
					oQuoted.Add(sSQL.Substring(i, Math.Min(j, sSQL.Length - 1) - i + 1));
					oCode.Append('\u0001').Append(oQuoted.Count - 1).Append('\u0001');
					i = j;
				}
				else if (c == '?')
				{
					if (iParameter >= pParameterNames.Count)
						throw new InvalidOperationException("Faltan parámetros para la orden: " + sSQL);
					oCode.Append('@').Append(pParameterNames[iParameter++]);
				}
				else
					oCode.Append(c);
			}

			string sCode = Regex.Replace(oCode.ToString(), @"@@IDENTITY\b", "last_insert_rowid()", RegexOptions.IgnoreCase);
			sCode = Regex.Replace(sCode, @"\b(?:INTEGER\s+IDENTITY(?:\s*\(\s*\d+\s*,\s*\d+\s*\))?|COUNTER(?:\s*\(\s*\d+\s*,\s*\d+\s*\))?)", "INTEGER", RegexOptions.IgnoreCase);
			sCode = Regex.Replace(sCode, @"\b(CREATE\s+(?:UNIQUE\s+)?INDEX\s+)(\S+)(\s+ON\s+)(\S+?)(\s*\()", m =>
				m.Groups[1].Value + "[" + Unquote(m.Groups[4].Value, oQuoted) + "_" + Unquote(m.Groups[2].Value, oQuoted) + "]" +
				m.Groups[3].Value + m.Groups[4].Value + m.Groups[5].Value, RegexOptions.IgnoreCase);
			return Regex.Replace(sCode, "\u0001(\\d+)\u0001", m => oQuoted[int.Parse(m.Groups[1].Value)]);
		}

		/// <summary>
		/// Un nombre del código sin corchetes, para componer otro entre corchetes.
		/// </summary>
		private static string Unquote(string sName, List<string> oQuoted)
		{
			sName = Regex.Replace(sName, "\u0001(\\d+)\u0001", m => oQuoted[int.Parse(m.Groups[1].Value)]);
			return sName.Trim('[', ']', '"').Replace("]", "]]");
		}
	}
}
