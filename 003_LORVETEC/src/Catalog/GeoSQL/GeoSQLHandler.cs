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
	public class GeoSQLHandler
	{
		public ICollection SQLDefs { get { throw new NotImplementedException(); } }
		public GeoSQLDef SQLDef(int i) {  throw new NotImplementedException(); }
		public static GeoSQLHandler ResolveExpression(string s) {  throw new NotImplementedException(); }
		public static GeoSQLHandler ResolveSQLWhere(string s) {  throw new NotImplementedException(); }
	}
}
