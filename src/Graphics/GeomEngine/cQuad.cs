using System;
using System.Collections;
using System.IO;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Celda de un índice espacial quadtree: su extensión, los identificadores de los elementos que guarda
	/// y hasta cuatro hijos (los cuadrantes SO, SE, NO y NE de la celda), creados según hacen falta. Un
	/// elemento se guarda en la celda más profunda cuya extensión lo contiene entero.
	/// </summary>
	public class cQuad
	{
		public delegate bool ApplyDelegateQuad(cQuad pQuad, bool bStopThisFalse, bool bStopChildFalse, params object[] pParams);
		public delegate bool ApplyDelegateElement(cElement oElement, bool bStopFalse, object[] pParams);

		protected cExtent m_oExtent;
		/// <summary>Los cuatro hijos (índice: bit 0 este, bit 1 norte); null en una hoja.</summary>
		protected cQuad[] m_pChildren;
		/// <summary>Identificadores (int) de los elementos guardados en esta celda.</summary>
		public ArrayList RefsElements = new ArrayList();

		protected cQuad()
		{
		}

		private cQuad(cExtent oExtent)
		{
			m_oExtent = oExtent;
		}

		/// <summary>La extensión de la celda; todo elemento guardado en ella o en sus hijos cabe dentro.</summary>
		public cExtent GetExtent()
		{
			return m_oExtent;
		}

		#region Recorridos internos

		/// <summary>Cuadrante de oCell que contiene entero a e, o -1 si e cruza un eje de la celda.</summary>
		private static int Quadrant(cExtent oCell, cExtent e)
		{
			double x = 0.5 * (oCell.xLow + oCell.xHigh), y = 0.5 * (oCell.yLow + oCell.yHigh);
			int iX = e.xHigh <= x ? 0 : (e.xLow >= x ? 1 : -1), iY = e.yHigh <= y ? 0 : (e.yLow >= y ? 2 : -1);
			return (iX < 0 || iY < 0) ? -1 : iX | iY;
		}

		/// <summary>Guarda id bajando desde esta celda (de extensión oCell) hasta iMaxLevel como mucho.</summary>
		internal void Insert(cExtent e, int id, cExtent oCell, int iLevel, int iMaxLevel)
		{
			cQuad oQuad = this;
			for (int k; iLevel < iMaxLevel && (k = Quadrant(oCell, e)) >= 0; iLevel++)
			{
				if (oQuad.m_pChildren == null)
					oQuad.m_pChildren = new cQuad[4];
				if (oQuad.m_pChildren[k] == null)
				{
					double x = 0.5 * (oCell.xLow + oCell.xHigh), y = 0.5 * (oCell.yLow + oCell.yHigh);
					oQuad.m_pChildren[k] = new cQuad(new cExtent((k & 1) == 0 ? oCell.xLow : x, (k & 2) == 0 ? oCell.yLow : y,
						(k & 1) == 0 ? x : oCell.xHigh, (k & 2) == 0 ? y : oCell.yHigh, oCell.zLow, oCell.zHigh));
				}
				oQuad = oQuad.m_pChildren[k];
				oCell = oQuad.m_oExtent;
			}
			oQuad.RefsElements.Add(id);
		}

		/// <summary>
		/// Quita id de la primera celda que lo tiene. Con e sólo se miran las celdas cuya extensión contiene a
		/// e (el camino por el que se guardó); sin e, todas.
		/// </summary>
		internal bool Remove(cExtent e, int id)
		{
			int i = RefsElements.IndexOf(id);
			if (i >= 0)
			{
				RefsElements.RemoveAt(i);
				return true;
			}
			if (m_pChildren != null)
				foreach (cQuad oChild in m_pChildren)
					if (oChild != null && (e == null || Contains(oChild.m_oExtent, e)) && oChild.Remove(e, id))
						return true;
			return false;
		}

		internal static bool Contains(cExtent oCell, cExtent e)
		{
			return !e.IsDummy() && oCell.xLow <= e.xLow && e.xHigh <= oCell.xHigh && oCell.yLow <= e.yLow && e.yHigh <= oCell.yHigh;
		}

		/// <summary>Aplica f a esta celda y a sus hijos; ver cQuadRoot.Operation.</summary>
		internal bool Apply(ApplyDelegateQuad f, bool bStopThisFalse, bool bStopChildFalse, object[] pParams)
		{
			bool bResult = f(this, bStopThisFalse, bStopChildFalse, pParams);
			if (!bResult && bStopThisFalse)
				return false;
			if (m_pChildren != null)
				foreach (cQuad oChild in m_pChildren)
				{
					if (oChild == null)
						continue;
					bool bChild = oChild.Apply(f, bStopThisFalse, bStopChildFalse, pParams);
					if (!bChild && bStopChildFalse)
						break;
					bResult |= bChild;
				}
			return bResult;
		}

		/// <summary>Quita los hijos sin elementos ni descendientes; verdadero si esta celda queda vacía.</summary>
		internal bool Purge()
		{
			bool bEmpty = true;
			if (m_pChildren != null)
			{
				for (int i = 0; i < 4; i++)
				{
					if (m_pChildren[i] != null && m_pChildren[i].Purge())
						m_pChildren[i] = null;
					bEmpty &= m_pChildren[i] == null;
				}
				if (bEmpty)
					m_pChildren = null;
			}
			return bEmpty && RefsElements.Count == 0;
		}

		/// <summary>Quita los identificadores de pDeleted (ordenado) y resta a cada uno los borrados menores.</summary>
		internal void Renumber(int[] pDeleted)
		{
			ArrayList oRefs = new ArrayList(RefsElements.Count);
			foreach (int id in RefsElements)
			{
				int i = Array.BinarySearch(pDeleted, id);
				if (i < 0)
					oRefs.Add(id - ~i);
			}
			RefsElements = oRefs;
			ForChildren(delegate(cQuad o) { o.Renumber(pDeleted); });
		}

		/// <summary>Aplica fn a la extensión de esta celda y de sus hijos.</summary>
		internal void Transform(Action<cExtent> fn)
		{
			fn(m_oExtent);
			ForChildren(delegate(cQuad o) { o.Transform(fn); });
		}

		/// <summary>Celdas y referencias por nivel (pCounts[2 * nivel] y pCounts[2 * nivel + 1]).</summary>
		internal void Count(ArrayList pCounts, int iLevel)
		{
			while (pCounts.Count <= 2 * iLevel + 1)
				pCounts.Add(0);
			pCounts[2 * iLevel] = (int)pCounts[2 * iLevel] + 1;
			pCounts[2 * iLevel + 1] = (int)pCounts[2 * iLevel + 1] + RefsElements.Count;
			ForChildren(delegate(cQuad o) { o.Count(pCounts, iLevel + 1); });
		}

		private void ForChildren(Action<cQuad> fn)
		{
			if (m_pChildren != null)
				foreach (cQuad oChild in m_pChildren)
					if (oChild != null)
						fn(oChild);
		}

		/// <summary>Copia de esta celda y de sus hijos en oCopy.</summary>
		internal void CopyTo(cQuad oCopy)
		{
			oCopy.m_oExtent = m_oExtent.Clone();
			oCopy.RefsElements = new ArrayList(RefsElements);
			if (m_pChildren != null)
			{
				oCopy.m_pChildren = new cQuad[4];
				for (int i = 0; i < 4; i++)
					if (m_pChildren[i] != null)
						m_pChildren[i].CopyTo(oCopy.m_pChildren[i] = new cQuad());
			}
		}

		/// <summary>
		/// Escribe la celda en preorden: su extensión (xLow, xHigh, yLow, yHigh, zLow, zHigh, pasada antes por
		/// fn si no es null), el número de referencias y cada una (int), un byte con los hijos presentes (bit
		/// i: hijo i) y luego esos hijos.
		/// </summary>
		internal void Write(BinaryWriter w, tPoint3D.ApplyTransformEventHandler fn)
		{
			WriteExtent(w, m_oExtent, fn);
			w.Write(RefsElements.Count);
			foreach (int id in RefsElements)
				w.Write(id);
			byte iMask = 0;
			for (int i = 0; m_pChildren != null && i < 4; i++)
				if (m_pChildren[i] != null)
					iMask |= (byte)(1 << i);
			w.Write(iMask);
			ForChildren(delegate(cQuad o) { o.Write(w, fn); });
		}

		/// <summary>Lee lo que escribe Write; iLevel limita la profundidad para no seguir un fichero dañado.</summary>
		internal void Read(BinaryReader r, int iLevel)
		{
			m_oExtent = ReadExtent(r);
			int n = r.ReadInt32();
			if (n < 0 || n > r.BaseStream.Length / sizeof(int))
				throw new InvalidDataException("Índice espacial dañado: número de referencias no válido");
			RefsElements = new ArrayList(n);
			for (int i = 0; i < n; i++)
				RefsElements.Add(r.ReadInt32());
			byte iMask = r.ReadByte();
			if (iMask == 0)
				return;
			if (iMask > 15 || iLevel <= 0)
				throw new InvalidDataException("Índice espacial dañado: estructura de cuadrantes no válida");
			m_pChildren = new cQuad[4];
			for (int i = 0; i < 4; i++)
				if ((iMask & (1 << i)) != 0)
					(m_pChildren[i] = new cQuad()).Read(r, iLevel - 1);
		}

		internal static void WriteExtent(BinaryWriter w, cExtent e, tPoint3D.ApplyTransformEventHandler fn)
		{
			if (fn != null)
				e = (fn(e.Clone()) as cExtent) ?? e;
			foreach (double d in new double[] { e.xLow, e.xHigh, e.yLow, e.yHigh, e.zLow, e.zHigh })
				w.Write(d);
		}

		internal static cExtent ReadExtent(BinaryReader r)
		{
			cExtent e = new cExtent();
			e.xLow = r.ReadDouble(); e.xHigh = r.ReadDouble();
			e.yLow = r.ReadDouble(); e.yHigh = r.ReadDouble();
			e.zLow = r.ReadDouble(); e.zHigh = r.ReadDouble();
			return e;
		}

		#endregion
	}
}
