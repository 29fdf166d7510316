/*
 * Exposes a remote feature layer, served over SOAP through a cWebFeatureProvider, as a read-only
 * IGisRecordset. Open parses the connection string into credentials, host and feature name. It
 * then asks the server for the layer's type, field definitions, extent and record count, and sizes
 * a per-record cache that SetCurrentFpos fills as each record is first visited; every reader goes
 * through SetCurrentFpos. The provider reference doubles as the open flag: the methods check it
 * before calling the server, and Close nulls it. Writes are refused, and the SearchRemote
 * overloads send queries straight to the server without touching the cache.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using LORVETEC.Graphics.GeomEngine.es.selrevel.seldavo;
using LORVETEC.Utils;

using LORVETEC.Graphics.GeomEngine;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Record positions are plain indexes from 0 to the record count minus one; the count and
	/// current position live in inherited fields that Open, Close and SetCurrentFpos maintain.
	/// </summary>
	internal class cWebFileIO : IGisRecordset, IDisposable
	{
		/// <summary>
		/// Non-null while the layer is open; Open refuses to run while it is set, and Close clears
		/// it.
		/// </summary>
		protected cWebFeatureProvider mi_oFeatureServer;
		/// <summary>
		/// Element at m_iRecordIndex, shared with its slot in m_pBuffElements; GetFieldValue,
		/// GetElement and GetElementDef all read from it.
		/// </summary>
		protected cElement m_oCurrElement;
		/// <summary>
		/// One slot per record, filled lazily by SetCurrentFpos and dropped only by Close.
		/// </summary>
		protected cElement[] m_pBuffElements;
		protected string m_sSourceName = string.Empty;
		protected string m_sFeatureName = string.Empty;
		protected cExtent m_oExtent;
		protected eShapeFileType m_eShapeType;

		//================================================================================
		//================================================================================
		public cWebFileIO()
		{
			// Gives GetExtent and Close an extent object to work on even before the first Open.
			this.m_oExtent = new cExtent(true);
		}
		~cWebFileIO()
		{
			// The finalizer falls back on Dispose, so an instance that was never disposed still
			// closes.
			Dispose();
		}
		//================================================================================
		public void Dispose()
		{
			// Closing only when open makes a second Dispose, for example from the finalizer after
			// user code, do nothing.
			if(IsOpen())
				Close();
		}
		//================================================================================
		public override bool Open(string sSourceName, bool bReadOnly)
		{
			// A second Open on the same instance throws until Close clears the provider.
			if(mi_oFeatureServer!=null)
				throw new Exception("Ya existe un fichero RMT abierto. Ciérrelo antes de abrir otro.");

			try
			{
				string sFeatureName = string.Empty;
				int eFeatureType;
				// The source name is decoded here, and CreateServerObject decodes it again before
				// splitting it into key/value pairs.
				string sConnString = cGisFile.DecodeConnectionString(sSourceName);
				this.mi_oFeatureServer = cWebFileIO.CreateServerObject(sConnString, out sFeatureName);
				byte[] pFieldsDefArray;
				LORVETEC.Graphics.GeomEngine.es.selrevel.seldavo.cExtent oExtent;
				// One call returns the type, field definitions, extent and record count. The
				// record count sizes the element cache below. A server that declines the feature
				// answers false, and the layer is not opened.
				if(!this.mi_oFeatureServer.GetRecordsetDef(sFeatureName,out eFeatureType,out pFieldsDefArray,out oExtent,out this.m_iRecordCount))
					throw new Exception(string.Format("El servidor no ofrece la entidad {0}",sFeatureName));
				// The server's extent type is converted to the engine's own cExtent.
				this.m_oExtent = cWebFeatureProvider.ToExtent(oExtent);
				m_oFields = new cFieldsDef(pFieldsDefArray);
				// The server reports the geometry type as an int, cast straight to eShapeFileType.
				this.m_eShapeType = (eShapeFileType)eFeatureType;
				this.m_sSourceName = sSourceName;
				this.m_sFeatureName = sFeatureName;
				this.m_oCurrElement = null;
				// The cache starts as all nulls; nothing is fetched until a record is visited.
				this.m_pBuffElements = new cElement[this.m_iRecordCount];
				// Reading record 0 here is what makes IsOpen true, since IsOpen also needs a
				// current element.
				SetCurrentFpos(0);
			}
			catch(Exception e)
			{
				// Every failure, including ones from the server calls, is rethrown as a plain
				// Exception carrying the source name and the original message. The layer is left
				// closed, so the instance can open another.
				this.mi_oFeatureServer = null;
				throw new Exception(string.Format("No ha sido posible abrir el fichero RMT ({0})\nError={1}",sSourceName,e.Message));
			}
			return true;
		}
		//================================================================================
		public override bool Create(string sSourceName, IGisRecordset oSeedRecordset, Hashtable oUserParameters)
		{
			// Remote layers can only be read, so creation always throws.
			throw new Exception("No es posible crear un objeto RMT vía servidor remoto.");
		}
		//================================================================================
		public override void Close()
		{
			// Returns every field to the closed state; m_iRecordIndex goes to -1 so no index
			// matches a stale position after a later Open.
			if(m_oFields!=null)
			{
				this.m_oFields.Clear();
				this.m_oFields = null;
			}
			this.mi_oFeatureServer = null;
			this.m_sSourceName = string.Empty;
			this.m_sFeatureName = string.Empty;
			this.m_oCurrElement = null;
			this.m_pBuffElements = null;
			this.m_eShapeType = eShapeFileType.NullShape;
			this.m_iRecordCount = 0;
			this.m_iRecordIndex = -1;
			this.m_oExtent.Dummy();
		}
		//================================================================================
		public override bool IsOpen()
		{
			// The layer counts as open only once a record has been read, which Open does for
			// record 0.
			return(mi_oFeatureServer!=null && m_oCurrElement!=null);
		}
		//================================================================================
		public override string GetSourceName()
		{
			return this.m_sSourceName;
		}
		//================================================================================
		public override string GetTableName()
		{
			return this.m_sFeatureName;
		}
		//================================================================================
		public override cFieldsDef GetTableDef()
		{
			return m_oFields;
		}
		//================================================================================
		public override int GetRecordCount()
		{
			return this.m_iRecordCount;
		}
		//================================================================================
		public override object GetFieldValue(int index)
		{
			// index is not checked against the property array; the result is null when no element
			// is current or it carries no properties.
			return(m_oCurrElement==null || m_oCurrElement.pProperties==null ? null : m_oCurrElement.pProperties[index].Value);
		}
		//================================================================================
		public override void MoveTo(int index)
		{
			SetCurrentFpos(index);
		}
		//================================================================================
		public override ArrayList GetDistinctFieldValues(string sFieldName, string sSQLFilter, cRelGeoDBInfo oGeoLkInfo)
		{
			// Asks the server, never the cache: null when closed or when the server sends null,
			// otherwise the values wrapped in an ArrayList.
			object[] pValues = (mi_oFeatureServer==null ? null : mi_oFeatureServer.SearchDistinct(this.m_sFeatureName,sFieldName,sSQLFilter));
			return pValues==null ? null : new ArrayList(pValues);
		}
		//================================================================================
		public override ArrayList GetDistinctFieldValues(string[] pFieldNames, string sSQLFilter, cRelGeoDBInfo oGeoLkInfo)
		{
			// Same as the single-field overload with several field names; neither overload uses
			// oGeoLkInfo.
			object[] pValues = (mi_oFeatureServer==null ? null : mi_oFeatureServer.SearchDistinct(this.m_sFeatureName,pFieldNames,sSQLFilter));
			return pValues==null ? null : new ArrayList(pValues);
		}
		//================================================================================
		public override eShapeFileType GetShapeType()
		{
			return this.m_eShapeType;
		}
		//================================================================================
		public override bool LoadFposArray(ref int[] ppFposArray, bool bAssignMemory)
		{
			// Positions are just the indexes 0 to count minus one. With bAssignMemory false the
			// caller's array is reused, and one shorter than the record count throws inside the
			// loop, which yields false.
			if(mi_oFeatureServer==null || m_iRecordCount<=0)
				return false;

			try
			{
				if(bAssignMemory)
				{
					ppFposArray = new int[this.m_iRecordCount]; //Assign new memory
				}
	    		for(int i=0;i<this.m_iRecordCount;i++) //Now defines all indexes
					ppFposArray[i] = i;
				return true;
			}
			catch(Exception)
			{
				return false;
			}
		}
		//================================================================================
		public override cExtent GetExtent()
		{
			return this.m_oExtent;
		}
		//================================================================================
		public override bool GetElementDef(int index, cElement oElement)
		{
			if(mi_oFeatureServer==null)
				return false;

			if(!SetCurrentFpos(index)) return false;

			// Only the header and the part and point counts are copied, not the arrays, although
			// SetCurrentFpos still fetches and caches the full element.
			oElement.id = m_oCurrElement.id;
			oElement.idFeature = m_oCurrElement.idFeature;
			oElement.Name = m_oCurrElement.Name;
			oElement.Type = m_oCurrElement.Type;
			oElement.pExtent.Copy(m_oCurrElement.GetExtent());
			oElement.Geometry.NumParts = m_oCurrElement.Geometry.NumParts;
			oElement.Geometry.NumPoints = m_oCurrElement.Geometry.NumPoints;

			// False for a record whose geometry type is gtNothing.
			return oElement.Type!=eGeometryTypes.gtNothing;
		}
		//================================================================================
		public override bool GetElement(int index, cElement oElement, bool bReadingProperties)
		{
			if(mi_oFeatureServer==null)
				return false;

			if(!SetCurrentFpos(index)) return false;

				// The point and part arrays are always replaced from the cached element, so
				// oElement keeps nothing of them from an earlier call.
				oElement.Geometry.pIxParts = m_oCurrElement.Geometry.pIxParts;
				// These are array references shared with the cache, so editing points through
				// oElement alters the cached record that later reads return.
				oElement.Geometry.pPoints = m_oCurrElement.Geometry.pPoints;
				// Without bReadingProperties, oElement keeps whatever properties it already had.
				if(bReadingProperties) oElement.pProperties = m_oCurrElement.pProperties;

			// Success means a point array came back, whatever the geometry type.
			return oElement.Geometry.pPoints!=null;
		}
		//================================================================================
		public override int AppendElement(cElement oElement, cProperty[] oUseProperties)
		{
			// Editing is not supported: append and update report -1, and delete reports false.
			return -1;
		}
		//================================================================================
		public override int UpdateElement(int index, cElement oElement, cProperty[] oUseProperties)
		{
			return -1;
		}
		//================================================================================
		public override bool DeleteElement(int index)
		{
			return false;
		}
		//================================================================================
		private bool SetCurrentFpos(int index)
		{
			// Re-reading the current index costs no server call.
			if(index==m_iRecordIndex && m_oCurrElement!=null) return true;

			if(mi_oFeatureServer!=null)
			{
				// index is not range checked; anything outside 0 to record count minus one throws
				// IndexOutOfRangeException. The cache is never trimmed, so reading every record
				// keeps all of them in memory until Close. An index the server sends no element for
				// is not read: it stays uncached and the current element does not change.
				if(m_pBuffElements[index]==null)
				{
					m_pBuffElements[index] = cWebFeatureProvider.ToElement(mi_oFeatureServer.GetElement(this.m_sFeatureName,index));
					if(m_pBuffElements[index]==null) return false;
				}
				// Only on success do the current element and m_iRecordIndex move to the new index.
				m_oCurrElement = m_pBuffElements[index];
				m_iRecordIndex = index;
				return true;
			}

			// With the layer closed there is nothing to read.
			return false;
		}
		//================================================================================
		public static byte[] AvailableWebFeatures(string sUsername, string sPassword, string sUrl)
		{
			string sFeatureName = string.Empty;
			// For url "h", user "u" and password "p" this builds
			// "FeatureServerType=WebService;WfsHost=h;Username=u;Password=p;"; with no url the
			// WfsHost pair is left out, so CreateServerObject passes an empty host to the
			// provider.
			string sConnString = (sUrl!=null && sUrl.Length>0 ?
				string.Format("FeatureServerType=WebService;WfsHost={0};Username={1};Password={2};",sUrl,sUsername,sPassword)
				: string.Format("FeatureServerType=WebService;Username={0};Password={1};",sUsername,sPassword));
			cWebFeatureProvider oWebFeatureServer = cWebFileIO.CreateServerObject(sConnString, out sFeatureName);

			if(oWebFeatureServer!=null)
			{
				if(sUrl!=null && sUrl.Length>0)
					oWebFeatureServer.Url = sUrl;
				byte[] pRawArray = oWebFeatureServer.AvailableFeatures();
				// The provider lives only for this call and is disposed before the raw bytes,
				// undecoded, are returned.
				oWebFeatureServer.Dispose();
				return pRawArray;
			}

			return null;
		}
		//================================================================================
		public static byte[] AvailableWebFeatures(string sUsername, string sPassword)
		{
			// Passes a null host, so the connection string carries no WfsHost.
			return cWebFileIO.AvailableWebFeatures(sUsername,sPassword,null);
		}
		//================================================================================
		public static cWebFeatureProvider CreateServerObject(string sSourceName, out string pFeatureName)
		{
			string sServerType = string.Empty;
			string sUsername = string.Empty;
			string sPassword = string.Empty;
			string sUrl = string.Empty;
			pFeatureName = string.Empty;

			// Splits on ';' and then '=', keeping only pieces with exactly one '='; keys match
			// case-insensitively and a later key overwrites an earlier one. For
			// "RmtHost=h;FeatureName=roads;" sUrl becomes h and pFeatureName roads, while the
			// empty piece after the final ';' and any value that itself contains '=' are dropped.
			sSourceName = cGisFile.DecodeConnectionString(sSourceName);
			string[] pParts = sSourceName.Split(';');
			for(int i = 0; i < pParts.GetLength(0); i++)
			{
				string[] pKeyValuePair = pParts[i].Split('=');
				if(pKeyValuePair.GetLength(0)==2)
				{
					if(string.Compare(pKeyValuePair[0],"FeatureServerType",true)==0)
						sServerType = pKeyValuePair[1].ToLower();
					else if(string.Compare(pKeyValuePair[0],"Username",true)==0)
						sUsername = pKeyValuePair[1];
					else if(string.Compare(pKeyValuePair[0],"Password",true)==0)
						sPassword = pKeyValuePair[1];
					else if(string.Compare(pKeyValuePair[0],"Url",true)==0
						|| string.Compare(pKeyValuePair[0],"WfsHost",true)==0
						|| string.Compare(pKeyValuePair[0],"RmtHost",true)==0 //Old compatibility
						|| string.Compare(pKeyValuePair[0],"WmsHost",true)==0) //Old compatibility
						sUrl = pKeyValuePair[1];
					else if(string.Compare(pKeyValuePair[0],"FeatureName",true)==0)
						pFeatureName = pKeyValuePair[1];
				}
			}
			// Only the credentials and host reach the provider; the feature name goes back to the
			// caller through the out parameter.
			return new cWebFeatureProvider(sUsername, sPassword, sUrl);
		}
		//================================================================================
		internal cElements SearchRemote(string sSQLWhere)
		{
			if(mi_oFeatureServer!=null)
			{
				// Casting null to the server's cExtent picks the extent-based Search overload, so
				// the request carries no geometry and mode 0 besides the SQL condition.
				cElement[] pElements = cWebFeatureProvider.ToElements(((featureServer)this.mi_oFeatureServer).Search(this.m_sFeatureName,
					(LORVETEC.Graphics.GeomEngine.es.selrevel.seldavo.cExtent)null, 0, sSQLWhere));
				if(pElements==null)
					return null;
				// Results bypass the record cache and come back in a new cElements; null when
				// closed or when the server returns nothing.
				return new cElements(pElements);
			}

			return null;
		}
		//================================================================================
		internal cElements SearchRemote(cElement oSrcElement, eSearchingModes eSearchingMode, string sSQLWhere)
		{
			if(mi_oFeatureServer!=null)
			{
				// The source element is converted to the server's element type, and the search
				// mode enum goes over as its int value.
				cElement[] pElements = cWebFeatureProvider.ToElements(this.mi_oFeatureServer.Search(this.m_sFeatureName,
					cWebFeatureProvider.ToWebElement(oSrcElement), (int)eSearchingMode, sSQLWhere));
				if(pElements==null)
					return null;
				return new cElements(pElements);
			}

			return null;
		}
		//================================================================================
		internal cElements SearchRemote(cExtent oSrcExtent, eSearchingModes eSearchingMode, string sSQLWhere)
		{
			if(mi_oFeatureServer!=null)
			{
				// Same pattern, with an extent converted to the server's type as the spatial
				// filter.
				cElement[] pElements = cWebFeatureProvider.ToElements(this.mi_oFeatureServer.Search(this.m_sFeatureName,
					cWebFeatureProvider.ToWebExtent(oSrcExtent), (int)eSearchingMode, sSQLWhere));
				if(pElements==null)
					return null;
				return new cElements(pElements);
			}

			return null;
		}
		//================================================================================
		//================================================================================
	}
}
