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
	public class Dataset : DataSet
	{
		public class cFieldDefDataTable : DataTable { }
		public class cParameterDefDataTable : DataTable { }
		public Dataset.cFieldDefDataTable cFieldDef { get { throw new NotImplementedException(); } }
		public Dataset.cParameterDefDataTable cParameterDef { get { throw new NotImplementedException(); } }
	}
}
