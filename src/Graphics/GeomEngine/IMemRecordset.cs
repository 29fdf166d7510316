using System;
using System.Collections;
using System.IO;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Recordset en memoria sobre una lista de elementos (clase concreta, a pesar de la "I"). Se comporta
	/// como un fichero: AppendElement y UpdateElement guardan copias de los elementos, GetElement copia el
	/// registro en el elemento que se le pasa, y un elemento borrado conserva su posición con el estado
	/// Deleted (los índices del cursor que lo usa no se mueven, y quien escribe los datos lo salta).
	/// </summary>
	public class IMemRecordset : IGisRecordset, IDisposable
	{
		/// <summary>Estados de edición pendiente que no pasan a los registros guardados.</summary>
		private const eGeometryStates ms_eEditStates = eGeometryStates.GEOMSTATE_MODIFIED | eGeometryStates.GEOMSTATE_UPDATED |
			eGeometryStates.GEOMSTATE_CREATED | eGeometryStates.GEOMSTATE_FLUSHABLE | eGeometryStates.GEOMSTATE_TREECHANGED | eGeometryStates.GEOMSTATE_TRAFOS;

		/// <summary>Los registros; una posición null es un registro quitado (así lo hace el lector KML).</summary>
		protected cElements m_oMemElements;
		protected cExtent m_oExtent = new cExtent(true, true);
		protected bool m_bReadOnly;
		private string m_sSourceName = string.Empty;
		/// <summary>Caché de GetShapeType (ver FoldShapeType); null tras un cambio que la deja sin valor.</summary>
		private int? m_iShapeType;
		/// <summary>El cGisFile cuyos elementos son estos, o null (ver cGisFile.MakeRecordset).</summary>
		public cGisFile OwnerFile;

		/// <summary>Cerrado, para las clases derivadas.</summary>
		public IMemRecordset()
		{
		}

		/// <summary>Abierto sobre los elementos de oElements (en una lista propia); oTableDef puede ser null.</summary>
		public IMemRecordset(cElements oElements, bool bReadOnly, cFieldsDef oTableDef)
		{
			m_oFields = oTableDef;
			Open(oElements != null ? new cElements(oElements) : null, bReadOnly);
		}

		public void Dispose()
		{
			Close();
		}

		public cElement this[int index]
		{
			get { return m_oMemElements[index]; }
			set { m_oMemElements[index] = value; m_iShapeType = null; }
		}

		/// <summary>El elemento guardado en index (null si el registro se quitó).</summary>
		public cElement GetElement(int index)
		{
			return m_oMemElements[index];
		}

		#region Apertura

		/// <summary>Adopta oElements (la misma lista) como registros.</summary>
		public virtual bool Open(cElements oElements, bool bReadOnly)
		{
			if (oElements == null)
				return false;
			m_oMemElements = oElements;
			m_iShapeType = null;
			m_bReadOnly = bReadOnly;
			m_iRecordIndex = 0;
			GetRecordCount();
			return true;
		}

		/// <summary>Carga en memoria todos los elementos del origen sSourceName, con su tabla.</summary>
		public override bool Open(string sSourceName, bool bReadOnly)
		{
			cGisFile oFile = new cGisFile();
			try
			{
				if (!oFile.Open(sSourceName, true, false))
					return false;
				m_oFields = oFile.GetTableDef();
				m_sSourceName = sSourceName;
				return Open(oFile.ToElements(), bReadOnly);
			}
			finally { oFile.Dispose(); }
		}

		/// <summary>Recordset vacío y editable con la tabla de oSeedRecordset (si lo hay).</summary>
		public override bool Create(string sSourceName, IGisRecordset oSeedRecordset, Hashtable oUserParameters)
		{
			m_sSourceName = sSourceName;
			m_oFields = (oSeedRecordset != null) ? new cFieldsDef(oSeedRecordset.GetTableDef()) : null;
			return Open(new cElements(), false);
		}

		/// <summary>Suelta la lista (sin vaciarla: puede ser de quien la dio).</summary>
		public override void Close()
		{
			m_oMemElements = null;
			m_iShapeType = null;
			m_iRecordCount = 0;
			m_iRecordIndex = -1;
			m_sSourceName = string.Empty;
			m_oExtent.Dummy3D();
		}

		public override bool IsOpen()
		{
			return m_oMemElements != null;
		}

		public override string GetSourceName()
		{
			return m_sSourceName;
		}

		public override string GetTableName()
		{
			return Path.GetFileNameWithoutExtension(m_sSourceName);
		}

		/// <summary>La tabla dada; si no la hay, la de las propiedades del primer elemento que las tenga.</summary>
		public override cFieldsDef GetTableDef()
		{
			if (m_oFields == null && m_oMemElements != null)
				foreach (cElement oElement in m_oMemElements)
					if (oElement != null && oElement.pProperties != null)
						return m_oFields = new cFieldsDef(oElement.pProperties);
			return m_oFields ?? new cFieldsDef();
		}

		#endregion

		#region Lectura

		/// <summary>Las posiciones de la lista, también las de los registros borrados.</summary>
		public override int GetRecordCount()
		{
			return m_iRecordCount = (m_oMemElements != null ? m_oMemElements.Count : 0);
		}

		/// <summary>El valor del campo index de la tabla en el registro actual (por el nombre del campo).</summary>
		public override object GetFieldValue(int index)
		{
			cElement oElement = Stored(m_iRecordIndex);
			cFieldsDef oFields = GetTableDef();
			if (oElement == null || index < 0 || index >= oFields.Count)
				return null;
			cProperty oProperty = oElement.GetProperty(oFields[index].Name);
			return (oProperty != null) ? oProperty.Value : null;
		}

		public override void MoveTo(int index)
		{
			GetRecordCount();
			m_iRecordIndex = index;
		}

		/// <summary>
		/// El tipo común de los elementos no borrados (en Z si alguno tiene cotas); MultiPatch, el tipo
		/// genérico, si los hay de varios tipos o no hay ninguno.
		/// </summary>
		public override eShapeFileType GetShapeType()
		{
			if (m_iShapeType == null)
			{
				int iType = -1;
				for (int i = 0, n = GetRecordCount(); i < n; i++)
					iType = FoldShapeType(iType, Stored(i));
				m_iShapeType = iType;
			}
			return (m_iShapeType <= 0) ? eShapeFileType.MultiPatch : (eShapeFileType)m_iShapeType;
		}

		/// <summary>Suma oElement al tipo común iType (-1: aún ninguno; 0: varios tipos).</summary>
		private static int FoldShapeType(int iType, cElement oElement)
		{
			if (oElement == null || oElement.HasFlagState(eGeometryStates.Deleted) || iType == 0)
				return iType;
			int t = (int)GetShapeFileType(oElement);
			if (t == 0 || (iType > 0 && iType % 10 != t % 10))
				return 0;
			return t % 10 + ((t > 10 || iType > 10) ? 10 : 0);
		}

		/// <summary>La posición de cada registro, -1 para los borrados.</summary>
		public override bool LoadFposArray(ref int[] ppFposArray, bool bAssignMemory)
		{
			if (!IsOpen())
				return false;
			int n = GetRecordCount();
			if (bAssignMemory)
				ppFposArray = new int[n];
			for (int i = 0; i < n; i++)
			{
				cElement oElement = Stored(i);
				ppFposArray[i] = (oElement != null && !oElement.HasFlagState(eGeometryStates.Deleted)) ? i : -1;
			}
			return true;
		}

		/// <summary>Tipo, estado, número de puntos y partes, entidad y extensión del registro, sin la geometría.</summary>
		public override bool GetElementDef(int index, cElement oElement)
		{
			cElement oStored = Stored(index);
			if (oStored == null)
				return false;
			m_iRecordIndex = index;
			if (oStored == oElement)
			{
				// cGisFile.LoadExtent pone una extensión a cero antes de leer: se recalcula.
				if (oElement.pExtent != null)
					oElement.GetExtent(true);
				return true;
			}
			oElement.Type = oStored.Type;
			oElement.State = (oElement.State & ms_eEditStates) | (oStored.State & ~ms_eEditStates);
			oElement.Geometry.NumPoints = oStored.Geometry.NumPoints;
			oElement.Geometry.NumParts = oStored.Geometry.NumParts;
			oElement.idFeature = oStored.idFeature;
			oElement.Name = oStored.Name;
			if (oElement.pExtent != null)
				oElement.pExtent.Copy(oStored.GetExtent());
			else
				oElement.pExtent = oStored.GetExtent().Clone();
			return true;
		}

		/// <summary>Copia en oElement la geometría del registro y, con bReadingProperties, sus propiedades.</summary>
		public override bool GetElement(int index, cElement oElement, bool bReadingProperties)
		{
			if (!GetElementDef(index, oElement))
				return false;
			cElement oStored = Stored(index);
			if (oStored != oElement)
			{
				oElement.Geometry = new cParts(oStored.Geometry, eAssignDataModes.assignCOPY);
				oElement.pCentroid = tPoint3D.Clone(oStored.pCentroid);
				if (bReadingProperties)
					oElement.pProperties = CopyProperties(oStored.pProperties);
			}
			if (bReadingProperties && oElement.pProperties == null)
				return GetElementProps(index, oElement);
			return true;
		}

		/// <summary>La unión de las extensiones de los registros no borrados.</summary>
		public override cExtent GetExtent()
		{
			m_oExtent.Dummy3D();
			for (int i = 0, n = GetRecordCount(); i < n; i++)
			{
				cElement oElement = Stored(i);
				if (oElement != null && !oElement.HasFlagState(eGeometryStates.Deleted))
					m_oExtent.Add(oElement.GetExtent());
			}
			return m_oExtent;
		}

		#endregion

		#region Edición

		/// <summary>Guarda al final una copia del elemento (con oUseProperties si se dan); -1 si es de sólo lectura.</summary>
		public override int AppendElement(cElement oElement, cProperty[] oUseProperties)
		{
			if (!IsOpen() || m_bReadOnly)
				return -1;
			cElement oRecord = ToRecord(oElement, oUseProperties);
			int index = m_oMemElements.Add(oRecord);
			if (m_iShapeType != null)
				m_iShapeType = FoldShapeType(m_iShapeType.Value, oRecord);
			GetRecordCount();
			return index;
		}

		/// <summary>Sustituye el registro index por una copia del elemento; -1 si no se puede.</summary>
		public override int UpdateElement(int index, cElement oElement, cProperty[] oUseProperties)
		{
			if (!IsOpen() || m_bReadOnly || index < 0 || index >= GetRecordCount())
				return -1;
			this[index] = ToRecord(oElement, oUseProperties);
			return index;
		}

		/// <summary>Marca el registro como borrado (conserva su posición); falso si no se puede.</summary>
		public override bool DeleteElement(int index)
		{
			cElement oStored = Stored(index);
			if (m_bReadOnly || oStored == null)
				return false;
			oStored.State |= eGeometryStates.Deleted;
			m_iShapeType = null;
			return true;
		}

		#endregion

		private cElement Stored(int index)
		{
			return (m_oMemElements != null && index >= 0 && index < m_oMemElements.Count) ? m_oMemElements[index] : null;
		}

		private static cElement ToRecord(cElement oElement, cProperty[] oUseProperties)
		{
			cElement oRecord = oElement.Clone(eAssignDataModes.assignCOPY, eAssignDataModes.assignCOPY);
			if (oUseProperties != null)
				oRecord.pProperties = CopyProperties(oUseProperties);
			oRecord.State &= ~ms_eEditStates;
			oRecord.GetExtent(true);
			return oRecord;
		}

		private static cProperty[] CopyProperties(cProperty[] pProperties)
		{
			if (pProperties == null)
				return null;
			cProperty[] pCopy = new cProperty[pProperties.Length];
			for (int i = 0; i < pCopy.Length; i++)
				pCopy[i] = (pProperties[i] != null) ? new cProperty(pProperties[i]) : null;
			return pCopy;
		}
	}
}
