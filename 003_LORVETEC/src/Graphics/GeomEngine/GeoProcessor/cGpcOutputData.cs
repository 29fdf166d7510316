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
	public class cGpcOutputData : IGeoProcessorNode
	{
		public cGpcOutputData() : base((cGeoProcessorCtrl)null) {  }
		public bool WorkAsParameter;
	}
}
