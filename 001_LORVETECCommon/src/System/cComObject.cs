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

namespace System
{
	public class cComObject : IDisposable
	{
		protected object m_oComObject;
		protected Type m_oComType;
		public cComObject(object oComObject) {  }
		public object InvokeMember(string sName, BindingFlags eFlags, object[] oArgs = null) {  throw new NotImplementedException(); }
		public void Dispose() {  throw new NotImplementedException(); }
	}
}
