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
	public class cQuad
	{
		public delegate bool ApplyDelegateQuad(cQuad pQuad, bool bStopThisFalse, bool bStopChildFalse, params object[] pParams);
		public delegate bool ApplyDelegateElement(cElement oElement, bool bStopFalse, object[] pParams);
		public cExtent GetExtent() {  throw new NotImplementedException(); }
		public ArrayList RefsElements;
	}
}
