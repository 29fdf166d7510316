using System;
using System.Data;
using System.Collections;

using LORVETEC.Data;

namespace LORVETEC.Graphics.GeomEngine
{
	internal class cGmdbFileIO : IGisRecordset, IDisposable
	{
		protected string m_sDbConnection = String.Empty;
		protected string m_sDbmsDatabase = String.Empty;
		protected string m_sDbmsFeature = String.Empty;

		protected IDbConnection m_oDbConnection;
		protected IDbCommand m_oDbCommand;
		protected IDataReader m_oFreader;

		protected cExtent m_oExtent;
		protected string m_sFdShapeName = "shape";
		protected string m_sFdObjIDName = "ObjectID";
		protected eShapeFileType m_eShapeType;

		protected cSortedList m_mElmsIpos;

		internal bool UseVersionState;

		/// <summary>
		/// Constructor method.
		/// </summary>
		public cGmdbFileIO()
		{
			// Inicializa las variables
			m_oExtent = new cExtent(true);
		}
		~cGmdbFileIO()
		{
			this.Dispose();
		}
		public void Dispose()
		{
			if (this.IsOpen())
				this.Close();
		}
		internal string OBJECT_FDID
		{
			get { return m_sFdObjIDName; }
		}

		internal cSortedList ElmsIpos
		{
			get { return m_mElmsIpos; }
		}

		public override bool Open(string sSourceName, bool bReadOnly)
		{
			// Comprueba
			if (m_oDbConnection != null)
				throw new Exception("Ya existe una conexión DBMS abierta. Ciérrela antes de abrir otra.");

			// Open the Database Conncection
			try {
				this.GetDatabaseName(sSourceName, ref m_sDbConnection, ref m_sDbmsDatabase, ref m_sDbmsFeature);
				if (m_sDbConnection.Length > 0 && m_sDbmsDatabase.Length>0 && m_sDbmsFeature.Length>0)
					m_oDbConnection = AdoHelper.OpenConnection(m_sDbConnection);
				else
					throw new Exception(string.Format("Fuente de datos DBMS con formato no reconocido. AdoConnection='{0}'", sSourceName));
				this.GetRecordCount();
			}
			catch(Exception e) {
				if (m_oFreader!=null) {
					m_oFreader.Close();
					m_oFreader = null;
				}

				if (m_oDbCommand != null) {
					m_oDbCommand.Dispose();
					m_oDbCommand = null;
				}

				if (m_oDbConnection != null) {
					m_oDbConnection.Close();
					m_oDbConnection = null;
				}
				
				throw new Exception(string.Format("No ha sido posible abrir la conexión BDMS ({0})\nError={1}", sSourceName, e.Message));
			}

			if (m_oDbConnection != null) {
				this.GetTableDef();

				// Inicializa el apuntador al registro
				m_iRecordIndex = -1;

				// Retorna TRUE
				return true;
			}

			// Retorna FALSE
			return false;
		}

		public override bool Create(string sSourceName, IGisRecordset oSeedRecordset, Hashtable oUserParameters)
		{
			// Comprueba
			if (m_oDbConnection != null)
				throw new Exception("Ya existe una conexión DBMS abierta. Ciérrela antes de abrir otra.");

			// Open the Database Conncection
			try {
				this.GetDatabaseName(sSourceName, ref m_sDbConnection, ref m_sDbmsDatabase, ref m_sDbmsFeature);

				// Crea el archivo mdb de ser necesario
				if (System.IO.Path.HasExtension(m_sDbmsDatabase) && !System.IO.File.Exists(m_sDbmsDatabase)) {
					ResourceHelper.InitResourceHelper("LORVETEC.Graphics.GeomEngine");

					// Copia la plantilla del archivo tcmdb
					if (!ResourceHelper.SaveFile(
						(this.GetType() == typeof(cGpntFileIO) ? "MdbTemplate.mdb" : "GmdbTemplate.mdb"), m_sDbmsDatabase))
						return false;
				}

				if (m_sDbConnection.Length > 0 && m_sDbmsDatabase.Length>0 && m_sDbmsFeature.Length>0)
					m_oDbConnection = AdoHelper.OpenConnection(m_sDbConnection);
				else
					throw new Exception(string.Format("Fuente de datos DBMS con formato no reconocido. AdoConnection='{0}'", sSourceName));
				
				// Prepara la estructura de la tabla
				if (!AdoHelper.HasTableName(m_oDbConnection, m_sDbmsFeature))
					this.PrepareFeatureDef(m_oDbConnection, m_sDbmsFeature, oSeedRecordset);
				
				this.GetRecordCount();
			}
			catch(Exception e) {
				if (m_oFreader!=null) {
					m_oFreader.Close();
					m_oFreader = null;
				}

				if (m_oDbCommand != null) {
					m_oDbCommand.Dispose();
					m_oDbCommand = null;
				}

				if (m_oDbConnection != null) {
					m_oDbConnection.Close();
					m_oDbConnection = null;
				}
				
				throw new Exception(string.Format("No ha sido posible abrir la conexión BDMS ({0})\nError={1}", sSourceName, e.Message));
			}

			if (m_oDbConnection != null) {
				this.GetTableDef();

				// Inicializa el apuntador al registro
				m_iRecordIndex = -1;

				// Retorna TRUE
				return true;
			}

			// Retorna FALSE
			return false;
		}

		public override void Close()
		{
			if (m_oDbCommand != null) {
				try {
					m_oDbCommand.Dispose();
					m_oDbCommand = null;
				}
				catch (Exception) {
				}
			}

			if (m_oFreader!=null) {
				try {
					m_oFreader.Close();
					m_oFreader = null;
				}
				catch (Exception) {
				}
			}

			if (m_oDbConnection != null) {
				try {
					m_oDbConnection.Close();
					m_oDbConnection = null;
				}
				catch (Exception) {
				}
			}

			if (m_mElmsIpos != null) {
				try {
					m_mElmsIpos.Clear();
					m_mElmsIpos = null;
				}
				catch (Exception) {
				}
			}
			
			if (m_oFields != null) {
				try {
					m_oFields.Clear();
					m_oFields = null;
				}
				catch (Exception) {
				}
			}

			m_eShapeType = eShapeFileType.NullShape;
			m_sDbConnection = m_sDbmsDatabase = m_sDbmsFeature = String.Empty;
			m_iRecordCount = 0;
			m_iRecordIndex = -1;
			m_oExtent.Dummy();
		}

		public override bool IsOpen()
		{
			try {
				return m_oDbConnection != null && (m_oDbConnection.State & ConnectionState.Open) != 0;
			}
			catch(Exception) {
				return false;
			}
		}
	
		public override string GetFieldShape()
		{
			return m_sFdShapeName;
		}

		public override string GetSourceName()
		{
			return String.Format(@"{0};GmdbFeature={1};", m_sDbConnection, m_sDbmsFeature);
		}

		public override string GetTableName()
		{
			return m_sDbmsFeature;
		}

		public override cFieldsDef GetTableDef()
		{
			if (m_oFields == null && m_oDbConnection!=null) {
				// Inicializa la colección
				m_oFields = new cFieldsDef();

				string sFdname;
				ePropertyTypes vValueType;
				int iFdLng, iFdDec;
				string sDbmsFeature;
				if (m_sDbmsFeature.IndexOf('.') == -1)
					sDbmsFeature = m_sDbmsFeature;
				else
					sDbmsFeature = m_sDbmsFeature.Split(new char[]{'.'})[1];

				IDataReader oFreader = AdoHelper.GetSchemaTable(m_oDbConnection, sDbmsFeature);

				// Lee las propiedades de campo
				for (int i = 0, iCount = oFreader.FieldCount; i < iCount; i++) {
					// Obtiene el tipo de campo
					sFdname = oFreader.GetName(i);
					iFdLng = -1;
					iFdDec = 0;
					if (String.Compare(sFdname, m_sFdShapeName, true) == 0)
						// Campo shape
						vValueType = ePropertyTypes.Shape;
					else {
						Type fdType = oFreader.GetFieldType(i);
						if (fdType == typeof(System.Int16) || fdType == typeof(System.Int32) || fdType == typeof(System.Int64))
							// Campo short, int o long
							vValueType = ePropertyTypes.Integer;
						else if (fdType == typeof(System.Decimal)) {
							// Campo Decimal
							vValueType = ePropertyTypes.Double;
							iFdDec = 5;
						}
						else if (fdType == typeof(System.Single) || fdType == typeof(System.Double)) {
							// Campo float o double
							vValueType = ePropertyTypes.Double;
							iFdDec = 5;
						}
						else if (fdType == typeof(System.String)) {
							// Campo caracteres
							vValueType = ePropertyTypes.Caracteres;
							iFdLng = 255;
						}
						else
							// Campo sin tipo
							vValueType = ePropertyTypes.Unknown;
					}

					m_oFields.Add(new cFieldDef(sFdname, vValueType, iFdLng, iFdDec));
				}

				oFreader.Close();
#if !WindowsCE
				oFreader.Dispose();
#endif
				oFreader = null;

				// Verifica el nombre alternativo del campo ObjectID (el fid de una capa SDE es de su
				// tabla de geometrías, no de esta)
				if (!(this is cDbmsFileIO) && m_oFields[m_sFdObjIDName] == null) {
					m_sFdObjIDName = "ObjectID";
					if (m_oFields[m_sFdObjIDName] == null)
						m_sFdObjIDName = "OID";
					if (m_oFields[m_sFdObjIDName] == null)
						m_sFdObjIDName = "ID";
				}
			}

			// Retorna la tabla de atributos
			return m_oFields;
		}

