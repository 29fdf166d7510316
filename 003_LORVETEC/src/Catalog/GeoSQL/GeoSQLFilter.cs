// SKELETON
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using LORVETEC.Graphics.GeomEngine;
using LORVETEC.Catalog.GeoSQL;
using LORVETEC.Catalog.GeoModel;
using LORVETEC.Graphics.GeomEngine.GpcPrograms;
using LORVETEC.Graphics.GeomEngine.GeoProcessor;
using System.Reflection;

namespace LORVETEC.Catalog.GeoSQL
{
	public static class GeoSQLFilter
	{
		public static cGpcProgressDlg.PercentDoneEventHandler OnPercentDone;
		public static cElements EvalSQL(string sSQL, IGisRecordset oRecordset, cRelGeoDBInfo oGeoLkInfo) {  throw new NotImplementedException(); }
		public static cElements EvalSQL(string sSQL, cGisFile oGisFile, cRelGeoDBInfo oGeoLkInfo, Hashtable mConvAttrToFdNames) {  throw new NotImplementedException(); }
		public static cElements EvalSQL(string sSQL, cElements oElements, Hashtable mConvAttrToFdNames) {  throw new NotImplementedException(); }
	}
}
