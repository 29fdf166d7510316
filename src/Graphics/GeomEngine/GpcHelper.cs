using System;
using System.Collections.Generic;
using NetTopologySuite.Algorithm.Locate;
using NetTopologySuite.Geometries;
using NetTopologySuite.Index.Strtree;
using NetTopologySuite.Triangulate;
using NetTopologySuite.Triangulate.QuadEdge;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Dos trabajos sin relación: la triangulación de los modelos de terreno de cMesh (la hace NetTopologySuite) y el
	/// códec de enteros de las formas comprimidas de ArcSDE que usa cDbmsFileIO.
	/// </summary>
	public static class GpcHelper
	{
		#region Enteros comprimidos de ArcSDE

		// Cada entero ocupa de 1 a 5 bytes, los grupos de bits bajos primero. En el primer byte el bit 7 (0x80) dice
		// que sigue otro byte, el bit 6 (0x40) es el signo y los 6 bits bajos son los bits 0-5 del valor absoluto; en
		// los siguientes el bit 7 vuelve a decir si sigue otro y los 7 bits bajos son los 7 bits siguientes.

		/// <summary>Escribe v en p desde iPos y devuelve los bytes escritos (de 1 a 5).</summary>
		public static int ConvertInt32ToBits(int v, byte[] p, int iPos)
		{
			long lAbs = Math.Abs((long)v);
			int b = (int)(lAbs & 0x3F) | (v < 0 ? 0x40 : 0), n = 0;
			for (lAbs >>= 6; lAbs != 0; lAbs >>= 7)
			{
				p[iPos + n++] = (byte)(b | 0x80);
				b = (int)(lAbs & 0x7F);
			}
			p[iPos + n++] = (byte)b;
			return n;
		}

		/// <summary>Lee el entero que empieza en p[iPos]; numBits recibe los bytes leídos. Se para al final de p.</summary>
		public static int ConvertBitsToInt32(byte[] p, int iPos, ref int numBits)
		{
			int b = p[iPos], n = 1, iShift = 6;
			long lAbs = b & 0x3F;
			bool bNegative = (b & 0x40) != 0;
			while ((b & 0x80) != 0 && iPos + n < p.Length)
			{
				b = p[iPos + n++];
				lAbs |= (long)(b & 0x7F) << iShift;
				iShift += 7;
			}
			numBits = n;
			return (int)(bNegative ? -lAbs : lAbs);
		}

		/// <summary>Los 8 bits de b, del más alto ([0], el de continuación del códec) al más bajo ([7]).</summary>
		public static byte[] ConvertByteTo8Bits(byte b)
		{
			byte[] pBits = new byte[8];
			for (int i = 0; i < 8; i++)
				pBits[i] = (byte)((b >> (7 - i)) & 1);
			return pBits;
		}

		#endregion

		#region Triangulación

		/// <summary>
		/// Triangulación de Delaunay de los vértices de oMesh; con type 1 sus pares de índices son tramos obligados
		/// (ningún triángulo los cruza) y el código de ruptura de cada lado es el número del par sobre el que está.
		/// sOperation lleva opciones al estilo de Triangle: véase Triangulate con elementos.
		/// </summary>
		public static _gpc_trimesh Triangulate(string sOperation, _gpc_trimesh oMesh, _IProgressInterface oProgress)
		{
			cTriangulation oTriangulation = new cTriangulation();
			int[] pMap = new int[oMesh.num_vertices];
			for (int i = 0; i < oMesh.num_vertices; i++)
				pMap[i] = oTriangulation.AddVertex(oMesh.vertex[i]);
			if (oMesh.type == 1 && oMesh.indexes != null)
				for (int i = 0, n = Math.Min(oMesh.num_indexes, oMesh.indexes.Length); i + 1 < n; i += 2)
					oTriangulation.AddSegment(pMap[oMesh.indexes[i]], pMap[oMesh.indexes[i + 1]], i / 2);
			return oTriangulation.Run(sOperation, null, oProgress);
		}

		/// <summary>
		/// Triangulación de Delaunay con restricciones: los puntos de todos los elementos son vértices, las líneas y
		/// los anillos son tramos obligados (con la clave de su elemento como código de ruptura) y se añaden los
		/// vértices que haga falta sobre ellos, con la cota interpolada en el tramo. Si hay anillos, se quitan los
		/// triángulos que quedan fuera de todos y los de los huecos: un anillo es hueco si es el menor que contiene a
		/// una de las semillas pSeeds. Opción 'c' en sOperation: se guarda la envolvente convexa entera (sólo se
		/// quitan los huecos). Las demás opciones de Triangle no cambian el resultado.
		/// </summary>
		public static _gpc_trimesh Triangulate(string sOperation, _gpc_polygon[] pElements, _gpc_vertex[] pSeeds, _IProgressInterface oProgress)
		{
			cTriangulation oTriangulation = new cTriangulation();
			foreach (_gpc_polygon oElement in pElements ?? new _gpc_polygon[0])
				for (int iPart = 0, iStart = 0; iPart < oElement.num_contours; iStart = oElement.contour[iPart++])
				{
					int iEnd = Math.Min(oElement.contour[iPart], oElement.num_vertices);
					List<int> pPart = new List<int>();
					for (int i = iStart; i < iEnd; i++)
					{
						int iVertex = oTriangulation.AddVertex(oElement.vertex[i]);
						if (pPart.Count == 0 || pPart[pPart.Count - 1] != iVertex)
							pPart.Add(iVertex);
					}
					if (oElement.type == _gpc_polygon.POINTS)
						continue;
					if (oElement.type == _gpc_polygon.RINGS && pPart.Count > 1 && pPart[0] == pPart[pPart.Count - 1])
						pPart.RemoveAt(pPart.Count - 1);
					for (int i = 0; i + 1 < pPart.Count; i++)
						oTriangulation.AddSegment(pPart[i], pPart[i + 1], oElement.key);
					if (oElement.type == _gpc_polygon.RINGS && pPart.Count > 2)
					{
						oTriangulation.AddSegment(pPart[pPart.Count - 1], pPart[0], oElement.key);
						oTriangulation.AddRing(pPart);
					}
				}
			return oTriangulation.Run(sOperation, pSeeds, oProgress);
		}

		/// <summary>
		/// El anillo exterior de una malla de triángulos (ternas de pIndexes sobre los vértices de coordenadas fnX, fnY):
		/// los índices de sus vértices en sentido horario, cerrado (el primero repetido al final); null sin triángulos.
		/// Con varios contornos, el de mayor superficie.
		/// </summary>
		internal static int[] GetOuterRing(Func<int, double> fnX, Func<int, double> fnY, int[] pIndexes)
		{
			HashSet<long> pEdges = new HashSet<long>();
			List<int[]> pTriangles = new List<int[]>();
			for (int i = 0; pIndexes != null && i + 2 < pIndexes.Length; i += 3)
			{
				int a = pIndexes[i], b = pIndexes[i + 1], c = pIndexes[i + 2];
				if ((fnX(b) - fnX(a)) * (fnY(c) - fnY(a)) - (fnY(b) - fnY(a)) * (fnX(c) - fnX(a)) < 0)
				{
					int t = b;
					b = c;
					c = t;
				}
				pTriangles.Add(new int[] { a, b, c });
				pEdges.Add(EdgeKey(a, b));
				pEdges.Add(EdgeKey(b, c));
				pEdges.Add(EdgeKey(c, a));
			}
			// Lados del contorno: los que no tienen el lado opuesto en otro triángulo, recorridos en sentido antihorario.
			Dictionary<int, List<int>> pNext = new Dictionary<int, List<int>>();
			foreach (int[] t in pTriangles)
				for (int k = 0; k < 3; k++)
				{
					int a = t[k], b = t[(k + 1) % 3];
					if (pEdges.Contains(EdgeKey(b, a)))
						continue;
					if (!pNext.ContainsKey(a))
						pNext[a] = new List<int>();
					pNext[a].Add(b);
				}
			List<int> pBest = null;
			double dBest = 0;
			foreach (int iStart in new List<int>(pNext.Keys))
				while (pNext[iStart].Count > 0)
				{
					List<int> pRing = new List<int> { iStart };
					double dArea = 0;
					for (int a = iStart, b; pNext.ContainsKey(a) && pNext[a].Count > 0; a = b)
					{
						b = pNext[a][0];
						pNext[a].RemoveAt(0);
						dArea += fnX(a) * fnY(b) - fnX(b) * fnY(a);
						pRing.Add(b);
						if (b == iStart)
							break;
					}
					if (dArea > dBest)
					{
						dBest = dArea;
						pBest = pRing;
					}
				}
			if (pBest == null)
				return null;
			pBest.Reverse();
			return pBest.ToArray();
		}

		private static long EdgeKey(int a, int b)
		{
			return ((long)a << 32) | (uint)b;
		}

		/// <summary>
		/// Una triangulación en curso: vértices sin repetidos (por x, y), tramos obligados con su clave y anillos.
		/// </summary>
		private class cTriangulation
		{
			private readonly List<_gpc_vertex> m_pVertices = new List<_gpc_vertex>();
			private readonly Dictionary<Coordinate, int> m_pIndexOf = new Dictionary<Coordinate, int>();
			/// <summary>Tramos obligados: vértice inicial, final y clave.</summary>
			private readonly List<int[]> m_pSegments = new List<int[]>();
			private readonly List<List<int>> m_pRings = new List<List<int>>();
			private readonly GeometryFactory m_oFactory = new GeometryFactory();
			private STRtree<int> m_oSegmentTree;
			private double m_dTolerance;

			public int AddVertex(_gpc_vertex v)
			{
				Coordinate c = new Coordinate(v.x, v.y);
				int i;
				if (m_pIndexOf.TryGetValue(c, out i))
					return i;
				m_pIndexOf[c] = m_pVertices.Count;
				m_pVertices.Add(v);
				return m_pVertices.Count - 1;
			}

			public void AddSegment(int a, int b, int iKey)
			{
				if (a != b)
					m_pSegments.Add(new int[] { a, b, iKey });
			}

			public void AddRing(List<int> pRing)
			{
				m_pRings.Add(pRing);
			}

			public _gpc_trimesh Run(string sOperation, _gpc_vertex[] pSeeds, _IProgressInterface oProgress)
			{
				bool bConvexHull = sOperation != null && sOperation.IndexOf('c') >= 0;
				Envelope oEnvelope = new Envelope();
				foreach (Coordinate c in m_pIndexOf.Keys)
					oEnvelope.ExpandToInclude(c);
				m_dTolerance = 1e-8 * Math.Max(1, Math.Max(oEnvelope.Width, oEnvelope.Height));

				NtsGeometry oTriangles = m_pVertices.Count < 3 ? m_oFactory.CreateGeometryCollection() : Triangles();
				cDomain oDomain = new cDomain(this, pSeeds, bConvexHull);
				List<int> pIndexes = new List<int>();
				for (int t = 0, n = oTriangles.NumGeometries, iStep = Math.Max(1, n / 100); t < n; t++)
				{
					Coordinate[] c = oTriangles.GetGeometryN(t).Coordinates;
					int a = IndexOf(c[0]), b = IndexOf(c[1]), d = IndexOf(c[2]);
					double dCross = Cross(a, b, d);
					if (dCross != 0 && oDomain.Keeps((X(a) + X(b) + X(d)) / 3, (Y(a) + Y(b) + Y(d)) / 3))
						pIndexes.AddRange(dCross > 0 ? new int[] { a, b, d } : new int[] { a, d, b });
					if (oProgress != null && ((t + 1) % iStep == 0 || t + 1 == n))
						oProgress.PercentDone(t + 1, n);
				}

				_gpc_trimesh oMesh = new _gpc_trimesh();
				oMesh.type = 2;
				oMesh.num_vertices = m_pVertices.Count;
				oMesh.vertex = m_pVertices.ToArray();
				oMesh.indexes = pIndexes.ToArray();
				oMesh.num_indexes = oMesh.indexes.Length;
				oMesh.breakcodes = BreakCodes(oMesh.indexes);
				int[] pRing = GetOuterRing(X, Y, oMesh.indexes);
				if (pRing != null)
				{
					oMesh.num_vertices_boundary = pRing.Length;
					oMesh.boundary = new _gpc_vertex[pRing.Length];
					for (int i = 0; i < pRing.Length; i++)
						oMesh.boundary[i] = m_pVertices[pRing[i]];
				}
				return oMesh;
			}

			/// <summary>
			/// Los triángulos de NetTopologySuite: Delaunay sin tramos; con ellos, Delaunay conforme sobre los tramos
			/// cortados entre sí.
			/// </summary>
			private NtsGeometry Triangles()
			{
				Coordinate[] pSites = new Coordinate[m_pVertices.Count];
				for (int i = 0; i < pSites.Length; i++)
					pSites[i] = new Coordinate(X(i), Y(i));
				MultiPoint oSites = m_oFactory.CreateMultiPointFromCoords(pSites);
				if (m_pSegments.Count == 0)
				{
					DelaunayTriangulationBuilder oBuilder = new DelaunayTriangulationBuilder();
					oBuilder.SetSites(oSites);
					oBuilder.Tolerance = m_dTolerance;
					return oBuilder.GetTriangles(m_oFactory);
				}
				LineString[] pLines = new LineString[m_pSegments.Count];
				for (int i = 0; i < pLines.Length; i++)
					pLines[i] = m_oFactory.CreateLineString(new Coordinate[] { pSites[m_pSegments[i][0]], pSites[m_pSegments[i][1]] });
				NtsGeometry oConstraints = m_oFactory.CreateMultiLineString(pLines).Union();
				// Los vértices a menos de la tolerancia se juntan; si con ella no converge (sitios muy próximos), se
				// reintenta con otra mayor.
				for (int iTry = 0; ; iTry++)
					try
					{
						ConformingDelaunayTriangulationBuilder oConforming = new ConformingDelaunayTriangulationBuilder();
						oConforming.SetSites(oSites);
						oConforming.Constraints = oConstraints;
						oConforming.Tolerance = m_dTolerance;
						return oConforming.GetTriangles(m_oFactory);
					}
					catch (Exception e) when (iTry < 2 && (e is LocateFailureException || e is ConstraintEnforcementException))
					{
						m_dTolerance *= 100;
					}
			}

			/// <summary>El índice del vértice en c; uno nuevo (añadido sobre un tramo) lleva la cota interpolada en él.</summary>
			private int IndexOf(Coordinate c)
			{
				int i;
				if (m_pIndexOf.TryGetValue(new Coordinate(c.X, c.Y), out i))
					return i;
				_gpc_vertex v = new _gpc_vertex();
				v.x = c.X;
				v.y = c.Y;
				int[] s = null;
				double dBest = double.MaxValue;
				foreach (int iSegment in SegmentsAt(c.X, c.Y, double.MaxValue))
				{
					double dDistance = Distance(c.X, c.Y, m_pSegments[iSegment]);
					if (dDistance < dBest)
					{
						dBest = dDistance;
						s = m_pSegments[iSegment];
					}
				}
				if (s != null)
				{
					double dx = X(s[1]) - X(s[0]), dy = Y(s[1]) - Y(s[0]);
					double r = Math.Max(0, Math.Min(1, ((c.X - X(s[0])) * dx + (c.Y - Y(s[0])) * dy) / (dx * dx + dy * dy)));
					v.z = m_pVertices[s[0]].z + r * (m_pVertices[s[1]].z - m_pVertices[s[0]].z);
				}
				return AddVertex(v);
			}

			/// <summary>
			/// Los tramos que pasan a menos de dMaxDistance de (x, y) (con la tolerancia como mínimo); con
			/// double.MaxValue, todos si ninguno pasa cerca.
			/// </summary>
			private IList<int> SegmentsAt(double x, double y, double dMaxDistance)
			{
				if (m_oSegmentTree == null)
				{
					m_oSegmentTree = new STRtree<int>();
					for (int i = 0; i < m_pSegments.Count; i++)
						m_oSegmentTree.Insert(new Envelope(X(m_pSegments[i][0]), X(m_pSegments[i][1]), Y(m_pSegments[i][0]), Y(m_pSegments[i][1])), i);
				}
				Envelope oEnvelope = new Envelope(x, x, y, y);
				oEnvelope.ExpandBy(m_dTolerance);
				List<int> pFound = new List<int>();
				foreach (int i in m_oSegmentTree.Query(oEnvelope))
					if (Distance(x, y, m_pSegments[i]) <= m_dTolerance)
						pFound.Add(i);
				if (pFound.Count == 0 && dMaxDistance == double.MaxValue)
					for (int i = 0; i < m_pSegments.Count; i++)
						pFound.Add(i);
				return pFound;
			}

			/// <summary>Por cada lado de triángulo, la clave del primer tramo sobre el que están sus dos extremos, o -1.</summary>
			private int[] BreakCodes(int[] pIndexes)
			{
				int[] pCodes = new int[pIndexes.Length];
				Dictionary<int, IList<int>> pAt = new Dictionary<int, IList<int>>();
				for (int i = 0; i < pIndexes.Length; i++)
				{
					pCodes[i] = -1;
					if (m_pSegments.Count == 0)
						continue;
					int a = pIndexes[i], b = pIndexes[i % 3 == 2 ? i - 2 : i + 1];
					foreach (int v in new int[] { a, b })
						if (!pAt.ContainsKey(v))
							pAt[v] = SegmentsAt(X(v), Y(v), m_dTolerance);
					foreach (int iSegment in pAt[a])
						if (pAt[b].Contains(iSegment))
						{
							pCodes[i] = m_pSegments[iSegment][2];
							break;
						}
				}
				return pCodes;
			}

			private double Distance(double x, double y, int[] s)
			{
				double ax = X(s[0]), ay = Y(s[0]), dx = X(s[1]) - ax, dy = Y(s[1]) - ay, dLen = dx * dx + dy * dy;
				double r = dLen > 0 ? Math.Max(0, Math.Min(1, ((x - ax) * dx + (y - ay) * dy) / dLen)) : 0;
				return Math.Sqrt((ax + r * dx - x) * (ax + r * dx - x) + (ay + r * dy - y) * (ay + r * dy - y));
			}

			private double Cross(int a, int b, int c)
			{
				return (X(b) - X(a)) * (Y(c) - Y(a)) - (Y(b) - Y(a)) * (X(c) - X(a));
			}

			private double X(int i)
			{
				return m_pVertices[i].x;
			}

			private double Y(int i)
			{
				return m_pVertices[i].y;
			}

			/// <summary>
			/// La zona que se triangula: sin anillos, todo; con ellos, lo que tiene como anillo más interior uno que no
			/// es hueco (o fuera de todos, con bConvexHull).
			/// </summary>
			private class cDomain
			{
				private readonly List<IndexedPointInAreaLocator> m_pLocators = new List<IndexedPointInAreaLocator>();
				private readonly List<double> m_pAreas = new List<double>();
				private readonly HashSet<int> m_pHoles = new HashSet<int>();
				private readonly STRtree<int> m_oTree = new STRtree<int>();
				private readonly bool m_bConvexHull;

				public cDomain(cTriangulation oOwner, _gpc_vertex[] pSeeds, bool bConvexHull)
				{
					m_bConvexHull = bConvexHull;
					foreach (List<int> pRing in oOwner.m_pRings)
					{
						Coordinate[] c = new Coordinate[pRing.Count + 1];
						for (int i = 0; i <= pRing.Count; i++)
							c[i] = new Coordinate(oOwner.X(pRing[i % pRing.Count]), oOwner.Y(pRing[i % pRing.Count]));
						Polygon oPolygon = oOwner.m_oFactory.CreatePolygon(c);
						if (oPolygon.Area <= 0)
							continue;
						m_oTree.Insert(oPolygon.EnvelopeInternal, m_pLocators.Count);
						m_pLocators.Add(new IndexedPointInAreaLocator(oPolygon));
						m_pAreas.Add(oPolygon.Area);
					}
					foreach (_gpc_vertex v in pSeeds ?? new _gpc_vertex[0])
					{
						int iRing = Innermost(v.x, v.y);
						if (iRing >= 0)
							m_pHoles.Add(iRing);
					}
				}

				public bool Keeps(double x, double y)
				{
					if (m_pLocators.Count == 0)
						return true;
					int iRing = Innermost(x, y);
					return iRing >= 0 ? !m_pHoles.Contains(iRing) : m_bConvexHull;
				}

				/// <summary>El menor anillo que contiene a (x, y), o -1.</summary>
				private int Innermost(double x, double y)
				{
					Coordinate c = new Coordinate(x, y);
					int iBest = -1;
					foreach (int i in m_oTree.Query(new Envelope(c)))
						if (m_pLocators[i].Locate(c) != Location.Exterior && (iBest < 0 || m_pAreas[i] < m_pAreas[iBest]))
							iBest = i;
					return iBest;
				}
			}
		}

		#endregion
	}
}