		public static string GetIndexFileName(string sSourceName)
		{
			// Inicializa el acceso
			cGmdbFileIO oAccess = new cGmdbFileIO();

			// Retorna el nombre de la tabla
			return oAccess.mGetIndexFileName(sSourceName);
		}
		protected virtual string mGetIndexFileName(string sSourceName)
		{
			// Inicializa la variable
			string sDbmsConnection = String.Empty,
				sDbmsDatabase = String.Empty,
				sDbmsFeature = String.Empty;

			// Obtiene los elementos de la conexión
			this.GetDatabaseName(sSourceName, ref sDbmsConnection, ref sDbmsDatabase, ref sDbmsFeature);

			if (sDbmsDatabase.Length > 0) {
				string sIndexName = System.IO.Path.GetDirectoryName(sDbmsDatabase) +
					System.IO.Path.DirectorySeparatorChar +
					System.IO.Path.GetFileNameWithoutExtension(sDbmsDatabase) + "_" +
					sDbmsFeature + ".tl3x";
				// Retorna
				return sIndexName;
			}

			// Retorna Nulo
			return String.Empty;
		}

		public override int GetRecordCount()
		{
			// Verifica
			if (m_oDbConnection == null || m_iRecordCount > 0)
				return m_iRecordCount;

			// Inicializa
			// Lee el archivo de índice *.tcmdb
			string sIndexName = System.IO.Path.GetDirectoryName(m_sDbmsDatabase) +
				System.IO.Path.DirectorySeparatorChar +
				System.IO.Path.GetFileNameWithoutExtension(m_sDbmsDatabase) + "_" +
				m_sDbmsFeature + ".tcmdb";

			bool bReadIndexFile = false;
			int[] ppElmsIpos = null;
			if (IGisRecordset.ReadQuadTreeHeader(sIndexName, ref m_oExtent, ref m_iRecordCount, ref ppElmsIpos)) {
				if (ppElmsIpos != null && m_iRecordCount>0) {
					// Llena la lista
					m_mElmsIpos = new cSortedList(m_iRecordCount);
					for (int i=0; i<m_iRecordCount; i++)
						m_mElmsIpos.Add(ppElmsIpos[i], ppElmsIpos[i]);
					ppElmsIpos = null;
					bReadIndexFile = true;
				}
				else {
					m_iRecordCount = 0;
					m_oExtent.Dummy();
				}
			}

			// Propiedades específicas
			int iShapeType = 0;
			bool bHasZ = false, bHasM = false;

			// Nota: esta consulta fué diseñada para ambientes ESRI en los cuales las capas o datasets de entidades son contenidos en Feature Datasets
			IDataReader oFreader = AdoHelper.OpenRecordset(m_oDbConnection,
				string.Format("SELECT GDB_ObjectClasses.Name, GDB_GeomColumns.FieldName, GDB_GeomColumns.ShapeType, GDB_GeomColumns.ExtentLeft, GDB_GeomColumns.ExtentBottom, GDB_GeomColumns.ExtentRight, GDB_GeomColumns.ExtentTop, GDB_GeomColumns.HasZ, GDB_GeomColumns.HasM FROM GDB_ObjectClasses INNER JOIN GDB_GeomColumns ON GDB_ObjectClasses.Name = GDB_GeomColumns.TableName WHERE GDB_ObjectClasses.Name='{0}';", m_sDbmsFeature.Replace("'", "''")));

			// Encuantra
			while(oFreader.Read()) {
				// Obtiene los parámetros
				iShapeType = oFreader.GetInt32(oFreader.GetOrdinal("ShapeType"));
				m_oExtent.xLow = oFreader.GetDouble(oFreader.GetOrdinal("ExtentLeft"));
				m_oExtent.xHigh = oFreader.GetDouble(oFreader.GetOrdinal("ExtentRight"));
				m_oExtent.yLow = oFreader.GetDouble(oFreader.GetOrdinal("ExtentBottom"));
				m_oExtent.yHigh = oFreader.GetDouble(oFreader.GetOrdinal("ExtentTop"));
				m_oExtent.zLow = 0;
				m_oExtent.zHigh = 4;
				bHasZ = oFreader.GetBoolean(oFreader.GetOrdinal("HasZ"));
				bHasM = oFreader.GetBoolean(oFreader.GetOrdinal("HasM"));
				m_sFdShapeName = oFreader.GetString(oFreader.GetOrdinal("FieldName"));

				// Verifica la extensión
				m_oExtent.VerifyNoNull(2, true);
				if (!bHasZ)
					break;
				m_oExtent.zLow = -1000;
				m_oExtent.zHigh = 8000;
				break;
			}

			oFreader.Close();
#if !WindowsCE
			oFreader.Dispose();
#endif
			oFreader = null;

			// Analiza el tipo
			switch(iShapeType) {
				case 1:
					m_eShapeType = eShapeFileType.Point;
					if (bHasM)
						m_eShapeType = eShapeFileType.PointM;
					if (bHasZ)
						m_eShapeType = eShapeFileType.PointZ;
					break;
				case 2:
					// Clases multipunto de ESRI
					m_eShapeType = eShapeFileType.MultiPoint;
					if (bHasM)
						m_eShapeType = eShapeFileType.MultiPointM;
					if (bHasZ)
						m_eShapeType = eShapeFileType.MultiPointZ;
					break;
				case 3:
					m_eShapeType = eShapeFileType.Line;
					if (bHasM)
						m_eShapeType = eShapeFileType.LineM;
					if (bHasZ)
						m_eShapeType = eShapeFileType.LineZ;
					break;
				case 4:
					m_eShapeType = eShapeFileType.Polygon;
					if (bHasM)
						m_eShapeType = eShapeFileType.PolygonM;
					if (bHasZ)
						m_eShapeType = eShapeFileType.PolygonZ;
					break;
				default:
					m_eShapeType = eShapeFileType.MultiPatch;
					break;
			}

			// Conforma el archivo índice de posiciones de registros
			if (!bReadIndexFile) {
				m_iRecordCount = 0;
				m_mElmsIpos = new cSortedList();

				// Verifica
				if (m_oFields == null)
					this.GetTableDef();

				if (UseVersionState && m_oFields[Versioning.STATE_FDID]!=null) {
					oFreader = AdoHelper.OpenRecordset(m_oDbConnection,
						string.Format("SELECT {0},[{2}] FROM {1};", m_sFdObjIDName, m_sDbmsFeature, Versioning.STATE_FDID));

					while(oFreader.Read()) {
						// Guarda la posición del registro
						int iElemID = oFreader.GetInt32(0);
						Versioning.eVersionStates eVsState = (Versioning.eVersionStates)oFreader.GetInt32(1);
						m_mElmsIpos.Add(iElemID, (eVsState==Versioning.eVersionStates.Deleted ? -iElemID:iElemID));
						m_iRecordCount++;
					}
				}
				else {
					oFreader = AdoHelper.OpenRecordset(m_oDbConnection,
						string.Format("SELECT {0} FROM {1};", m_sFdObjIDName, m_sDbmsFeature));

					while(oFreader.Read()) {
						// Guarda la posición del registro
						int iElemID = oFreader.GetInt32(0);
						m_mElmsIpos.Add(iElemID, iElemID);
						m_iRecordCount++;
					}
				}

				oFreader.Close();
#if !WindowsCE
				oFreader.Dispose();
#endif
			}

			// Retorna
			return m_iRecordCount;
		}
	
		public override object GetFieldValue(int index)
		{
			// Verifica
			if (m_oFreader == null || m_oFields == null || m_oFreader.IsClosed)
				return null;

			// Obtiene según el tipo de valor
			ePropertyTypes vValueType = m_oFields[index].Type;

			switch(vValueType) {
				case ePropertyTypes.Integer:
					return ClassHelper.ToInt32(m_oFreader.GetValue(index));
				case ePropertyTypes.Double:
					return ClassHelper.ToDouble(m_oFreader.GetValue(index));
				case ePropertyTypes.Caracteres:
					return m_oFreader.GetValue(index).ToString();
				case ePropertyTypes.Boolean:
					return Convert.ToBoolean(m_oFreader.GetValue(index));
				default:
					return m_oFreader.GetValue(index);
			}
		}
	
		public override void MoveTo(int index)
		{
			// Mueve a esta posición
			this.SetCurrentFpos(index);
		}
	
		public override bool CanResolveQuerySQLs()
		{
			// Verifica
			return m_sDbConnection != null;
		}

