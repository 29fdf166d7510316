/*
 * Exposes the tables of an in-memory DataSet through the IDataReader interface, one table and one
 * row at a time. Two cursors carry the state: m_nTable picks the current table and m_nPos the
 * current row. The row cursor starts at -1, so Read must succeed before any value is read, and
 * NextResult moves to the next table and resets the row cursor. Every typed getter casts the
 * object returned by GetValue. Close drops the DataSet, and members that reach into it then throw.
 */
namespace LORVETEC.Data
{
    using System;
    using System.Data;

    internal class cDataReader : IDataReader, IDisposable, IDataRecord
    {
        /// <summary>
        /// Row index in the current table; -1 until the first Read, so reading a value earlier
        /// indexes Rows[-1] and throws.
        /// </summary>
        private int m_nPos;
        /// <summary>
        /// Index of the current table, 0 by default and raised only by NextResult.
        /// </summary>
        private int m_nTable;
        private DataSet m_oFdataset;

        public cDataReader(DataSet oFdataset)
        {
            this.m_nPos = -1;
            this.m_oFdataset = oFdataset;
        }

        /// <summary>
        /// Wraps a lone table in a new DataSet; Tables.Add throws ArgumentException if the table
        /// already belongs to another DataSet.
        /// </summary>
        public cDataReader(DataTable oFtable)
        {
            this.m_nPos = -1;
            this.m_oFdataset = new DataSet();
            this.m_oFdataset.Tables.Add(oFtable);
        }

        public void Close()
        {
            // Resets both cursors and releases the DataSet, which is what IsClosed tests.
            this.m_nPos = -1;
            this.m_nTable = 0;
            this.m_oFdataset = null;
        }

        public void Dispose()
        {
            this.Close();
        }

        public long GetBytes(int i, long dataIndex, byte[] buffer, int bufferIndex, int length)
        {
            throw new NotSupportedException("GetBytes not supported.");
        }

        public long GetChars(int i, long dataIndex, char[] buffer, int bufferIndex, int length)
        {
            throw new NotSupportedException("GetChars not supported.");
        }

        public IDataReader GetData(int i)
        {
            throw new NotSupportedException("GetData not supported.");
        }

        public string GetDataTypeName(int i)
        {
            return this.m_oFdataset.Tables[this.m_nTable].Columns[i].DataType.ToString();
        }

        public bool GetBoolean(int i)
        {
            // Unboxing cast: the stored value must be exactly a bool; DBNull.Value or any other
            // type throws InvalidCastException, so callers check IsDBNull first.
            return (bool) this.GetValue(i);
        }

        public byte GetByte(int i)
        {
            return (byte) this.GetValue(i);
        }

        public char GetChar(int i)
        {
            return (char) this.GetValue(i);
        }

        public DateTime GetDateTime(int i)
        {
            return (DateTime) this.GetValue(i);
        }

        public decimal GetDecimal(int i)
        {
            return (decimal) this.GetValue(i);
        }

        public double GetDouble(int i)
        {
            return (double) this.GetValue(i);
        }

        public Type GetFieldType(int i)
        {
            return this.m_oFdataset.Tables[this.m_nTable].Columns[i].DataType;
        }

        public float GetFloat(int i)
        {
            return (float) this.GetValue(i);
        }

        public Guid GetGuid(int i)
        {
            return (Guid) this.GetValue(i);
        }

        public short GetInt16(int i)
        {
            return (short) this.GetValue(i);
        }

        public int GetInt32(int i)
        {
            // Like the other typed getters, it does not convert: an Int16 or Int64 column value
            // throws here.
            return (int) this.GetValue(i);
        }

        public long GetInt64(int i)
        {
            return (long) this.GetValue(i);
        }

        public string GetName(int i)
        {
            return this.m_oFdataset.Tables[this.m_nTable].Columns[i].ColumnName;
        }

        public int GetOrdinal(string value)
        {
            return this.m_oFdataset.Tables[this.m_nTable].Columns[value].Ordinal;
        }

        /// <summary>
        /// One row per column of the current table (ColumnName, ColumnOrdinal, ColumnSize, DataType,
        /// AllowDBNull...), as DataTableReader gives it.
        /// </summary>
        public DataTable GetSchemaTable()
        {
            // Builds a DataTableReader over the current table only to borrow its schema layout.
            return new DataTableReader(this.m_oFdataset.Tables[this.m_nTable]).GetSchemaTable();
        }

        public string GetString(int i)
        {
            // Unlike the cast getters, ToString works for any type, and a DBNull value yields an
            // empty string.
            return this.GetValue(i).ToString();
        }

        public object GetValue(int i)
        {
            return this.m_oFdataset.Tables[this.m_nTable].Rows[this.m_nPos][i];
        }

        public int GetValues(object[] values)
        {
            int num2;
            int length;
            // A null array counts as length 0, so nothing is written and 0 is returned.
            if (values != null)
            {
                length = values.GetLength(0);
            }
            else
            {
                length = 0;
            }
            int num3 = this.FieldCount;
            // Copies as many values as both the array and the row allow; an array of 3 against 5
            // columns fills 3 and returns 3.
            for (num2 = 0;
                 (num2 < length) && (num2 < num3);
                 num2++)
            {
                values[num2] = this.GetValue(num2);
            }
            return num2;
        }

        public bool IsDBNull(int i)
        {
            // Reference comparison against the DBNull singleton.
            return (this.GetValue(i) == DBNull.Value);
        }

        public bool NextResult()
        {
            // Resets the row cursor so the next Read lands on row 0 of the new table.
            this.m_nPos = -1;
            // The table index is raised even past the end; after a false return it equals
            // Tables.Count, and members that index the current table throw.
            return ((this.m_nTable = this.m_nTable + 1) < this.m_oFdataset.Tables.Count);
        }

        public bool Read()
        {
            // Pre-increments and then compares: with 2 rows, Read returns true at 0 and 1 and
            // false at 2, and m_nPos stays at Rows.Count.
            return ((this.m_nPos = this.m_nPos + 1) < this.m_oFdataset.Tables[this.m_nTable].Rows.Count);
        }

        public int Depth
        {
            get
            {
                // Always 0, because tables are read flat with no nesting.
                return 0;
            }
        }

        public int FieldCount
        {
            get
            {
                return this.m_oFdataset.Tables[this.m_nTable].Columns.Count;
            }
        }

        public bool IsClosed
        {
            get
            {
                // Also true when the DataSet constructor was given null.
                return (this.m_oFdataset == null);
            }
        }

        public object this[string name]
        {
            get
            {
                return this.m_oFdataset.Tables[this.m_nTable].Rows[this.m_nPos][name];
            }
        }

        public object this[int i]
        {
            get
            {
                return this.m_oFdataset.Tables[this.m_nTable].Rows[this.m_nPos][i];
            }
        }

        public int RecordsAffected
        {
            get
            {
                // Always 0, because the reader never changes data.
                return 0;
            }
        }
    }
}
