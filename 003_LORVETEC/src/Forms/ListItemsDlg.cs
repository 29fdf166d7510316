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

namespace LORVETEC.Forms
{
	public class ListItemsDlg : Form
	{
		public void AddItems(string[] p, bool b) {  throw new NotImplementedException(); }
		public TreeNode GetTreeNode(string sPath) {  throw new NotImplementedException(); }
	}
}