		public override System.Data.IDataReader ResolveQuerySQL(string sSQLdef, System.Data.DataTable oLkTableDef, 
			ref bool bNeedFixPageCode, out IDbConnection pDbConnection)
		{
			// Inicializa
			bNeedFixPageCode = false;
			pDbConnection = null;
			
			// Libera el posible objeto data reader
			this.ReleaseCurrentFpos();

			// Verifica
			if (m_sDbConnection == null)
				return null;

			// Ejecuta el query
			if (m_oFreader != null)
				// Situación asíncrona
				return AdoHelper.OpenRecordset(m_sDbConnection, sSQLdef, oLkTableDef, out pDbConnection);
			else
				// Situación normal
				return AdoHelper.OpenRecordset(m_oDbConnection, sSQLdef, oLkTableDef);
		}
	
		public override int GetSRS(string sSourceName)
		{
			// Inicializa
			int iSRS = 0;

			try {
				// Obtiene los elementos de la conexión
				string sDbmsConnection = String.Empty, sDbmsDatabase = String.Empty, sDbmsFeature = String.Empty;
				this.GetDatabaseName(sSourceName, ref sDbmsConnection, ref sDbmsDatabase, ref sDbmsFeature);
				if (sDbmsConnection.Length>0 && sDbmsDatabase.Length>0 && sDbmsFeature.Length>0) {
					IDbConnection dbConnection = AdoHelper.OpenConnection(sDbmsConnection);
					IDataReader oFreader = null;

					oFreader = AdoHelper.OpenRecordset(dbConnection,
						string.Format("SELECT srid FROM [GDB_GeomColumns] WHERE TableName='{0}'", sDbmsFeature.Replace("'", "''")));
					while(oFreader.Read()) {
						iSRS = oFreader.GetInt32(0);
						break;
					}
					oFreader.Close();
#if !WindowsCE
					oFreader.Dispose();
#endif
					oFreader = AdoHelper.OpenRecordset(dbConnection,
						string.Format("SELECT srtext FROM [GDB_SpatialRefs] WHERE SRID={0}", iSRS));
					while(oFreader.Read()) {
						string sFactory = oFreader.GetString(0);
						int iInitialIx = sFactory.IndexOf(',');
						if (iInitialIx == -1)
							break;
						iSRS = SystemConverter.GetSystemCodeByNameID(sFactory.Substring(8, iInitialIx-9));
						break;
					}
					oFreader.Close();
#if !WindowsCE
					oFreader.Dispose();
#endif
					dbConnection.Close();
#if !WindowsCE
					dbConnection.Dispose();
#endif
				}
			}
			catch (Exception ex) {
				#if DEBUG
					string sMesg = ex.Message;
				#endif
			}
			
			// Retorna
			return iSRS;
		}
		
		public override eShapeFileType GetShapeType()
		{
			// Retorna
			return m_eShapeType;
		}

		protected eShapeFileType FixTopologyType(int eGeometryType)
		{
			switch(eGeometryType) {
				case 9:
					return (IGisRecordset.Is3D(m_eShapeType) ? eShapeFileType.PointZ : eShapeFileType.Point);
				case 10:
					return (IGisRecordset.Is3D(m_eShapeType) ? eShapeFileType.LineZ : eShapeFileType.Line);
				case 19:
					return (IGisRecordset.Is3D(m_eShapeType) ? eShapeFileType.PolygonZ : eShapeFileType.Polygon);
			}

			// Retorna
			return (eShapeFileType)eGeometryType;
		}

		public override bool LoadFposArray(ref int[] ppFposArray, bool bAssignMemory)
		{
			// Verifica
			this.GetRecordCount();
			if (m_oDbConnection == null || m_iRecordCount<=0)
				return false;

			// Inicia la variable
			try {
				if (bAssignMemory)
					ppFposArray = new int[m_iRecordCount];

				// Asigna la memoria
				for (int i=0; i<m_iRecordCount; i++)
					ppFposArray[i] = ClassHelper.ToInt32(m_mElmsIpos.GetByIndex(i));
				
				// Retorna
				return true;
			}
			catch(Exception) {
			}

			// Retorna
			return false;
		}
	
		public override cExtent GetExtent()
		{
			// Verifica
			this.GetRecordCount();

			// Retorna
			return m_oExtent;
		}

		public override bool GetElementDef(int index, cElement oElement)
		{
			// Verifica
			if (m_oDbConnection == null)
				return false;

			// Inicializa
			bool bResult = false;

			// Busca el registro
			if (!this.SetCurrentFpos(index))
				return false;

			byte[] pBuffer = (byte[])m_oFreader.GetValue(m_oFreader.GetOrdinal(m_sFdShapeName));

			// Verifica
			if (pBuffer.GetLength(0)>=4) {
				eShapeFileType eShape = this.FixTopologyType(BitConverter.ToInt32(pBuffer, 0));

				// Añade los parámetros básicos
				double[] xybuffer, zbuffer, bbox, zbox;

				switch(eShape) {
					case eShapeFileType.Point:
					case eShapeFileType.PointM:
						oElement.id = index;
						oElement.Type = eGeometryTypes.gtPoint;

						oElement.Geometry.NumParts = 0;
						oElement.Geometry.NumPoints = 1;

						xybuffer = new double[2];
						if (!HasBufferRange(pBuffer, 4, 16))
							return false;
						ClassHelper.Copy(pBuffer, 4, xybuffer, 0, 16);

						oElement.pExtent.xLow = xybuffer[0]-2;
						oElement.pExtent.xHigh = xybuffer[0]+2;
						oElement.pExtent.yLow = xybuffer[1]-2;
						oElement.pExtent.yHigh = xybuffer[1]+2;
						oElement.pExtent.zLow = 0;
						oElement.pExtent.zHigh = 0;
						break;
					case eShapeFileType.PointZ:
						oElement.id = index;
						oElement.Type = eGeometryTypes.gtPoint;

						oElement.Geometry.NumParts = 0;
						oElement.Geometry.NumPoints = 1;

						zbuffer = new double[3];
						if (!HasBufferRange(pBuffer, 4, 24))
							return false;
						ClassHelper.Copy(pBuffer, 4, zbuffer, 0, 24);

						oElement.pExtent.xLow = zbuffer[0]-2;
						oElement.pExtent.xHigh = zbuffer[0]+2;
						oElement.pExtent.yLow = zbuffer[1]-2;
						oElement.pExtent.yHigh = zbuffer[1]+2;
						oElement.pExtent.zLow = zbuffer[2]-2;
						oElement.pExtent.zHigh = zbuffer[2]+2;
						break;

					case eShapeFileType.MultiPoint:
					case eShapeFileType.MultiPointZ:
					case eShapeFileType.MultiPointM:
						oElement.id = index;
						oElement.Type = eGeometryTypes.gtPoint;

						bbox = new double[4];
						if (!HasBufferRange(pBuffer, 4, 36))
							return false;
						ClassHelper.Copy(pBuffer, 4, bbox, 0, 32);
						oElement.pExtent.xLow = bbox[0];
						oElement.pExtent.xHigh = bbox[2];
						oElement.pExtent.yLow = bbox[1];
						oElement.pExtent.yHigh = bbox[3];

						oElement.Geometry.NumParts = 0;
						oElement.Geometry.NumPoints = BitConverter.ToInt32(pBuffer, 36);
						if (oElement.Geometry.NumPoints < 0 || !HasBufferRange(pBuffer, 40, 16L*oElement.Geometry.NumPoints))
							return false;

						if (eShape == eShapeFileType.MultiPointZ) {
							zbox = new double[2];
							if (!HasBufferRange(pBuffer, 40+16L*oElement.Geometry.NumPoints, 16))
								return false;
							ClassHelper.Copy(pBuffer, 40+16*oElement.Geometry.NumPoints, zbox, 0, 16);
							oElement.pExtent.zLow = zbox[0];
							oElement.pExtent.zHigh = zbox[1];
						}
						else {
							oElement.pExtent.zLow = 0;
							oElement.pExtent.zHigh = 0;
						}
						break;

					case eShapeFileType.Line:
					case eShapeFileType.Polygon:
					case eShapeFileType.LineZ:
					case eShapeFileType.PolygonZ:
					case eShapeFileType.LineM:
					case eShapeFileType.PolygonM:
						oElement.id = index;
						if (IGisRecordset.IsLineType(eShape))
							oElement.Type = eGeometryTypes.gtLine;
						else
							oElement.Type = eGeometryTypes.gtPolygon;

						bbox = new double[4];
						if (!HasBufferRange(pBuffer, 4, 40))
							return false;
						ClassHelper.Copy(pBuffer, 4, bbox, 0, 32);
						oElement.pExtent.xLow = bbox[0];
						oElement.pExtent.xHigh = bbox[2];
						oElement.pExtent.yLow = bbox[1];
						oElement.pExtent.yHigh = bbox[3];

						oElement.Geometry.NumParts = BitConverter.ToInt32(pBuffer, 36);
						oElement.Geometry.NumPoints = BitConverter.ToInt32(pBuffer, 40);
						if (oElement.Geometry.NumParts < 0 || oElement.Geometry.NumPoints < 0 ||
							!HasBufferRange(pBuffer, 44, 4L*oElement.Geometry.NumParts+16L*oElement.Geometry.NumPoints))
							return false;

						if (eShape == eShapeFileType.LineZ || eShape == eShapeFileType.PolygonZ) {
							zbox = new double[2];
							if (!HasBufferRange(pBuffer, 44+4L*oElement.Geometry.NumParts+16L*oElement.Geometry.NumPoints, 16))
								return false;
							ClassHelper.Copy(pBuffer, 44+4*oElement.Geometry.NumParts+16*oElement.Geometry.NumPoints, zbox, 0, 16);
							oElement.pExtent.zLow = zbox[0];
							oElement.pExtent.zHigh = zbox[1];
						}
						else {
							oElement.pExtent.zLow = 0;
							oElement.pExtent.zHigh = 0;
						}
						break;
				}

				bResult = true;
			}

			// Retorna
			if (oElement.Type != eGeometryTypes.gtNone)
				return bResult;
			else
				return false;
		}

