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
	public class cGpcOutputBufferGroup : IDisposable
	{
		public cGpcOutputBufferGroup(cGeoProcessorCtrl c, bool b) {  }
		public cGeoProcessorCtrl GpcContext;
		public cGpcOutputBuffer CreateInstance(cGpcResult oSource) {  throw new NotImplementedException(); }
		public cGpcOutputBuffer CreateInstance(cGpcResult oSource, cGpcResult oBrut, int iFixedCount) {  throw new NotImplementedException(); }
		public cGpcResult[] Dispatch() {  throw new NotImplementedException(); }
		public void Dispose() {  throw new NotImplementedException(); }
	}
}
