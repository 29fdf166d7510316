using System;
using System.Collections.Generic;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Vista de una parte (anillo o línea) de una geometría: los puntos [StartIndex, StartIndex+NumPoints) del
	/// array compartido pElmPoints, que no se copia; los cambios se ven en el elemento.
	/// </summary>
	public class cPart
	{
		public readonly tPoint3D[] pElmPoints;
		public readonly int StartIndex;
		public readonly int NumPoints;

		public cPart(cParts oParts, int iPart)
		{
			pElmPoints = oParts.pPoints;
			oParts.GetPartRange(iPart, out StartIndex, out NumPoints);
		}

		public cPart(cElement oElement, int iPart)
			: this(oElement.Geometry, iPart)
		{
		}

		public cPart(tPoint3D[] p, int iStart, int iCount)
		{
			pElmPoints = p;
			StartIndex = iStart;
			NumPoints = iCount;
		}

		private tPoint3D this[int i]
		{
			get { return pElmPoints[StartIndex + i]; }
		}

		/// <summary>Verdadero si el anillo gira en sentido antihorario (área con signo positiva).</summary>
		public bool IsCCW()
		{
			return GetSignedArea() > 0;
		}

		/// <summary>Verdadero si el último punto coincide con el primero (con tolerancia).</summary>
		public bool IsClosed()
		{
			return NumPoints > 1 && this[0].CmpDp3dTol(this[NumPoints - 1]);
		}

		/// <summary>Invierte el orden de los puntos en su sitio, dentro de pElmPoints.</summary>
		public void SwapPoints()
		{
			Array.Reverse(pElmPoints, StartIndex, NumPoints);
		}

		public cExtent GetExtent()
		{
			cExtent oExtent = new cExtent(true, true);
			for (int i = 0; i < NumPoints; i++)
				oExtent.Add(this[i]);
			return oExtent;
		}

		/// <summary>
		/// Centroide de la parte según el modo; con optimal, un punto interior del anillo (sirve de semilla de
		/// un hueco).
		/// </summary>
		public tPoint3D CalculateCentroid(eCentroidSearchingModes e)
		{
			return GetCentroid(new cPart[] { this }, e, false);
		}

		/// <summary>Área con signo del anillo (cerrado implícitamente): positiva si gira en sentido antihorario.</summary>
		internal double GetSignedArea()
		{
			double d = 0;
			for (int i = 0; i < NumPoints; i++)
			{
				tPoint3D a = this[i], b = this[(i + 1) % NumPoints];
				d += (a.x - this[0].x) * (b.y - this[0].y) - (b.x - this[0].x) * (a.y - this[0].y);
			}
			return 0.5 * d;
		}

		/// <summary>Verdadero si un número impar de lados del anillo (cerrado) cruzan la semirrecta desde (x, y) hacia +x.</summary>
		internal bool Crosses(double x, double y)
		{
			bool bInside = false;
			for (int i = 0, j = NumPoints - 1; i < NumPoints; j = i++)
			{
				tPoint3D a = this[i], b = this[j];
				if ((a.y > y) != (b.y > y) && x < a.x + (y - a.y) * (b.x - a.x) / (b.y - a.y))
					bInside = !bInside;
			}
			return bInside;
		}

		/// <summary>Regla par-impar sobre todos los anillos: dentro de un exterior y fuera de sus huecos.</summary>
		internal static bool IsInside(cPart[] pRings, tPoint3D p)
		{
			bool bInside = false;
			foreach (cPart oRing in pRings)
				bInside ^= oRing.Crosses(p.x, p.y);
			return bInside;
		}

		/// <summary>Número de anillos que contienen a cada anillo: par para los exteriores, impar para los huecos.</summary>
		internal static int[] GetDepths(cPart[] pRings)
		{
			int[] pDepths = new int[pRings.Length];
			for (int i = 0; i < pRings.Length; i++)
				for (int j = 0; j < pRings.Length; j++)
					if (i != j && pRings[j].Crosses(pRings[i][0].x, pRings[i][0].y))
						pDepths[i]++;
			return pDepths;
		}

		/// <summary>
		/// Centroide de un conjunto de partes. prntUPPER_RIGHT: la esquina superior derecha de la extensión.
		/// ShapeCloseRings: el centro de gravedad de la superficie cerrando los anillos (los huecos restan); sin
		/// superficie, el de las líneas; sin longitud, la media de los puntos (siempre para bPoints).
		/// optimal: como ShapeCloseRings, pero si el punto cae fuera de la superficie, el centro del tramo
		/// interior más ancho de una horizontal que la corta.
		/// </summary>
		internal static tPoint3D GetCentroid(cPart[] pParts, eCentroidSearchingModes eMode, bool bPoints)
		{
			cExtent oExtent = new cExtent(true, true);
			double dZ = 0, dSx = 0, dSy = 0, dArea = 0, dLength = 0, dLx = 0, dLy = 0;
			int n = 0;
			foreach (cPart oPart in pParts)
				for (int i = 0; i < oPart.NumPoints; i++, n++)
				{
					oExtent.Add(oPart[i]);
					dZ += oPart[i].z;
				}
			if (n == 0)
				return new tPoint3D(true);
			if (eMode == eCentroidSearchingModes.prntUPPER_RIGHT)
				return new tPoint3D(oExtent.xHigh, oExtent.yHigh, oExtent.zHigh);
			// Momentos respecto a una esquina de la extensión, para no perder precisión con coordenadas grandes.
			double x0 = oExtent.xLow, y0 = oExtent.yLow;
			int[] pDepths = GetDepths(pParts);
			for (int k = 0; k < pParts.Length; k++)
			{
				cPart oPart = pParts[k];
				double dA = 0, dMx = 0, dMy = 0;
				for (int i = 0; i < oPart.NumPoints; i++)
				{
					tPoint3D a = oPart[i], b = oPart[(i + 1) % oPart.NumPoints];
					double dCross = (a.x - x0) * (b.y - y0) - (b.x - x0) * (a.y - y0);
					dA += dCross;
					dMx += (a.x + b.x - 2 * x0) * dCross;
					dMy += (a.y + b.y - 2 * y0) * dCross;
					if (i + 1 < oPart.NumPoints)
					{
						double d = Math.Sqrt((b.x - a.x) * (b.x - a.x) + (b.y - a.y) * (b.y - a.y));
						dLength += d;
						dLx += d * 0.5 * (a.x + b.x - 2 * x0);
						dLy += d * 0.5 * (a.y + b.y - 2 * y0);
					}
				}
				double dSign = (pDepths[k] % 2 == 0 ? 1 : -1) * Math.Sign(dA);
				dArea += dSign * dA;
				dSx += dSign * dMx;
				dSy += dSign * dMy;
			}
			double dSize = Math.Max(oExtent.xHigh - x0, oExtent.yHigh - y0);
			tPoint3D oCentroid;
			if (!bPoints && Math.Abs(dArea) > 1e-12 * dSize * dSize)
				oCentroid = new tPoint3D(x0 + dSx / (3 * dArea), y0 + dSy / (3 * dArea), dZ / n);
			else if (!bPoints && dLength > 0)
				return new tPoint3D(x0 + dLx / dLength, y0 + dLy / dLength, dZ / n);
			else
			{
				double dX = 0, dY = 0;
				foreach (cPart oPart in pParts)
					for (int i = 0; i < oPart.NumPoints; i++)
					{
						dX += oPart[i].x;
						dY += oPart[i].y;
					}
				return new tPoint3D(dX / n, dY / n, dZ / n);
			}
			if (eMode != eCentroidSearchingModes.optimal || IsInside(pParts, oCentroid))
				return oCentroid;
			return GetInteriorPoint(pParts, new double[] { oCentroid.y, 0.5 * (oExtent.yLow + oExtent.yHigh) }, oCentroid);
		}

		/// <summary>
		/// El centro del tramo interior (regla par-impar) más ancho de las horizontales dadas; oDefault si ninguna
		/// corta la superficie.
		/// </summary>
		private static tPoint3D GetInteriorPoint(cPart[] pRings, double[] pYs, tPoint3D oDefault)
		{
			tPoint3D oBest = oDefault;
			double dBest = 0;
			foreach (double y in pYs)
			{
				List<double> pXs = new List<double>();
				foreach (cPart oRing in pRings)
					for (int i = 0, j = oRing.NumPoints - 1; i < oRing.NumPoints; j = i++)
					{
						tPoint3D a = oRing[i], b = oRing[j];
						if ((a.y > y) != (b.y > y))
							pXs.Add(a.x + (y - a.y) * (b.x - a.x) / (b.y - a.y));
					}
				pXs.Sort();
				for (int i = 0; i + 1 < pXs.Count; i += 2)
					if (pXs[i + 1] - pXs[i] > dBest)
					{
						dBest = pXs[i + 1] - pXs[i];
						oBest = new tPoint3D(0.5 * (pXs[i] + pXs[i + 1]), y, oDefault.z);
					}
			}
			return oBest;
		}
	}
}
