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
	public class cQuadRoot : cQuad, IDisposable, IGorgObject
	{
		public void ApplyGorgTransform(int eInputSRS, int eOutputSRS, tPoint3D oOrgWorld) {  throw new NotImplementedException(); }
		public cQuadRoot(cFeatureCursor c, cExtent e, int iDepth, bool b) {  }
		public cQuadRoot(cFeatureCursor c, FileStream s, BinaryReader r, int iMaxIndent) {  }
		public bool Invalid;
		public bool Modified;
		public int MaxIndent;
		public void AppendElement(cExtent e, int index, bool b) {  throw new NotImplementedException(); }
		public void UpdateElement(cExtent e, int index) {  throw new NotImplementedException(); }
		public void DeleteElement(cExtent e, int index) {  throw new NotImplementedException(); }
		public void BuildMappingStatistics(out byte[] oData) { oData = default; throw new NotImplementedException(); }
		public cQuadRoot Clone() {  throw new NotImplementedException(); }
		public void Dispose() {  throw new NotImplementedException(); }
		public bool Operation(cQuad.ApplyDelegateQuad f, bool a, bool b, params object[] p) {  throw new NotImplementedException(); }
		public void PurgeEmptyQuads() {  throw new NotImplementedException(); }
		public void RedefineIndexes(int[] p, int n) {  throw new NotImplementedException(); }
		public void ResetGorgTransform(int eInputSRS, int eOutputSRS, tPoint3D oOrgWorld) {  throw new NotImplementedException(); }
		public void Serialize(BinaryWriter w, tPoint3D.ApplyTransformEventHandler fn) {  throw new NotImplementedException(); }
	}
}
