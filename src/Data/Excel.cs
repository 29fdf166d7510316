/*
 * Drives Excel through late-bound reflection calls. cXlApplication starts from the
 * "Excel.Application" program name, and GetWorkbooks returns a collection wrapper. That wrapper's
 * Add and Open return workbook wrappers, which in turn hand out worksheet wrappers. Each wrapper
 * is built around the raw object that the previous call returned, and it reaches that object
 * through the inherited m_oComType and m_oComObject members.
 */
using System;
using System.Reflection;

namespace LORVETEC.Data
{
	internal class cXlWorkbook : System.cComObject
	{
		internal cXlWorkbook( object oComObject ) : base( oComObject ) {}

		public void Close() { m_oComType.InvokeMember( "Close", System.Reflection.BindingFlags.InvokeMethod, null, m_oComObject, null ); }

		public cXlWorksheet GetActiveWorksheet()
		{
			return new cXlWorksheet( m_oComType.InvokeMember( "ActiveSheet", System.Reflection.BindingFlags.GetProperty, null, m_oComObject, null ) );
		}

		public cXlWorksheet GetWorksheet( int index )
		{
			// The Worksheets collection is fetched only to look up one item and is disposed right
			// after. The returned sheet wrapper holds its own reference to the sheet, so it stays
			// usable.
			System.cComObject oSheets = new System.cComObject( InvokeMember( "Worksheets", System.Reflection.BindingFlags.GetProperty ) );
			// Excel's Worksheets.Item reads an integer as a position counted from 1, so index 1 is
			// the first sheet, not index 0.
			object[] oArgs = new object[] { index };
			cXlWorksheet oNewWksh = new cXlWorksheet( oSheets.InvokeMember( "Item", System.Reflection.BindingFlags.GetProperty, oArgs ) );
			oSheets.Dispose();
			return oNewWksh;
		}

		public cXlWorksheet GetWorksheet( string sSheetName )
		{
			System.cComObject oSheets = new System.cComObject( InvokeMember( "Worksheets", System.Reflection.BindingFlags.GetProperty ) );
			// Passing a string makes Item find the sheet by its tab name instead of by its
			// position.
			object[] oArgs = new object[] { sSheetName };
			cXlWorksheet oNewWksh = new cXlWorksheet( oSheets.InvokeMember( "Item", System.Reflection.BindingFlags.GetProperty, oArgs ) );
			oSheets.Dispose();
			return oNewWksh;
		}
	}

	internal class cXlWorkbooks : System.cComObject
	{
		internal cXlWorkbooks( object oComObject ) : base( oComObject ) {}

		public cXlWorkbook Add() { return new cXlWorkbook( m_oComType.InvokeMember( "Add", System.Reflection.BindingFlags.InvokeMethod, null, m_oComObject, null ) ); }
		public cXlWorkbook Add( string sXltFileName )
		{
			// The single argument names the template that the new workbook is based on. The
			// parameterless overload passes no arguments, so Excel uses its default.
			object[] oArgs = new object[] { sXltFileName };
			return new cXlWorkbook( m_oComType.InvokeMember( "Add", System.Reflection.BindingFlags.InvokeMethod, null, m_oComObject, oArgs ) );
		}
		public cXlWorkbook Open( string sXlsFileName )
		{
			object[] oArgs = new object[] { sXlsFileName };
			return new cXlWorkbook( m_oComType.InvokeMember( "Open", System.Reflection.BindingFlags.GetProperty, null, m_oComObject, oArgs ) );
		}
	}

	internal class cXlApplication : System.cComObject
	{
		public cXlApplication() : base( "Excel.Application" ) {}

		/// <summary>
		/// Dispose runs straight after Quit, so this wrapper must not be used again once Quit
		/// returns.
		/// </summary>
		public void Quit()
		{
			m_oComType.InvokeMember( "Quit", System.Reflection.BindingFlags.InvokeMethod, null, m_oComObject, null );
			Dispose();
		}

		public bool Visible
		{
			get { return(System.Convert.ToBoolean( m_oComType.InvokeMember( "Visible", System.Reflection.BindingFlags.GetProperty, null, m_oComObject, null ))); }
			set { object[] oArgs = new object[] { value }; m_oComType.InvokeMember( "Visible", System.Reflection.BindingFlags.SetProperty, null, m_oComObject, oArgs ); }
		}
		public bool ScreenUpdating
		{
			get { return(System.Convert.ToBoolean( m_oComType.InvokeMember( "ScreenUpdating", System.Reflection.BindingFlags.GetProperty, null, m_oComObject, null ))); }
			set { object[] oArgs = new object[] { value }; m_oComType.InvokeMember( "ScreenUpdating", System.Reflection.BindingFlags.SetProperty, null, m_oComObject, oArgs ); }
		}

		public cXlWorkbooks GetWorkbooks() { return new cXlWorkbooks( m_oComType.InvokeMember( "Workbooks", System.Reflection.BindingFlags.GetProperty, null, m_oComObject, null ) ); }
	}
}
