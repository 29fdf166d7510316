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
	public static class GpcHelper
	{
		public static int ConvertBitsToInt32(byte[] p, int iPos, ref int numBits) {  throw new NotImplementedException(); }
		public static int ConvertInt32ToBits(int v, byte[] p, int iPos) {  throw new NotImplementedException(); }
		public static byte[] ConvertByteTo8Bits(byte b) {  throw new NotImplementedException(); }
		public static _gpc_trimesh Triangulate(string sOperation, _gpc_trimesh oMesh, _IProgressInterface oProgress) {  throw new NotImplementedException(); }
		public static _gpc_trimesh Triangulate(string sOperation, _gpc_polygon[] pElements, _gpc_vertex[] pSeeds, _IProgressInterface oProgress) {  throw new NotImplementedException(); }
	}
}
