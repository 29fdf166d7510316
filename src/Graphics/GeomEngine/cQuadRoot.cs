using System;
using System.Collections;
using System.IO;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Raíz del índice espacial quadtree de un origen (el fichero .tl3x). Los elementos se guardan por su
	/// identificador (su posición en el cursor). La celda de la raíz es fija y de ella salen los cuadrantes;
	/// un elemento que cae fuera de ella se guarda en la raíz, cuya extensión crece para contenerlo.
	/// </summary>
	public class cQuadRoot : cQuad, IDisposable, IGorgObject
	{
		/// <summary>Firma del árbol en el .tl3x, justo tras la cabecera que escribe cGisFile ("QTRE").</summary>
		private const int ms_iSignature = 0x45525451;

		private cFeatureCursor m_oCursor;
		private cExtent m_oCell;
		/// <summary>El índice ya no refleja los datos y hay que rehacerlo (no se guarda).</summary>
		public bool Invalid;
		/// <summary>El índice cambió desde que se construyó, cargó o guardó.</summary>
		public bool Modified;
		/// <summary>Niveles de cuadrantes por debajo de la raíz, como mucho.</summary>
		public int MaxIndent;

		private cQuadRoot()
		{
		}

		/// <summary>
		/// Árbol vacío sobre oExtent con iMaxIndent niveles. Con bSquareCells la celda raíz es el cuadrado del
		/// lado mayor de oExtent con su mismo centro, así los cuadrantes son cuadrados; si no, la extensión
		/// con los ejes de tamaño nulo ensanchados a 1. Una extensión vacía da la celda 1 x 1 del origen.
		/// </summary>
		public cQuadRoot(cFeatureCursor oCursor, cExtent oExtent, int iMaxIndent, bool bSquareCells)
		{
			m_oCursor = oCursor;
			MaxIndent = iMaxIndent;
			m_oCell = (oExtent == null || oExtent.IsDummy()) ? new cExtent() : oExtent.Clone();
			double d = 0.5 * Math.Max(m_oCell.xHigh - m_oCell.xLow, m_oCell.yHigh - m_oCell.yLow);
			if (bSquareCells && d > 0)
			{
				double x = 0.5 * (m_oCell.xLow + m_oCell.xHigh), y = 0.5 * (m_oCell.yLow + m_oCell.yHigh);
				m_oCell.xLow = x - d; m_oCell.xHigh = x + d;
				m_oCell.yLow = y - d; m_oCell.yHigh = y + d;
			}
			m_oCell.VerifyNoNull(1.0, true);
			m_oExtent = m_oCell.Clone();
		}

		/// <summary>
		/// Lee en el acto el árbol que escribió Serialize, desde la posición actual de oStream (tras la cabecera
		/// del .tl3x), con el máximo de niveles de esa cabecera.
		/// </summary>
		public cQuadRoot(cFeatureCursor oCursor, FileStream oStream, BinaryReader oReader, int iMaxIndent)
		{
			m_oCursor = oCursor;
			MaxIndent = iMaxIndent;
			if (oReader.ReadInt32() != ms_iSignature)
				throw new InvalidDataException(string.Format("El índice espacial '{0}' no es válido", oStream.Name));
			m_oCell = ReadExtent(oReader);
			Read(oReader, iMaxIndent);
		}

		/// <summary>
		/// Escribe la firma, la celda raíz y las celdas en preorden (ver cQuad.Write). fn, si no es null, pasa
		/// cada extensión (una copia) a las coordenadas del origen antes de escribirla.
		/// </summary>
		public void Serialize(BinaryWriter w, tPoint3D.ApplyTransformEventHandler fn)
		{
			w.Write(ms_iSignature);
			WriteExtent(w, m_oCell, fn);
			Write(w, fn);
		}

		#region Edición

		/// <summary>Guarda el elemento index de extensión e; con bMarkModified el árbol queda Modified.</summary>
		public void AppendElement(cExtent e, int index, bool bMarkModified)
		{
			if (Contains(m_oCell, e))
				Insert(e, index, m_oCell, 0, MaxIndent);
			else
			{
				RefsElements.Add(index);
				if (!e.IsDummy())
					m_oExtent.Add(e);
			}
			Modified |= bMarkModified;
		}

		/// <summary>Vuelve a guardar el elemento index con su nueva extensión e.</summary>
		public void UpdateElement(cExtent e, int index)
		{
			Remove(null, index);
			AppendElement(e, index, true);
		}

		/// <summary>Quita el elemento index; e (su extensión) acorta la búsqueda, y si no lo encuentra mira todo.</summary>
		public void DeleteElement(cExtent e, int index)
		{
			if (Remove(e, index) || Remove(null, index))
				Modified = true;
		}

		/// <summary>
		/// Tras borrar del origen los registros p[0..n-1]: quita esos identificadores y resta a cada uno de los
		/// demás el número de borrados menores que él.
		/// </summary>
		public void RedefineIndexes(int[] p, int n)
		{
			int[] pDeleted = new int[n];
			Array.Copy(p, pDeleted, n);
			Array.Sort(pDeleted);
			Renumber(pDeleted);
			Modified = true;
		}

		/// <summary>Quita las celdas sin elementos ni descendientes (la raíz queda).</summary>
		public void PurgeEmptyQuads()
		{
			Purge();
		}

		#endregion

		/// <summary>
		/// Recorre las celdas en preorden llamando a f. Con bStopThisFalse no baja a los hijos de una celda
		/// para la que f da falso; con bStopChildFalse deja los hermanos que quedan cuando un hijo da falso.
		/// Verdadero si alguna llamada lo fue.
		/// </summary>
		public bool Operation(cQuad.ApplyDelegateQuad f, bool bStopThisFalse, bool bStopChildFalse, params object[] p)
		{
			return Apply(f, bStopThisFalse, bStopChildFalse, p);
		}

		/// <summary>
		/// Estadística del reparto, en enteros de 32 bits little-endian: MaxIndent, el número de elementos del
		/// cursor, el número de niveles L y, por cada nivel desde la raíz, sus celdas y sus referencias.
		/// </summary>
		public void BuildMappingStatistics(out byte[] oData)
		{
			ArrayList pCounts = new ArrayList();
			Count(pCounts, 0);
			using (MemoryStream oStream = new MemoryStream())
			using (BinaryWriter w = new BinaryWriter(oStream))
			{
				w.Write(MaxIndent);
				w.Write(m_oCursor != null ? m_oCursor.NumElements : 0);
				w.Write(pCounts.Count / 2);
				foreach (int i in pCounts)
					w.Write(i);
				w.Flush();
				oData = oStream.ToArray();
			}
		}

		public cQuadRoot Clone()
		{
			cQuadRoot oClone = new cQuadRoot();
			CopyTo(oClone);
			oClone.m_oCursor = m_oCursor;
			oClone.m_oCell = m_oCell.Clone();
			oClone.Invalid = Invalid;
			oClone.Modified = Modified;
			oClone.MaxIndent = MaxIndent;
			return oClone;
		}

		/// <summary>Desplaza todas las celdas restando el origen del mundo, como los demás objetos del modelo.</summary>
		public void ApplyGorgTransform(int eInputSRS, int eOutputSRS, tPoint3D oOrgWorld)
		{
			Transform(e => e.ApplyGorgTransform(eInputSRS, eOutputSRS, oOrgWorld));
			m_oCell.ApplyGorgTransform(eInputSRS, eOutputSRS, oOrgWorld);
		}

		/// <summary>Inversa de ApplyGorgTransform: suma el origen (cGisFile.Translate la usa para desplazar).</summary>
		public void ResetGorgTransform(int eInputSRS, int eOutputSRS, tPoint3D oOrgWorld)
		{
			Transform(e => e.ResetGorgTransform(eInputSRS, eOutputSRS, oOrgWorld));
			m_oCell.ResetGorgTransform(eInputSRS, eOutputSRS, oOrgWorld);
		}

		public void Dispose()
		{
			RefsElements.Clear();
			m_pChildren = null;
			m_oCursor = null;
		}
	}
}