		public override bool GetElement(int index, cElement oElement, bool bReadingProperties)
		{
			// Verifica
			if (m_oDbConnection == null)
				return false;

			// Inicializa
			bool bResult = false;

			// Busca el registro
			if (!this.SetCurrentFpos(index))
				return false;

			byte[] pBuffer = (byte[])m_oFreader.GetValue(m_oFreader.GetOrdinal(m_sFdShapeName));

			// Verifica
			if (pBuffer.GetLength(0)>=4) {
				tPoint2D[] pPoints2D = null;
				double[] pMeasure = null;
				int i;
				int iNumPoints = oElement.Geometry.NumPoints, iNumParts = oElement.Geometry.NumParts;
				if (iNumParts>1 && oElement.Geometry.pIxParts==null)
					oElement.Geometry.pIxParts = new int[iNumParts];
				if (iNumPoints>0 && oElement.Geometry.pPoints==null)
					oElement.Geometry.pPoints = new tPoint3D[iNumPoints];

				eShapeFileType eShape = this.FixTopologyType(BitConverter.ToInt32(pBuffer, 0));
				
				// Añade los parámetros básicos
				double[] xybuffer, zbuffer;
				int iOffset;

				switch(eShape) {
					case eShapeFileType.Point:
					case eShapeFileType.PointM:

						// Permite el ingreso
						xybuffer = new double[2];

						// Lee las coordenadas
						if (!HasBufferRange(pBuffer, 4, 16))
							return false;
						ClassHelper.Copy(pBuffer, 4, xybuffer, 0, 16);
						oElement.Geometry.pPoints[0].x = xybuffer[0];
						oElement.Geometry.pPoints[0].y = xybuffer[1];
						break;

					case eShapeFileType.PointZ:
						// Permite el ingreso
						zbuffer = new double[3];

						// Lee las coordenadas
						if (!HasBufferRange(pBuffer, 4, 24))
							return false;
						ClassHelper.Copy(pBuffer, 4, zbuffer, 0, 24);
						oElement.Geometry.pPoints[0].x = zbuffer[0];
						oElement.Geometry.pPoints[0].y = zbuffer[1];
						oElement.Geometry.pPoints[0].z = zbuffer[2];
						break;

					case eShapeFileType.MultiPoint:
					case eShapeFileType.MultiPointZ:
					case eShapeFileType.MultiPointM:
						if (iNumPoints < 0 || !HasBufferRange(pBuffer, 40, 16L * iNumPoints))
							return false;
						pPoints2D = new tPoint2D[iNumPoints];
						iOffset = 40;
						ClassHelper.Copy(pBuffer, iOffset, pPoints2D, 0, oElement.Geometry.NumPoints * 16);

						// Verifica
						if (eShape == eShapeFileType.MultiPointZ || eShape == eShapeFileType.MultiPointM) {
							pMeasure = new double[iNumPoints];

							// Lee las medidas
							iOffset += 16 * oElement.Geometry.NumPoints + 16;
							if (!HasBufferRange(pBuffer, iOffset, 8L * oElement.Geometry.NumPoints))
								return false;
							ClassHelper.Copy(pBuffer, iOffset, pMeasure, 0, oElement.Geometry.NumPoints * 8);
						}
						break;

					case eShapeFileType.Line:
					case eShapeFileType.Polygon:
					case eShapeFileType.LineZ:
					case eShapeFileType.PolygonZ:
					case eShapeFileType.LineM:
					case eShapeFileType.PolygonM:
						iOffset = 44;
						if (iNumParts < 0 || iNumPoints < 0 ||
							!HasBufferRange(pBuffer, iOffset, 4L * iNumParts + 16L * iNumPoints))
							return false;

						// Lee los partes
						if (iNumParts>1) {
							ClassHelper.Copy(pBuffer, iOffset, oElement.Geometry.pIxParts, 0, oElement.Geometry.NumParts * 4);
							for (i=0; i<iNumParts-1; i++)
								oElement.Geometry.pIxParts[i] = oElement.Geometry.pIxParts[i+1];
							oElement.Geometry.pIxParts[iNumParts-1] = oElement.Geometry.NumPoints;
						}

						// Lee los puntos
						pPoints2D = new tPoint2D[iNumPoints];
						iOffset += 4*oElement.Geometry.NumParts;
						ClassHelper.Copy(pBuffer, iOffset, pPoints2D, 0, oElement.Geometry.NumPoints * 16);

						// Verifica
						if (eShape == eShapeFileType.LineZ || eShape == eShapeFileType.PolygonZ) {
							pMeasure = new double[iNumPoints];

							// Lee las medidas
							iOffset += 16 * oElement.Geometry.NumPoints + 16;
							if (!HasBufferRange(pBuffer, iOffset, 8L * oElement.Geometry.NumPoints))
								return false;
							ClassHelper.Copy(pBuffer, iOffset, pMeasure, 0, oElement.Geometry.NumPoints * 8);
						}
						break;
				}

				// Lee las propiedades
				bResult = (bReadingProperties ? this.GetElementProps(index, oElement) : true);

				// Guarda las medidas en las coordenadas
				if (pPoints2D != null) {
					for (i=0; i<iNumPoints; i++) {
						oElement.Geometry.pPoints[i].x = pPoints2D[i].x;
						oElement.Geometry.pPoints[i].y = pPoints2D[i].y;
					}
				}
				if (pMeasure != null) {
					for (i=0; i<iNumPoints; i++)
						oElement.Geometry.pPoints[i].z = pMeasure[i];
				}
			}
			return bResult;
		}
	
		public override int AppendElement(cElement oElement, cProperty[] oUseProperties)
		{
			// Envía a la rutina interna
			return MyAppendElement(oElement, oUseProperties, -1);
		}
		internal virtual int MyAppendElement(cElement oElement, cProperty[] oUseProperties, int iElemFpos)
		{
			// Verifica
			if (oElement.Type == eGeometryTypes.gtNone)
				return -1;

			// Inicializa
			int index = iElemFpos;
			int iIndex;

			// Prepara los campos para guardar
			System.Collections.ArrayList oFieldUpdateList = new System.Collections.ArrayList(
				this.GetElementLkProps((oUseProperties == null ? oElement.pProperties : oUseProperties), m_sFdObjIDName, m_sFdObjIDName));

			// Verifica que allá un campo ObjectID
			cProperty oIDproperty = oFieldUpdateList[0] as cProperty;
			if (String.Compare(oIDproperty.Name, m_sFdObjIDName, true) != 0)
				// inserta
				oFieldUpdateList.Insert(0, oIDproperty = new cProperty(m_sFdObjIDName, ePropertyTypes.Integer, null));
			if (iElemFpos != -1)
				oIDproperty.Value = iElemFpos;
			else
				oIDproperty.Value = null;
			
			// Añade las propiedades del elemento
			if (oElement.Type != eGeometryTypes.gtPoint) {
				if ((iIndex = cProperty.IndexOfProperty("Shape_Length", oFieldUpdateList)) == -1)
					oFieldUpdateList.Add(new cProperty("Shape_Length", ePropertyTypes.Double, oElement.GetPerimeter()));
				else
					((cProperty)oFieldUpdateList[iIndex]).Value = oElement.GetPerimeter();
			}
			if (oElement.Type == eGeometryTypes.gtPolygon) {
				if ((iIndex = cProperty.IndexOfProperty("Shape_Area", oFieldUpdateList)) == -1)
					oFieldUpdateList.Add(new cProperty("Shape_Area", ePropertyTypes.Double, oElement.GetArea()));
				else
					((cProperty)oFieldUpdateList[iIndex]).Value = oElement.GetArea();
			}

			this.AddExtentProperties(oFieldUpdateList);

			// Resuelve el tipo de geometría
			eShapeFileType eShapeType = m_eShapeType;
			if (eShapeType == eShapeFileType.MultiPatch)
				eShapeType = IGisRecordset.GetShapeFileType(oElement);
			oFieldUpdateList.Add(new cProperty(m_sFdShapeName, ePropertyTypes.Shape,
				cShpFileIO.WriteGeometryToBytes(eShapeType, oElement)));

			// Cierra el recordset activo
			this.ReleaseCurrentFpos();

			// Actualiza las propiedades
			string sInsertSqlDef;
			if (IGisRecordset.UpdateDbProperties(oFieldUpdateList, oElement.GetExtent(), m_oDbConnection, true, m_sDbmsFeature, m_sFdObjIDName, oIDproperty, out sInsertSqlDef)) {
				// Actualiza el registro de cabecera
				this.WriteElementHeader(m_oDbConnection, oElement.GetExtent());
			
				// Graba la posición del registro
				if (!m_mElmsIpos.ContainsKey(index = ClassHelper.ToInt32(oIDproperty.Value))) {
					m_mElmsIpos.Add(index, index);
					m_iRecordCount++;
				}
				return index;
			}

			// Retorna
			return -1;
		}

