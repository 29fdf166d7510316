using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Lee y escribe una cMesh en los formatos de malla (eSourceTypes.MeshFile), según la extensión:
	/// .node y .poly de Triangle (vértices con la cota como atributo; .poly añade los tramos, con marca, y los huecos),
	/// con los triángulos en un .ele al lado; .smesh de TetGen (nodos en 3D y facetas "3 a b c"); y .stl (se escribe
	/// en ASCII con las normales; se lee ASCII o binario, juntando los vértices repetidos).
	/// Las marcas de los tramos de .poly son el grupo de líneas de ruptura más 1 (0, ninguno), y cada grupo se guarda
	/// en un comentario "# breakline marca idFeature NumElements". Al leer, el contorno (Boundary) se saca de los
	/// triángulos.
	/// </summary>
	public class cMeshFile : IDisposable
	{
		private const string m_sBreaklineTag = "breakline";

		/// <summary>La malla leída o la que se va a escribir; si el archivo no se puede leer, una de tipo error.</summary>
		public cMesh ObjectMesh;

		public cMeshFile(string sSourceName)
		{
			try
			{
				ObjectMesh = Read(sSourceName);
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is FormatException || e is OverflowException)
			{
				ObjectMesh = null;
			}
			if (ObjectMesh == null)
				ObjectMesh = new cMesh(eGeometryTypes.error);
		}

		public cMeshFile(cMesh oMesh)
		{
			ObjectMesh = oMesh;
		}

		/// <summary>Suelta la malla sin tocarla (quien la leyó o la dio se queda con sus arrays).</summary>
		public void Dispose()
		{
			ObjectMesh = null;
		}

		#region Escritura

		/// <summary>
		/// Escribe la malla en el formato de la extensión; fnResetTransform, si no es null, se aplica a una copia de
		/// cada vértice. Falso si el formato no admite la malla (tramos en .node, .smesh o .stl; .stl sin triángulos),
		/// si la extensión no es de malla o si no se puede escribir.
		/// </summary>
		public bool SaveAs(string sOutputSourceName, tPoint3D.ApplyTransformEventHandler fnResetTransform)
		{
			if (ObjectMesh == null || ObjectMesh.NumVertices == 0)
				return false;
			tPoint3D[] p = new tPoint3D[ObjectMesh.NumVertices];
			for (int i = 0; i < p.Length; i++)
				p[i] = fnResetTransform != null ? (tPoint3D)fnResetTransform(ObjectMesh.Vertices[i]) : ObjectMesh.Vertices[i];
			int[] pTriangles = Take(ObjectMesh.Indexes, ObjectMesh.NumTriangles * 3);
			int[] pSegments = Take(ObjectMesh.Indexes, ObjectMesh.NumSegments * 2);
			string sExtension = Path.GetExtension(sOutputSourceName).ToLowerInvariant();
			StringBuilder s = new StringBuilder();
			try
			{
				switch (sExtension)
				{
					case ".node":
					case ".poly":
						if (sExtension == ".node" && pSegments.Length > 0)
							return false;
						WriteNodes(s, p, 2);
						if (sExtension == ".poly")
							WriteSegments(s, pTriangles, pSegments);
						break;
					case ".smesh":
						if (pSegments.Length > 0)
							return false;
						WriteNodes(s, p, 3);
						Line(s, "{0} 0", pTriangles.Length / 3);
						for (int i = 0; i < pTriangles.Length; i += 3)
							Line(s, "3 {0} {1} {2}", pTriangles[i], pTriangles[i + 1], pTriangles[i + 2]);
						Line(s, "0");
						Line(s, "0");
						break;
					case ".stl":
						if (pTriangles.Length == 0)
							return false;
						WriteStl(s, Path.GetFileNameWithoutExtension(sOutputSourceName), p, pTriangles);
						break;
					default:
						return false;
				}
				File.WriteAllText(sOutputSourceName, s.ToString());
				if (sExtension == ".node" || sExtension == ".poly")
					WriteEle(Path.ChangeExtension(sOutputSourceName, ".ele"), pTriangles);
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				return false;
			}
			return true;
		}

		private static int[] Take(int[] p, int iCount)
		{
			int[] pTaken = new int[iCount];
			if (iCount > 0)
				Array.Copy(p, pTaken, iCount);
			return pTaken;
		}

		private static void Line(StringBuilder s, string sFormat, params object[] pArgs)
		{
			s.AppendFormat(ClassHelper.EngCultureInfo, sFormat, pArgs).Append('\n');
		}

		/// <summary>Los nodos numerados desde 0: en 2D con la cota como único atributo, o en 3D sin atributos.</summary>
		private static void WriteNodes(StringBuilder s, tPoint3D[] p, int iDimension)
		{
			Line(s, "{0} {1} {2} 0", p.Length, iDimension, iDimension == 2 ? 1 : 0);
			for (int i = 0; i < p.Length; i++)
				Line(s, "{0} {1:R} {2:R} {3:R}", i, p[i].x, p[i].y, p[i].z);
		}

		/// <summary>
		/// Tramos de .poly: los pares de una malla de líneas, o los lados de triángulo que son líneas de ruptura (sin
		/// repetir); luego la lista de huecos, vacía.
		/// </summary>
		private void WriteSegments(StringBuilder s, int[] pTriangles, int[] pSegments)
		{
			cMesh._cBreaklines oBreaklines = ObjectMesh.Breaklines;
			int[] pCodes = oBreaklines != null ? oBreaklines.Indexes : null;
			List<int[]> pRows = new List<int[]>();
			for (int i = 0; i < pSegments.Length; i += 2)
				pRows.Add(new int[] { pSegments[i], pSegments[i + 1], pCodes != null && i / 2 < pCodes.Length ? pCodes[i / 2] + 1 : 0 });
			HashSet<long> pDone = new HashSet<long>();
			for (int i = 0; pCodes != null && pCodes.Length >= pTriangles.Length && i < pTriangles.Length; i++)
			{
				int a = pTriangles[i], b = pTriangles[i % 3 == 2 ? i - 2 : i + 1];
				if (pCodes[i] >= 0 && pDone.Add(EdgeKey(a, b)))
					pRows.Add(new int[] { a, b, pCodes[i] + 1 });
			}
			for (int i = 0; oBreaklines != null && i < oBreaklines.Count; i++)
				Line(s, "# {0} {1} {2} {3}", m_sBreaklineTag, i + 1, oBreaklines[i].idFeature, oBreaklines[i].NumElements);
			Line(s, "{0} 1", pRows.Count);
			for (int i = 0; i < pRows.Count; i++)
				Line(s, "{0} {1} {2} {3}", i, pRows[i][0], pRows[i][1], pRows[i][2]);
			Line(s, "0");
		}

		/// <summary>El .ele de los triángulos; sin triángulos se borra el que hubiera, para que no se lea con estos nodos.</summary>
		private static void WriteEle(string sPath, int[] pTriangles)
		{
			if (pTriangles.Length == 0)
			{
				File.Delete(sPath);
				return;
			}
			StringBuilder s = new StringBuilder();
			Line(s, "{0} 3 0", pTriangles.Length / 3);
			for (int i = 0; i < pTriangles.Length; i += 3)
				Line(s, "{0} {1} {2} {3}", i / 3, pTriangles[i], pTriangles[i + 1], pTriangles[i + 2]);
			File.WriteAllText(sPath, s.ToString());
		}

		private static void WriteStl(StringBuilder s, string sName, tPoint3D[] p, int[] pTriangles)
		{
			Line(s, "solid {0}", sName);
			for (int i = 0; i < pTriangles.Length; i += 3)
			{
				tPoint3D a = p[pTriangles[i]], b = p[pTriangles[i + 1]], c = p[pTriangles[i + 2]];
				double nx = (b.y - a.y) * (c.z - a.z) - (b.z - a.z) * (c.y - a.y);
				double ny = (b.z - a.z) * (c.x - a.x) - (b.x - a.x) * (c.z - a.z);
				double nz = (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
				double dLength = Math.Sqrt(nx * nx + ny * ny + nz * nz);
				if (dLength > 0)
				{
					nx /= dLength;
					ny /= dLength;
					nz /= dLength;
				}
				Line(s, "  facet normal {0:R} {1:R} {2:R}", nx, ny, nz);
				Line(s, "    outer loop");
				foreach (tPoint3D v in new tPoint3D[] { a, b, c })
					Line(s, "      vertex {0:R} {1:R} {2:R}", v.x, v.y, v.z);
				Line(s, "    endloop");
				Line(s, "  endfacet");
			}
			Line(s, "endsolid {0}", sName);
		}

		#endregion

		#region Lectura

		private static cMesh Read(string sSourceName)
		{
			string sExtension = Path.GetExtension(sSourceName).ToLowerInvariant();
			if (sExtension == ".stl")
				return ReadStl(sSourceName);
			if (sExtension != ".node" && sExtension != ".poly" && sExtension != ".smesh")
				return null;
			cTokens oFile = new cTokens(sSourceName);
			string[] pHeader = oFile.Next(1);
			int iBase;
			tPoint3D[] p = (cTokens.Int(pHeader[0]) == 0 && sExtension != ".node")
				? ReadNodes(new cTokens(Path.ChangeExtension(sSourceName, ".node")), null, out iBase)
				: ReadNodes(oFile, pHeader, out iBase);
			List<int> pTriangles = null, pSegments = new List<int>(), pMarkers = new List<int>();
			if (sExtension == ".poly")
			{
				string[] h = oFile.Next(1);
				bool bMarkers = h.Length > 1 && cTokens.Int(h[1]) != 0;
				for (int i = 0, n = cTokens.Int(h[0]); i < n; i++)
				{
					string[] t = oFile.Next(bMarkers ? 4 : 3);
					pSegments.Add(oFile.Vertex(t[1], iBase, p.Length));
					pSegments.Add(oFile.Vertex(t[2], iBase, p.Length));
					pMarkers.Add(bMarkers ? cTokens.Int(t[3]) : 0);
				}
			}
			if (sExtension == ".smesh")
			{
				pTriangles = new List<int>();
				for (int i = 0, n = cTokens.Int(oFile.Next(1)[0]); i < n; i++)
				{
					string[] t = oFile.Next(1);
					int k = cTokens.Int(t[0]);
					if (t.Length < k + 1)
						throw new FormatException();
					// Una faceta de más de tres vértices se reparte en abanico desde el primero.
					for (int j = 2; j < k; j++)
						foreach (string sVertex in new string[] { t[1], t[j], t[j + 1] })
							pTriangles.Add(oFile.Vertex(sVertex, iBase, p.Length));
				}
			}
			else if (File.Exists(Path.ChangeExtension(sSourceName, ".ele")))
			{
				cTokens oEle = new cTokens(Path.ChangeExtension(sSourceName, ".ele"));
				pTriangles = new List<int>();
				for (int i = 0, n = cTokens.Int(oEle.Next(1)[0]); i < n; i++)
				{
					string[] t = oEle.Next(4);
					for (int j = 1; j <= 3; j++)
						pTriangles.Add(oEle.Vertex(t[j], iBase, p.Length));
				}
			}
			if (pTriangles == null && pSegments.Count == 0)
				return new cMesh(p);
			cMesh oMesh = new cMesh(pTriangles != null ? eGeometryTypes.polygon : eGeometryTypes.line, p, pTriangles != null ? pTriangles.ToArray() : pSegments.ToArray());
			oMesh.Breaklines = ReadBreaklines(oFile, pMarkers, pSegments, pTriangles);
			if (pTriangles != null)
				oMesh.Boundary = GetBoundary(p, oMesh.Indexes);
			return oMesh;
		}

		/// <summary>
		/// Nodos tras la cabecera "número dimensión atributos marcas" (pHeader, o la primera línea si es null): la cota
		/// es la tercera coordenada en 3D o el primer atributo en 2D. iBase recibe el número del primero (0 o 1).
		/// </summary>
		private static tPoint3D[] ReadNodes(cTokens oFile, string[] pHeader, out int iBase)
		{
			if (pHeader == null)
				pHeader = oFile.Next(1);
			int n = cTokens.Int(pHeader[0]);
			bool bZ = (pHeader.Length > 1 && cTokens.Int(pHeader[1]) >= 3) || (pHeader.Length > 2 && cTokens.Int(pHeader[2]) > 0);
			tPoint3D[] p = new tPoint3D[n];
			iBase = 0;
			for (int i = 0; i < n; i++)
			{
				string[] t = oFile.Next(bZ ? 4 : 3);
				if (i == 0)
					iBase = cTokens.Int(t[0]);
				if (cTokens.Int(t[0]) != iBase + i)
					throw new FormatException();
				p[i] = new tPoint3D(cTokens.Double(t[1]), cTokens.Double(t[2]), bZ ? cTokens.Double(t[3]) : 0);
			}
			return p;
		}

		/// <summary>
		/// Los grupos de líneas de ruptura de las marcas de los tramos (uno por marca distinta de 0, con los datos de su
		/// comentario si lo hay) y el grupo de cada tramo, o de cada lado de triángulo que es un tramo; null sin grupos.
		/// </summary>
		private static cMesh._cBreaklines ReadBreaklines(cTokens oFile, List<int> pMarkers, List<int> pSegments, List<int> pTriangles)
		{
			SortedDictionary<int, cMesh._cBreakline> pGroups = new SortedDictionary<int, cMesh._cBreakline>();
			foreach (int iMarker in pMarkers)
				if (iMarker != 0)
					pGroups[iMarker] = new cMesh._cBreakline(iMarker, 1);
			foreach (string sComment in oFile.Comments)
			{
				string[] t = sComment.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				int iMarker, iFeature, iCount;
				if (t.Length == 4 && t[0] == m_sBreaklineTag && int.TryParse(t[1], out iMarker) && int.TryParse(t[2], out iFeature) && int.TryParse(t[3], out iCount))
					pGroups[iMarker] = new cMesh._cBreakline(iFeature, iCount);
			}
			if (pGroups.Count == 0)
				return null;
			cMesh._cBreaklines oBreaklines = new cMesh._cBreaklines(pGroups.Count, pTriangles != null ? pTriangles.Count : pMarkers.Count);
			Dictionary<int, int> pGroupOf = new Dictionary<int, int>();
			foreach (KeyValuePair<int, cMesh._cBreakline> o in pGroups)
			{
				pGroupOf[o.Key] = oBreaklines.Count;
				oBreaklines.Add(o.Value);
			}
			Dictionary<long, int> pCodeOf = new Dictionary<long, int>();
			for (int i = 0; i < pMarkers.Count; i++)
			{
				int iGroup = pMarkers[i] != 0 ? pGroupOf[pMarkers[i]] : -1;
				if (pTriangles == null)
					oBreaklines.Indexes[i] = iGroup;
				else if (iGroup >= 0)
					pCodeOf[EdgeKey(pSegments[2 * i], pSegments[2 * i + 1])] = iGroup;
			}
			for (int i = 0, iCode; pTriangles != null && i < pTriangles.Count; i++)
				if (pCodeOf.TryGetValue(EdgeKey(pTriangles[i], pTriangles[i % 3 == 2 ? i - 2 : i + 1]), out iCode))
					oBreaklines.Indexes[i] = iCode;
			return oBreaklines;
		}

		/// <summary>STL binario (80 bytes de cabecera, número de facetas y 50 bytes por faceta) o ASCII.</summary>
		private static cMesh ReadStl(string sSourceName)
		{
			byte[] pData = File.ReadAllBytes(sSourceName);
			List<tPoint3D> pCorners = new List<tPoint3D>();
			if (pData.Length >= 84 && 84 + 50L * BitConverter.ToUInt32(pData, 80) == pData.Length)
			{
				for (int iPos = 84 + 12; iPos < pData.Length; iPos += 50)
					for (int k = 0; k < 3; k++)
						pCorners.Add(new tPoint3D(BitConverter.ToSingle(pData, iPos + 12 * k), BitConverter.ToSingle(pData, iPos + 12 * k + 4), BitConverter.ToSingle(pData, iPos + 12 * k + 8)));
			}
			else
			{
				string[] t = Encoding.ASCII.GetString(pData).Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
				if (t.Length == 0 || !t[0].Equals("solid", StringComparison.OrdinalIgnoreCase))
					throw new FormatException();
				for (int i = 0; i < t.Length; i++)
					if (t[i].Equals("vertex", StringComparison.OrdinalIgnoreCase) && i + 3 < t.Length)
						pCorners.Add(new tPoint3D(cTokens.Double(t[i + 1]), cTokens.Double(t[i + 2]), cTokens.Double(t[i + 3])));
			}
			if (pCorners.Count == 0 || pCorners.Count % 3 != 0)
				throw new FormatException();
			Dictionary<tPoint3D, int> pIndexOf = new Dictionary<tPoint3D, int>();
			List<tPoint3D> pVertices = new List<tPoint3D>();
			int[] pIndexes = new int[pCorners.Count];
			for (int i = 0; i < pCorners.Count; i++)
			{
				if (!pIndexOf.TryGetValue(pCorners[i], out pIndexes[i]))
				{
					pIndexes[i] = pIndexOf[pCorners[i]] = pVertices.Count;
					pVertices.Add(pCorners[i]);
				}
			}
			cMesh oMesh = new cMesh(eGeometryTypes.polygon, pVertices.ToArray(), pIndexes);
			oMesh.Boundary = GetBoundary(oMesh.Vertices, pIndexes);
			return oMesh;
		}

		/// <summary>El contorno exterior de los triángulos como elemento polígono, como lo da cMesh.CreateMesh; o null.</summary>
		private static cElement GetBoundary(tPoint3D[] p, int[] pIndexes)
		{
			int[] pRing = GpcHelper.GetOuterRing(i => p[i].x, i => p[i].y, pIndexes);
			if (pRing == null)
				return null;
			cElement oBoundary = new cElement();
			oBoundary.id = 0;
			oBoundary.Type = eGeometryTypes.polygon;
			oBoundary.Geometry.NumPoints = pRing.Length;
			oBoundary.Geometry.pPoints = new tPoint3D[pRing.Length];
			for (int i = 0; i < pRing.Length; i++)
				oBoundary.Geometry.pPoints[i] = p[pRing[i]];
			return oBoundary;
		}

		private static long EdgeKey(int a, int b)
		{
			return a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a;
		}

		/// <summary>Líneas de un archivo de texto de Triangle o TetGen, partidas en palabras; lo que sigue a '#' es comentario.</summary>
		private class cTokens
		{
			private readonly List<string[]> m_pLines = new List<string[]>();
			private int m_iLine;
			public readonly List<string> Comments = new List<string>();

			public cTokens(string sPath)
			{
				foreach (string sLine in File.ReadAllLines(sPath))
				{
					int i = sLine.IndexOf('#');
					if (i >= 0)
						Comments.Add(sLine.Substring(i + 1));
					string[] t = (i >= 0 ? sLine.Substring(0, i) : sLine).Split(new char[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
					if (t.Length > 0)
						m_pLines.Add(t);
				}
			}

			/// <summary>La línea siguiente, que ha de tener al menos iMinWords palabras.</summary>
			public string[] Next(int iMinWords)
			{
				if (m_iLine >= m_pLines.Count || m_pLines[m_iLine].Length < iMinWords)
					throw new FormatException();
				return m_pLines[m_iLine++];
			}

			/// <summary>Un número de vértice del archivo como posición en el array de iCount vértices.</summary>
			public int Vertex(string s, int iBase, int iCount)
			{
				int i = Int(s) - iBase;
				if (i < 0 || i >= iCount)
					throw new FormatException();
				return i;
			}

			public static int Int(string s)
			{
				return int.Parse(s, NumberStyles.Integer, ClassHelper.EngCultureInfo);
			}

			public static double Double(string s)
			{
				return double.Parse(s, NumberStyles.Float, ClassHelper.EngCultureInfo);
			}
		}

		#endregion
	}
}
