using System;
using System.Collections.Generic;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Círculo de búsqueda, y la construcción y lectura de los elementos arco y círculo. Los arcos y las elipses
	/// guardan sus semiejes en las propiedades "xscale" y "yscale" y el giro de los ejes en "rotation" (grados);
	/// el centro y los ángulos salen de sus puntos.
	/// </summary>
	public class cEllipse
	{
		/// <summary>Tramos de un círculo completo (uno cada 5 grados).</summary>
		private const int m_iCircleSegments = 72;

		private tPoint3D m_oCenter;
		private double m_dRadius;

		public cEllipse(tPoint3D c, double r)
		{
			m_oCenter = c;
			m_dRadius = r;
		}

		/// <summary>Verdadero si el círculo toca el elemento o uno contiene al otro.</summary>
		public bool CheckSpatial(eSearchingModes e, cElement o)
		{
			if (o == null || o.Geometry.NumPoints <= 0)
				return false;
			if (o.IsPointContained(m_oCenter))
				return true;
			List<tPoint3D> pSegments = o.GetSegments();
			for (int i = 0; i < pSegments.Count; i += 2)
				if (cElement.DistanceToSegment(m_oCenter, pSegments[i], pSegments[i + 1]) <= m_dRadius)
					return true;
			return false;
		}

		public cExtent GetExtent()
		{
			return new cExtent(m_oCenter.x - m_dRadius, m_oCenter.y - m_dRadius, m_oCenter.x + m_dRadius, m_oCenter.y + m_dRadius, m_oCenter.z, m_oCenter.z);
		}

		/// <summary>
		/// Arco de centro c y radio r, en sentido antihorario desde a0 hasta a1 (radianes; iguales, un círculo),
		/// como línea marcada Arced.
		/// </summary>
		public static cElement CreateArc(tPoint3D c, double r, double a0, double a1)
		{
			double dSweep = tPoint3D.GetNormalizedAngle(a1 - a0);
			if (dSweep == 0)
				dSweep = 2 * Math.PI;
			cElement oArc = CreateCurve(c, r, r, 0, a0, dSweep, eGeometryTypes.Line);
			oArc.State |= eGeometryStates.Arced;
			return oArc;
		}

		/// <summary>Círculo cerrado de centro c y radio r, como polígono (bAsPolygon) o línea, marcado Ellipse.</summary>
		public static cElement CreateCircle(tPoint3D c, double r, bool bAsPolygon)
		{
			cElement oCircle = CreateCurve(c, r, r, 0, 0, 2 * Math.PI, bAsPolygon ? eGeometryTypes.Polygon : eGeometryTypes.Line);
			oCircle.Geometry.pPoints[oCircle.Geometry.NumPoints - 1] = oCircle.Geometry.pPoints[0];
			oCircle.State |= eGeometryStates.Ellipse;
			return oCircle;
		}

		/// <summary>
		/// Curva de la elipse de centro c y semiejes a y b, girada dRotation radianes, desde el ángulo a0 (en sus
		/// ejes) a lo largo de dSweep radianes; con a igual a b, un arco de círculo.
		/// </summary>
		internal static cElement CreateCurve(tPoint3D c, double a, double b, double dRotation, double a0, double dSweep, eGeometryTypes eType)
		{
			int n = Math.Max(2, (int)Math.Ceiling(dSweep * m_iCircleSegments / (2 * Math.PI)));
			double dCos = Math.Cos(dRotation), dSin = Math.Sin(dRotation);
			tPoint3D[] p = new tPoint3D[n + 1];
			for (int i = 0; i <= n; i++)
			{
				double t = a0 + dSweep * i / n, u = a * Math.Cos(t), v = b * Math.Sin(t);
				p[i] = new tPoint3D(c.x + u * dCos - v * dSin, c.y + u * dSin + v * dCos, c.z);
			}
			cElement oElement = new cElement();
			oElement.Type = eType;
			oElement.Geometry.Add(p, true);
			return oElement;
		}

		/// <summary>
		/// Definición de un arco o elipse: centro, semiejes a y b (propiedades "xscale" y "yscale" de p, o las del
		/// elemento si p es null; sin ellas, el radio de los puntos) y ángulos inicial y final en radianes, medidos
		/// en los ejes girados "rotation" grados. Un elemento cerrado o de un solo punto (el centro) va de 0 a 2pi;
		/// un arco en sentido horario da e &lt; s.
		/// </summary>
		public static void GetArcDef(cElement o, cProperty[] p, out tPoint3D c, out double a, out double b, out double s, out double e)
		{
			p = p ?? o.pProperties;
			double dRotation = Math2.ToRadians(GetValue("rotation", p));
			a = GetValue("xscale", p);
			if (a <= 0)
				a = GetValue("radius", p);
			b = GetValue("yscale", p);
			if (b <= 0)
				b = a;
			s = 0;
			e = 2 * Math.PI;
			int n = o.Geometry.NumPoints;
			tPoint3D[] pPoints = o.Geometry.pPoints;
			c = n > 0 ? pPoints[0] : tPoint3D.Empty;
			if (n < 3)
				return;
			// En los ejes girados y con el eje secundario estirado a/b, la elipse es un círculo.
			double dRatio = (a > 0 && b > 0) ? a / b : 1, dCos = Math.Cos(dRotation), dSin = Math.Sin(dRotation);
			Func<tPoint3D, tPoint3D> fnLocal = q => new tPoint3D(q.x * dCos + q.y * dSin, (q.y * dCos - q.x * dSin) * dRatio);
			bool bClosed = pPoints[0].CmpDp3dTol(pPoints[n - 1]);
			tPoint3D p0 = fnLocal(pPoints[0]), pm = fnLocal(pPoints[bClosed ? n / 3 : n / 2]), p1 = fnLocal(pPoints[bClosed ? 2 * n / 3 : n - 1]);
			double dD = 2 * (p0.x * (pm.y - p1.y) + pm.x * (p1.y - p0.y) + p1.x * (p0.y - pm.y));
			if (dD == 0)
				return;
			double d0 = p0.x * p0.x + p0.y * p0.y, dm = pm.x * pm.x + pm.y * pm.y, d1 = p1.x * p1.x + p1.y * p1.y;
			double cu = (d0 * (pm.y - p1.y) + dm * (p1.y - p0.y) + d1 * (p0.y - pm.y)) / dD;
			double cv = (d0 * (p1.x - pm.x) + dm * (p0.x - p1.x) + d1 * (pm.x - p0.x)) / dD;
			c = new tPoint3D(cu * dCos - cv / dRatio * dSin, cu * dSin + cv / dRatio * dCos, pPoints[0].z);
			if (a <= 0)
				a = b = Math.Sqrt((p0.x - cu) * (p0.x - cu) + (p0.y - cv) * (p0.y - cv));
			if (bClosed)
				return;
			double t0 = Math.Atan2(p0.y - cv, p0.x - cu), tm = Math.Atan2(pm.y - cv, pm.x - cu), t1 = Math.Atan2(p1.y - cv, p1.x - cu);
			s = tPoint3D.GetNormalizedAngle(t0);
			double dSweep = tPoint3D.GetNormalizedAngle(t1 - t0);
			e = tPoint3D.GetNormalizedAngle(tm - t0) <= dSweep ? s + dSweep : s - tPoint3D.GetNormalizedAngle(t0 - t1);
		}

		private static double GetValue(string sName, cProperty[] p)
		{
			cProperty oProperty = cProperty.GetProperty(sName, p);
			return oProperty != null ? ClassHelper.ToDouble(oProperty.Value) : 0;
		}
	}
}
