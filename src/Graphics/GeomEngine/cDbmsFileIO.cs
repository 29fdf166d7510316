/*
 * Reads and writes the features of a layer stored in a relational database, whose layers, spatial
 * references and row-id columns are listed in the SDE_layers, SDE_spatial_references and
 * SDE_table_registry tables. Open and Create split the connection string and load that metadata
 * into static tables. All instances share these tables and reuse them while the connection stays
 * the same. Then the base class opens the source. m_oSdeLayer and the list of feature ids are set
 * only in GetRecordCount, so it must run before any element access. Each feature is a row of
 * f<layer id> holding extent, entity code, point count and a compressed geometry blob, joined by
 * id to an attribute table through its spatial column. GetElementDef and GetElement decode the row
 * that SetCurrentFpos selects, while UpdateElement encodes with WriteGeometryToBytes and writes
 * both tables, keeping the layer extent and an unset spatial reference up to date.
 */
#region Using directives.

using System;
using System.Collections;
using System.Collections.Generic; // IEnumerable
using System.Data;
using LORVETEC.Graphics;
using LORVETEC.Data;

#endregion

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Per-instance state is the resolved layer and the inherited reader and id list; the static
	/// fields below hold metadata shared by every instance and replaced whenever a different
	/// connection is initialized.
	/// </summary>
	class cDbmsFileIO : cGmdbFileIO
	{
		#region Attributes

		/// <summary>
		/// Keyed by lowercase "database.table" in InitSdeLayersInfo and PrepareFeatureDef, and
		/// looked up with the lowercased DbmsFeature value, so a feature name must be given in that
		/// same two-part form to be found.
		/// </summary>
		static Hashtable ms_oSdeLayers;		// of cSdeLayer; feature_name->cSdeLayer of all known feature classes
		/// <summary>
		/// Spatial references by SRID, read before the layers so each cSdeLayer can be built
		/// against them; an entry is removed when its layer definition is deleted.
		/// </summary>
		static cSdeSpatialReferences ms_oSdeSpatialIDs;
		/// <summary>
		/// Compared in InitSdeLayersInfo to decide whether the two static tables can be reused; it
		/// holds the connection as passed in, before key=value filtering.
		/// </summary>
		static string ms_sSdeConnection;	// connection the two tables above were read from
		/// <summary>
		/// Layer of the open feature; set only by GetRecordCount and cleared by Close, so element
		/// reads, writes and the SQL builders need GetRecordCount to have run first.
		/// </summary>
		cSdeLayer		m_oSdeLayer;

		#endregion

		#region Interface

		public cDbmsFileIO()
		{
			// Id column of the feature table f<layer id>; every query uses it as key column and it
			// receives the fid of each written element.
			m_sFdObjIDName = "fid";
		}
		~cDbmsFileIO() { Dispose(); }

		/// <summary>
		/// The decoded source name is split only so the metadata can be loaded from the plain
		/// connection; the base class still receives the whole source name.
		/// </summary>
		public override bool Open(string sSourceName, bool bReadOnly)
		{
            // Check for named database connection string...
            sSourceName = cGisFile.DecodeConnectionString(sSourceName);

            string sDbmsConnection = string.Empty;
            string sDbmsDatabase = string.Empty;
            string sDbmsFeature = string.Empty;
            // The three locals start empty because GetDatabaseName appends to the connection
            // string instead of assigning it.
            GetDatabaseName(sSourceName, ref sDbmsConnection, ref sDbmsDatabase, ref sDbmsFeature);
            InitSdeLayersInfo(sDbmsConnection);
            return base.Open(sSourceName, bReadOnly);
		}

		public override bool Create(String sSourceName, IGisRecordset oSeedRecordset, Hashtable oUserParameters)
        {
            // Check for named database connection string...
            sSourceName = cGisFile.DecodeConnectionString(sSourceName);

            string sDbmsConnection = string.Empty;
            string sDbmsDatabase = string.Empty;
            string sDbmsFeature = string.Empty;
            GetDatabaseName(sSourceName, ref sDbmsConnection, ref sDbmsDatabase, ref sDbmsFeature);
            InitSdeLayersInfo(sDbmsConnection);
            // Only a feature missing from the metadata cache gets a new layer definition, built
            // from the seed recordset on a short-lived connection; a known one is reused as it is.
            if (ms_oSdeLayers[sDbmsFeature.ToLower()] == null)
            {
                IDbConnection pDbConnection = AdoHelper.OpenConnection(sDbmsConnection);
                PrepareFeatureDef(pDbConnection, sDbmsFeature, oSeedRecordset);
                pDbConnection.Close();
                pDbConnection.Dispose();
                pDbConnection = null;
            }
            // Whatever the caller wanted, a created feature is opened writable.
            return base.Open(sSourceName, false);
        }

		/// <summary>
		/// With the layer cleared, GetRecordCount has to run again after a reopen before elements
		/// can be read.
		/// </summary>
		public override void Close()
		{
			m_oSdeLayer = null;
			m_oExtent = cExtent.Empty;
			base.Close();
		}

		/// <summary> Returns the .tcsde file for a given source Dbms database name.
		/// </summary>
        public static string GetIndexFileName(string sSourceName)
        {
            // A throwaway instance lets the static call reach the instance method; construction
            // only sets the id column name.
            cDbmsFileIO pDbmsFileIO = new cDbmsFileIO();
            return pDbmsFileIO.mGetIndexFileName(sSourceName);
        }

        /// <summary>
        /// Example: connection "Data Source=srv;" and feature "db.roads" give "Data
        /// Source=srv;DbmsFeature=db.roads;", the form GetDatabaseName splits again.
        /// </summary>
        public override string GetSourceName() { return string.Format("{0};DbmsFeature={1};", m_sDbConnection, m_sDbmsFeature); }

		public override int GetRecordCount()
		{
			// A positive count is kept, so the id list is built once; with a connection and a zero
			// count the list is rebuilt.
			if( m_oDbConnection == null || m_iRecordCount > 0 )
				return m_iRecordCount;
			
			// Get count from DQT file
			string sIndexFile = System.IO.Path.GetDirectoryName(m_sDbmsDatabase) + System.IO.Path.DirectorySeparatorChar + System.IO.Path.GetFileNameWithoutExtension(m_sDbmsDatabase) + "_" + m_sDbmsFeature + ".tcsde";
			bool bFoundIndex = false;
			int[] mElemsPos = null;
			// The index file lies beside m_sDbmsDatabase and is named after it and the feature,
			// e.g. .../sdebuff_srv.tcsde with feature db.roads gives
			// .../sdebuff_srv_db.roads.tcsde. Its header gives extent, record count and element
			// positions; a header without positions or records resets count and extent, and the
			// ids are then read from the database.
			if( IGisRecordset.ReadQuadTreeHeader(sIndexFile, ref m_oExtent, ref m_iRecordCount, ref mElemsPos) )
			{
				if( mElemsPos != null && m_iRecordCount > 0 )
				{
					// Each index position becomes both key and value, the same shape the database
					// path below produces.
					m_mElmsIpos = new cSortedList(m_iRecordCount);
					for( int i=0; i<m_iRecordCount; i++ )
						m_mElmsIpos.Add(mElemsPos[i], mElemsPos[i]);
                    mElemsPos = null;
					bFoundIndex = true;
				}
				else
				{
					m_iRecordCount = 0;
					m_oExtent.Dummy();
				}
			}
			
			// Check for known SDE layer info
			m_oSdeLayer = (cSdeLayer)ms_oSdeLayers[m_sDbmsFeature.ToLower()];
			// A feature absent from the metadata cache cannot be read, so the count fails with an
			// exception instead of returning.
			if( m_oSdeLayer == null )
				throw new Exception(string.Format("Error de acceso de feature de DBMS {0}", m_sDbmsFeature));
			// The attribute table's spatial column is the shape field name the base class works
			// with.
			m_sFdShapeName = m_oSdeLayer.SpatialColumn;
			
			// Get auxiliary recordset
			if( ! bFoundIndex )
			{
				// Without an index file the id list is rebuilt from the feature table, starting
				// from an empty list and a zero count.
				m_iRecordCount = 0;
				m_mElmsIpos = new cSortedList();
				IDataReader oFreader = null;
                // Field definitions are loaded on demand because the versioning branch looks up
                // the state column in them.
                if (UseVersionState == true && m_oFields == null)
                {
                    GetTableDef();
                }
				if( UseVersionState == true && m_oFields[Versioning.STATE_FDID] != null)
				{
                    // The state is a field of the attribute table, joined through its shape column.
                    oFreader = AdoHelper.OpenRecordset(m_oDbConnection, string.Format("SELECT [f{1}].{0},[{3}].[{2}] FROM [f{1}] INNER JOIN [{3}] ON [{3}].[{4}] = [f{1}].{0};",
                        m_sFdObjIDName, m_oSdeLayer.id_layer, Versioning.STATE_FDID, m_oSdeLayer.TableName, m_oSdeLayer.SpatialColumn));
					// Rows in the Deleted state stay in the list with a negated value, e.g. fid 42
					// is stored as key 42 with value -42, so indexes stay stable while the value
					// marks the deletion.
					while( oFreader.Read() )
					{
						int iElemFpos = oFreader.GetInt32(0);
                        Versioning.eVersionStates iState = (Versioning.eVersionStates)oFreader.GetInt32(1);
						m_mElmsIpos.Add(iElemFpos, iState == Versioning.eVersionStates.Deleted ? -iElemFpos : iElemFpos);
						m_iRecordCount++;
					}
				}
				else
				{
                    // Without versioning every fid is its own key and value.
                    oFreader = AdoHelper.OpenRecordset(m_oDbConnection, string.Format("SELECT {0} FROM f{1};", m_sFdObjIDName, m_oSdeLayer.id_layer));
					while( oFreader.Read() )
					{
						int iElemFpos = oFreader.GetInt32(0);
						m_mElmsIpos.Add(iElemFpos, iElemFpos);
						m_iRecordCount++;
					}
				}
				oFreader.Close();
				oFreader.Dispose();
				
                // The extent then comes from the layer metadata, after AssignShapeTypeZ has been
                // given the open connection; the shape type below is copied from the layer on both
                // paths.
                m_oSdeLayer.AssignShapeTypeZ(m_oDbConnection);
				m_oExtent = m_oSdeLayer.oExtent;
			}
			
			// Update local shape types
			m_eShapeType = m_oSdeLayer.ShapeType;
			
			return m_iRecordCount;
		}

        /// <summary>
        /// Queries name the feature in brackets; it is replaced by the attribute table name, e.g.
        /// "[db.roads]" becomes "[roads]" when that is TableName, before the base class runs the
        /// SQL.
        /// </summary>
        public override IDataReader ResolveQuerySQL(string sSQLdef, DataTable oLkTableDef, ref bool bNeedFixPageCode, out IDbConnection pDbConnection)
        {
            sSQLdef = sSQLdef.Replace("[" + m_sDbmsFeature + "]", "[" + m_oSdeLayer.TableName + "]");
            return base.ResolveQuerySQL(sSQLdef, oLkTableDef, ref bNeedFixPageCode, out pDbConnection);
        }

		/// <summary>
		/// Returns the system SRS of the feature's spatial reference, or 0 when the feature is
		/// unknown, has no spatial reference, or any step throws.
		/// </summary>
		public override int GetSRS(string sSourceName)
		{
			int iSRS = 0;
			try
			{
				string sDbmsConnection = string.Empty;
                string sDbmsDatabase = string.Empty;
                string sDbmsFeature = string.Empty;
				GetDatabaseName(sSourceName, ref sDbmsConnection, ref sDbmsDatabase, ref sDbmsFeature);
                // Loading the metadata here lets the SRS be read without opening the feature
                // first.
                InitSdeLayersInfo(sDbmsConnection);

                if (ms_oSdeLayers.ContainsKey(sDbmsFeature.ToLower()))
				{
                    cSdeLayer pSdeLayer = (cSdeLayer)ms_oSdeLayers[sDbmsFeature.ToLower()];
					if( pSdeLayer.sr != null )
						iSRS = pSdeLayer.sr.SystemSRS;
				}
			}
			catch(Exception ex)
			{
				string sMsg = ex.Message;
			}
			return iSRS;
		}

		/// <summary>
		/// Reads only the header columns of the element's row and leaves the blob to GetElement,
		/// which relies on the NumPoints set here to size its array and bound its decode.
		/// </summary>
		public override bool GetElementDef(int index, cElement oElement)
		{
			if( m_oDbConnection == null )
				return false;

			bool bRet = true;
			
			// SetCurrentFpos places m_oFreader on the row of the fid stored at this index; false
			// means no row was found.
			if( ! SetCurrentFpos(index) )
				return false;

            oElement.id = index;

			// numofpts already counts the closing points the writer added, so the array has room
			// for them.
			oElement.Geometry.NumParts = 0;
			oElement.Geometry.NumPoints = Convert.ToInt32( m_oFreader.GetValue(m_oFreader.GetOrdinal("numofpts")) );

			int iLayerType = Convert.ToInt32( m_oFreader.GetValue(m_oFreader.GetOrdinal("entity")) );
			// Codes are the inverse of UpdateElement's mapping: 1 point, 2 and 4 line, 8 polygon,
			// 0 undefined; any other code leaves the type as it was and makes the result false.
			switch(iLayerType)
			{
				case 1: oElement.Type = eGeometryTypes.Point; break;
				case 2: case 4: oElement.Type = eGeometryTypes.Line; break;
				case 8: oElement.Type = eGeometryTypes.Polygon; break;
				case 0: oElement.Type = eGeometryTypes.Undefined; break;
				default: bRet = false; break;
			}

			// Undefined elements get no extent and return false.
			if( oElement.Type != eGeometryTypes.Undefined )
			{
				oElement.pExtent.xLow =  m_oFreader.GetDouble(m_oFreader.GetOrdinal("eminx"));
				oElement.pExtent.xHigh = m_oFreader.GetDouble(m_oFreader.GetOrdinal("emaxx"));
				oElement.pExtent.yLow =  m_oFreader.GetDouble(m_oFreader.GetOrdinal("eminy"));
				oElement.pExtent.yHigh = m_oFreader.GetDouble(m_oFreader.GetOrdinal("emaxy"));
				
				object oZmin = m_oFreader.GetValue(m_oFreader.GetOrdinal("eminz"));
				object oZmax = m_oFreader.GetValue(m_oFreader.GetOrdinal("emaxz"));
				// Z bounds are taken only when both columns hold values, so a 2D row keeps
				// whatever Z extent the element already had.
				if( oZmin.GetType() != typeof(System.DBNull) &&
					oZmax.GetType() != typeof(System.DBNull) )
				{
					oElement.pExtent.zLow =  Convert.ToDouble(oZmin);
					oElement.pExtent.zHigh = Convert.ToDouble(oZmax);
				}
			}

			return ( oElement.Type != eGeometryTypes.Undefined ) ? bRet : false;
		}

		/// <summary>
		/// Decodes the blob written by WriteGeometryToBytes into the element's point array and part
		/// indexes, then reads properties if asked; an empty blob returns false.
		/// </summary>
		public override bool GetElement(int index, cElement oElement, bool bReadingProperties)
		{
			if( m_oDbConnection == null )
				return false;
			bool bSuccess = false;
			if( ! SetCurrentFpos(index) )
				return false;

			byte[] bData = (byte[])m_oFreader.GetValue(m_oFreader.GetOrdinal("points"));
			if( bData.GetLength(0) > 0 )
			{
				ArrayList arnNullAt = new ArrayList();
				
				int nPnts = oElement.Geometry.NumPoints;
				// An existing array is reused as it is, so it must hold at least NumPoints
				// entries.
				if( nPnts > 0 && oElement.Geometry.pPoints == null )
					oElement.Geometry.pPoints = new tPoint3D[nPnts];
				tPoint3D[] xyzPnts = oElement.Geometry.pPoints;

				// Read gemetry from BYTES binary structure
				byte[] bLocalData = new byte[8];
				// The first 8 bytes are the header: the writer stores the encoded length at offset
				// 0 and its 3D flag in byte 5.
				for(int i=0; i<8; i++) { bLocalData[i] = bData[i]; }

				int iCntrPos;
				int numPnts=0;
				int deltaY=0;
				int Xcum=0, Ycum=0, Zcum=0;
				int numBits=0;
				// prvX/prvY hold where the last ring closed and rmvX/rmvY where the current ring
				// started, both in scaled integer units.
				int prvX=-1, prvY=-1;
				int rmvX=0, rmvY=0;
				bool bFirstPnt = true;

				// iFrntByte walks the variable-length integers after the header; iCntrPos, the
				// stored length plus 8, is where encoded data ends, and both loops stop there.
				int iFrntByte = 8;
				
				// Space to next element definition
				iCntrPos = 8 + GpcHelper.ConvertBitsToInt32(bLocalData, 0, ref numBits);

				// Byte 5 carries the flag WriteGeometryToBytes sets when the element's extent is
				// 3D.
				bool bHas3D = ! (GpcHelper.ConvertByteTo8Bits(bLocalData[5])[7] == 0);

                // Stored integers are scaled distances from the layer origin, so dividing by the
                // scale undoes the writer: origin x 100 and scale 10000 turn a running sum of 2500
                // into 100.25. X and Y share the X scale.
                double dMaxDigPrec = 1.0 / m_oSdeLayer.sr.OrgScale.x;
                double dMaxZDigPrec = 1.0 / m_oSdeLayer.sr.OrgScale.z;
                double dOffsetX = m_oSdeLayer.sr.OrgOffset.x;
                double dOffsetY = m_oSdeLayer.sr.OrgOffset.y;
                double dOffsetZ = m_oSdeLayer.sr.OrgOffset.z;

				// Each step reads an X then a Y delta; i advances only for points, not for part
				// markers, so markers use no array slot.
				for(int i=0; (iFrntByte<iCntrPos && i<oElement.Geometry.NumPoints); )
				{
					// Space increment for current element
					numPnts = GpcHelper.ConvertBitsToInt32(bData, iFrntByte, ref numBits);
					iFrntByte += numBits;
					
					// Vertex reference
					deltaY = GpcHelper.ConvertBitsToInt32(bData, iFrntByte, ref numBits);
					iFrntByte += numBits;

					// Is new part ?
					if( numPnts == -1 && deltaY == 0 )
					{
						// A ring found closed above has already stored this start
						if( arnNullAt.Count == 0 || (int)arnNullAt[arnNullAt.Count-1] != i )
							arnNullAt.Add(i);	// Store next pashe start index
					}
					else
					{
						// Deltas accumulate across parts because the writer takes each one from
						// the previous written point, whatever part it was in.
						Xcum += numPnts;
						Ycum += deltaY;
						xyzPnts[i].x = dOffsetX + (Xcum * dMaxDigPrec);
						xyzPnts[i].y = dOffsetY + (Ycum * dMaxDigPrec);
						++i;

						// Store trimming indexes
						if( bFirstPnt )
						{
							// The first point of each ring is kept so a later point with the same
							// coordinates is recognized as its closing point.
							rmvX = Xcum;
							rmvY = Ycum;
							bFirstPnt = false;
						}
						else if( (i < oElement.Geometry.NumPoints && rmvX == Xcum && rmvY == Ycum) ||
							(prvX == Xcum && prvY == Ycum) )
						{
							// A point repeating the coordinates of the last closure moves that
							// part start here: the previous entry is dropped and the current index
							// added instead.
							if(prvX == Xcum && prvY == Ycum) arnNullAt.RemoveAt(arnNullAt.Count-1);
							prvX = Xcum;
							prvY = Ycum;
							// i was already advanced, so the next part starts right after the
							// closing point; a ring written as 5 points whose fifth equals the
							// first records 5. The i < NumPoints test stops the element's last
							// closing point from adding an empty part.
							arnNullAt.Add(i);
							bFirstPnt = true;
						}
					}
				}

				// Read height
				if( bHas3D )
				{
					// Z deltas follow all XY pairs, one per point in the same order, accumulated
					// from the Z origin with the Z scale.
					for(int i=0; (iFrntByte<iCntrPos && i<oElement.Geometry.NumPoints); i++)
					{
						numPnts = GpcHelper.ConvertBitsToInt32(bData, iFrntByte, ref numBits);
						iFrntByte += numBits;
						Zcum += numPnts;
						xyzPnts[i].z = dOffsetZ + (Zcum * dMaxZDigPrec);
					}
				}

				// Read element properties
				bSuccess = bReadingProperties ? GetElementProps(index, oElement) : true;

				// Recorded starts become pIxParts followed by the total count; 10 points with one
				// closure at 5 give NumParts 2 and pIxParts {5, 10}. With no starts the element
				// keeps NumParts 0 from GetElementDef.
				if( arnNullAt.Count>0 )
				{
					oElement.Geometry.NumParts = arnNullAt.Count+1;
					oElement.Geometry.pIxParts = new int[oElement.Geometry.NumParts];
					int i=0, iLen=arnNullAt.Count;
					for(; i<iLen; i++)
						oElement.Geometry.pIxParts[i] = (int)arnNullAt[i];
					oElement.Geometry.pIxParts[i] = nPnts;
				}
				
				// Change Y order 
				oElement.Geometry.SwapPoints();
			}
			return bSuccess;
		}

		/// <summary>
		/// Shared by append and update: writes the feature row of f&lt;layer id&gt; and the
		/// attribute row and returns the fid, or -1 for an undefined element or a failed write;
		/// bAddingRecord is passed to UpdateDbProperties and iElemFpos -1 asks for a new fid.
		/// </summary>
		private int UpdateElement(cElement oElement, cProperty[] oUseProperties, bool bAddingRecord, int iElemFpos)
		{
			if( oElement.Type == eGeometryTypes.Undefined )
				return -1;
			
			// [m_oSdeLayer.ObjectColumn] = Optional Column Ref
			// [m_oSdeLayer.TableName]    = <NONE>

			// Check for already existing object properties link... (use oUseProperties if defined)
			ArrayList pElemProps = new ArrayList(IGisRecordset.GetElementLkProps(
				(oUseProperties == null) ? oElement.pProperties : oUseProperties, 
				m_oFields, null, m_oSdeLayer.ObjectColumn, m_oSdeLayer.ObjectColumn, ref m_iLkFdIndex));
			cProperty oPosProp = null;
			// When the layer has a row-id column, that property is forced to the front of the
			// attribute list; on insert it gets the fid, or null while no fid was given.
			if( m_oSdeLayer.ObjectColumn != null && m_oSdeLayer.ObjectColumn.Length>0 )
			{
				oPosProp = cProperty.GetProperty(m_oSdeLayer.ObjectColumn, pElemProps);
				if( oPosProp == null )
				{
					pElemProps.Insert(0, oPosProp = new cProperty(m_oSdeLayer.ObjectColumn, ePropertyTypes.Integer, null));
				}
				if( bAddingRecord )
				{
					if( iElemFpos != -1 )
						oPosProp.Value = iElemFpos; 
					else
						oPosProp.Value = null;
				}
			}

			// The attribute table's spatial column carries the fid, the join key used by
			// SetCurrentFpos and the SQL builders.
			cProperty oShapeProp = cProperty.GetProperty(m_oSdeLayer.SpatialColumn, pElemProps);
			if( oShapeProp == null )
				pElemProps.Add(oShapeProp = new cProperty(m_oSdeLayer.SpatialColumn, ePropertyTypes.Integer, null));
			cExtent oElmExt = oElement.GetExtent();

			// Types other than point, line and polygon store 0, which GetElementDef reads back as
			// undefined.
			int iEntity = 0;			//applies to all (maybe except raster)
			switch( oElement.Type )
			{
				case eGeometryTypes.Point: iEntity = 1; break;
				case eGeometryTypes.Line: iEntity = 2; break;
				case eGeometryTypes.Polygon: iEntity = 8; break;
				default: iEntity = 0; break;
			}

			// Get max FID
			if( iElemFpos == -1 )
			{
				// A new fid is one more than the largest in the feature table, e.g. MAX 41 gives
				// 42; when the query returns no row, the list count plus one is used.
				IDbCommand pDbCommand = m_oDbConnection.CreateCommand();
				pDbCommand.CommandType = CommandType.Text;
				pDbCommand.CommandText = string.Format("SELECT MAX({0}) AS max_id FROM [f{1}];", this.m_sFdObjIDName, this.m_oSdeLayer.id_layer);
				IDataReader pDbReader = pDbCommand.ExecuteReader(CommandBehavior.SingleRow);
				if( pDbReader.Read() )
					iElemFpos = ClassHelper.ToInt32(pDbReader.GetValue(0))+1;
				pDbReader.Dispose();
				pDbCommand.Dispose();
			
				if( iElemFpos == -1 )
					iElemFpos = m_mElmsIpos.Count+1;
			}

			ArrayList pFldProps = new ArrayList();

			// Set only now that the fid is known, so the attribute row links to this feature row.
			oShapeProp.Value = iElemFpos;

            int iNumTotPoints = 0;
			// Must precede encoding: for an empty layer with an unset origin it fixes the offsets
			// and scales WriteGeometryToBytes reads from the spatial reference.
			this.PrepareSpatialReference(oElmExt);
			// The compressed shape is the geometry blob that UpdateDbProperties passes as a parameter.
			pFldProps.Add(new cProperty("points", ePropertyTypes.Geometry, WriteGeometryToBytes(oElement, this.m_oSdeLayer.sr, out iNumTotPoints)));
			pFldProps.Add(new cProperty(this.m_sFdObjIDName, ePropertyTypes.Integer, iElemFpos)); 
			// numofpts stores the encoder's count, closing points included, so GetElementDef sizes
			// the reader's array to match.
			pFldProps.Add(new cProperty("numofpts", ePropertyTypes.Integer, iNumTotPoints));
			pFldProps.Add(new cProperty("entity", ePropertyTypes.Integer, iEntity));
			pFldProps.Add(new cProperty("eminx", ePropertyTypes.Float, oElmExt.xLow));
			pFldProps.Add(new cProperty("eminy", ePropertyTypes.Float, oElmExt.yLow));
			pFldProps.Add(new cProperty("emaxx", ePropertyTypes.Float, oElmExt.xHigh));
			pFldProps.Add(new cProperty("emaxy", ePropertyTypes.Float, oElmExt.yHigh));
			pFldProps.Add(new cProperty("eminz", ePropertyTypes.Float, oElmExt.zLow));
			pFldProps.Add(new cProperty("emaxz", ePropertyTypes.Float, oElmExt.zHigh));
			pFldProps.Add(new cProperty("min_measure", ePropertyTypes.Float, 0));
			pFldProps.Add(new cProperty("max_measure", ePropertyTypes.Float, 0));

			// Set other shape metadata
			if( oElement.Type != eGeometryTypes.Point )
				pFldProps.Add(new cProperty("Len", ePropertyTypes.Float, oElement.GetPerimeter()));
			else
				pFldProps.Add(new cProperty("Len", ePropertyTypes.Float, 0));
			// Only polygons get a computed area; other types store 0, as points do for Len.
			if( oElement.Type == eGeometryTypes.Polygon )
				pFldProps.Add(new cProperty("Area", ePropertyTypes.Float, oElement.GetArea()));
			else
				pFldProps.Add(new cProperty("Area", ePropertyTypes.Float, 0));
			
			// Update on DBMS (optional property is fixed)			
			ReleaseCurrentFpos();

            string sNewGUID;
            // The feature row is written first; only when that succeeds is the layer extent in the
            // metadata widened, and a failure returns -1 before the attribute row is touched.
            if (IGisRecordset.UpdateDbProperties(pFldProps, oElmExt, this.m_oDbConnection, bAddingRecord, "f" + this.m_oSdeLayer.id_layer, this.m_sFdObjIDName, null, out sNewGUID))
                this.WriteElementHeader(this.m_oDbConnection, oElmExt);
            else
                return -1;
			// The attribute row is written with the row-id column as key column and oPosProp as
			// key property; a failure here also returns -1.
			if( pElemProps.Count > 0 )
			{
				if( ! IGisRecordset.UpdateDbProperties(pElemProps, oElmExt, this.m_oDbConnection, bAddingRecord, this.m_oSdeLayer.TableName, this.m_oSdeLayer.ObjectColumn, oPosProp, out sNewGUID) )
					return -1;
				return iElemFpos;
			}
		
			return iElemFpos;
		}

		/// <summary>
		/// Appends ask UpdateElement for a fresh fid.
		/// </summary>
		public override int AppendElement(cElement oElement, cProperty[] oUseProperties)
		{
			return MyAppendElement(oElement, oUseProperties, -1);
		}
		/// <summary>
		/// A written element is added to the id list, fid as key and value, and counted, so indexes
		/// reach it without rereading the table.
		/// </summary>
		internal override int MyAppendElement(cElement oElement, cProperty[] oUseProperties, int iElemFpos)
		{
			int iNextFpos = UpdateElement(oElement, oUseProperties, true, iElemFpos);
			if( iNextFpos != -1 )
			{
				m_mElmsIpos.Add(iNextFpos, iNextFpos);
				m_iRecordCount++;
				return iNextFpos;
			}
			return -1;
		}

		/// <summary>
		/// Updates reuse the fid stored at that index, so the element keeps its id and rows are
		/// updated instead of inserted.
		/// </summary>
		public override int UpdateElement(int index, cElement oElement, cProperty[] oUseProperties)
		{
			if( index<0 || index>=m_mElmsIpos.Count )
				return -1;
			int iElemFpos = (int)m_mElmsIpos.GetByIndex(index);
			return UpdateElement(oElement, oUseProperties, false, iElemFpos);
		}

		/// <summary>
		/// Deletes the feature row and the attribute row on a connection opened from
		/// m_sDbConnection, then marks the index -1 so a second delete of it returns false; any
		/// database error returns false without setting the mark.
		/// </summary>
		public override bool DeleteElement(int index)
		{
			if( index<0 || index>=m_mElmsIpos.Count )
				return false;
			int iDelPos = (int)m_mElmsIpos.GetByIndex(index);
			if( iDelPos == -1 )
				return false;
			try
			{
				IDbConnection pHandle = AdoHelper.OpenConnection(m_sDbConnection); 
				IDbCommand pCommand = pHandle.CreateCommand();
				pCommand.CommandType = CommandType.Text;

				// delete feature
				pCommand.CommandText = string.Format("DELETE FROM [f{0}] WHERE [{1}]={2};",
					m_oSdeLayer.id_layer, m_sFdObjIDName, iDelPos);
				pCommand.ExecuteNonQuery();

				// delete shape from common layer
				pCommand.CommandText = string.Format("DELETE FROM [{0}] WHERE [{1}]={2};",
					m_oSdeLayer.TableName, m_oSdeLayer.SpatialColumn, iDelPos);
				pCommand.ExecuteNonQuery();

				// dispose
				pCommand.Dispose();
				pHandle.Close();
				pHandle.Dispose();

				// Set deleted
				m_mElmsIpos.SetByIndex(index, -1);
				return true;
			}
			catch(Exception ex)
			{
				string sMsg = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Spatial and attribute filters become SQL on the joined tables through the two builders
		/// below.
		/// </summary>
		public override bool CanResolveSpatialSQLs() { return true; }
		/// <summary>
		/// Selects rows whose extent overlaps the box. Bounds are padded by 0.005 and rounded to
		/// two decimals, so the rounded box never shrinks: xLow 12.3456 becomes 12.3406, written
		/// 12.34.
		/// </summary>
		internal override string GetResolvingSpatialSQL(cExtent oExtent)
		{
			return string.Format(@"SELECT [{1}].*, fid, entity, numofpts, eminx, eminy, emaxx, emaxy, eminz, emaxz, points FROM [{1}] INNER JOIN [f{0}] ON [{1}].[{3}] = [f{0}].[{2}] WHERE (emaxx>={4} AND eminx<={6} AND emaxy>={5} AND eminy<={7});",
				m_oSdeLayer.id_layer, m_oSdeLayer.TableName, m_sFdObjIDName, m_oSdeLayer.SpatialColumn,
				(oExtent.xLow-0.005).ToString("##0.00", ClassHelper.EngCultureInfo), (oExtent.yLow-0.005).ToString("##0.00", ClassHelper.EngCultureInfo),
				(oExtent.xHigh+0.005).ToString("##0.00", ClassHelper.EngCultureInfo), (oExtent.yHigh+0.005).ToString("##0.00", ClassHelper.EngCultureInfo));												
		}
		
		/// <summary>
		/// Same join and columns as the spatial builder, with the caller's condition inserted as
		/// the WHERE clause as given.
		/// </summary>
		internal override string GetResolvingAlphaNmSQL(string sSQLWhere)
		{
			return string.Format(@"SELECT [{1}].*, fid, entity, numofpts, eminx, eminy, emaxx, emaxy, eminz, emaxz, points FROM [{1}] INNER JOIN [f{0}] ON [{1}].[{3}] = [f{0}].[{2}] WHERE {4};",
				m_oSdeLayer.id_layer, m_oSdeLayer.TableName, m_sFdObjIDName, m_oSdeLayer.SpatialColumn, sSQLWhere);												
		}

		#region Internal tools
		
        /// <summary>
        /// Keeps m_oExtent as the union of written extents, copying the first while the count is
        /// still zero, and saves it as the layer extent in SDE_layers; it runs after each
        /// successful feature write, before MyAppendElement increments the count.
        /// </summary>
        protected override void WriteElementHeader(IDbConnection oDbConnection, cExtent oExtent)
        {
			// Add to Features file extent
			if(m_iRecordCount == 0)
                this.m_oExtent.Copy(oExtent);
			else
                this.m_oExtent.Add(oExtent);

			IDbCommand theCommand = this.m_oDbConnection.CreateCommand();
			theCommand.CommandType = CommandType.Text;
			// The culture passed to Format fixes how the numbers are written into the SQL,
			// whatever the thread culture is.
			try
			{
				// Update metadata extent
                theCommand.CommandText = string.Format(ClassHelper.EngCultureInfo, @"UPDATE [SDE_layers] SET minx={0}, miny={1}, maxx={2}, maxy={3} WHERE layer_id = {4};",
					this.m_oExtent.xLow, this.m_oExtent.yLow, this.m_oExtent.xHigh, this.m_oExtent.yHigh, this.m_oSdeLayer.id_layer);
				theCommand.ExecuteNonQuery();
			}
			finally
			{
				theCommand.Dispose();
			}
		}

		/// <summary>
		/// The spatial reference of an empty layer takes the extent of its first element as origin,
		/// with scale 10000, before that element is encoded with it.
		/// </summary>
		private void PrepareSpatialReference(cExtent oExtent)
		{
			IDbCommand theCommand = this.m_oDbConnection.CreateCommand();
			theCommand.CommandType = CommandType.Text;
			try
			{
				cSdeSpatialReference theSdeSR = this.m_oSdeLayer.sr;
				// check spatial reference is empty  
				if( this.m_iRecordCount == 0 && (theSdeSR != null) && theSdeSR.OrgOffset.IsEmpty() )
				{
					// Only an origin still at 0,0 in the database is replaced; a first element
					// with low corner (500.2, 300.7) makes that corner the X/Y offset, with XY
					// scale 10000.
					int nSRID = this.m_oSdeLayer.id_sr;
					theCommand.CommandText = string.Format(ClassHelper.EngCultureInfo, @"SELECT FalseX, FalseY FROM [SDE_spatial_references] WHERE SRID={0};", nSRID);
					IDataReader theDataReader = theCommand.ExecuteReader(CommandBehavior.SingleRow);
					if( theDataReader.Read() )
					{
						double dOffSetX = ClassHelper.ToDouble(theDataReader.GetValue(0));
						double dOffSetY = ClassHelper.ToDouble(theDataReader.GetValue(1));
						theDataReader.Dispose();
						if( dOffSetX == 0 && dOffSetY == 0 )
						{
							double dOffSetZ, dScaleZ;

							// Updates SRS Structure values
							theSdeSR.OrgOffset.x = dOffSetX = oExtent.xLow;
							theSdeSR.OrgOffset.y = dOffSetY = oExtent.yLow;
							theSdeSR.OrgOffset.z = dOffSetZ = oExtent.zLow;

							theSdeSR.OrgScale.x = theSdeSR.OrgScale.y = 10000.0;
							// The Z offset is the extent's low Z; the Z scale is 10000 for 3D
							// shape types and 100000 otherwise.
							theSdeSR.OrgScale.z = dScaleZ = IGisRecordset.Is3D(this.GetShapeType()) ? 10000 : 100000;

							// Update DB with new values
							theCommand.CommandText = string.Format(ClassHelper.EngCultureInfo, @"UPDATE [SDE_spatial_references] SET FalseX={0}, FalseY={1}, XYunits={2}, FalseZ={3}, Zunits={4} WHERE SRID={5};",
								dOffSetX, dOffSetY, theSdeSR.OrgScale.x, dOffSetZ, dScaleZ, nSRID);
							// Memory and database get the same values, so later encodes and reads
							// use the same origin.
							theCommand.ExecuteNonQuery();
						}
					}
				}
			}
			finally
			{
				theCommand.Dispose();
			}
		}
        #endregion

        #region GDBMS database static management

        /// <summary>
        /// Builds the layer with CreateSdeLayer from the seed's adjusted fields and shape type and
        /// caches it under the same lowercase "database.table" key used elsewhere; any error
        /// returns false.
        /// </summary>
        protected override bool PrepareFeatureDef(IDbConnection oDbConnection, string sDbmsFeature, IGisRecordset oSeedRecordset)
		{
            try
            {
                cFieldsDef oTableDef = this.PrepareTableDef(oSeedRecordset);
                cSdeLayer pSdeLayer = cSdeLayer.CreateSdeLayer(oDbConnection, sDbmsFeature, oSeedRecordset.GetShapeType(), oTableDef, ms_oSdeSpatialIDs);
                ms_oSdeLayers.Add(string.Format("{0}.{1}", pSdeLayer.DatabaseName, pSdeLayer.TableName).ToLower(), pSdeLayer );
                return true;
            }
            catch(Exception ex)
            {
                string sMsg = ex.Message;
                return false;
            }
		}

		/// <summary>
		/// Cache and spatial-reference entries are removed only when the layer drops its
		/// definition; the result is true unless an exception is thrown.
		/// </summary>
		internal override bool DeleteFeatureDef()
		{
            try
            {
                ReleaseCurrentFpos();
                if (m_oSdeLayer.DeleteFeatureDef(m_oDbConnection))
				{
					string sKeyLayer = m_oSdeLayer.DatabaseName + "." + m_oSdeLayer.TableName;
					ms_oSdeLayers.Remove( sKeyLayer.ToLower() );
					ms_oSdeSpatialIDs.Remove( m_oSdeLayer.id_sr );
				}
                return true;
            }
            catch(Exception ex)
            {
                string sMsg = ex.Message;
                return false;
            }
		}

		/// <summary>
		/// Copies the seed's field definitions so that SHAPE is Integer and ObjectID sits at
		/// position 0; a missing SHAPE is inserted first, so when both are missing the order is
		/// ObjectID, SHAPE.
		/// </summary>
		protected override cFieldsDef PrepareTableDef(IGisRecordset oSeedRecordset)
        {
			cFieldsDef theFields = new cFieldsDef(oSeedRecordset.GetTableDef());
			// Fix Shape column as Integer
			cFieldDef theField = theFields["SHAPE"];
			if( theField != null )
				theField.Type = ePropertyTypes.Integer;
			else 
				theFields.Insert(0, new cFieldDef("SHAPE", ePropertyTypes.Integer));
			
			// Fix Link column as Integer
			theField = theFields["ObjectID"];
			if( theField != null )
			{
                theFields.Remove(theField);
				theFields.Insert(0, theField);
			}
            else
            {
                theFields.Insert(0, new cFieldDef("ObjectID", ePropertyTypes.Integer));
            }

			return theFields;
        }

		/// <summary>
		/// Places m_oFreader on the joined row for the id stored at index, reusing it when the same
		/// index is asked again; the query is prepared once with an id parameter and rerun with
		/// each new id.
		/// </summary>
		protected override bool SetCurrentFpos(int index)
		{
			// The stored value, not the index, is the fid looked up; a negated or -1 entry is
			// passed as it is.
			int iCurrent = (int)m_mElmsIpos.GetByIndex(index);
			if( index==m_iRecordIndex && m_oFreader!=null )
				return true;
			if( m_oDbConnection != null && m_sDbmsFeature.Length>0 )
			{
				// The index is recorded before the query runs, and a later call with it reuses the
				// reader only while the reader is non-null.
				m_iRecordIndex = index;
				if( m_oFreader != null )
				{
					m_oFreader.Close();
					m_oFreader.Dispose();
					m_oFreader = null;
				}

                if (m_oDbCommand == null)
                {
                    m_oDbCommand = m_oDbConnection.CreateCommand();
                    m_oDbCommand.CommandText = string.Format(@"SELECT [{0}].*, [f{1}].* FROM [{0}] INNER JOIN [f{1}] ON [{0}].[{2}] = [f{1}].[{3}] WHERE [{3}] = ?;",
					    m_oSdeLayer.TableName, m_oSdeLayer.id_layer, m_oSdeLayer.SpatialColumn, m_sFdObjIDName);
					m_oDbCommand.Parameters.Add( AdoHelper.CreateParameter(m_oDbCommand, "id", typeof(int)) );
                    m_oDbCommand.Prepare();
                }

				((IDataParameter)m_oDbCommand.Parameters[0]).Value = iCurrent;
                m_oFreader = m_oDbCommand.ExecuteReader();
                // Read returning false means no row matched the id, which callers report as
                // failure.
                return m_oFreader.Read();
			}
			return false;
		}

        /// <summary>
        /// Fills the static tables with spatial references, layers and row-id columns, skipping the
        /// work when they already hold layers read from the same connection string.
        /// </summary>
        private void InitSdeLayersInfo(string sSdeConnection)
		{
			string sSdeAltConn = string.Empty;
			// Layer and spatial-reference metadata are loaded once per connection and shared by all
			// instances; a non-empty table read from the same connection means it is already loaded.
			if( ms_oSdeLayers != null && ms_oSdeLayers.Count>0 && sSdeConnection == ms_sSdeConnection )
                return;
			ms_sSdeConnection = sSdeConnection;

			// New tables replace the old ones, and lookups by every instance then use the tables
			// of this connection.
			ms_oSdeLayers = new Hashtable();
			ms_oSdeSpatialIDs = new cSdeSpatialReferences();

			// The metadata is read from the user's database, where CreateSdeLayer writes it.
			string[] arrConn = sSdeConnection.Split(';');

            cSdeLayer pSdeLayer;
            // Only key=value items are kept: "Data Source=srv;Initial Catalog=db;;" keeps the
            // first two, and an item whose value contains '=' is dropped too.
            for (int i = 0; i < arrConn.GetLength(0); i++)
			{
				string[] arrItems = arrConn[i].Split('=');
				if( arrItems.GetLength(0) == 2 )
					sSdeAltConn += arrConn[i]+";";
			}
			
			// Open connnection
            IDbConnection pDbConnection = AdoHelper.OpenConnection(sSdeAltConn);
			
			// Retrieve spatial identifier info
			cSdeSpatialReference theSdeSR = null;
            IDataReader pDbReader = null;
			// Spatial references load first because each cSdeLayer is built against
			// ms_oSdeSpatialIDs.
			pDbReader = AdoHelper.OpenRecordset(pDbConnection, "SELECT srid, falsex, falsey, falsez, xyunits, zunits, srtext FROM [SDE_spatial_references];");
			while( pDbReader.Read() )
			{
				theSdeSR = new cSdeSpatialReference(pDbReader);
				ms_oSdeSpatialIDs.Add(theSdeSR.id_sr, theSdeSR);
			}
			pDbReader.Close();
			pDbReader.Dispose();
			
			// Retrieve layer info
			pDbReader = AdoHelper.OpenRecordset(pDbConnection, "SELECT layer_id, srid, database_name, table_name, spatial_column, eflags, minx, miny, maxx, maxy FROM [SDE_layers];");
			while( pDbReader.Read() )
			{
                pSdeLayer = new cSdeLayer(pDbReader, ms_oSdeSpatialIDs);
				// Hashtable.Add throws on a duplicate key, so each database.table pair must occur
				// once in SDE_layers.
				ms_oSdeLayers.Add(string.Format("{0}.{1}", pSdeLayer.DatabaseName, pSdeLayer.TableName).ToLower(), pSdeLayer );
			}
			pDbReader.Close();
			pDbReader.Dispose();

            // Optional row id column
            pDbReader = AdoHelper.OpenRecordset(pDbConnection, "SELECT database_name, table_name, rowid_column FROM [SDE_table_registry];");
            while (pDbReader.Read())
			{
                string database_name = pDbReader.GetValue(0).ToString();
                string table_name = pDbReader.GetValue(1).ToString();
                string sFeatureName = string.Format("{0}.{1}", database_name, table_name).ToLower();

                object rowid_column = pDbReader.GetValue(2);
                // A registry row sets the row-id column of a known layer; rows for tables without
                // a layer are ignored.
                if (rowid_column != null && ms_oSdeLayers.ContainsKey(sFeatureName))
                {
                    pSdeLayer = (cSdeLayer) ms_oSdeLayers[sFeatureName];
                    pSdeLayer.ObjectColumn = rowid_column.ToString();
                }
			}
            pDbReader.Close();
			pDbReader.Dispose();
			
            pDbConnection.Dispose();
			pDbConnection = null;
		}
		#endregion

		#endregion

		#region Session On Demand GMDB Connections

		/// <summary>
		/// A two-part name such as "db.roads" selects db as catalog, while the feature stays
		/// "db.roads", the form the cache keys use.
		/// </summary>
		public static string GetFeatureConnectionName(string sHostname, string sDefDatabase, string sUsername, string sPassword, string sFeatureClass)
        {
            string sDatabase = sDefDatabase;
            string sFeature = sFeatureClass;
            if (sFeatureClass.IndexOf(".") != -1)
            {
                string[] arrFeat = sFeatureClass.Split('.');
                sDatabase = arrFeat[0];
            }
            return string.Format("PROVIDER=sqloleDB;DATA SOURCE={0};Initial Catalog={1};User Id={2};Password={3};DbmsFeature={4};", sHostname, sDatabase, sUsername, sPassword, sFeature);
        }

		/// <summary>
		/// Lists the cache keys, so only features whose metadata was loaded appear; an unloaded
		/// cache gives an empty array.
		/// </summary>
		internal override string[] AvailableFeatures()
		{
			ArrayList theFeatures = new ArrayList();
			if(ms_oSdeLayers != null)
			{
				foreach(string sFeature in ms_oSdeLayers.Keys)
					theFeatures.Add(sFeature);
			}
			return (string[])theFeatures.ToArray(typeof(string));
		}

		/// <summary>
		/// Reads layer names from SDE_Layers, lowercased as "database.table", passes the list to
		/// Versioning.RedefineFeaturesByVersions on the same connection and returns it; on failure
		/// the static caches are cleared, so the next open reloads them, and the error is rethrown
		/// with its message only.
		/// </summary>
		public static string[] AvailableFeatures(string sHostname, string sDatabase, string sUsername, string sPassword)
		{
			string sDbConnStr = string.Format("PROVIDER=sqloleDB;DATA SOURCE={0};Initial Catalog={1};User Id={2};Password={3};",
				sHostname, sDatabase, sUsername, sPassword);
			string[] arrFeatures;
			try
			{
				ArrayList theFeatures = new ArrayList();

                IDbConnection pHandle = null;
				IDataReader pDbReader = AdoHelper.OpenRecordset(sDbConnStr, "SELECT database_name, table_name FROM SDE_Layers;", 
									out pHandle);
				while( pDbReader.Read() )
					theFeatures.Add(string.Format("{0}.{1}", pDbReader.GetValue(0), pDbReader.GetValue(1)).ToLower());
                pDbReader.Close();
                pDbReader.Dispose();
				pDbReader = null;

                Versioning.RedefineFeaturesByVersions(pHandle, theFeatures);

				AdoHelper.DisposeConnection(pHandle);
				
				arrFeatures = (string[])theFeatures.ToArray(typeof(string));
			}
			catch(Exception ex)
			{
				ms_oSdeLayers = null;
				ms_oSdeSpatialIDs = null;
				throw new Exception(ex.Message);
			}
			return arrFeatures;
		}

		/// <summary>
		/// Splits a source name into connection, local buffer file path and feature; an existing
		/// .tcsde file is first replaced by its first line, which holds the source name.
		/// </summary>
		public override void GetDatabaseName(string sSourceName, ref string sDbmsConnection, ref string sDbmsDatabase, ref string sDbmsFeature)
		{
			// Open
            if (System.IO.Path.HasExtension(sSourceName) && System.IO.File.Exists(sSourceName) && string.Compare(System.IO.Path.GetExtension(sSourceName), ".tcsde", true) == 0)
            {
                System.IO.TextReader pReader = new System.IO.StreamReader(sSourceName);
                sSourceName = pReader.ReadLine();
                pReader.Close();
            }

			{
				// remove DB info
				string[] arrConn = sSourceName.Split(';');
				// Keys match case-insensitively: "Data Source=srv;Initial
				// Catalog=db;DbmsFeature=db.roads;" gives connection "Data Source=srv;Initial
				// Catalog=db;", feature "db.roads" and database "<temp path>sdebuff_srv.tcsde".
				for(int i=0, iLen=arrConn.GetLength(0); i<iLen; i++)
				{
					string[] arrItems = arrConn[i].Split('=');
					if( arrItems.GetLength(0) == 2 )
					{
						if( string.Compare(arrItems[0], "DbmsFeature", true) == 0 )
							sDbmsFeature = arrItems[1];
						else
						{
							if( string.Compare(arrItems[0], "Data Source", true) == 0 )
								sDbmsDatabase = string.Format(@"{0}sdebuff_{1}.tcsde", System.IO.Path.GetTempPath(), arrItems[1]);
							// Data Source stays in the connection; DbmsFeature is the only key
							// taken out.
							sDbmsConnection += arrConn[i]+";";
						}
					}
				}
			}
		}
		#endregion

		#region Byte geometry compression statics
        /// <summary>
        /// Writes an 8-byte header then variable-length integers: X/Y deltas for every point, a
        /// -1/0 marker between parts when part indexes exist, then Z deltas for a 3D extent.
        /// Coordinates are scaled and truncated to integers; pNumTotPoints gets the count including
        /// added closing points.
        /// </summary>
        internal static byte[] WriteGeometryToBytes(cElement oElement, double gorgX, double gorgY, double scaleXY, double gorgZ, double scaleZ, out int pNumTotPoints)
        {
			// GetElement calls SwapPoints after decoding as well.
			cParts theGmtryParts = new cParts( oElement.Geometry, eAssignDataModes.CopyReferences );

			// Swap points set
			theGmtryParts.SwapPoints();

			// Allocate on worst case scenario
			int nPart, nElmIx, nElmT, vLocalX = 0, vLocalY = 0, vLocalZ = 0,
				upPntId, tPntId, vFrstPos=8;
			int nPartCnt = theGmtryParts.NumParts;	// Points are arranged by parts
			int nNumTotPoints = theGmtryParts.NumPoints;

            // Room for 3 ints per point and per part plus the header: 10 points in 2 parts take
            // 3*(10+2)*4+8 = 152 bytes, cut to the written length at the end.
            byte[] vData = new byte[(3 * (nNumTotPoints + nPartCnt) * sizeof(int)) + 8];

			tPoint3D[] vPoints = theGmtryParts.pPoints;
			bool bHasNullParts = (theGmtryParts.pIxParts != null);

            // The first point is stored relative to the origin offset and every later point as a
            // delta from the point written before it, including across part boundaries, which is why
            // only part 0 skips its first point. After an added closing point that is the start of
            // its part.
            int iPrvPntId = 0;
            // With origin x 100 and scale 10000, a first point at 100.25 stores 2500; a next point
            // at 100.3 stores a delta of 500.
            vLocalX = (int)((vPoints[0].x * scaleXY) - (gorgX * scaleXY));
			vLocalY = (int)((vPoints[0].y * scaleXY) - (gorgY * scaleXY));
			vFrstPos += GpcHelper.ConvertInt32ToBits(vLocalX, vData, vFrstPos);
			vFrstPos += GpcHelper.ConvertInt32ToBits(vLocalY, vData, vFrstPos);	

			for(nPart=0, nElmT=theGmtryParts.GetSafeNumParts(); nPart < nElmT; nPart++)
			{
				cPart pPart = theGmtryParts[nPart];
				int nPartPntCnt = pPart.NumPoints;

				// First point is absolute
                upPntId = pPart.StartIndex + ((nPart == 0) ? 1 : 0);
                tPntId = pPart.StartIndex + nPartPntCnt;
				for(; upPntId < tPntId; upPntId++)
				{
					vLocalX = (int)((vPoints[upPntId].x * scaleXY) - (vPoints[iPrvPntId].x * scaleXY));
					vLocalY = (int)((vPoints[upPntId].y * scaleXY) - (vPoints[iPrvPntId].y * scaleXY));
					vFrstPos += GpcHelper.ConvertInt32ToBits(vLocalX, vData, vFrstPos);
					vFrstPos += GpcHelper.ConvertInt32ToBits(vLocalY, vData, vFrstPos);
					iPrvPntId = upPntId;
				}

				// Add closing point in Shape (Oracle style)
				if( oElement.Type == eGeometryTypes.Polygon && !pPart.IsClosed() )
				{
					// The closing delta runs from the part's last point back to its first and
					// counts as an extra point, so numofpts matches what the reader decodes.
					upPntId = pPart.StartIndex;
					vLocalX = (int)((vPoints[upPntId].x * scaleXY) - (vPoints[upPntId+nPartPntCnt-1].x * scaleXY));
					vLocalY = (int)((vPoints[upPntId].y * scaleXY) - (vPoints[upPntId+nPartPntCnt-1].y * scaleXY));
					vFrstPos += GpcHelper.ConvertInt32ToBits(vLocalX, vData, vFrstPos);
					vFrstPos += GpcHelper.ConvertInt32ToBits(vLocalY, vData, vFrstPos);
					nNumTotPoints++;
					iPrvPntId = upPntId;
				}
				
				// Write new part marker
				if( bHasNullParts && nPart < nPartCnt -1 )
				{
					// No marker follows the last part; the pair -1, 0 is what GetElement treats as
					// a part start.
					vFrstPos += GpcHelper.ConvertInt32ToBits(-1, vData, vFrstPos);			// Part Slippage start short
					vFrstPos += GpcHelper.ConvertInt32ToBits(0, vData, vFrstPos);			// Part Slippage end short
				}
			}

            // Z values are written only for a 3D extent, the first again relative to the Z origin.
            bool bHas3D = oElement.GetExtent().Is3D();
            if (bHas3D)
            {
                vLocalZ = (int)((vPoints[0].z * scaleZ) - (gorgZ * scaleZ));
                vFrstPos += GpcHelper.ConvertInt32ToBits(vLocalZ, vData, vFrstPos);
                iPrvPntId = 0;

                for (nPart = 0, nElmT = theGmtryParts.GetSafeNumParts(); nPart < nElmT; nPart++)
                {
                    cPart pPart = theGmtryParts[nPart];
                    int nPartPntCnt = pPart.NumPoints;

                    // First point is absolute
                    upPntId = pPart.StartIndex + ((nPart == 0) ? 1 : 0);
                    tPntId = pPart.StartIndex + nPartPntCnt;
                    for (; upPntId < tPntId; upPntId++)
                    {
                        vLocalZ = (int)((vPoints[upPntId].z * scaleZ) - (vPoints[iPrvPntId].z * scaleZ));
                        vFrstPos += GpcHelper.ConvertInt32ToBits(vLocalZ, vData, vFrstPos);
                        iPrvPntId = upPntId;
                    }

                    // Add closing point in Shape (Oracle style)
                    if (oElement.Type == eGeometryTypes.Polygon && !pPart.IsClosed())
                    {
                        upPntId = pPart.StartIndex;
                        vLocalZ = (int)((vPoints[upPntId].z * scaleZ) - (vPoints[upPntId + nPartPntCnt - 1].z * scaleZ));
                        vFrstPos += GpcHelper.ConvertInt32ToBits(vLocalZ, vData, vFrstPos);
                        iPrvPntId = upPntId;
                    }

                    // No part markers here: the reader takes one Z per point, in the order of the
                    // XY pairs.
                }
            }

            // Store first number as allocated bytes
            GpcHelper.ConvertInt32ToBits(vFrstPos - 8, vData, 0);
			// Set Has Z / M in the second array element
			if( bHas3D ) vData[5] = 1;

			// Only written bytes are returned, so the array length is the stored length plus 8.
			byte[] vRdData = new byte[vFrstPos];
            Array.Copy(vData, 0, vRdData, 0, vFrstPos);
            pNumTotPoints = nNumTotPoints;
            return vRdData;
        }

        /// <summary>
        /// Origin and scales come from the spatial reference; X and Y share OrgScale.x, as in the
        /// reader, which divides both by it.
        /// </summary>
        internal static byte[] WriteGeometryToBytes(cElement oElement, cSdeSpatialReference sr, out int pNumTotPoints)
        {
            return WriteGeometryToBytes(oElement, sr.OrgOffset.x, sr.OrgOffset.y, sr.OrgScale.x, sr.OrgOffset.z, sr.OrgScale.z, out pNumTotPoints);
        }

        #endregion
    }
}
