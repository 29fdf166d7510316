// STAND-IN: a plain in-memory Excel ("Excel.Application") for machines without COM or Excel.
// System.cComObject creates the class whose [ProgId] is asked for, and the wrappers of LORVETEC.Data
// (cXlApplication, cXlWorkbooks, cXlWorkbook, cXlWorksheet, cXlRange) reach these members by name through
// Type.InvokeMember as they would reach Excel's. Only those members are here. Workbooks live in memory and
// are never saved; one opened from a file (or added from it as a template) reads it as tab-separated text
// into one sheet named after the file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ExcelStandIn
{
	/// <summary>La aplicación: sus libros y los indicadores de ventana.</summary>
	[ProgId("Excel.Application")]
	public class Application
	{
		private readonly Workbooks m_oWorkbooks = new Workbooks();
		private bool m_bVisible;
		private bool m_bScreenUpdating = true;

		public Workbooks Workbooks { get { return m_oWorkbooks; } }
		public bool Visible { get { return m_bVisible; } set { m_bVisible = value; } }
		public bool ScreenUpdating { get { return m_bScreenUpdating; } set { m_bScreenUpdating = value; } }

		/// <summary>Cierra todos los libros sin guardarlos.</summary>
		public void Quit()
		{
			m_oWorkbooks.m_oItems.Clear();
		}
	}

	/// <summary>Los libros abiertos.</summary>
	public class Workbooks
	{
		internal readonly List<Workbook> m_oItems = new List<Workbook>();

		/// <summary>Un libro nuevo con tres hojas vacías (Hoja1, Hoja2, Hoja3).</summary>
		public Workbook Add()
		{
			Workbook oBook = new Workbook(this);
			for (int i = 1; i <= 3; i++)
				oBook.m_oSheets.m_oItems.Add(new Worksheet(oBook, "Hoja" + i));
			m_oItems.Add(oBook);
			return oBook;
		}

		/// <summary>Un libro nuevo, copia del archivo de plantilla.</summary>
		public Workbook Add(string sTemplate)
		{
			return this[sTemplate];
		}

		/// <summary>
		/// Workbooks.Open(archivo): el envoltorio lo pide como propiedad (GetProperty), así que es una propiedad
		/// indizada de nombre Open. Lee el archivo como texto separado por tabuladores en una sola hoja.
		/// </summary>
		[IndexerName("Open")]
		public Workbook this[string sFileName]
		{
			get
			{
				Workbook oBook = new Workbook(this);
				Worksheet oSheet = new Worksheet(oBook, Path.GetFileNameWithoutExtension(sFileName));
				string[] pLines = File.ReadAllLines(sFileName);
				for (int iRow = 0; iRow < pLines.Length; iRow++)
				{
					string[] pFields = pLines[iRow].Split('\t');
					for (int iCol = 0; iCol < pFields.Length; iCol++)
						oSheet.SetCell(iRow + 1, iCol + 1, ParseText(pFields[iCol]));
				}
				oBook.m_oSheets.m_oItems.Add(oSheet);
				m_oItems.Add(oBook);
				return oBook;
			}
		}

		/// <summary>Un campo de texto como lo importa la hoja: número (con punto decimal), texto sin comillas o nada.</summary>
		private static object ParseText(string s)
		{
			double d;
			if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				return d;
			if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"')
				s = s.Substring(1, s.Length - 2).Replace("\"\"", "\"");
			return s;
		}
	}

	/// <summary>Un libro: sus hojas; la activa es la primera (aquí nada activa otra).</summary>
	public class Workbook
	{
		private readonly Workbooks m_oOwner;
		internal readonly Sheets m_oSheets = new Sheets();

		internal Workbook(Workbooks oOwner)
		{
			m_oOwner = oOwner;
		}

		public Sheets Worksheets { get { return m_oSheets; } }
		public Worksheet ActiveSheet { get { return m_oSheets[1]; } }

		/// <summary>Cierra el libro sin guardarlo.</summary>
		public void Close()
		{
			m_oOwner.m_oItems.Remove(this);
		}
	}

	/// <summary>Las hojas de un libro; Item las da por posición (desde 1) o por nombre.</summary>
	public class Sheets
	{
		internal readonly List<Worksheet> m_oItems = new List<Worksheet>();

		public Worksheet this[int iIndex]
		{
			get
			{
				if (iIndex < 1 || iIndex > m_oItems.Count)
					throw new ArgumentOutOfRangeException("Index", string.Format("El libro no tiene hoja {0}.", iIndex));
				return m_oItems[iIndex - 1];
			}
		}

		public Worksheet this[string sName]
		{
			get
			{
				Worksheet oSheet = m_oItems.Find(o => string.Compare(o.m_sName, sName, true) == 0);
				if (oSheet == null)
					throw new ArgumentException(string.Format("El libro no tiene ninguna hoja '{0}'.", sName), "Index");
				return oSheet;
			}
		}
	}

	/// <summary>Una hoja: celdas y comentarios por fila y columna, el autofiltro y la selección.</summary>
	public class Worksheet
	{
		internal readonly Workbook m_oWorkbook;
		internal readonly string m_sName;
		private readonly Dictionary<long, object> m_oCells = new Dictionary<long, object>();
		internal readonly Dictionary<long, Comment> m_oComments = new Dictionary<long, Comment>();
		internal Range m_oAutoFilter;
		internal Range m_oSelection;

		internal Worksheet(Workbook oWorkbook, string sName)
		{
			m_oWorkbook = oWorkbook;
			m_sName = sName;
		}

		/// <summary>Si la hoja tiene autofiltro.</summary>
		public bool AutoFilterMode { get { return m_oAutoFilter != null; } }

		/// <summary>
		/// Range(celda1, celda2): "A1", "$B$2" o "A1:C3"; celda2, si se da (no Type.Missing), cierra el área.
		/// Es una propiedad indizada de nombre Range, como la pide el envoltorio (GetProperty).
		/// </summary>
		[IndexerName("Range")]
		public Range this[object oCell1, object oCell2 = null]
		{
			get
			{
				string sAddress = oCell2 is string ? oCell1 + ":" + oCell2 : Convert.ToString(oCell1);
				string[] pCells = sAddress.Split(':');
				if (pCells.Length > 2)
					throw BadAddress(sAddress);
				int iRow1, iCol1, iRow2, iCol2;
				ParseCell(pCells[0], out iRow1, out iCol1);
				ParseCell(pCells[pCells.Length - 1], out iRow2, out iCol2);
				return new Range(this, Math.Min(iRow1, iRow2), Math.Min(iCol1, iCol2), Math.Max(iRow1, iRow2), Math.Max(iCol1, iCol2));
			}
		}

		/// <summary>Fila y columna de una celda "AB12" (columnas A..XFD, filas desde 1).</summary>
		private static void ParseCell(string sCell, out int iRow, out int iCol)
		{
			string s = sCell.Replace("$", "").Trim().ToUpperInvariant();
			int i = 0;
			iCol = 0;
			for (; i < s.Length && s[i] >= 'A' && s[i] <= 'Z' && i < 3; i++)
				iCol = iCol * 26 + (s[i] - 'A' + 1);
			if (i == 0 || iCol > 16384 || !int.TryParse(s.Substring(i), NumberStyles.None, CultureInfo.InvariantCulture, out iRow) || iRow < 1 || iRow > 1048576)
				throw BadAddress(sCell);
		}

		private static ArgumentException BadAddress(string s)
		{
			return new ArgumentException(string.Format("Referencia de celda no válida: '{0}'.", s), "Cell1");
		}

		internal static long Key(int iRow, int iCol)
		{
			return ((long)iRow << 16) | (uint)iCol;
		}

		internal object GetCell(int iRow, int iCol)
		{
			object o;
			return m_oCells.TryGetValue(Key(iRow, iCol), out o) ? o : null;
		}

		/// <summary>Guarda el valor tal cual; null o "" vacían la celda.</summary>
		internal void SetCell(int iRow, int iCol, object oValue)
		{
			if (oValue == null || oValue is DBNull || "".Equals(oValue))
				m_oCells.Remove(Key(iRow, iCol));
			else
				m_oCells[Key(iRow, iCol)] = oValue;
		}
	}

	/// <summary>Un área rectangular de celdas de una hoja.</summary>
	public class Range
	{
		private readonly Worksheet m_oSheet;
		private readonly int m_iRow1, m_iCol1, m_iRow2, m_iCol2;

		internal Range(Worksheet oSheet, int iRow1, int iCol1, int iRow2, int iCol2)
		{
			m_oSheet = oSheet;
			m_iRow1 = iRow1;
			m_iCol1 = iCol1;
			m_iRow2 = iRow2;
			m_iCol2 = iCol2;
		}

		/// <summary>
		/// El valor de una celda (null si está vacía); de un área, una matriz object[filas, columnas] con
		/// índices desde 1. Al asignar, una matriz de dos dimensiones reparte sus valores por el área (lo que
		/// quede fuera, vacío) y cualquier otro valor se copia en cada celda.
		/// </summary>
		public object Value
		{
			get
			{
				if (m_iRow1 == m_iRow2 && m_iCol1 == m_iCol2)
					return m_oSheet.GetCell(m_iRow1, m_iCol1);
				Array pValues = Array.CreateInstance(typeof(object), new int[] { m_iRow2 - m_iRow1 + 1, m_iCol2 - m_iCol1 + 1 }, new int[] { 1, 1 });
				for (int r = m_iRow1; r <= m_iRow2; r++)
					for (int c = m_iCol1; c <= m_iCol2; c++)
						pValues.SetValue(m_oSheet.GetCell(r, c), r - m_iRow1 + 1, c - m_iCol1 + 1);
				return pValues;
			}
			set
			{
				Array pValues = value as Array;
				if (pValues != null && pValues.Rank != 2)
					pValues = null;
				for (int r = m_iRow1; r <= m_iRow2; r++)
					for (int c = m_iCol1; c <= m_iCol2; c++)
					{
						if (pValues == null)
						{
							m_oSheet.SetCell(r, c, value);
							continue;
						}
						int i = pValues.GetLowerBound(0) + r - m_iRow1, j = pValues.GetLowerBound(1) + c - m_iCol1;
						m_oSheet.SetCell(r, c, i <= pValues.GetUpperBound(0) && j <= pValues.GetUpperBound(1) ? pValues.GetValue(i, j) : null);
					}
			}
		}

		/// <summary>El comentario de la primera celda, o null si no tiene.</summary>
		public Comment Comment
		{
			get
			{
				Comment oComment;
				return m_oSheet.m_oComments.TryGetValue(Worksheet.Key(m_iRow1, m_iCol1), out oComment) ? oComment : null;
			}
		}

		/// <summary>Añade un comentario vacío a la primera celda; falla si ya tiene uno, como en Excel.</summary>
		public Comment AddComment()
		{
			long iKey = Worksheet.Key(m_iRow1, m_iCol1);
			if (m_oSheet.m_oComments.ContainsKey(iKey))
				throw new InvalidOperationException("La celda ya tiene un comentario.");
			return m_oSheet.m_oComments[iKey] = new Comment();
		}

		/// <summary>Selecciona el área; como en Excel, sólo en la hoja activa de su libro.</summary>
		public void Select()
		{
			if (m_oSheet.m_oWorkbook.ActiveSheet != m_oSheet)
				throw new InvalidOperationException("No se puede seleccionar en una hoja que no está activa.");
			m_oSheet.m_oSelection = this;
		}

		/// <summary>Pone el autofiltro de la hoja sobre el área o, si la hoja ya lo tiene, lo quita.</summary>
		public void AutoFilter()
		{
			m_oSheet.m_oAutoFilter = m_oSheet.m_oAutoFilter == null ? this : null;
		}
	}

	/// <summary>El comentario de una celda.</summary>
	public class Comment
	{
		private string m_sText = "";

		/// <summary>Text(texto) cambia el texto; sin texto (null o Type.Missing) sólo lo lee. Devuelve el texto.</summary>
		public string Text(object oText = null)
		{
			if (oText is string)
				m_sText = (string)oText;
			return m_sText;
		}
	}
}