		public override int UpdateElement(int index, cElement oElement, cProperty[] oUseProperties)
		{
			// Verifica
			if (index<0 || index>=m_mElmsIpos.Count)
				return -1;

			// Inicializa
			int iElemFpos = ClassHelper.ToInt32(m_mElmsIpos.GetByIndex(index));

			// Prepara los campos para guardar
			System.Collections.ArrayList oFieldUpdateList = new System.Collections.ArrayList(
				this.GetElementLkProps((oUseProperties == null ? oElement.pProperties : oUseProperties), m_sFdObjIDName, m_sFdObjIDName));

			// Añade las propiedades del elemento
			int iIndex;
			if (oElement.Type != eGeometryTypes.gtPoint) {
				if ((iIndex = cProperty.IndexOfProperty("Shape_Length", oFieldUpdateList)) == -1)
					oFieldUpdateList.Add(new cProperty("Shape_Length", ePropertyTypes.Double, oElement.GetPerimeter()));
				else
					((cProperty)oFieldUpdateList[iIndex]).Value = oElement.GetPerimeter();
			}
			if (oElement.Type == eGeometryTypes.gtPolygon) {
				if ((iIndex = cProperty.IndexOfProperty("Shape_Area", oFieldUpdateList)) == -1)
					oFieldUpdateList.Add(new cProperty("Shape_Area", ePropertyTypes.Double, oElement.GetArea()));
				else
					((cProperty)oFieldUpdateList[iIndex]).Value = oElement.GetArea();
			}
			
			this.AddExtentProperties(oFieldUpdateList);

			// Resuelve el tipo de geometría
			eShapeFileType eShapeType = m_eShapeType;
			if (eShapeType == eShapeFileType.MultiPatch)
				eShapeType = IGisRecordset.GetShapeFileType(oElement);
			oFieldUpdateList.Add(new cProperty(m_sFdShapeName, ePropertyTypes.Shape,
				cShpFileIO.WriteGeometryToBytes(eShapeType, oElement)));

			// Cierra el recordset activo
			this.ReleaseCurrentFpos();

			// Actualiza las propiedades
			string sInsertSqlDef;
			if (IGisRecordset.UpdateDbProperties(oFieldUpdateList, oElement.GetExtent(), m_oDbConnection, false, m_sDbmsFeature, m_sFdObjIDName, null, out sInsertSqlDef)) {
				// Actualiza el registro de cabecera
				this.WriteElementHeader(m_oDbConnection, oElement.GetExtent());
			
				// Retorna
				return iElemFpos;
			}

			// Retorna
			return -1;
		}
	
		public override bool DeleteElement(int index)
		{
			// Verifica
			if (index<0 || index>=m_mElmsIpos.Count)
				return false;

			// Lee la posición del registro a grabar
			int iDataFpos = ClassHelper.ToInt32(m_mElmsIpos.GetByIndex(index));

			// Verifica
			if (iDataFpos == -1)
				return false;

			// Inicializa
			try {
				IDbConnection oDbConnection = AdoHelper.OpenConnection(m_sDbConnection);
				IDbCommand oDbCommand = oDbConnection.CreateCommand();
				oDbCommand.CommandType = CommandType.Text;

				// Construye la consulta SQL
				oDbCommand.CommandText = string.Format("DELETE FROM [{0}] WHERE [{1}]={2};",
					m_sDbmsFeature, m_sFdObjIDName, iDataFpos);
				oDbCommand.ExecuteNonQuery();

				oDbCommand.Dispose();
				oDbConnection.Close();
#if !WindowsCE
				oDbConnection.Dispose();
#endif
				oDbConnection = null;

				// Marca el registro como eliminado
				m_mElmsIpos.SetByIndex(index, -1);
				return true;
			}
			catch (Exception eError){
				#if DEBUG_SQL
					string sMesg = eError.Message;
				#endif
			}

			// Retorna
			return false;
		}
	
		public override bool CanResolveSpatialSQLs()
		{
			// Verifica
			return m_oFields["eminx"]!=null && m_oFields["emaxx"]!=null && 
				m_oFields["eminy"]!=null && m_oFields["emaxy"]!=null;
		}

		public override cElements ResolveSpatialSQL(cFeatureCursor oFeatureCursor, cExtent oExtent, 
			System.Data.DataTable oLkTableDef)
		{
			return MyResolveQuerySQL(oFeatureCursor, this.GetResolvingSpatialSQL(oExtent), oLkTableDef);
		}

		internal virtual string GetResolvingSpatialSQL(cExtent oExtent)
		{
			// Construye la consulta de posiciones
			string sSQLdef =
@"SELECT * FROM [{0}] WHERE (emaxx>={1} AND eminx<={3} AND emaxy>={2} AND eminy<={4});";

			// Retorna
			return string.Format(sSQLdef, m_sDbmsFeature, (oExtent.xLow-0.005).ToString("##0.00", ClassHelper.EngCultureInfo),
				(oExtent.yLow-0.005).ToString("##0.00", ClassHelper.EngCultureInfo),
				(oExtent.xHigh+0.005).ToString("##0.00", ClassHelper.EngCultureInfo),
				(oExtent.yHigh+0.005).ToString("##0.00", ClassHelper.EngCultureInfo));
		}
		
		internal virtual string GetResolvingAlphaNmSQL(string sSQLWhere)
		{
			// Construye la consulta de posiciones
			string sSQLdef =
@"SELECT * FROM [{0}] WHERE {1};";

			// Retorna
			return string.Format(sSQLdef, m_sDbmsFeature, sSQLWhere);
		}

		internal override void PrepareFeatureID(cElement oElement, cGisFile oOwnerFile)
		{
			// Prepara el identificador del elemento según el motor
			base.PrepareFeatureID(oElement, oOwnerFile);

			// Verifica
			if (oElement.pProperties != null && oElement.Geometry.pPoints != null && oOwnerFile != null) {
				int iFieldIndex;

				// Actualiza la longitud de los elementos
				if ((iFieldIndex = oElement.IndexOfProperty("Shape_length")) != -1)
					oElement.pProperties[iFieldIndex].Value = oElement.GetPerimeter();
				else if (this is cDbmsFileIO) {
					if ((iFieldIndex = oElement.IndexOfProperty("Len")) != -1)
						oElement.pProperties[iFieldIndex].Value = oElement.GetPerimeter();
				}

				// Actualiza el área de los elementos
				if ((iFieldIndex = oElement.IndexOfProperty("Shape_area")) != -1)
					oElement.pProperties[iFieldIndex].Value = oElement.GetArea();
				else if (this is cDbmsFileIO) {
					if ((iFieldIndex = oElement.IndexOfProperty("Area")) != -1)
						oElement.pProperties[iFieldIndex].Value = oElement.GetArea();
				}
						
				// Actualiza el identificador del elemento
				if ((iFieldIndex = oElement.IndexOfProperty(m_sFdObjIDName)) != -1) {
					if (oElement.pProperties[iFieldIndex].Value == null || ClassHelper.ToInt32(oElement.pProperties[iFieldIndex].Value) == 0) {
						int iMaxElementID = AdoHelper.GetMaxFieldValue(m_oDbConnection, m_sDbmsFeature, m_sFdObjIDName);
						if (iMaxElementID < oOwnerFile.FeatureCursor.NumElements)
							iMaxElementID = oOwnerFile.FeatureCursor.NumElements;

						oElement.pProperties[iFieldIndex].Value = iMaxElementID + 1;
					}
				}
					
				// Actualiza la extensión del elemento
				cExtent oBBox = oElement.GetExtent();
				if ((iFieldIndex = oElement.IndexOfProperty("eminx")) != -1)
					oElement.pProperties[iFieldIndex].Value = oBBox.xLow;
				if ((iFieldIndex = oElement.IndexOfProperty("eminy")) != -1)
					oElement.pProperties[iFieldIndex].Value = oBBox.yLow;
				if ((iFieldIndex = oElement.IndexOfProperty("eminz")) != -1)
					oElement.pProperties[iFieldIndex].Value = oBBox.zLow;
				if ((iFieldIndex = oElement.IndexOfProperty("emaxx")) != -1)
					oElement.pProperties[iFieldIndex].Value = oBBox.xHigh;
				if ((iFieldIndex = oElement.IndexOfProperty("emaxy")) != -1)
					oElement.pProperties[iFieldIndex].Value = oBBox.yHigh;
				if ((iFieldIndex = oElement.IndexOfProperty("emaxz")) != -1)
					oElement.pProperties[iFieldIndex].Value = oBBox.zHigh;
			}
		}

