using System;
using System.Collections;
using LORVETEC.Data;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Recordset de una tabla versionada "base/hija[/nieta...]" de una base de datos (GisDocument,
	/// puntos o DBMS), como la mantiene Versioning: cada versión es una tabla propia con los
	/// registros que cambia respecto de su padre, con el ObjectID del registro al que sustituyen y
	/// su estado en _STATE_ID (Appened: nuevo, Updated: modificado, Deleted: borrado). La vista une
	/// las tablas de la base a la versión: de cada ObjectID vale el registro de la tabla más cercana
	/// a la versión, y uno Deleted lo oculta. Las ediciones van siempre a la tabla de la versión.
	/// </summary>
	public class cGvrsFileIO : IGisRecordset
	{
		/// <summary>
		/// Las tablas de apoyo: [0] la de la versión, cada una seguida de su padre, y
		/// [NumSupportFiles-1] la base. Son recordsets cGmdbFileIO, cGpntFileIO o cDbmsFileIO.
		/// </summary>
		public IGisRecordset[] SupportFiles = null;
		public int NumSupportFiles = 0;

		private string m_sSourceName = string.Empty;
		private bool m_bReadOnly = false;
		/// <summary>
		/// Los nombres de las tablas de la ruta, de la base a la versión.
		/// </summary>
		private string[] m_pTableNames = null;
		/// <summary>
		/// Los registros de la vista, en su orden: de cada ObjectID, la tabla de apoyo y la posición
		/// en ella que lo dan (index -1 si se borró en esta sesión).
		/// </summary>
		private Versioning.cContainers m_oContainers = null;
		private Versioning.cContainer m_oCurrent = null;

		public override bool Open(string sSourceName, bool bReadOnly)
		{
			if (SupportFiles != null)
				throw new Exception("Ya existe una tabla versionada abierta. Ciérrela antes de abrir otra.");
			string[] pTableNames = ExtractTableName(sSourceName.Replace('\\', '/')).Split('/');
			if (pTableNames.Length < 2)
				throw new Exception(string.Format("La fuente '{0}' no nombra una tabla versionada (base/hija)", sSourceName));

			m_sSourceName = sSourceName;
			m_bReadOnly = bReadOnly;
			m_pTableNames = pTableNames;
			NumSupportFiles = pTableNames.Length;
			SupportFiles = new IGisRecordset[NumSupportFiles];
			try { OpenSupportFiles(); }
			catch { Close(); throw; }
			return true;
		}

		/// <summary>
		/// Crea la tabla de la versión (y su registro en GDB_FeatureVersions) con la definición de
		/// oSeedRecordset más el campo _STATE_ID, y la abre.
		/// </summary>
		public override bool Create(string sSourceName, IGisRecordset oSeedRecordset, Hashtable oUserParameters)
		{
			if (!Versioning.CreateVersionedRecordset(sSourceName, oSeedRecordset, oUserParameters))
				return false;
			return Open(sSourceName, false);
		}

		public override void Close()
		{
			if (SupportFiles != null)
			{
				foreach (IGisRecordset oSupport in SupportFiles)
					if (oSupport != null) oSupport.Close();
			}
			SupportFiles = null;
			NumSupportFiles = 0;
			m_pTableNames = null;
			m_oContainers = null;
			m_oCurrent = null;
			m_oFields = null;
			m_sSourceName = string.Empty;
			m_iRecordCount = 0;
			m_iRecordIndex = -1;
		}

		public override bool IsOpen()
		{
			return (SupportFiles != null && SupportFiles[0] != null && SupportFiles[0].IsOpen());
		}

		public override string GetSourceName()
		{
			return m_sSourceName;
		}

		/// <summary>
		/// La ruta entera de la versión, "base/hija".
		/// </summary>
		public override string GetTableName()
		{
			return (m_pTableNames != null ? GetTableName(0) : string.Empty);
		}

		/// <summary>
		/// La ruta de la tabla de apoyo i: la de la versión para 0, la de su padre para 1, y así hasta
		/// la base para NumSupportFiles-1.
		/// </summary>
		public string GetTableName(int i)
		{
			return string.Join("/", m_pTableNames, 0, m_pTableNames.Length - i);
		}

		/// <summary>
		/// La definición de la tabla de la versión sin el campo _STATE_ID, que la vista no muestra.
		/// </summary>
		public override cFieldsDef GetTableDef()
		{
			if (m_oFields == null && SupportFiles != null)
			{
				m_oFields = new cFieldsDef(SupportFiles[0].GetTableDef());
				m_oFields.Remove(Versioning.STATE_FDID);
			}
			return m_oFields;
		}

		public override string GetFieldShape()
		{
			return SupportFiles[0].GetFieldShape();
		}

		/// <summary>
		/// Las versiones comparten el sistema de referencia de su base.
		/// </summary>
		public override int GetSRS(string sSourceName)
		{
			string sBaseName = ReplaceTableName(sSourceName, Versioning.BaseTableName(ExtractTableName(sSourceName.Replace('\\', '/'))));
			return RcstOfSource(sBaseName).GetSRS(sBaseName);
		}

		public override int GetRecordCount()
		{
			return (m_oContainers != null ? m_oContainers.Count : 0);
		}

		public override object GetFieldValue(int index)
		{
			if (m_oCurrent == null)
				return null;
			int iField = m_oCurrent.OwnerFile.GetTableDef().IndexOf(m_oFields[index].Name);
			return (iField == -1 ? null : m_oCurrent.OwnerFile.GetFieldValue(iField));
		}

		public override void MoveTo(int index)
		{
			Versioning.cContainer oContainer = Locate(index);
			if (oContainer != null)
				oContainer.OwnerFile.MoveTo(oContainer.index);
		}

		public override eShapeFileType GetShapeType()
		{
			return (SupportFiles != null ? SupportFiles[NumSupportFiles - 1].GetShapeType() : eShapeFileType.NullShape);
		}

		/// <summary>
		/// El ObjectID de cada registro de la vista, o -1 si se borró.
		/// </summary>
		public override bool LoadFposArray(ref int[] ppFposArray, bool bAssignMemory)
		{
			int iCount = GetRecordCount();
			if (iCount <= 0)
				return false;
			if (bAssignMemory)
				ppFposArray = new int[iCount];
			if (ppFposArray == null || ppFposArray.Length < iCount)
				return false;
			for (int i = 0; i < iCount; ++i)
				ppFposArray[i] = (m_oContainers[i].index < 0 ? -1 : m_oContainers[i].ObjectID);
			return true;
		}

		public override bool GetElementDef(int index, cElement oElement)
		{
			Versioning.cContainer oContainer = Locate(index);
			if (oContainer == null || !oContainer.OwnerFile.GetElementDef(oContainer.index, oElement))
				return false;
			// The support file numbers the element by its own position; the view's index is what
			// the caller addresses it by.
			oElement.id = index;
			return true;
		}

		public override bool GetElement(int index, cElement oElement, bool bReadingProperties)
		{
			Versioning.cContainer oContainer = Locate(index);
			if (oContainer == null || !oContainer.OwnerFile.GetElement(oContainer.index, oElement, false))
				return false;
			return (!bReadingProperties || GetElementProps(index, oElement));
		}

		public override cExtent GetExtent()
		{
			if (SupportFiles == null)
				return new cExtent(true);
			cExtent oExtent = new cExtent(SupportFiles[NumSupportFiles - 1].GetExtent());
			for (int i = 0; i < NumSupportFiles - 1; ++i)
			{
				cExtent oSupportExtent = SupportFiles[i].GetExtent();
				if (!oSupportExtent.IsDummy())
					oExtent.Add(oSupportExtent);
			}
			return oExtent;
		}

		/// <summary>
		/// Añade el elemento a la tabla de la versión como Appened, con un ObjectID que no usa
		/// ninguna tabla de la ruta; lo devuelve, o -1.
		/// </summary>
		public override int AppendElement(cElement oElement, cProperty[] oUseProperties)
		{
			if (SupportFiles == null)
				return -1;
			cGmdbFileIO oVersion = Support(0);
			int iObjectID = m_oContainers.MaxObjectID + 1;
			int iResult = oVersion.MyAppendElement(oElement, ToSupportProps(oVersion, oUseProperties ?? oElement.pProperties, iObjectID, Versioning.eVersionStates.Appened), iObjectID);
			Locate(-1);
			if (iResult == -1)
				return -1;
			m_oContainers.Add(oVersion.ElmsIpos.IndexOfKey(iResult), iResult, oVersion);
			m_iRecordCount = m_oContainers.Count;
			cProperty oObjectID = cProperty.GetProperty(oVersion.OBJECT_FDID, oElement.pProperties);
			if (oObjectID != null)
				oObjectID.Value = iResult;
			return iResult;
		}

		/// <summary>
		/// Escribe el registro en la tabla de la versión: encima del suyo si ya está en ella (uno
		/// Appened sigue siéndolo), y si viene de un padre, como copia Updated con su ObjectID.
		/// </summary>
		public override int UpdateElement(int index, cElement oElement, cProperty[] oUseProperties)
		{
			Versioning.cContainer oContainer = GetContainer(index);
			if (oContainer == null)
				return -1;
			cGmdbFileIO oVersion = Support(0);
			cProperty[] pProperties = oUseProperties ?? oElement.pProperties;
			int iResult;
			if (oContainer.OwnerFile == oVersion)
			{
				Versioning.eVersionStates eState = (StateOf(oVersion, oContainer.index) == Versioning.eVersionStates.Appened ? Versioning.eVersionStates.Appened : Versioning.eVersionStates.Updated);
				iResult = oVersion.UpdateElement(oContainer.index, oElement, ToSupportProps(oVersion, pProperties, oContainer.ObjectID, eState));
			}
			else
			{
				iResult = oVersion.MyAppendElement(oElement, ToSupportProps(oVersion, pProperties, oContainer.ObjectID, Versioning.eVersionStates.Updated), oContainer.ObjectID);
				if (iResult != -1)
				{
					oContainer.OwnerFile = oVersion;
					oContainer.index = oVersion.ElmsIpos.IndexOfKey(iResult);
				}
			}
			Locate(-1);
			return iResult;
		}

		/// <summary>
		/// Marca el registro Deleted en la tabla de la versión (copiándolo de su padre si no está en
		/// ella), de modo que oculte el de los padres; la vista lo da por borrado.
		/// </summary>
		public override bool DeleteElement(int index)
		{
			Versioning.cContainer oContainer = GetContainer(index);
			if (oContainer == null)
				return false;
			cGmdbFileIO oVersion = Support(0);
			cElement oElement = oContainer.OwnerFile.ReadElement(oContainer.index);
			bool bResult = false;
			if (oElement != null)
			{
				cProperty[] pProperties = ToSupportProps(oVersion, oElement.pProperties, oContainer.ObjectID, Versioning.eVersionStates.Deleted);
				if (oContainer.OwnerFile == oVersion)
					bResult = (oVersion.UpdateElement(oContainer.index, oElement, pProperties) != -1);
				else
					bResult = (oVersion.MyAppendElement(oElement, pProperties, oContainer.ObjectID) != -1);
			}
			if (bResult)
				oContainer.index = -1;
			Locate(-1);
			return bResult;
		}

		public override bool CanVersioning()
		{
			return true;
		}

		/// <summary>
		/// Pasa los cambios de la versión a su tabla padre (SupportFiles[1]) con sus mismos ObjectID:
		/// un registro Deleted borra el del padre, y uno Appened o Updated lo escribe encima o lo
		/// añade. Si el padre es a su vez una versión, los registros pasan con su estado (y no se
		/// borran, se marcan). Con bDeleteFeatureDef se borra después la tabla de la versión y su
		/// registro en GDB_FeatureVersions; si no, la vista se vuelve a leer.
		/// </summary>
		public bool CombineVersioningWithParent(bool bDeleteFeatureDef)
		{
			if (SupportFiles == null || NumSupportFiles < 2)
				return false;
			cGmdbFileIO oVersion = Support(0), oParent = Support(1);
			bool bVersionedParent = (oParent.GetTableDef().IndexOf(Versioning.STATE_FDID) != -1);
			bool bResult = true;

			// Without the state marks every row of both tables reads back; the state then comes
			// from each row's _STATE_ID.
			oVersion.ResetVersionState();
			oParent.ResetVersionState();
			cSortedList oVersionIpos = oVersion.ElmsIpos, oParentIpos = oParent.ElmsIpos;
			for (int i = 0, n = oVersionIpos.Count; i < n; ++i)
			{
				int iObjectID = ClassHelper.ToInt32(oVersionIpos.GetByIndex(i));
				cElement oElement = oVersion.ReadElement(i);
				if (oElement == null)
					continue;
				Versioning.eVersionStates eState = Versioning.GetVersionedState(oElement);
				int iParent = (oParentIpos.ContainsKey(iObjectID) ? oParentIpos.IndexOfKey(iObjectID) : -1);
				if (iParent != -1 && ClassHelper.ToInt32(oParentIpos.GetByIndex(iParent)) < 0)
					iParent = -1;
				if (!bVersionedParent && eState == Versioning.eVersionStates.Deleted)
				{
					if (iParent != -1)
						bResult &= oParent.DeleteElement(iParent);
					continue;
				}
				// A row new in the parent version stays new there.
				if (bVersionedParent && iParent != -1 && eState == Versioning.eVersionStates.Updated && StateOf(oParent, iParent) == Versioning.eVersionStates.Appened)
					eState = Versioning.eVersionStates.Appened;
				cProperty[] pProperties = ToSupportProps(oParent, oElement.pProperties, iObjectID, eState);
				bResult &= ((iParent != -1 ? oParent.UpdateElement(iParent, oElement, pProperties) : oParent.MyAppendElement(oElement, pProperties, iObjectID)) != -1);
			}

			if (bResult && bDeleteFeatureDef)
				bResult = oVersion.DeleteFeatureDef();
			else
				OpenSupportFiles();
			return bResult;
		}

		#region Rutinas utilitarias

		private cGmdbFileIO Support(int i)
		{
			return (cGmdbFileIO)SupportFiles[i];
		}

		/// <summary>
		/// (Re)abre las tablas de apoyo de la ruta y lee qué registro da cada ObjectID de la vista.
		/// </summary>
		private void OpenSupportFiles()
		{
			for (int i = 0; i < NumSupportFiles; ++i)
			{
				string sSupportName = ReplaceTableName(m_sSourceName, m_pTableNames[NumSupportFiles - 1 - i]);
				if (SupportFiles[i] != null)
					SupportFiles[i].Close();
				cGmdbFileIO oSupport = (cGmdbFileIO)RcstOfSource(sSupportName);
				// The base has no states; every version marks deleted rows with a negative position.
				oSupport.UseVersionState = (i < NumSupportFiles - 1);
				SupportFiles[i] = oSupport;
				oSupport.Open(sSupportName, m_bReadOnly);
			}

			// From the base up, each table's row replaces the ObjectID's row below it, and a Deleted
			// one hides it. The view keeps the order in which the ObjectIDs first appear.
			Hashtable oWinners = new Hashtable();
			ArrayList oOrder = new ArrayList();
			int iMaxObjectID = 0;
			for (int f = NumSupportFiles - 1; f >= 0; --f)
			{
				cGmdbFileIO oSupport = Support(f);
				cSortedList oIpos = oSupport.ElmsIpos;
				for (int i = 0, n = (oIpos != null ? oIpos.Count : 0); i < n; ++i)
				{
					int iFpos = ClassHelper.ToInt32(oIpos.GetByIndex(i)), iObjectID = Math.Abs(iFpos);
					if (!oWinners.ContainsKey(iObjectID))
						oOrder.Add(iObjectID);
					oWinners[iObjectID] = (iFpos < 0 ? null : new Versioning.cContainer(i, iObjectID, oSupport));
					iMaxObjectID = Math.Max(iMaxObjectID, iObjectID);
				}
			}
			m_oContainers = new Versioning.cContainers(oOrder.Count);
			foreach (int iObjectID in oOrder)
			{
				if (oWinners[iObjectID] != null)
					m_oContainers.Add(oWinners[iObjectID]);
			}
			// Deleted ObjectIDs stay taken, so a new row never reuses one that a table still holds.
			m_oContainers.MaxObjectID = iMaxObjectID;
			m_iRecordCount = m_oContainers.Count;
			m_oFields = null;
			GetTableDef();
			Locate(-1);
		}

		/// <summary>
		/// El registro de la vista en esa posición, o null si no hay o se borró.
		/// </summary>
		private Versioning.cContainer GetContainer(int index)
		{
			if (m_oContainers == null || index < 0 || index >= m_oContainers.Count || m_oContainers[index].index < 0)
				return null;
			return m_oContainers[index];
		}

		/// <summary>
		/// Hace actual el registro de la vista en esa posición (o ninguno) y lo devuelve.
		/// </summary>
		private Versioning.cContainer Locate(int index)
		{
			m_iRecordIndex = index;
			return (m_oCurrent = GetContainer(index));
		}

		private static Versioning.eVersionStates StateOf(cGmdbFileIO oSupport, int index)
		{
			oSupport.MoveTo(index);
			return (Versioning.eVersionStates)ClassHelper.ToInt32(oSupport.GetFieldValue(oSupport.GetTableDef().IndexOf(Versioning.STATE_FDID)));
		}

		/// <summary>
		/// Las propiedades que se escriben en una tabla de apoyo: su ObjectID la primera, y de las
		/// demás las que la tabla tiene, con _STATE_ID a eState si es una versión.
		/// </summary>
		private static cProperty[] ToSupportProps(cGmdbFileIO oSupport, cProperty[] pProperties, int iObjectID, Versioning.eVersionStates eState)
		{
			cFieldsDef oTableDef = oSupport.GetTableDef();
			ArrayList oProperties = new ArrayList(oTableDef.Count + 1);
			oProperties.Add(new cProperty(oSupport.OBJECT_FDID, ePropertyTypes.Integer, iObjectID));
			foreach (cFieldDef oField in oTableDef)
			{
				cProperty oProperty;
				if (string.Compare(oField.Name, oSupport.OBJECT_FDID, true) == 0)
					continue;
				if (string.Compare(oField.Name, Versioning.STATE_FDID, true) == 0)
					oProperties.Add(new cProperty(oField.Name, ePropertyTypes.Integer, (int)eState));
				else if ((oProperty = cProperty.GetProperty(oField.Name, pProperties)) != null)
					oProperties.Add(new cProperty(oProperty));
			}
			return (cProperty[])oProperties.ToArray(typeof(cProperty));
		}

		#endregion
	}
}
