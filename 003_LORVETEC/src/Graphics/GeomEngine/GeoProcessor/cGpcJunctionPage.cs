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
	public class cGpcJunctionPage : IPropertyPage
	{
		public override string GetTitle() { throw new NotImplementedException(); }
		public override bool IsDirty() { throw new NotImplementedException(); }
		public override void Initialize() { throw new NotImplementedException(); }
		public override void UpdateData() { throw new NotImplementedException(); }
		public override void CancelData() { throw new NotImplementedException(); }
		public override bool HandleObject(object oRefObject) { throw new NotImplementedException(); }
		public cGpcJunctionPage(cGpcJunction o) {  }
	}
}
