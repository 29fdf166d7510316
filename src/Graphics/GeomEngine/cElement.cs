using System;
using System.Collections.Generic;
using System.Text;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Elemento geométrico: tipo, estado, geometría y atributos. Los campos que se pasan por referencia
	/// (pProperties, pCentroid) son campos.
	/// </summary>
	[Serializable]
	public class cElement : IGorgObject
	{
		/// <summary>Prefijo de las cadenas de conexión codificadas por EncodeConnectionString.</summary>
		private const string m_sEncodedPrefix = "enc:";

		/// <summary>Estados que indican cambios pendientes de volcar al origen.</summary>
		private const eGeometryStates m_eModifiedStates = eGeometryStates.GEOMSTATE_MODIFIED | eGeometryStates.GEOMSTATE_UPDATED | eGeometryStates.GEOMSTATE_FLUSHABLE;

		public eGeometryTypes Type;
		public eGeometryStates State;
		public cProperty[] pProperties;
		/// <summary>Extensión en caché: null mientras no se ha calculado.</summary>
		public cExtent pExtent;
		public tPoint3D[] pCentroid;
		/// <summary>Posición del elemento en su origen de datos.</summary>
		public int id = -1;
		/// <summary>Código de la entidad del catálogo; -9999 si no tiene.</summary>
		public int idFeature = -9999;
		public string Name;
		public cParts Geometry = new cParts();

		/// <summary>La extensión en caché, calculada si aún no lo está.</summary>
		public cExtent Extent
		{
			get { return pExtent ?? GetExtent(); }
		}

		/// <summary>
		/// Resta el origen del mundo a los puntos de la geometría. La extensión y el centroide en caché los
		/// transforma quien los guarda (cGisFile los pasa por separado), para no transformarlos dos veces.
		/// </summary>
		public void ApplyGorgTransform(int eInputSRS, int eOutputSRS, tPoint3D oOrgWorld)
		{
			for (int i = 0; i < Geometry.NumPoints; i++)
				Geometry.pPoints[i].ApplyGorgTransform(eInputSRS, eOutputSRS, oOrgWorld);
		}

		/// <summary>Inversa de ApplyGorgTransform: suma el origen del mundo a los puntos de la geometría.</summary>
		public void ResetGorgTransform(int eInputSRS, int eOutputSRS, tPoint3D oOrgWorld)
		{
			for (int i = 0; i < Geometry.NumPoints; i++)
				Geometry.pPoints[i].ResetGorgTransform(eInputSRS, eOutputSRS, oOrgWorld);
		}

		#region Estado y copia

		/// <summary>
		/// Verdadero si están todos los estados de e (cGisFile.Save la usa con CREATED | DELETED para los
		/// elementos creados y borrados antes de guardar).
		/// </summary>
		public bool HasFlagState(eGeometryStates e)
		{
			return (State & e) == e;
		}

		/// <summary>Verdadero si hay cambios pendientes de volcar al origen.</summary>
		public bool IsModified()
		{
			return (State & m_eModifiedStates) != 0;
		}

		/// <summary>Olvida los cambios pendientes (tras volcarlos o descargarlos).</summary>
		public void ClearModified()
		{
			State &= ~m_eModifiedStates;
		}

		/// <summary>Copia completa.</summary>
		public cElement Clone()
		{
			return Clone(eAssignDataModes.assignCOPY, eAssignDataModes.assignCOPY);
		}

		/// <summary>
		/// Copia del elemento; la geometría y las propiedades se comparten (AssignReferences) o se copian según su modo.
		/// </summary>
		public cElement Clone(eAssignDataModes eGeometryMode, eAssignDataModes ePropertiesMode)
		{
			cElement oClone = (cElement)MemberwiseClone();
			oClone.Geometry = new cParts(Geometry, eGeometryMode);
			oClone.pExtent = pExtent != null ? pExtent.Clone() : null;
			oClone.pCentroid = tPoint3D.Clone(pCentroid);
			if (ePropertiesMode != eAssignDataModes.AssignReferences && pProperties != null)
			{
				oClone.pProperties = new cProperty[pProperties.Length];
				for (int i = 0; i < pProperties.Length; i++)
					oClone.pProperties[i] = pProperties[i] != null ? new cProperty(pProperties[i]) : null;
			}
			return oClone;
		}

		/// <summary>
		/// Código entero de un tipo de geometría: el tipo en los 4 bits bajos y los estados encima.
		/// </summary>
		public static int TypeToID(eGeometryTypes e)
		{
			return (int)e;
		}

		public static int TypeToID(eGeometryTypes e, eGeometryStates s)
		{
			return (int)e | ((int)s << 4);
		}

		/// <summary>
		/// Oculta una cadena de conexión (con credenciales) en un nombre de origen: "enc:" y su Base64 en UTF-8.
		/// Las rutas de archivo y las cadenas ya codificadas quedan igual.
		/// </summary>
		public static string EncodeConnectionString(string s)
		{
			if (s == null || s.IndexOf('=') < 0 || s.StartsWith(m_sEncodedPrefix, StringComparison.Ordinal))
				return s;
			return m_sEncodedPrefix + Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
		}

		/// <summary>Inversa de EncodeConnectionString; cualquier otro texto vuelve sin cambios.</summary>
		public static string DecodeConnectionString(string s)
		{
			if (s == null || !s.StartsWith(m_sEncodedPrefix, StringComparison.Ordinal))
				return s;
			try
			{
				return Encoding.UTF8.GetString(Convert.FromBase64String(s.Substring(m_sEncodedPrefix.Length)));
			}
			catch (FormatException)
			{
				return s;
			}
		}

		#endregion

		#region Propiedades

		/// <summary>La propiedad con ese nombre (sin distinguir mayúsculas), o null.</summary>
		public cProperty GetProperty(string sName)
		{
			return cProperty.GetProperty(sName, pProperties);
		}

		/// <summary>Índice en pProperties de la propiedad con ese nombre, o -1.</summary>
		public int IndexOfProperty(string sName)
		{
			return cProperty.IndexOfProperty(sName, pProperties);
		}

		/// <summary>
		/// Da valor a la propiedad; si no existe se añade, con el tipo del valor (un tipo de geometría es el
		/// campo de sistema "shape").
		/// </summary>
		public void SetProperty(string sName, object oValue)
		{
			int i = IndexOfProperty(sName);
			if (i != -1)
			{
				pProperties[i].Value = oValue;
				return;
			}
			ePropertyTypes eType = (oValue is eGeometryTypes) ? ePropertyTypes.System : cFieldDef.GetBasicType(oValue);
			cProperty[] pNew = new cProperty[(pProperties != null ? pProperties.Length : 0) + 1];
			if (pProperties != null)
				pProperties.CopyTo(pNew, 0);
			pNew[pNew.Length - 1] = new cProperty(sName, eType, oValue);
			pProperties = pNew;
		}

		#endregion

		#region Medidas

		/// <summary>La extensión en caché (pExtent), calculada de los puntos si falta o está vacía.</summary>
		public cExtent GetExtent()
		{
			return GetExtent(false);
		}

		/// <summary>Con bRecalculate, vuelve a calcular la extensión en caché (en el mismo objeto si ya existe).</summary>
		public cExtent GetExtent(bool bRecalculate)
		{
			if (pExtent == null)
				pExtent = CalculateExtent();
			else if (bRecalculate || pExtent.IsDummy())
				pExtent.Copy(CalculateExtent());
			return pExtent;
		}

		private cExtent CalculateExtent()
		{
			cExtent oExtent = new cExtent(true, true);
			for (int i = 0; i < Geometry.NumPoints; i++)
				oExtent.Add(Geometry.pPoints[i]);
			return oExtent;
		}

		/// <summary>Superficie de un polígono: los anillos exteriores menos los huecos (0 para puntos y líneas).</summary>
		public double GetArea()
		{
			if (Type != eGeometryTypes.Polygon)
				return 0;
			cPart[] pRings = GetParts();
			int[] pDepths = cPart.GetDepths(pRings);
			double dArea = 0;
			for (int i = 0; i < pRings.Length; i++)
				dArea += (pDepths[i] % 2 == 0 ? 1 : -1) * Math.Abs(pRings[i].GetSignedArea());
			return Math.Abs(dArea);
		}

		/// <summary>Longitud en planta de las líneas, o perímetro de los anillos de un polígono (0 para puntos).</summary>
		public double GetPerimeter()
		{
			if (Type != eGeometryTypes.Line && Type != eGeometryTypes.Polygon)
				return 0;
			List<tPoint3D> pSegments = GetSegments();
			double dLength = 0;
			for (int i = 0; i < pSegments.Count; i += 2)
				dLength += Math.Sqrt(Sq(pSegments[i + 1].x - pSegments[i].x) + Sq(pSegments[i + 1].y - pSegments[i].y));
			return dLength;
		}

		/// <summary>Centroide según el modo (ver eCentroidSearchingModes); un punto ficticio si no hay puntos.</summary>
		public tPoint3D GetCentroid(eCentroidSearchingModes e)
		{
			return cPart.GetCentroid(GetParts(), e, Type == eGeometryTypes.Point);
		}

		/// <summary>
		/// Cota de p sobre el plano de los tres primeros puntos no alineados del elemento (un triángulo de un
		/// modelo de terreno); sin plano, la cota del primer punto.
		/// </summary>
		public double GetZproject(tPoint3D p)
		{
			tPoint3D[] v = Geometry.pPoints;
			for (int i = 1; i < Geometry.NumPoints; i++)
				for (int j = i + 1; j < Geometry.NumPoints; j++)
				{
					double ax = v[i].x - v[0].x, ay = v[i].y - v[0].y, az = v[i].z - v[0].z;
					double bx = v[j].x - v[0].x, by = v[j].y - v[0].y, bz = v[j].z - v[0].z;
					double nx = ay * bz - az * by, ny = az * bx - ax * bz, nz = ax * by - ay * bx;
					if (Math.Abs(nz) > 1e-12 * (Sq(ax) + Sq(ay) + Sq(bx) + Sq(by)))
						return v[0].z - (nx * (p.x - v[0].x) + ny * (p.y - v[0].y)) / nz;
				}
			return Geometry.NumPoints > 0 ? v[0].z : 0;
		}

		/// <summary>Verdadero si algún punto tiene z distinta de 0 o el elemento está marcado con DimensionZ.</summary>
		public bool Is3D()
		{
			if (HasFlagState(eGeometryStates.DimensionZ))
				return true;
			for (int i = 0; i < Geometry.NumPoints; i++)
				if (Geometry.pPoints[i].z != 0)
					return true;
			return false;
		}

		/// <summary>Pone a 0 las z de los puntos, de la extensión y del centroide.</summary>
		public void MakeTo2D()
		{
			for (int i = 0; i < Geometry.NumPoints; i++)
				Geometry.pPoints[i].z = 0;
			if (pCentroid != null)
				for (int i = 0; i < pCentroid.Length; i++)
					pCentroid[i].z = 0;
			if (pExtent != null)
				pExtent.zLow = pExtent.zHigh = 0;
			State &= ~eGeometryStates.DimensionZ;
		}

		#endregion

		#region Relaciones espaciales

		/// <summary>
		/// Verdadero si p está dentro del polígono o en su borde, y no dentro de un hueco. Falso si el elemento
		/// no es un polígono.
		/// </summary>
		public bool IsPointContained(tPoint3D p)
		{
			if (Type != eGeometryTypes.Polygon || Geometry.NumPoints <= 0)
				return false;
			List<tPoint3D> pSegments = GetSegments();
			for (int i = 0; i < pSegments.Count; i += 2)
				if (SegmentsIntersect(pSegments[i], pSegments[i + 1], p, p))
					return true;
			return cPart.IsInside(GetParts(), p);
		}

		/// <summary>
		/// Predicado espacial "este elemento INTERSECTS oElement": los elementos se tocan, se cruzan o uno
		/// contiene al otro (los huecos de los polígonos no cuentan como interior).
		/// </summary>
		public bool CheckSpatial(eSearchingModes eMode, cElement oElement)
		{
			if (oElement == null || Geometry.NumPoints <= 0 || oElement.Geometry.NumPoints <= 0
				|| !CalculateExtent().Overlaps2D(oElement.CalculateExtent()))
				return false;
			List<tPoint3D> pThis = GetSegments(), pOther = oElement.GetSegments();
			for (int i = 0; i < pThis.Count; i += 2)
				for (int j = 0; j < pOther.Count; j += 2)
					if (SegmentsIntersect(pThis[i], pThis[i + 1], pOther[j], pOther[j + 1]))
						return true;
			return HasPointInside(this, oElement) || HasPointInside(oElement, this);
		}

		/// <summary>
		/// Verdadero si oPolygon es un polígono y contiene un punto de oOther: sin cruces de bordes basta el primer
		/// punto de cada parte, salvo en los elementos puntuales, que se miran todos.
		/// </summary>
		private static bool HasPointInside(cElement oPolygon, cElement oOther)
		{
			if (oPolygon.Type != eGeometryTypes.Polygon)
				return false;
			cPart[] pRings = oPolygon.GetParts();
			foreach (cPart oPart in oOther.GetParts())
				for (int i = 0, n = oOther.Type == eGeometryTypes.Point ? oPart.NumPoints : 1; i < n; i++)
					if (cPart.IsInside(pRings, oPart.pElmPoints[oPart.StartIndex + i]))
						return true;
			return false;
		}

		/// <summary>Las partes con puntos de la geometría.</summary>
		internal cPart[] GetParts()
		{
			return Geometry.ToArray();
		}

		/// <summary>
		/// Los tramos de la geometría como pares de puntos seguidos [a0, b0, a1, b1, ...]: cada punto de un
		/// elemento puntual es un tramo degenerado (p, p), y los anillos de los polígonos se cierran.
		/// </summary>
		internal List<tPoint3D> GetSegments()
		{
			List<tPoint3D> pSegments = new List<tPoint3D>();
			foreach (cPart oPart in GetParts())
			{
				tPoint3D[] p = oPart.pElmPoints;
				int iFirst = oPart.StartIndex, iLast = oPart.StartIndex + oPart.NumPoints - 1;
				if (Type == eGeometryTypes.Point || iFirst == iLast)
				{
					for (int i = iFirst; i <= iLast; i++)
						pSegments.AddRange(new tPoint3D[] { p[i], p[i] });
					continue;
				}
				for (int i = iFirst; i < iLast; i++)
					pSegments.AddRange(new tPoint3D[] { p[i], p[i + 1] });
				if (Type == eGeometryTypes.Polygon && p[iFirst] != p[iLast])
					pSegments.AddRange(new tPoint3D[] { p[iLast], p[iFirst] });
			}
			return pSegments;
		}

		/// <summary>Verdadero si los tramos ab y cd (en planta) tienen algún punto común; admite tramos degenerados.</summary>
		internal static bool SegmentsIntersect(tPoint3D a, tPoint3D b, tPoint3D c, tPoint3D d)
		{
			double d1 = Cross(c, d, a), d2 = Cross(c, d, b), d3 = Cross(a, b, c), d4 = Cross(a, b, d);
			if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0)))
				return true;
			return (d1 == 0 && InBox(c, d, a)) || (d2 == 0 && InBox(c, d, b)) || (d3 == 0 && InBox(a, b, c)) || (d4 == 0 && InBox(a, b, d));
		}

		/// <summary>Distancia en planta de p al tramo ab.</summary>
		internal static double DistanceToSegment(tPoint3D p, tPoint3D a, tPoint3D b)
		{
			double dx = b.x - a.x, dy = b.y - a.y, dLen = dx * dx + dy * dy;
			double t = dLen > 0 ? Math.Max(0, Math.Min(1, ((p.x - a.x) * dx + (p.y - a.y) * dy) / dLen)) : 0;
			return Math.Sqrt(Sq(a.x + t * dx - p.x) + Sq(a.y + t * dy - p.y));
		}

		private static double Cross(tPoint3D p, tPoint3D q, tPoint3D r)
		{
			return (q.x - p.x) * (r.y - p.y) - (q.y - p.y) * (r.x - p.x);
		}

		private static bool InBox(tPoint3D p, tPoint3D q, tPoint3D r)
		{
			return Math.Min(p.x, q.x) <= r.x && r.x <= Math.Max(p.x, q.x) && Math.Min(p.y, q.y) <= r.y && r.y <= Math.Max(p.y, q.y);
		}

		private static double Sq(double d)
		{
			return d * d;
		}

		#endregion
		#region Triangulación

		/// <summary>
		/// El elemento como entrada del triangulador (un _gpc_polygon en caja): sus puntos y el final de cada parte;
		/// las partes de un polígono son anillos, las de una línea líneas de ruptura y las demás puntos sueltos. La
		/// clave queda a -1: la pone quien agrupa las líneas de ruptura (cMesh.CreateMesh).
		/// </summary>
		public object ToGpcElement()
		{
			_gpc_polygon oPolygon = new _gpc_polygon();
			oPolygon.type = Type == eGeometryTypes.Polygon ? _gpc_polygon.RINGS : Type == eGeometryTypes.Line ? _gpc_polygon.BREAKLINES : _gpc_polygon.POINTS;
			oPolygon.key = -1;
			cPart[] pParts = GetParts();
			oPolygon.num_contours = pParts.Length;
			oPolygon.contour = new int[pParts.Length];
			for (int i = 0, n = 0; i < pParts.Length; i++)
				oPolygon.contour[i] = n += pParts[i].NumPoints;
			oPolygon.vertex = new _gpc_vertex[pParts.Length > 0 ? oPolygon.contour[pParts.Length - 1] : 0];
			foreach (cPart oPart in pParts)
				for (int i = 0; i < oPart.NumPoints; i++)
				{
					tPoint3D p = oPart.pElmPoints[oPart.StartIndex + i];
					_gpc_vertex v = new _gpc_vertex();
					v.x = p.x;
					v.y = p.y;
					v.z = p.z;
					oPolygon.vertex[oPolygon.num_vertices++] = v;
				}
			return oPolygon;
		}

		#endregion
	}
}
