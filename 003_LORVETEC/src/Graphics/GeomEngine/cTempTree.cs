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
	public class cTempTree : IDisposable
	{
		public cTempTree(cFeatureCursor c) {  }
		public bool Invalid;
		public void AppendElement(cExtent e) {  throw new NotImplementedException(); }
		public void UpdateElement(cExtent e, int index) {  throw new NotImplementedException(); }
		public void DeleteElement(int index) {  throw new NotImplementedException(); }
		public void Dispose() {  throw new NotImplementedException(); }
		public void ResetGorgTransform(int a, int b, tPoint3D o) {  throw new NotImplementedException(); }
		public cQuadRoot ToQuadTree() {  throw new NotImplementedException(); }
	}
}
