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
	public abstract class IPropertyPage : UserControl
	{
		public abstract string GetTitle();
		public abstract bool IsDirty();
		public abstract void Initialize();
		public abstract void UpdateData();
		public abstract void CancelData();
		public abstract bool HandleObject(object oRefObject);
	}
}
