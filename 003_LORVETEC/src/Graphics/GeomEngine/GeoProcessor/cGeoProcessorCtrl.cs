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
	public class cGeoProcessorCtrl : UserControl
	{
		public cEcfConfiguration EcfContext;
		public int GridSize;
		public Point[] FixToGrid(Point[] p) {  throw new NotImplementedException(); }
		public Point FixToGrid(int x, int y) {  throw new NotImplementedException(); }
		public void ReportMessage(IGpcProgram oSender, string sMessage) {  throw new NotImplementedException(); }
		public Hashtable m_oExecutingPrms;
		public cGpcNodes m_oProcessorNodes;
		public Font Font;
	}
}
