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
	public class _gpc_trimesh
	{
		public int type;
		public int num_vertices;
		public _gpc_vertex[] vertex;
		public int num_indexes;
		public int[] indexes;
		public int num_vertices_boundary;
		public _gpc_vertex[] boundary;
		public int[] breakcodes;
	}
}
