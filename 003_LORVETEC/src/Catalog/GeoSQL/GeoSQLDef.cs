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
	public class GeoSQLDef
	{
		public bool EvalSQL(cElement oElement, object o) {  throw new NotImplementedException(); }
		public string ResolveSQL(cElement oElement, tPoint3D.ApplyFunctionEventHandler pfFunction, object o) {  throw new NotImplementedException(); }
	}
}