		public override bool CanVersioning()
		{
			// Retorna
			return true;
		}

		public override string[] AvailableVersions(bool bFromVersionBase)
		{
			// Admite la situación
			this.ReleaseCurrentFpos();

			// Retorna
			return Versioning.AvailableVersions(m_oDbConnection, this.GetTableName(), false);
		}

		internal virtual void ResetVersionState()
		{
			// Verifica
			if (UseVersionState) {	
				for (int i=0, iCount=m_mElmsIpos.Count; i<iCount; i++) {
					// Recupera la posición del elemento
					int elemFpos = ClassHelper.ToInt32(m_mElmsIpos.GetByIndex(i));
					if (elemFpos < 0)
						// Actualiza el valor
						m_mElmsIpos.SetByIndex(i, Math.Abs(elemFpos));
				}

				// Desactiva
				UseVersionState = false;
			}
		}

		#region Rutinas utilitarios

		/// <summary>
		/// Rutina para escribir la extensión y los parámetros SRS de la capa
		/// </summary>
		/// <param name="oDbConnection"></param>
		protected virtual void WriteElementHeader(IDbConnection oDbConnection, cExtent oExtent)
		{
			// Actualiza la extensión
			if (m_iRecordCount == 0)
				m_oExtent.Copy(oExtent);
			else
				m_oExtent.Add(oExtent);

			// Actualiza la extensión
			IDbCommand oDbCommand = m_oDbConnection.CreateCommand();
			oDbCommand.CommandType = CommandType.Text;
			try {
				// Construye la consulta SQL
				oDbCommand.CommandText = string.Format(ClassHelper.EngCultureInfo, 
					"UPDATE [GDB_GeomColumns] SET ExtentLeft={0}, ExtentBottom={1}, ExtentRight={2}, ExtentTop={3} WHERE TableName='{4}';",
					m_oExtent.xLow, m_oExtent.yLow, m_oExtent.xHigh, m_oExtent.yHigh, m_sDbmsFeature.Replace("'", "''"));
				oDbCommand.ExecuteNonQuery();

				// Actualiza los parámetros SRS
				if (m_iRecordCount == 0) {
					// Lee el SRID a traves de SQL directo a tabla
					int iSRSID = 0;
					oDbCommand.CommandText = string.Format(ClassHelper.EngCultureInfo,
						"SELECT SRID FROM [GDB_GeomColumns] WHERE TableName='{0}';", m_sDbmsFeature.Replace("'", "''"));
					IDataReader oFreader = oDbCommand.ExecuteReader(CommandBehavior.SingleRow);
					if (oFreader.Read())
						iSRSID = ClassHelper.ToInt32(oFreader.GetValue(0));
#if !WindowsCE
					oFreader.Dispose();
#endif

					// Lee los parámetros SRS
					oDbCommand.CommandText = string.Format(ClassHelper.EngCultureInfo,
						"SELECT FalseX, FalseY FROM [GDB_SpatialRefs] WHERE SRID={0};", iSRSID);
					oFreader = oDbCommand.ExecuteReader(CommandBehavior.SingleRow);
					if (oFreader.Read()) {
						double dFalseX = ClassHelper.ToDouble(oFreader.GetValue(0));
						double dFalseY = ClassHelper.ToDouble(oFreader.GetValue(1));
#if !WindowsCE
						oFreader.Dispose();
#endif
						if (dFalseX==0 && dFalseY==0) {
							double dNewFalseX = m_oExtent.xLow, dNewFalseY = m_oExtent.yLow, dNewFalseZ = m_oExtent.zLow, 
								dNewFalseM = 10000, dXYunits = (IGisRecordset.Is3D(this.GetShapeType()) ? 10000 : 100000);

							// Actualiza los parámetros del sistema de coordenadas espaciales
							oDbCommand.CommandText = string.Format(ClassHelper.EngCultureInfo, 
"UPDATE [GDB_SpatialRefs] SET FalseX={0}, FalseY={1}, XYunits={2}, FalseZ={3}, Zunits={4} WHERE SRID={5};", 
								dNewFalseX, dNewFalseY, dNewFalseM, dNewFalseZ, dXYunits, iSRSID);
							oDbCommand.ExecuteNonQuery();
						}
					}
				}
			}
			finally {
				oDbCommand.Dispose();
			}
		}
		
		protected virtual bool PrepareFeatureDef(IDbConnection oDbConnection, string sDbmsFeature, IGisRecordset oSeedRecordset)
		{
			IDbCommand oInsertCommand = oDbConnection.CreateCommand();
			oInsertCommand.CommandType = CommandType.Text;

			try {
				// Primero la preparación común
				oInsertCommand.CommandText = string.Format(ClassHelper.EngCultureInfo,
					"INSERT INTO [GDB_SpatialRefs] (SRTEXT, FalseX, FalseY, XYunits, FalseZ, Zunits, FalseM, Munits) VALUES ('{0}', 0, 0, 100000, 0, 100000, 0, 100000);",
					"{B286C06B-0879-11D2-AACA-00C04FA33C20}");

				oInsertCommand.ExecuteNonQuery();
				int iSRSID = AdoHelper.GetLastIdentity(oDbConnection, oInsertCommand, "GDB_SpatialRefs", "SRID");

				// Inserta el nombre de la tabla de elementos
				oInsertCommand.CommandText = string.Format(ClassHelper.EngCultureInfo,
					"INSERT INTO [GDB_ObjectClasses] (Name, CLSID) VALUES ('{0}', '{1}');",
					m_sDbmsFeature.Replace("'", "''"), "{52353152-891A-11D0-BEC6-00805F7C4268}");
	
				oInsertCommand.ExecuteNonQuery();
				int iClassID = AdoHelper.GetLastIdentity(oDbConnection, oInsertCommand, "GDB_ObjectClasses", "ID");

				// Recupera el tipo de shape de pruebas
				eShapeFileType eShapeType = oSeedRecordset.GetShapeType();
				int eElementType = 18;
				if (IGisRecordset.IsPolygonType(eShapeType))
					eElementType = 4;
				else if (IGisRecordset.IsLineType(eShapeType))
					eElementType = 3;
				else if (IGisRecordset.IsPointType(eShapeType))
					eElementType = 1;

				// Inserta las propiedades del campo Id
				string sInsertStmt = "INSERT INTO [GDB_FieldInfo] (ClassID, FieldName, AliasName, ModelName, IsRequired, IsSubtypeFixed, IsEditable) VALUES ({0}, '{1}', '{1}', '{1}', 1, 0, {2});";
				oInsertCommand.CommandText = string.Format(sInsertStmt, iClassID, m_sFdObjIDName, 0);
				oInsertCommand.ExecuteNonQuery();

				// Añade el campo shape, Shape_Length y Shape_Area
				oInsertCommand.CommandText = string.Format(sInsertStmt, iClassID, m_sFdShapeName, 1);
				oInsertCommand.ExecuteNonQuery();
				if (IGisRecordset.IsPolygonType(eShapeType) || IGisRecordset.IsMulPartType(eShapeType)) {
					oInsertCommand.CommandText = string.Format(sInsertStmt, iClassID, "Shape_Area", 0);
					oInsertCommand.ExecuteNonQuery();
				}
				if (!IGisRecordset.IsPointType(eShapeType)) {
					oInsertCommand.CommandText = string.Format(sInsertStmt, iClassID, "Shape_Length", 0);
					oInsertCommand.ExecuteNonQuery();
				}

				oInsertCommand.CommandText = string.Format(@"INSERT INTO [GDB_FeatureClasses] (ObjectClassID, FeatureType, GeometryType, ShapeField) VALUES ({0}, 1, {1}, '{2}');",
					iClassID, eElementType, m_sFdShapeName);
				oInsertCommand.ExecuteNonQuery();

				oInsertCommand.CommandText = string.Format("INSERT INTO [GDB_GeomColumns] (TableName, FieldName, ShapeType, ExtentLeft, ExtentBottom, ExtentRight, ExtentTop, IdxOriginX, IdxOriginY, IdxGridSize, SRID, HasZ, HasM) VALUES ('{0}', '{1}', {2}, 0,0,0,0, 0,0,1000, {3}, {4}, 0);",
					m_sDbmsFeature.Replace("'", "''"), m_sFdShapeName, eElementType, iSRSID, (IGisRecordset.Is3D(eShapeType) ? 1 : 0));
				oInsertCommand.ExecuteNonQuery();

				// Define la tabla de atributos
				cFieldsDef oSeedFieldsDef = this.PrepareTableDef(oSeedRecordset);

				// Crea la tabla
				IGisRecordset.CreateTable(oSeedFieldsDef, oDbConnection, m_sDbmsFeature, m_sFdObjIDName, true, false, m_sFdObjIDName);
				
				// Retorna
				return true;
			}
			finally {
				oInsertCommand.Dispose();
				oInsertCommand = null;
			}
		}
		
