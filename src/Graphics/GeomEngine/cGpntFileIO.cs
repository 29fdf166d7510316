/*
 * Reads and writes point features kept as rows of a database table, where each point's X, Y and
 * optional Z sit in named numeric columns and a key column identifies the row. GetDatabaseName
 * breaks a semicolon-separated source string (or the first line of a .tcpnt file) into the
 * connection, the table name and the key and coordinate column names, and GetSourceName rebuilds
 * that string. GetRecordCount scans the table once to build the extent and the sorted id map
 * m_mElmsIpos, which UpdateElement uses to turn a position into an id and which MyAppendElement
 * extends. Element reads position the shared reader with SetCurrentFpos before taking coordinates
 * from the current row, and writes release that position first.
 */
using System;
using System.IO;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Web.Services;

using System.Data;
using System.Data.OleDb;

using LORVETEC.Data;
using LORVETEC.Graphics;
using LORVETEC.Graphics.GeomEngine;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Summary description for GpntFileIO.
	/// </summary>
	internal class cGpntFileIO : cGmdbFileIO
	{
		protected string m_sGpntFieldX = string.Empty;
		protected string m_sGpntFieldY = string.Empty;
		protected string m_sGpntFieldZ = string.Empty;

		public cGpntFileIO() : base()
		{
		}

		#region				Dbms source management

		public override string GetSourceName()
		{
			// The Z segment is left out when no Z column is set, so the string parses back through
			// GetDatabaseName to the same fields.
			if(m_sGpntFieldZ.Length > 0)
				return string.Format("{0};GpntFeature={1};KeyField={2};FieldX={3};FieldY={4};FieldZ={5};",
											m_sDbConnection, m_sDbmsFeature, m_sFdObjIDName, m_sGpntFieldX, m_sGpntFieldY, m_sGpntFieldZ);
			else
				return string.Format("{0};GpntFeature={1};KeyField={2};FieldX={3};FieldY={4};",
											m_sDbConnection, m_sDbmsFeature, m_sFdObjIDName, m_sGpntFieldX, m_sGpntFieldY);
		}

		public static string GetIndexFileName(string sSourceName)
		{
			// A throwaway instance is built only to reach the instance helper; it carries no
			// connection or column settings.
			cGpntFileIO oFileIO = new cGpntFileIO();
			return oFileIO.mGetIndexFileName(sSourceName);
		}

		#endregion

		#region				Source reading methods

		public override cFieldsDef GetTableDef()
		{
			cFieldsDef oTableDef = base.GetTableDef();

			// A key field is chosen again when none is set or the set name is not in the table.
			if(m_sFdObjIDName == null || m_sFdObjIDName.Length <= 0 || oTableDef[m_sFdObjIDName] == null) // Looking for default KeyField
			{
				// The first column is the fallback, and the first INTEGER column overrides it: for
				// columns Name (text), Code (integer), X (double) the key becomes Code.
				m_sFdObjIDName = oTableDef[0].Name;
				foreach(cFieldDef oFieldDef in oTableDef)
					if(oFieldDef.Type == ePropertyTypes.ptINTEGER) // we asume that the display_id must be an INTEGER type
					{
						m_sFdObjIDName = oFieldDef.Name;
						break;
					}
			}

			return oTableDef;
		}

		public override int GetRecordCount()
		{
			// The cached count is returned once it is positive or when there is no connection, so
			// an empty table is rescanned on every call.
			if(this.m_oDbConnection == null || this.m_iRecordCount > 0)
				return this.m_iRecordCount;

			/// First, we are going to search a auxiliar file to get the file header quickly...
			string sTypicalPath = System.IO.Path.GetDirectoryName(this.m_sDbmsDatabase) + System.IO.Path.DirectorySeparatorChar + System.IO.Path.GetFileNameWithoutExtension(this.m_sDbmsDatabase) + "_" + this.m_sDbmsFeature + ".tcpnt";
			// For database dir\sites.mdb and table Wells the helper file looked for is
			// dir\sites_Wells.tcpnt.
			bool bHasFieldZ = m_sGpntFieldZ.Length > 0;
			// The shape type comes only from whether a Z column is configured, not from the data.
			m_eShapeType = bHasFieldZ? eShapeFileType.PointZ : eShapeFileType.Point;

			int[] pReadElmsIPos = null;
			if(IGisRecordset.ReadQuadTreeHeader(sTypicalPath, ref this.m_oExtent, ref this.m_iRecordCount, ref pReadElmsIPos))
			{
				if(pReadElmsIPos != null && this.m_iRecordCount > 0)
				{
					// Each position read from the header is used as both key and value of the id
					// map.
					this.m_mElmsIpos = new cSortedList(this.m_iRecordCount);
					for(int i=0; i<this.m_iRecordCount; i++)
						this.m_mElmsIpos.Add(pReadElmsIPos[i], pReadElmsIPos[i]);

					pReadElmsIPos = null;
				}
				else
				{
					this.m_iRecordCount = 0;
					this.m_oExtent.Dummy();
				}
			}

			/// Then, we read the point contents from database...
			this.m_iRecordCount = 0;
			this.m_mElmsIpos = new cSortedList();
			tPoint3D oPoint = new tPoint3D();
			
			System.Data.IDataReader oReader = AdoHelper.OpenRecordset(this.m_oDbConnection, string.Format("SELECT * FROM [{0}];", this.m_sDbmsFeature.Replace("]", "]]")));
			// The value -2 means the ordinal has not been looked up yet; -1 for the state ordinal
			// means the table has no versioning state column.
			int iOrdinalId = -2;
			int iOrdinalState = -2;
			if(iOrdinalId == -2)
				iOrdinalId = oReader.GetOrdinal(this.m_sFdObjIDName);
			if(this.UseVersionState && iOrdinalState == -2)
			{
				try { iOrdinalState = oReader.GetOrdinal(Versioning.STATE_FDID); }
				catch { iOrdinalState = -1; }
			}

			while(oReader.Read())
			{
				oPoint.x = ClassHelper.ToDouble(oReader.GetValue(oReader.GetOrdinal(this.m_sGpntFieldX))); 
				oPoint.y = ClassHelper.ToDouble(oReader.GetValue(oReader.GetOrdinal(this.m_sGpntFieldY))); 
				oPoint.z = bHasFieldZ ? ClassHelper.ToDouble(oReader.GetValue(oReader.GetOrdinal(this.m_sGpntFieldZ))) : 0;
				this.m_oExtent.Add(oPoint);

				// The key column must hold a value readable as Int32, or GetInt32 throws.
				int iId = oReader.GetInt32(iOrdinalId);
				// A row whose versioning state is 2 keeps its id negated as the map value while
				// the key stays positive: id 17 in state 2 is stored as key 17, value -17.
				if(iOrdinalState > -1 && oReader.GetInt32(iOrdinalState) == 2)
					iId = -iId;

				// Add on a sorted list throws if two rows share the same absolute id.
				this.m_mElmsIpos.Add(Math.Abs(iId), iId);
				this.m_iRecordCount++;
			}

			oReader.Close();
			oReader.Dispose();

			this.m_oExtent.VerifyNoNull(2d, true);	// un vacio necesita un pedacillo
			return this.m_iRecordCount;
		}

		public override int GetSRS(string sSourceName)
		{
			// No spatial reference is stored for these tables, so 0 is returned whatever source
			// name is given.
			return 0;
		}

		public override bool GetElementDef(int index, cElement oElement)
		{
			if(this.m_oDbConnection == null)
				return false;

			// SetCurrentFpos must succeed first, because the coordinate reads below take the
			// current row of m_oFreader.
			if(!SetCurrentFpos(index))
				return false;

			// The element's id becomes the requested index, and its geometry is a single point
			// with no parts.
			oElement.id = index;
			oElement.Type = eGeometryTypes.lixtPOINT_ELEMENT;
			oElement.Geometry.NumParts = 0;
			oElement.Geometry.NumPoints = 1;

			tPoint3D oPoint = new tPoint3D();
			oPoint.x = ClassHelper.ToDouble(m_oFreader.GetValue(m_oFreader.GetOrdinal(this.m_sGpntFieldX))); 
			oPoint.y = ClassHelper.ToDouble(m_oFreader.GetValue(m_oFreader.GetOrdinal(this.m_sGpntFieldY))); 
			oPoint.z = m_eShapeType == eShapeFileType.PointZ ? ClassHelper.ToDouble(m_oFreader.GetValue(m_oFreader.GetOrdinal(this.m_sGpntFieldZ))) : 0;

			// A point's extent is degenerate: low and high are equal on every axis.
			oElement.pExtent.xLow = oElement.pExtent.xHigh = oPoint.x;
			oElement.pExtent.yLow = oElement.pExtent.yHigh = oPoint.y;
			oElement.pExtent.zLow = oElement.pExtent.zHigh = oPoint.z;
			oElement.pExtent.VerifyNoNull(2d, true);	// un vacio necesita un pedacillo

			return oElement.Type != eGeometryTypes.lixtEMPTY_OBJECT;
		}

		public override bool GetElement(int index, cElement oElement, bool bReadingProperties)
		{
			if(this.m_oDbConnection == null)
				return false;

			bool bRes = false;
			if(!SetCurrentFpos(index))
				return false;

			// Only pPoints[0] is filled, so the element must already hold a point array, for
			// instance one set up by GetElementDef; id and type are not set here.
			oElement.Geometry.pPoints[0].x = ClassHelper.ToDouble(m_oFreader.GetValue(m_oFreader.GetOrdinal(this.m_sGpntFieldX))); 
			oElement.Geometry.pPoints[0].y = ClassHelper.ToDouble(m_oFreader.GetValue(m_oFreader.GetOrdinal(this.m_sGpntFieldY))); 
			oElement.Geometry.pPoints[0].z = m_eShapeType == eShapeFileType.PointZ ? ClassHelper.ToDouble(m_oFreader.GetValue(m_oFreader.GetOrdinal(this.m_sGpntFieldZ))) : 0;

			// It's space to read properties
			bRes = bReadingProperties? GetElementProps(index, oElement) : true;

			return bRes; // returns true if reading is right
		}

		#endregion

		#region				Source edition methods

		public override int AppendElement(cElement oElement, cProperty[] oUseProperties)
		{
			// Passing -1 means no id is forced and the key value is left for the database write to
			// supply.
			return MyAppendElement(oElement, oUseProperties, iElemFpos: -1);
		}

		internal override int MyAppendElement(cElement oElement, cProperty[] oUseProperties, int iElemFpos)
		{
			// On success this is replaced by the key value read back after the write; -1 is
			// returned for empty objects and failed writes.
			int iNewId = iElemFpos;
			if(oElement.Type == eGeometryTypes.lixtEMPTY_OBJECT)
				return -1;

			int iIPos;
			// Only consider modified properties
			System.Collections.ArrayList pUsedProperties = new System.Collections.ArrayList(this.GetElementLkProps((oUseProperties != null)? oUseProperties : oElement.pProperties, m_sFdObjIDName, m_sFdObjIDName));
			int Lk_Id = cProperty.IndexOfProperty(m_sFdObjIDName, pUsedProperties);
			cProperty pIdProp = Lk_Id != -1 ? (pUsedProperties[Lk_Id] as cProperty) : null;
			// Without a key property one is inserted first with a null value, so
			// UpdateDbProperties always receives a key property to fill or use.
			if(pIdProp == null)
				pUsedProperties.Insert(0, pIdProp = new cProperty(m_sFdObjIDName, ePropertyTypes.ptINTEGER, null));

			// A given file position overrides whatever key value the properties carried.
			if(iElemFpos != -1)
				pIdProp.Value = iElemFpos;

			/// OJO atributos geométricos
			tPoint3D oPoint = oElement.GetCentroid(eCentroidSearchingModes.prntUPPER_RIGHT);
			if(this.m_sGpntFieldX != null && this.m_sGpntFieldX.Length > 0)
			{
				if((iIPos = cProperty.IndexOfProperty(this.m_sGpntFieldX, pUsedProperties)) == -1)
					pUsedProperties.Add(new cProperty(this.m_sGpntFieldX, ePropertyTypes.ptDOUBLE, oPoint.x));		
				else
					((cProperty)pUsedProperties[iIPos]).Value = oPoint.x;
			}
			if(this.m_sGpntFieldY != null && this.m_sGpntFieldY.Length > 0)
			{
				if((iIPos = cProperty.IndexOfProperty(this.m_sGpntFieldY, pUsedProperties)) == -1)
					pUsedProperties.Add(new cProperty(this.m_sGpntFieldY, ePropertyTypes.ptDOUBLE, oPoint.y));		
				else
					((cProperty)pUsedProperties[iIPos]).Value = oPoint.y;
			}
			if(this.m_sGpntFieldZ != null && this.m_sGpntFieldZ.Length > 0)
			{
				if((iIPos = cProperty.IndexOfProperty(this.m_sGpntFieldZ, pUsedProperties)) == -1)
					pUsedProperties.Add(new cProperty(this.m_sGpntFieldZ, ePropertyTypes.ptDOUBLE, oPoint.z));		
				else
					((cProperty)pUsedProperties[iIPos]).Value = oPoint.z;
			}

			// The read position is released before the table is written.
			ReleaseCurrentFpos();
			string sErrorMsg;
			if(IGisRecordset.UpdateDbProperties(pUsedProperties, oElement.GetExtent(), this.m_oDbConnection, true, this.m_sDbmsFeature, this.m_sFdObjIDName, pIdProp, out sErrorMsg))
			{
				WriteElementHeader(this.m_oDbConnection, oElement.GetExtent());
				// The id in the key property after the write is what enters the id map and raises
				// the record count, unless the map already holds it.
				if(!this.m_mElmsIpos.ContainsKey(iNewId = ClassHelper.ToInt32(pIdProp.Value)))
				{
					this.m_mElmsIpos.Add(iNewId, iNewId);
					this.m_iRecordCount++;
				}
				return iNewId;
			}

			return -1;
		}

		public override int UpdateElement(int index, cElement oElement, cProperty[] oUseProperties)
		{
			// The index is a position in the id map, which is ordered by absolute id, not a key
			// value; out-of-range positions return -1.
			if(index < 0 || index >= this.m_mElmsIpos.Count)
				return -1;

			// The returned id is the stored map value, which is negative for rows read in
			// versioning state 2.
			int iNewId = (int)this.m_mElmsIpos.GetByIndex(index);
			int iIPos;

			/// OJO atributos geométricos
			System.Collections.ArrayList pUsedProperties = new System.Collections.ArrayList(this.GetElementLkProps((oUseProperties != null)? oUseProperties : oElement.pProperties, m_sFdObjIDName, m_sFdObjIDName));
			tPoint3D oPoint = oElement.GetCentroid(eCentroidSearchingModes.prntUPPER_RIGHT);
			if(this.m_sGpntFieldX != null && this.m_sGpntFieldX.Length > 0)
			{
				if((iIPos = cProperty.IndexOfProperty(this.m_sGpntFieldX, pUsedProperties)) == -1)
					pUsedProperties.Add(new cProperty(this.m_sGpntFieldX, ePropertyTypes.ptDOUBLE, oPoint.x));		
				else
					((cProperty)pUsedProperties[iIPos]).Value = oPoint.x;
			}
			if(this.m_sGpntFieldY != null && this.m_sGpntFieldY.Length > 0)
			{
				if((iIPos = cProperty.IndexOfProperty(this.m_sGpntFieldY, pUsedProperties)) == -1)
					pUsedProperties.Add(new cProperty(this.m_sGpntFieldY, ePropertyTypes.ptDOUBLE, oPoint.y));		
				else
					((cProperty)pUsedProperties[iIPos]).Value = oPoint.y;
			}
			if(this.m_sGpntFieldZ != null && this.m_sGpntFieldZ.Length > 0)
			{
				if((iIPos = cProperty.IndexOfProperty(this.m_sGpntFieldZ, pUsedProperties)) == -1)
					pUsedProperties.Add(new cProperty(this.m_sGpntFieldZ, ePropertyTypes.ptDOUBLE, oPoint.z));		
				else
					((cProperty)pUsedProperties[iIPos]).Value = oPoint.z;
			}

			string sErrorMsg;
			// Unlike an append, no key property is added here and false selects the update mode of
			// UpdateDbProperties.
			if(IGisRecordset.UpdateDbProperties(pUsedProperties, oElement.GetExtent(), this.m_oDbConnection, false, this.m_sDbmsFeature, this.m_sFdObjIDName, null, out sErrorMsg))
			{
				// A successful update only grows the cached extent; the record count and id map
				// stay as they were.
				WriteElementHeader(this.m_oDbConnection, oElement.GetExtent());
				return iNewId;
			}

			return -1;
		}
		#endregion

		#region				Spatial Resolving Access methods

		/// <summary>
		/// Returns a value indicating whether this source can resolve spatial query filters
		/// </summary>
		public override bool CanResolveSpatialSQLs() 
		{ 
			return true;
		}

		internal override string GetResolvingSpatialSQL(cExtent oExtent) 
		{
			// Each bound is padded by 0.005 and then rounded to two decimals in English number
			// format, so the box never shrinks below the requested extent: xLow 100.123 gives
			// 100.118, written 100.12, and xHigh 100.302 gives 100.307, written 100.31. Closing
			// brackets in names are doubled for bracket quoting.
			return string.Format("SELECT * FROM [{0}] WHERE ([{1}]>={3} AND [{1}]<={5} AND [{2}]>={4} AND [{2}]<={6});", m_sDbmsFeature.Replace("]", "]]"), this.m_sGpntFieldX.Replace("]", "]]"),  this.m_sGpntFieldY.Replace("]", "]]"), 
				(oExtent.xLow - 0.005).ToString("##0.00", ClassHelper.EngCultureInfo), (oExtent.yLow - 0.005).ToString("##0.00", ClassHelper.EngCultureInfo),
				(oExtent.xHigh + 0.005).ToString("##0.00", ClassHelper.EngCultureInfo), (oExtent.yHigh + 0.005).ToString("##0.00", ClassHelper.EngCultureInfo));
		}

		#endregion

		#region				Version control methods

		internal override void PrepareFeatureID(cElement oElement, cGisFile oOwnerFile)
		{
			//// This method need to be called before to insert in DBMS, no after. (or reread this element to recover control prop value)
			base.PrepareFeatureID(oElement, oOwnerFile);

			// Check feature null references...
			if(oElement.pProperties != null && oElement.Geometry.pPoints != null && oOwnerFile != null)
			{
				int iIPos;
				tPoint3D oPoint = (tPoint3D)oOwnerFile.ResetTransform((IGorgObject)oElement.Geometry.pPoints[0]);
				if((iIPos = oElement.IndexOfProperty(this.m_sGpntFieldX)) != -1)
					oElement.pProperties[iIPos].Value = oPoint.x;

				if((iIPos = oElement.IndexOfProperty(this.m_sGpntFieldY)) != -1)
					oElement.pProperties[iIPos].Value = oPoint.y;

				if((iIPos = oElement.IndexOfProperty(this.m_sGpntFieldZ)) != -1)
					oElement.pProperties[iIPos].Value = oPoint.z;
			}
		}

		#endregion				

		#region				Protected/Internal methods

		protected override void WriteElementHeader(IDbConnection oDbConnection, cExtent oExtent)
		{
			// No header is written to the database; only the cached extent changes, being replaced
			// by the first element's extent while the count is 0 and grown afterwards.
			if(this.m_iRecordCount == 0)
				this.m_oExtent.Copy(oExtent);
			else 
				this.m_oExtent.Add(oExtent);
		}

		protected override bool PrepareFeatureDef(IDbConnection oDbConnection, string sDbmsFeature, IGisRecordset oSeedRecordset)
		{
			cFieldsDef oTableDef = this.PrepareTableDef(oSeedRecordset);
			// The table is created from the seed recordset's fields plus the coordinate and key
			// columns added by PrepareTableDef.
			return IGisRecordset.CreateTable(oTableDef, oDbConnection, sDbmsFeature, m_sFdObjIDName, false, true, m_sFdObjIDName);
		}

		internal override bool DeleteFeatureDef()
		{
			if(this.m_oDbConnection == null)
				return false;

			// Read state is released so the table being dropped is not left in use by this object.
			ReleaseCurrentFpos();
			// First we try unmounting of database ...
			IDbCommand oDbCommand = this.m_oDbConnection.CreateCommand();
			oDbCommand.CommandType = CommandType.Text;
			oDbCommand.CommandText = string.Format("DROP TABLE [{0}];", this.m_sDbmsFeature.Replace("]", "]]"));

			try 
			{
				oDbCommand.ExecuteNonQuery();
			}
			catch(Exception oError) 
			{ 
				string sMessage = string.Format(ResourceHelper.GetString("Versioning.PromptDropTableError"), this.m_sDbmsFeature, oError.Message);
				// A failed drop is only reported to the user; the method still returns true once a
				// connection exists.
				MessageBox.Show(sMessage, ResourceHelper.GetString("Application.Title"), MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			oDbCommand.Dispose();
			return true;
		}

		protected override cFieldsDef PrepareTableDef(IGisRecordset oSeedRecordset)
		{
			// Coordinate columns missing from the seed definition are added as doubles; existing
			// ones keep their seed types.
			cFieldsDef oTableDef = new cFieldsDef(oSeedRecordset.GetTableDef());

			if(this.m_sGpntFieldX != null && this.m_sGpntFieldX.Length > 0 && oTableDef[this.m_sGpntFieldX] == null)
				oTableDef.Add(new cFieldDef(this.m_sGpntFieldX, ePropertyTypes.ptDOUBLE));
			if(this.m_sGpntFieldY != null && this.m_sGpntFieldY.Length > 0 && oTableDef[this.m_sGpntFieldY] == null)
				oTableDef.Add(new cFieldDef(this.m_sGpntFieldY, ePropertyTypes.ptDOUBLE));
			if(this.m_sGpntFieldZ != null && this.m_sGpntFieldZ.Length > 0 && oTableDef[this.m_sGpntFieldZ] == null)
				oTableDef.Add(new cFieldDef(this.m_sGpntFieldZ, ePropertyTypes.ptDOUBLE));

			cFieldDef oIdDef;
			// An existing mslink column, or else ObjectID, is moved to the front and becomes the
			// key field; otherwise a new integer ObjectID column is inserted first while the key
			// field name is left unchanged.
			if((oIdDef = oTableDef["mslink"]) != null || (oIdDef = oTableDef["ObjectID"]) != null)
			{
				oTableDef.Remove(oIdDef);
				oTableDef.Insert(0, oIdDef);
				this.m_sFdObjIDName = oIdDef.Name;
			}
			else
				oTableDef.Insert(0, new cFieldDef("ObjectID", ePropertyTypes.ptINTEGER));

			return oTableDef;
		}

		#endregion

		#region				Database Connection String methods

		public override void GetDatabaseName(string sSourceName, ref string sDbmsConnection, ref string sDbmsDatabase, ref string sDbmsFeature)
		{
			/// Checking if it's a complet source name ....
			if(System.IO.Path.HasExtension(sSourceName) && string.Compare(System.IO.Path.GetExtension(sSourceName), ".tcpnt", true) == 0 && System.IO.File.Exists(sSourceName))
			{
				// A path to an existing .tcpnt file is replaced by that file's first line, which
				// holds the full source string.
				TextReader oFileReader = new StreamReader(sSourceName);
				sSourceName = oFileReader.ReadLine();						// line 001
				oFileReader.Close();
			}

			/// else, asuming that it's a unique source name ....

			/// Next, we are going to decompose each part of the sSourceName
			string[] pDbmsProperties;
			string[] pProperty;

			// Only parts with exactly one equals sign are used, so a value containing '=' is
			// dropped.
			pDbmsProperties = sSourceName.Split(';');

			for(int i=0, iLen = pDbmsProperties.GetLength(0); i<iLen ; i++) 
			{
				pProperty = pDbmsProperties[i].Split('=');
				if(pProperty.GetLength(0) == 2) 
				{
					if(string.Compare(pProperty[0], "GpntFeature", true) == 0)
						sDbmsFeature = pProperty[1];
					else if(string.Compare(pProperty[0], "KeyField", true) == 0)
						this.m_sFdObjIDName = pProperty[1];
					else if(string.Compare(pProperty[0], "FieldX", true) == 0)
						this.m_sGpntFieldX = pProperty[1];
					else if(string.Compare(pProperty[0], "FieldY", true) == 0)
						this.m_sGpntFieldY = pProperty[1];
					else if(string.Compare(pProperty[0], "FieldZ", true) == 0)
						this.m_sGpntFieldZ = pProperty[1];
					else 
					{
						// Unrecognised pairs are appended to the connection string after whatever
						// it already held, and Data Source also sets the database path: for
						// "PROVIDER=P;DATA
						// SOURCE=a.mdb;GpntFeature=Wells;KeyField=ID;FieldX=E;FieldY=N;" the
						// connection gains "PROVIDER=P;DATA SOURCE=a.mdb;", the database is a.mdb
						// and the table Wells.
						if(string.Compare(pProperty[0], "Data Source", true) == 0)
							sDbmsDatabase = pProperty[1];
						
						sDbmsConnection += pDbmsProperties[i] + ";";
					}
				}
			}		
		}

		internal static string GetFeatureConnectionName(string sDatabaseName, string sFeatureClass, cFieldsDef oUseTableDef)
		{
			string sKeyField = string.Empty, sFieldX = string.Empty, sFieldY = string.Empty, sFieldZ = string.Empty;
			/// ACCESS 2000 ....
			string sDbmsConnection = string.Format("PROVIDER=Microsoft.Jet.OLEDB.4.0;DATA SOURCE={0};", sDatabaseName);

			// With a table definition the dialog offers its fields; otherwise it opens the
			// connection string to list the table's columns.
			cGpntFieldsDlg oDialog = (oUseTableDef != null) ? new cGpntFieldsDlg(oUseTableDef) : new cGpntFieldsDlg(sDbmsConnection, sFeatureClass);
			if (oDialog.ShowDialog() == DialogResult.OK) 
			{
				sKeyField  = oDialog.SelectedKeyField();
				sFieldX = oDialog.SelectedFieldX();
				sFieldY = oDialog.SelectedFieldY();
				sFieldZ = oDialog.SelectedFieldZ();

				return GetFeatureConnectionName(sDatabaseName, sFeatureClass, sKeyField, sFieldX, sFieldY, sFieldZ);
			}

			// Cancelling the dialog yields an empty string rather than a source name.
			return string.Empty;
		}

		public static string GetFeatureConnectionName(string sDatabaseName, string sFeatureClass)
		{
			return GetFeatureConnectionName(sDatabaseName, sFeatureClass, (cFieldsDef)null);
		}

		/// <summary>
		/// sFieldZ must not be null; an empty Z name leaves the FieldZ segment out, matching
		/// GetSourceName.
		/// </summary>
		public static string GetFeatureConnectionName(string sDatabaseName, string sFeatureClass, string sKeyField, string sFieldX, string sFieldY, string sFieldZ) 
		{
			/// ACCESS 2000 ....
			if(sFieldZ.Length > 0)
				return string.Format("PROVIDER=Microsoft.Jet.OLEDB.4.0;DATA SOURCE={0};GpntFeature={1};KeyField={2};FieldX={3};FieldY={4};FieldZ={5};",
											sDatabaseName, sFeatureClass, sKeyField, sFieldX, sFieldY, sFieldZ);
			else
				return string.Format("PROVIDER=Microsoft.Jet.OLEDB.4.0;DATA SOURCE={0};GpntFeature={1};KeyField={2};FieldX={3};FieldY={4};",
											sDatabaseName, sFeatureClass, sKeyField, sFieldX, sFieldY);
		}

		#endregion
	}
}
