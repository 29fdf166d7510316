using System;
using System.Collections;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Índice espacial provisional de una sesión de edición (un origen recién creado): guarda la extensión de
	/// cada elemento por su índice en el cursor, y ToQuadTree da el quadtree sobre ellas.
	/// </summary>
	public class cTempTree : IDisposable
	{
		/// <summary>Niveles del quadtree que da ToQuadTree (los mismos que cGisFile.LoadQuadTree).</summary>
		private const int ms_iTreeDepth = 10;
		/// <summary>Marca de un elemento borrado en m_oExtents.</summary>
		private static readonly object ms_oDeleted = new object();

		private cFeatureCursor m_oCursor;
		/// <summary>Por índice: su cExtent, ms_oDeleted, o null si se toma del cursor (los que ya había).</summary>
		private ArrayList m_oExtents;
		/// <summary>El quadtree ya construido, que se mantiene al día con cada cambio.</summary>
		private cQuadRoot m_oQuadTree;
		/// <summary>Cambios descartados: el árbol ya no vale y no debe guardarse.</summary>
		public bool Invalid;

		/// <summary>Empieza con los elementos que ya tiene el cursor; sus extensiones se leen en ToQuadTree.</summary>
		public cTempTree(cFeatureCursor oCursor)
		{
			m_oCursor = oCursor;
			m_oExtents = new ArrayList(new object[oCursor.NumElements]);
		}

		/// <summary>Añade el elemento siguiente, de extensión e.</summary>
		public void AppendElement(cExtent e)
		{
			int index = m_oExtents.Add(e.Clone());
			if (m_oQuadTree != null)
				m_oQuadTree.AppendElement(e, index, true);
		}

		public void UpdateElement(cExtent e, int index)
		{
			while (m_oExtents.Count <= index)
				m_oExtents.Add(null);
			m_oExtents[index] = e.Clone();
			if (m_oQuadTree != null)
				m_oQuadTree.UpdateElement(e, index);
		}

		public void DeleteElement(int index)
		{
			if (index < 0 || index >= m_oExtents.Count)
				return;
			if (m_oQuadTree != null)
				m_oQuadTree.DeleteElement(m_oExtents[index] as cExtent, index);
			m_oExtents[index] = ms_oDeleted;
		}

		/// <summary>Quita las posiciones p[0..n-1] (elementos que dejan el cursor) y corre las siguientes.</summary>
		public void RedefineIndexes(int[] p, int n)
		{
			int[] pRemoved = new int[n];
			Array.Copy(p, pRemoved, n);
			Array.Sort(pRemoved);
			for (int i = n - 1; i >= 0; i--)
				if (pRemoved[i] >= 0 && pRemoved[i] < m_oExtents.Count)
					m_oExtents.RemoveAt(pRemoved[i]);
			if (m_oQuadTree != null)
				m_oQuadTree.RedefineIndexes(pRemoved, n);
		}

		/// <summary>Desplaza las extensiones sumando oOrgWorld (ver cQuadRoot.ResetGorgTransform).</summary>
		public void ResetGorgTransform(int eInputSRS, int eOutputSRS, tPoint3D oOrgWorld)
		{
			foreach (object o in m_oExtents)
				if (o is cExtent)
					((cExtent)o).ResetGorgTransform(eInputSRS, eOutputSRS, oOrgWorld);
			if (m_oQuadTree != null)
				m_oQuadTree.ResetGorgTransform(eInputSRS, eOutputSRS, oOrgWorld);
		}

		/// <summary>El quadtree de los elementos no borrados sobre la unión de sus extensiones.</summary>
		public cQuadRoot ToQuadTree()
		{
			if (m_oQuadTree != null)
				return m_oQuadTree;
			cExtent[] pExtents = new cExtent[m_oExtents.Count];
			cExtent oFull = new cExtent(true);
			for (int i = 0; i < pExtents.Length; i++)
			{
				if (m_oExtents[i] == ms_oDeleted)
					continue;
				if ((pExtents[i] = m_oExtents[i] as cExtent) == null)
				{
					cElement oElement = m_oCursor.GetElement(i);
					if (oElement.pExtent == null && m_oCursor.m_oGisFile != null)
						m_oCursor.m_oGisFile.LoadExtent(oElement, i);
					m_oExtents[i] = pExtents[i] = oElement.Extent.Clone();
				}
				if (!pExtents[i].IsDummy())
					oFull.Add(pExtents[i]);
			}
			cQuadRoot oQuadTree = new cQuadRoot(m_oCursor, oFull, ms_iTreeDepth, true);
			for (int i = 0; i < pExtents.Length; i++)
				if (pExtents[i] != null)
					oQuadTree.AppendElement(pExtents[i], i, true);
			oQuadTree.PurgeEmptyQuads();
			return m_oQuadTree = oQuadTree;
		}

		/// <summary>Suelta las extensiones; el quadtree ya entregado por ToQuadTree sigue siendo de quien lo tiene.</summary>
		public void Dispose()
		{
			m_oExtents.Clear();
			m_oQuadTree = null;
			m_oCursor = null;
		}
	}
}
