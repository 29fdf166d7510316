using System;
using System.Collections;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Geometría de un elemento: NumPoints puntos válidos de pPoints (que puede ser más largo) repartidos en
	/// NumParts partes. pIxParts[i] es el índice FINAL (exclusivo) de la parte i y el último vale NumPoints;
	/// con una sola parte puede ser null.
	/// </summary>
	[Serializable]
	public class cParts : IEnumerable
	{
		public int NumPoints;
		public int NumParts;
		public tPoint3D[] pPoints;
		public int[] pIxParts;

		public cParts()
		{
		}

		/// <summary>
		/// Con AssignReferences comparte los arrays del original; con los modos de copia lleva su propia copia.
		/// </summary>
		public cParts(cParts oSrc, eAssignDataModes eMode)
		{
			NumPoints = oSrc.NumPoints;
			NumParts = oSrc.NumParts;
			bool bCopy = eMode != eAssignDataModes.AssignReferences;
			pPoints = bCopy ? tPoint3D.Clone(oSrc.pPoints) : oSrc.pPoints;
			pIxParts = (bCopy && oSrc.pIxParts != null) ? (int[])oSrc.pIxParts.Clone() : oSrc.pIxParts;
		}

		/// <summary>Recorre las partes como cPart.</summary>
		public IEnumerator GetEnumerator()
		{
			for (int i = 0, n = GetSafeNumParts(); i < n; i++)
				yield return this[i];
		}

		/// <summary>Vista de la parte i sobre pPoints (sin copiar).</summary>
		public cPart this[int i]
		{
			get { return new cPart(this, i); }
		}

		/// <summary>Número de partes: al menos 1 si hay puntos, aunque NumParts sea 0 o pIxParts null.</summary>
		public int GetSafeNumParts()
		{
			if (NumPoints <= 0)
				return 0;
			return (pIxParts == null || NumParts < 1) ? 1 : NumParts;
		}

		/// <summary>Primer índice y número de puntos de la parte i.</summary>
		internal void GetPartRange(int iPart, out int iStart, out int iCount)
		{
			if (GetSafeNumParts() <= 1)
			{
				iStart = 0;
				iCount = NumPoints;
				return;
			}
			iStart = iPart == 0 ? 0 : pIxParts[iPart - 1];
			iCount = Math.Min(pIxParts[iPart], NumPoints) - iStart;
		}

		/// <summary>
		/// Añade los puntos detrás de los actuales: como parte nueva con bNewPart; si no, como continuación de
		/// la última parte.
		/// </summary>
		public void Add(tPoint3D[] p, bool bNewPart)
		{
			if (p == null || p.Length == 0)
				return;
			int iParts = GetSafeNumParts();
			int[] pEnds = new int[iParts + ((bNewPart || iParts == 0) ? 1 : 0)];
			for (int i = 0; i < iParts; i++)
				pEnds[i] = iParts == 1 ? NumPoints : pIxParts[i];
			tPoint3D[] pNew = new tPoint3D[NumPoints + p.Length];
			if (NumPoints > 0)
				Array.Copy(pPoints, pNew, NumPoints);
			Array.Copy(p, 0, pNew, NumPoints, p.Length);
			pPoints = pNew;
			NumPoints = pNew.Length;
			pEnds[pEnds.Length - 1] = NumPoints;
			pIxParts = pEnds;
			NumParts = pEnds.Length;
		}

		/// <summary>Invierte el orden de los puntos de cada parte (cambia el sentido de los anillos).</summary>
		public void SwapPoints()
		{
			foreach (cPart oPart in this)
				oPart.SwapPoints();
		}

		/// <summary>Cierra las partes abiertas repitiendo su primer punto al final.</summary>
		public void CloseRings()
		{
			int iParts = GetSafeNumParts(), iOpen = 0;
			foreach (cPart oPart in this)
				if (oPart.NumPoints > 0 && !oPart.IsClosed())
					iOpen++;
			if (iOpen == 0)
				return;
			tPoint3D[] pNew = new tPoint3D[NumPoints + iOpen];
			int[] pEnds = new int[iParts];
			int n = 0;
			for (int i = 0; i < iParts; i++)
			{
				cPart oPart = this[i];
				Array.Copy(pPoints, oPart.StartIndex, pNew, n, oPart.NumPoints);
				n += oPart.NumPoints;
				if (oPart.NumPoints > 0 && !oPart.IsClosed())
					pNew[n++] = pPoints[oPart.StartIndex];
				pEnds[i] = n;
			}
			pPoints = pNew;
			NumPoints = n;
			pIxParts = pEnds;
			NumParts = iParts;
		}

		/// <summary>
		/// Orienta los anillos como en los shapefiles: los exteriores en sentido horario y los huecos (los que
		/// quedan dentro de un número impar de anillos) en sentido antihorario.
		/// </summary>
		public void FixCounterClockwiseRings()
		{
			cPart[] pRings = ToArray();
			int[] pDepths = cPart.GetDepths(pRings);
			for (int i = 0; i < pRings.Length; i++)
				if (pRings[i].IsCCW() == (pDepths[i] % 2 == 0))
					pRings[i].SwapPoints();
		}

		/// <summary>Igualdad geométrica: mismas partes y mismos puntos dentro de la tolerancia.</summary>
		public bool AreEquals(cParts o)
		{
			if (o == null || NumPoints != o.NumPoints || GetSafeNumParts() != o.GetSafeNumParts())
				return false;
			for (int i = 0, n = GetSafeNumParts(); i < n; i++)
				if (this[i].NumPoints != o[i].NumPoints)
					return false;
			for (int i = 0; i < NumPoints; i++)
				if (!tPoint3D.CmpDp3dTol(pPoints[i], o.pPoints[i]))
					return false;
			return true;
		}

		/// <summary>Las partes con puntos.</summary>
		internal cPart[] ToArray()
		{
			ArrayList pParts = new ArrayList();
			foreach (cPart oPart in this)
				if (oPart.NumPoints > 0)
					pParts.Add(oPart);
			return (cPart[])pParts.ToArray(typeof(cPart));
		}
	}
}