		internal virtual bool DeleteFeatureDef()
		{
			// Verifica
			if (m_oDbConnection == null)
				return false;

			// Inicializa
			this.ReleaseCurrentFpos();
			IDbCommand oDeleteCommand = m_oDbConnection.CreateCommand();
			oDeleteCommand.CommandType = CommandType.Text;

			try {
				// Recupera la clave de la definición de la capa
				oDeleteCommand.CommandText = string.Format("SELECT id FROM [GDB_ObjectClasses] WHERE Name='{0}'", m_sDbmsFeature.Replace("'", "''"));
				m_oFreader = oDeleteCommand.ExecuteReader();
				int iClassId = (m_oFreader.Read() ? ClassHelper.ToInt32(m_oFreader.GetValue(0)) : -1);
				m_oFreader.Close();
#if !WindowsCE
				m_oFreader.Dispose();
#endif
				oDeleteCommand.CommandText = string.Format("SELECT srid FROM [GDB_GeomColumns] WHERE TableName='{0}'", m_sDbmsFeature.Replace("'", "''"));
				m_oFreader = oDeleteCommand.ExecuteReader();
				int iSRSID = (m_oFreader.Read() ? ClassHelper.ToInt32(m_oFreader.GetValue(0)) : -1);
				m_oFreader.Close();
#if !WindowsCE
				m_oFreader.Dispose();
#endif
				m_oFreader = null;

				// Borra en la jerarquia
				oDeleteCommand.CommandText = string.Format("DELETE FROM [GDB_SpatialRefs] WHERE srid={0};", iSRSID);
				try {
					oDeleteCommand.ExecuteNonQuery();
				}
				catch(Exception eError) {
					string sMesg = eError.Message;
				}

				// Borra el elemento
				oDeleteCommand.CommandText = string.Format("DELETE FROM [GDB_ObjectClasses] WHERE id={0};", iClassId);
				try {
					oDeleteCommand.ExecuteNonQuery();
				}
				catch(Exception eError) {
					string sMesg = eError.Message;
				}

				// Borra las relaciones
				oDeleteCommand.CommandText = string.Format("DELETE FROM [GDB_FieldInfo] WHERE ClassID={0};", iClassId);
				try {
					oDeleteCommand.ExecuteNonQuery();
				}
				catch (Exception eError) {
					string sMesg = eError.Message;
				}

				// Borra los detalles de los campos shape
				oDeleteCommand.CommandText = string.Format("DELETE FROM [GDB_FeatureClasses] WHERE ObjectClassID={0};", iClassId);
				try {
					oDeleteCommand.ExecuteNonQuery();
				}
				catch (Exception eError) {
					string sMesg = eError.Message;
				}

				// Borra las columnas shape
				oDeleteCommand.CommandText = string.Format("DELETE FROM [GDB_GeomColumns] WHERE srid={0};", iSRSID);
				try {
					oDeleteCommand.ExecuteNonQuery();
				}
				catch (Exception eError) {
					string sMesg = eError.Message;
				}

				// Borra la tabla
				oDeleteCommand.CommandText = string.Format("DROP TABLE [{0}];", m_sDbmsFeature);
				try {
					oDeleteCommand.ExecuteNonQuery();
				}
				catch (Exception eError) {
					string sWarning = string.Format(ResourceHelper.GetString("Versioning.PromptDropTableError"), m_sDbmsFeature, eError.Message);
					System.Windows.Forms.MessageBox.Show(sWarning, ResourceHelper.GetString("Application.Title"), 
						System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
				}
				
				// Borra la definición en versiones
				oDeleteCommand.CommandText = string.Format("DELETE FROM [GDB_FeatureVersions] WHERE Name='{0}';", m_sDbmsFeature.Replace("'", "''"));
				try {
					oDeleteCommand.ExecuteNonQuery();
				}
				catch (Exception eError) {
					string sMesg = eError.Message;
				}

				// Retorna
				return true;
			}
			finally {
				oDeleteCommand.Dispose();

				// Libera el posible objeto data reader
				this.ReleaseCurrentFpos();
			}
		}
		
		protected virtual cFieldsDef PrepareTableDef(IGisRecordset oSeedRecordset)
		{
			// Obtiene la tabla de atributos
			cFieldsDef oSeedFieldsDef = new cFieldsDef(oSeedRecordset.GetTableDef());

			// Inserta las propiedades Extent_xxx
			eShapeFileType eShapeType = oSeedRecordset.GetShapeType();
			if (IsLineType(eShapeType)) {
				if (oSeedFieldsDef["shape_length"] == null)
					oSeedFieldsDef.Add(new cFieldDef("shape_length", ePropertyTypes.Double));
			}
			else if (IsPolygonType(eShapeType) || IsMulPartType(eShapeType)) {
				if (oSeedFieldsDef["shape_length"] == null)
					oSeedFieldsDef.Add(new cFieldDef("shape_length", ePropertyTypes.Double));
				if (oSeedFieldsDef["shape_area"] == null)
					oSeedFieldsDef.Add(new cFieldDef("shape_area", ePropertyTypes.Double));
			}
			if (oSeedFieldsDef["eminx"] == null)
				oSeedFieldsDef.Add(new cFieldDef("eminx", ePropertyTypes.Double));
			if (oSeedFieldsDef["eminy"] == null)
				oSeedFieldsDef.Add(new cFieldDef("eminy", ePropertyTypes.Double));
			if (oSeedFieldsDef["emaxx"] == null)
				oSeedFieldsDef.Add(new cFieldDef("emaxx", ePropertyTypes.Double));
			if (oSeedFieldsDef["emaxy"] == null)
				oSeedFieldsDef.Add(new cFieldDef("emaxy", ePropertyTypes.Double));
			// El campo de geometría es la columna blob, también si la semilla lo da con otro tipo (el
			// índice de registro de un shapefile) o no lo da
			if (oSeedFieldsDef[m_sFdShapeName] == null)
				oSeedFieldsDef.Add(new cFieldDef(m_sFdShapeName, ePropertyTypes.Geometry));
			oSeedFieldsDef[m_sFdShapeName].Type = ePropertyTypes.Geometry;

			// Prepara las propiedades.
			cFieldDef oFieldDef = oSeedFieldsDef["ObjectID"];
			if (oFieldDef != null) {
				// Mueve al inicio la llave del elemento.
				oSeedFieldsDef.Remove(oFieldDef);
				oSeedFieldsDef.Insert(0, oFieldDef);
				m_sFdObjIDName = oFieldDef.Name;
			}
			else {
				// Adiciona la llave del elemento al inico
				oSeedFieldsDef.Insert(0, new cFieldDef("ObjectID", ePropertyTypes.Integer));
			}

			// Retorna
			return oSeedFieldsDef;
		}
		
		protected virtual bool SetCurrentFpos(int index)
		{
			// Recupera la posición del elemento
			int iElemFpos = ClassHelper.ToInt32(m_mElmsIpos.GetByIndex(index));
			if (iElemFpos == -1)
				return false;

			// Verifica
			if (index == m_iRecordIndex && m_oFreader!=null)
				// Retorna Verdadero
				return true;

			// Selecciona el registro de la bases de datos
			if (m_oDbConnection != null && m_sDbmsFeature.Length > 0) {
				// Guarda la posición
				m_iRecordIndex = index;

				// Prepara la consulta SQL
				if (m_oFreader != null) {
					m_oFreader.Close();
#if !WindowsCE
					m_oFreader.Dispose();
#endif
					m_oFreader = null;
				}

				// Inicializa los parámetros
				if (m_oDbCommand == null) {
					// Primera vez
					m_oDbCommand = m_oDbConnection.CreateCommand();
					m_oDbCommand.CommandText = string.Format("SELECT * FROM [{0}] WHERE {1} = ?;", m_sDbmsFeature, m_sFdObjIDName);
					m_oDbCommand.Parameters.Add(AdoHelper.CreateParameter(m_oDbCommand, "id", typeof(System.Int32)));
					m_oDbCommand.Prepare();
				}

				// Mueve al elemento
				((IDataParameter)m_oDbCommand.Parameters[0]).Value = iElemFpos;

				// Ejecuta
				m_oFreader = m_oDbCommand.ExecuteReader();
				return m_oFreader.Read();
			}

			// Retorna indicando que no encontró el elemento
			return false;
		}
		
		/// <summary>
		/// Añade las columnas de la extensión que tenga la tabla (eminx, eminy, emaxx, emaxy), que
		/// UpdateDbProperties rellena con la del elemento y leen las búsquedas espaciales.
		/// </summary>
		private void AddExtentProperties(ArrayList oFieldUpdateList)
		{
			foreach (string sName in new string[] { "eminx", "eminy", "emaxx", "emaxy" })
				if (m_oFields != null && m_oFields[sName] != null && cProperty.IndexOfProperty(sName, oFieldUpdateList) == -1)
					oFieldUpdateList.Add(new cProperty(sName, ePropertyTypes.Double, 0.0));
		}

		// Verifica que el rango solicitado esté dentro del buffer
		private static bool HasBufferRange(byte[] pBuffer, long lOffset, long lLength)
		{
			return lOffset >= 0 && lLength >= 0 && lOffset + lLength <= pBuffer.LongLength;
		}

		// Libera el posible objeto data reader
		protected void ReleaseCurrentFpos()
		{
			// Libera el posible objeto data reader
			if (m_oFreader != null) {
				m_oFreader.Close();
#if !WindowsCE
				m_oFreader.Dispose();
#endif
				m_oFreader = null;
			}
		}
	
		/// <summary>
		/// Rutina que construye el nombre de una conexión ADO Feature para una clase Feature
		/// </summary>
		/// <param name="sDatabaseName"></param>
		/// <param name="sFeatureClass"></param>
		/// <returns></returns>
		public static string GetFeatureConnectionName(string sDatabaseName, string sFeatureClass)
		{
			// Retorna
			return string.Format("PROVIDER=Microsoft.Jet.OLEDB.4.0;DATA SOURCE={0};GmdbFeature={1};", sDatabaseName, sFeatureClass);
		}
		
		internal virtual string[] AvailableFeatures()
		{
			// Retorna
			return AvailableFeatures(m_sDbmsDatabase);
		}
		public static string[] AvailableFeatures(string sDatabaseName)
		{
			// Abre la conexión
			string sDbmsConnection = string.Format("PROVIDER=Microsoft.Jet.OLEDB.4.0;DATA SOURCE={0};", sDatabaseName);
			IDbConnection oDbConnection = AdoHelper.OpenConnection(sDbmsConnection);

			// Inicializa la hashtable
			ArrayList oFeaturesList = new ArrayList();

			try {
				// Obtiene los elementos que se pueden leer como capas de GIS
				IDataReader oFreader = AdoHelper.OpenRecordset(oDbConnection, "SELECT TableName FROM GDB_GeomColumns;");
				while(oFreader.Read())
					oFeaturesList.Add(Convert.ToString(oFreader.GetValue(0)));
				oFreader.Close();
#if !WindowsCE
				oFreader.Dispose();
#endif
				oFreader = null;

				// Adiciona la eventual definición de elementos por versiones
				Versioning.RedefineFeaturesByVersions(oDbConnection, oFeaturesList);
				
				// Cierra la base de datos
				AdoHelper.DisposeConnection(oDbConnection, null);
			}
			catch (Exception) {
				// No posee tablas de definición de la capa
				oFeaturesList.AddRange(AdoHelper.GetTableNames(oDbConnection));
				Versioning.RedefineFeaturesByVersions(oDbConnection, oFeaturesList);
				AdoHelper.DisposeConnection(oDbConnection, null);
			}

			// Retorna
			string[] psMachingisRecordsets = (string[])oFeaturesList.ToArray(typeof(string));
			return psMachingisRecordsets;
		}
	
		/// <summary>
		/// Rutina que separa los parámetros de una fuente de datos
		/// </summary>
		public virtual void GetDatabaseName(string sSourceName, ref string sDbmsConnection, ref string sDbmsDatabase, ref string sDbmsFeature)
		{
			// Verifica si la fuente es un archivo *.tcmdb
			if (System.IO.Path.HasExtension(sSourceName) &&
				String.Compare(System.IO.Path.GetExtension(sSourceName), ".tcmdb", true) == 0 && System.IO.File.Exists(sSourceName)) {
				System.IO.TextReader oTextReader = new System.IO.StreamReader(sSourceName);
				sSourceName = oTextReader.ReadLine();
				oTextReader.Close();
			}

			// Descompone en partes la canadea de la fuente
			string[] psSourceName = sSourceName.Split(new char[]{';'});
			for(int i=0, iCount=psSourceName.GetLength(0); i<iCount; i++) {
				string[] psSourceParts = psSourceName[i].Split(new char[]{'='});

				// Verifica opciones
				if (psSourceParts.GetLength(0) == 2) {
					if (String.Compare(psSourceParts[0], "GmdbFeature", true) == 0)
						sDbmsFeature = psSourceParts[1];
					else {
						if (String.Compare(psSourceParts[0], "Data Source", true) == 0)
							sDbmsDatabase = psSourceParts[1];

						sDbmsConnection += psSourceName[i] + ";";
					}
				}
			}
		}

		public virtual cElements ResolveQuerySQL(cFeatureCursor oFeatureCursor, string sSQLWhere, 
			System.Data.DataTable oLkTableDef)
		{
			return MyResolveQuerySQL(oFeatureCursor, this.GetResolvingAlphaNmSQL(sSQLWhere), oLkTableDef);
		}
		private cElements MyResolveQuerySQL(cFeatureCursor oFeatureCursor, string sSQLdef,
			System.Data.DataTable oLkTableDef)
		{
			// Inicializa la colección
			cElements pElements = new cElements();
			cElement oElement;

			// Espera
			lock(m_oDbConnection) {
				// Apaga el puntero activo
				this.DisposeFreader(null);

				// Procesa la consulta
				bool bNeedFixPageCode = false;
				IDbConnection pDbConnection;
				IDataReader oFreader = this.ResolveQuerySQL(sSQLdef, oLkTableDef, ref bNeedFixPageCode, out pDbConnection);
				int elemIDiIndex = this.PrepareFreader(oFreader);

				// Lee los registros
				if (oFeatureCursor != null) {
					while(oFreader.Read()) {
						// Las filas que otros añadieron después de indexar la tabla no son de este recordset
						if ((m_iRecordIndex = m_mElmsIpos.IndexOfKey(oFreader.GetInt32(elemIDiIndex))) == -1)
							continue;

						// Verifica que no sea uno eliminado
						if ((oElement = oFeatureCursor.GetElement(m_iRecordIndex, true)) != null && (oElement.State & eGeometryStates.Deleted)==0)
							pElements.Add(oElement);
					}
				}
				else {
					while(oFreader.Read()) {
						// Las filas que otros añadieron después de indexar la tabla no son de este recordset
						if ((m_iRecordIndex = m_mElmsIpos.IndexOfKey(oFreader.GetInt32(elemIDiIndex))) == -1)
							continue;

						// Obtiene el polígono
						if ((oElement = this.ReadElement(m_iRecordIndex)) != null && (oElement.State & eGeometryStates.Deleted)==0)
							pElements.Add(oElement);
					}
				}

				// Libera
				this.DisposeFreader(pDbConnection);
			}

			// Retorna
			return pElements;
		}

		internal ArrayList MyArrayListQuerySQL(string sSQLdef, DataTable oLkTableDef)
		{
			// Inicializa la colección
			ArrayList oFposList = new ArrayList();

			// Espera
			lock(m_oDbConnection) {
				// Apaga el puntero activo
				this.DisposeFreader(null);

				// Procesa la consulta
				bool bNeedFixPageCode = false;
				IDbConnection pDbConnection;
				IDataReader oFreader = this.ResolveQuerySQL(sSQLdef, oLkTableDef, ref bNeedFixPageCode, out pDbConnection);
				int elemIDiIndex = this.PrepareFreader(oFreader);

				// Lee los registros
				while (oFreader.Read()) {
					oFposList.Add(oFreader.GetInt32(elemIDiIndex));
				}

				// Libera
				this.DisposeFreader(pDbConnection);
			}

			// Retorna
			return oFposList;
		}
		
		/// <summary>
		/// Rutina para encontrar el campo objectid e inicalizar sus trash de búsqueda
		/// </summary>
		/// <returns></returns>
		protected virtual int PrepareFreader(IDataReader oFreader)
		{
			// Admite la situación
			this.DisposeFreader(null);

			// Guarda el puntero
			m_oFreader = oFreader;

			// Recorre los campos en busca del Id
			for (int i = 0, iCount = oFreader.FieldCount; i < iCount; i++)
				if (String.Compare(oFreader.GetName(i), m_sFdObjIDName, true) == 0)
					//Lee
					return i;

			// Retorna
			return -1;
		}
		
		/// <summary>
		/// Rutina para cerrar un posible IDataReader activo
		/// </summary>
		protected virtual void DisposeFreader(IDbConnection oDbConnection)
		{
			// Termina con el datareader
			if (m_oFreader != null) {
				m_oFreader.Close();
#if !WindowsCE
				m_oFreader.Dispose();
#endif
				m_oFreader = null;
			}

			// Termina con la conexión
			if (oDbConnection != null) {
				oDbConnection.Close();
				oDbConnection.Dispose();
			}

			// Inicializa
			m_iRecordIndex = -1;
		}

		internal cElement ReadElement(int index)
		{
			// Obtiene el elemento
			cElement oElement = new cElement();
			oElement.pExtent = new cExtent();
			if (!this.GetElementDef(index, oElement) || oElement.Geometry.NumPoints <= 0)
				return null;

			if (oElement.Geometry.NumParts > 1)
				oElement.Geometry.pIxParts = new int[oElement.Geometry.NumParts];
			oElement.Geometry.pPoints = new tPoint3D[oElement.Geometry.NumPoints];
			if (!this.GetElement(index, oElement, true))
				return null;

			// Retorna
			return oElement;
		}
		#endregion
	}
}
