/*
 * Checks the Excel wrapper classes, cDataReader and cSortedList. The Excel tests go from
 * application to workbooks, to a workbook, to a worksheet and to a range. They write and read
 * cells by address or by row and column, open a tab-separated text file as a workbook, and set
 * comments, AutoFilter and selection. Errors from the underlying object come back as
 * TargetInvocationException, as they do from a reflection call. cDataReader is read table by table
 * through IDataReader. cSortedList is checked to enumerate in insertion order while still finding
 * values by key.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Reflection;
using LORVETEC.Data;
using Xunit;

namespace LORVETEC.Tests
{
	/// <summary>The Excel wrappers over the in-memory stand-in (stubs/Excel), cDataReader and cSortedList.</summary>
	public class ExcelAndDataTests
	{
		[Fact]
		public void Excel_NewWorkbookWritesAndReadsCellsByAddressAndColumnNumber()
		{
			cXlApplication oApp = new cXlApplication();
			oApp.ScreenUpdating = false;
			cXlWorkbook oBook = oApp.GetWorkbooks().Add();
			cXlWorksheet oSheet = oBook.GetActiveWorksheet();

			// "B2" is row 2, column 2, so the numeric overloads take the row first and the column
			// second.
			oSheet.SetValue("B2", 3.5);
			Assert.Equal(3.5, oSheet.GetValueDBL(2, 2));
			// Row 4, column 3 is the cell C4.
			oSheet.SetValue(4, 3, "texto");
			Assert.Equal("texto", oSheet.GetValueSTR("C4"));
			// A cell that was never written reads as null.
			Assert.Null(oSheet.GetValue("D9"));
			// Column numbers become letters: two letters, past the old loop's reach (U..), and three.
			int[] pCols = { 26, 28, 600, 703, 16384 };
			// Letters come from bijective base 26. For example, 28 is 26 + 2, giving "AB", and 703
			// is 26·27 + 1, giving "AAA". 16384 is the last sheet column, "XFD".
			string[] pNames = { "Z", "AB", "WB", "AAA", "XFD" };
			for (int i = 0; i < pCols.Length; i++)
			{
				// Each value goes into row 1 of the numbered column and is then read back by its
				// letter address.
				oSheet.SetValue(1, pCols[i], i + 1);
				Assert.Equal(i + 1, oSheet.GetValueINT(pNames[i] + "1"));
			}

			// Sheets by position (from 1) and by name are the same sheet, and not the active one.
			oBook.GetWorksheet(2).SetValue("A1", "segunda");
			// A new workbook names its second sheet "Hoja2", and lookup by that name reaches the
			// sheet written through position 2.
			Assert.Equal("segunda", oBook.GetWorksheet("Hoja2").GetValueSTR("A1"));
			Assert.Null(oSheet.GetValue("A1"));
			// An unknown sheet name fails rather than returning null.
			Assert.Throws<TargetInvocationException>(() => oBook.GetWorksheet("NoExiste"));
			oBook.Close();
			// The workbook is closed before the application quits.
			oApp.Quit();
		}

		[Fact]
		public void Excel_OpensATabSeparatedFileAsOneSheet()
		{
			// A unique temporary name keeps parallel runs from sharing the file.
			string sFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
			// Two tab-separated lines. The second has a quoted field, an empty middle field and an
			// integer.
			File.WriteAllText(sFile, "nombre\t1.5\n\"con comillas\"\t\t7\n");
			try
			{
				cXlApplication oApp = new cXlApplication();
				cXlWorkbooks oBooks = oApp.GetWorkbooks();
				cXlWorkbook oBook = oBooks.Open(sFile);
				// The opened file becomes one sheet, named after the file without its extension.
				cXlWorksheet oSheet = oBook.GetWorksheet(Path.GetFileNameWithoutExtension(sFile));
				Assert.Equal("nombre", oSheet.GetValueSTR(1, 1));
				// The text "1.5" is read back as a number.
				Assert.Equal(1.5, oSheet.GetValueDBL("B1"));
				// The surrounding quotes are dropped from the value.
				Assert.Equal("con comillas", oSheet.GetValue("A2"));
				// The empty field between two tabs reads as null, not as an empty string.
				Assert.Null(oSheet.GetValue("B2"));
				Assert.Equal(7, oSheet.GetValueINT("C2"));
				// The text file gives only one sheet, so position 2 fails.
				Assert.Throws<TargetInvocationException>(() => oBook.GetWorksheet(2));

				// A workbook added from the file as template is a copy: writing to it leaves the other alone.
				cXlWorksheet oCopy = oBooks.Add(sFile).GetActiveWorksheet();
				oCopy.SetValue("A1", "copia");
				Assert.Equal("nombre", oBook.GetActiveWorksheet().GetValueSTR("A1"));
				oApp.Quit();
			}
			finally
			{
				// The file is deleted in finally, so it is removed even when an assertion fails.
				File.Delete(sFile);
			}
		}

		[Fact]
		public void Excel_CommentsAutoFilterAndSelect()
		{
			cXlApplication oApp = new cXlApplication();
			cXlWorkbook oBook = oApp.GetWorkbooks().Add();
			cXlWorksheet oSheet = oBook.GetActiveWorksheet();

			// The second SetComment finds the comment there (AddComment fails) and replaces its text.
			oSheet.SetComment("B2", "primera");
			oSheet.SetComment(2, 2, "segunda");
			// The range's Comment property is read through cComObject so that its own Text method
			// can be invoked.
			cComObject oComment = new cComObject(oSheet.GetRange("B2").InvokeMember("Comment", BindingFlags.GetProperty));
			// Text is called as a method, with Type.Missing for its optional argument, so that it
			// returns the current text without changing it.
			Assert.Equal("segunda", oComment.InvokeMember("Text", BindingFlags.InvokeMethod, new object[] { Type.Missing }));
			// A cell without a comment gives null.
			Assert.Null(oSheet.GetRange("C2").InvokeMember("Comment", BindingFlags.GetProperty));

			// AutoFilter on a range sets the sheet's filter, and a second call takes it off.
			Func<bool> fFiltered = () => (bool)oSheet.InvokeMember("AutoFilterMode", BindingFlags.GetProperty);
			oSheet.GetRange("A1:C4").SetAutoFilter();
			Assert.True(fFiltered());
			oSheet.GetRange("A1:C4").SetAutoFilter();
			Assert.False(fFiltered());

			// Only a range of the active sheet can be selected.
			oSheet.GetRange("A1:B2").Select();
			// Sheet 3 is not the active sheet, so selecting in it fails.
			Assert.Throws<TargetInvocationException>(() => oBook.GetWorksheet(3).GetRange("A1").Select());
			oApp.Quit();
		}

		[Fact]
		public void DataReader_ReadsEveryTableWithTypedGettersAndSchema()
		{
			DataSet oSet = new DataSet();
			DataTable oFirst = oSet.Tables.Add("uno");
			oFirst.Columns.Add("Id", typeof(int));
			oFirst.Columns.Add("Nombre", typeof(string)).MaxLength = 20;
			oFirst.Columns.Add("Valor", typeof(double));
			oFirst.Rows.Add(1, "a", 1.5);
			oFirst.Rows.Add(2, null, DBNull.Value);
			DataTable oSecond = oSet.Tables.Add("dos");
			oSecond.Columns.Add("Fecha", typeof(DateTime));
			oSecond.Rows.Add(new DateTime(2020, 5, 1));

			// The reader starts before the first row of the first table; Read must come before any
			// getter.
			IDataReader oReader = new cDataReader(oSet);
			Assert.True(oReader.Read());
			Assert.Equal(1, oReader.GetInt32(0));
			Assert.Equal("a", oReader.GetString(oReader.GetOrdinal("Nombre")));
			Assert.Equal(1.5, oReader.GetDouble(2));
			Assert.True(oReader.Read());
			Assert.True(oReader.IsDBNull(1));
			object[] pValues = new object[5];
			// GetValues fills only as many slots as the table has columns (3) and returns that
			// count, even though the array has 5.
			Assert.Equal(3, oReader.GetValues(pValues));
			Assert.Equal(2, pValues[0]);
			// Read returns false at the end of the first table; it does not go on into the next
			// one.
			Assert.False(oReader.Read());

			// The schema has one row per column of the current table.
			DataTable oSchema = oReader.GetSchemaTable();
			Assert.Equal(3, oSchema.Rows.Count);
			Assert.Equal("Nombre", oSchema.Rows[1]["ColumnName"]);
			Assert.Equal(typeof(double), oSchema.Rows[2]["DataType"]);
			// The column's MaxLength of 20 shows up as its ColumnSize.
			Assert.Equal(20, oSchema.Rows[1]["ColumnSize"]);

			// NextResult moves the reader to the second table, "dos".
			Assert.True(oReader.NextResult());
			Assert.Equal("Fecha", oReader.GetName(0));
			Assert.True(oReader.Read());
			Assert.Equal(2020, oReader.GetDateTime(0).Year);
			// There is no third table.
			Assert.False(oReader.NextResult());
			oReader.Close();
			Assert.True(oReader.IsClosed);
		}

		[Fact]
		public void SortedList_KeepsInsertionOrderAndFindsByKey()
		{
			cSortedList oList = new cSortedList();
			oList.Add(30, "c");
			oList.Add(10, "a");
			oList.Add(20, "b");
			ArrayList oValues = new ArrayList();
			foreach (object o in oList)
				oValues.Add(o);
			// Enumeration follows insertion order (30, 10, 20), not key order.
			Assert.Equal(new object[] { "c", "a", "b" }, oValues.ToArray());

			// Key 10 was added second, so its index is 1.
			Assert.Equal(1, oList.IndexOfKey(10));
			Assert.Equal("b", oList.GetByKey(20));
			// The cast to object picks the key indexer. The next line's int index is a position,
			// and position 2 holds key 20.
			oList[(object)20] = "B";
			Assert.Equal("B", oList[2]);
			Assert.False(oList.ContainsKey(40));
			// A duplicate key is refused, and the count stays at 3.
			Assert.Throws<ArgumentException>(() => oList.Add(10, "otra"));
			Assert.Equal(3, oList.Count);
		}
	}
}
