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

namespace LORVETEC.Graphics.GeomEngine
{
	public class cRelGeoDBInfo
	{
		public string AttrbName;
		public string FieldName;
		public string TableName;
		public string LkDatabase;
		public bool CanResolveIxSQLs() {  throw new NotImplementedException(); }
		public bool CanResolveLkSQLs() {  throw new NotImplementedException(); }
		public static void CreateLkConnection(cRelGeoDBInfo o) {  throw new NotImplementedException(); }
		public void DeleteLkElementProps(cElement o) {  throw new NotImplementedException(); }
		public void LoadLkElementProps(cElement o) {  throw new NotImplementedException(); }
		public void UpdateElementProps(cElement o, IGisRecordset rs, bool b) {  throw new NotImplementedException(); }
		public cElements EvalIxSQL(string sSQLWhere, cGisFile oFile, Hashtable m) {  throw new NotImplementedException(); }
		public DataTable GetLkDataTableDef(string sTable) {  throw new NotImplementedException(); }
		public cFieldsDef GetTableDef() {  throw new NotImplementedException(); }
	}
}
