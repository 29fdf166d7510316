/*
 * Defines the abstract base for objects that read and write CAD, GIS, raster and database-backed
 * feature sources. It also holds static helpers that classify a source by its name, choose a
 * concrete reader for it, and rename, delete or index the files behind it. A caller passes a file
 * path or a semicolon-separated key=value string to RcstOfSource, which tries a plug-in assembly
 * first and then the type that TypeOfSource gives. The caller then drives the returned object
 * through Open, the Move* cursor and the field getters. The cursor methods share m_iRecordIndex
 * and m_iRecordCount with the implementations, and the distinct-value scans walk that cursor and
 * then restore it. Static scratch buffers serve every instance for binary reads, and the database
 * helpers build SQL text for creating tables and for inserting, updating and deleting rows.
 */
using System;
using System.IO;
using System.Web;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Drawing.Design;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

using LORVETEC;
using LORVETEC.Data;
using LORVETEC.Catalog.GeoSQL;

namespace LORVETEC.Graphics.GeomEngine
{
	#region IGisRecordset

	/// <summary>
	/// Serializable base class. Implementations supply the abstract storage calls, and the virtual
	/// members here build their defaults from those calls only. GetFieldValue(int) backs the typed
	/// and by-name getters, MoveTo backs the cursor, GetShapeType backs the Is* tests, and
	/// GetTableDef backs GetElementProps and the distinct-value scans.
	/// </summary>
	[System.Serializable]
	public abstract class IGisRecordset
	{
		/// <summary>
		/// Protected, so instances exist only as subclasses; the static factory RcstOfSource
		/// constructs them without opening them.
		/// </summary>
		protected IGisRecordset()
		{}

        /// <summary>
        /// Free slot for caller data; nothing in this class reads or writes it.
        /// </summary>
        public System.Object Tag = null;
		/// <summary>
		/// Scratch byte buffer shared by all instances through ReadBufferedBytes. A read that asks
		/// for more than ms_iTmpBufferSize bytes replaces it with a larger array, and it never
		/// shrinks. Callers must copy out what they need before the next buffered read.
		/// </summary>
		internal static Byte[] ms_pTmpBuffer = null;
		/// <summary>
		/// Length of ms_pTmpBuffer, tracked separately so the grow test works on the first call,
		/// when the buffer is still null and this is 0.
		/// </summary>
		internal static int    ms_iTmpBufferSize = 0;
        /// <summary>
        /// Capacity, in points, of BUFFER_POINTS.
        /// </summary>
        internal static int MAX_POINTS = 18640;
        /// <summary>
        /// Shared coordinate scratch array with three double slots per point: 3 * 18640 = 55920
        /// doubles.
        /// </summary>
        internal static double[] BUFFER_POINTS = new double[3 * MAX_POINTS];

		// protected attributes:
		protected int m_iRecordCount = 0;
		/// <summary>
		/// Field definitions of the open table. GetFieldCount, GetFieldIndex, GetFieldType and
		/// GetFieldInfo read it directly, so it must be assigned before they are called. The
		/// instance GetElementLkProps overloads also use it as the set of fields to keep.
		/// </summary>
		protected cFieldsDef m_oFields = null;
		/// <summary>
		/// Cursor position shared with the Move* helpers. It is -1 before the first record and can
		/// reach m_iRecordCount just past the last; IsBOF and IsEOF test exactly these bounds.
		/// </summary>
		protected int m_iRecordIndex = -1;
        /// <summary>
        /// Cached position of the link attribute inside element properties, used by
        /// GetElementLkProps. -2 means not looked up yet and -1 means looked up and absent.
        /// </summary>
        protected Int16 m_iLkFdIndex = -2;
        /// <summary>
        /// Cached position of the "feature" property for PrepareBaseFeatureID, with the same -2 and
        /// -1 convention. Once set, it is reused for every element, so all elements passed through
        /// one recordset must share one property layout.
        /// </summary>
        protected Int16 m_iFtFdIndex = -2;
				
		#region public methods:

		/// <summary>
		/// Open and Create report success as a flag; the static helpers in this class only
		/// construct readers and never call either of them.
		/// </summary>
		public abstract bool Open(string sSourceName, bool bReadOnly);
		public abstract bool Create(string sSourceName, IGisRecordset oSeedRecordset, Hashtable oUserParameters);
		public abstract void Close();
		public abstract bool IsOpen();
        public abstract string GetSourceName();
		public abstract string GetTableName();
        public abstract cFieldsDef GetTableDef();
		/// <summary>
		/// Is3D uses GetRecordCount to treat an empty source as 3D. The cursor helpers use
		/// m_iRecordCount instead, so an implementation must keep the two in agreement.
		/// </summary>
		public abstract int GetRecordCount();
		/// <summary>
		/// Every typed getter and every by-name getter below goes through this positional accessor
		/// for the current record.
		/// </summary>
		public abstract System.Object GetFieldValue(int index);
		/// <summary>
		/// MoveFirst, MoveNext, MovePrevious and MoveLast call this only with indexes inside
		/// 0..m_iRecordCount-1. The !IsEOF() loops in the distinct-value scans end only if it
		/// records the new position in m_iRecordIndex.
		/// </summary>
		public abstract void MoveTo(int index);

		/// <summary>
		/// The shape type drives the IsPointType, IsLineType, IsPolygonType, IsMD, Is3D and
		/// IsMulPartType instance tests, as well as the "shape" branch of GetDistinctFieldValues.
		/// </summary>
		public abstract eShapeFileType GetShapeType();
		public abstract bool LoadFposArray(ref int[] ppFposArray, bool bAssignMemory);
		public abstract bool GetElementDef(int index, cElement oElement);
		public abstract bool GetElement(int index, cElement oElement, bool bReadingProperties);
		/// <summary>
		/// Is3D reads this for non-empty sources to decide whether Z values are actually present.
		/// </summary>
		public abstract cExtent GetExtent();
		public abstract int AppendElement(cElement oElement, cProperty[] oUseProperties);
		public abstract int UpdateElement(int index, cElement oElement, cProperty[] oUseProperties);
		public abstract bool DeleteElement(int index);

        #region static methods:

        /// <summary>
        /// True for any name that TypeOfSource classifies; for the ".a" family this check can
        /// involve the disk.
        /// </summary>
        public static bool TypeOfSourceValid(string sSourceName)
		{ return (TypeOfSource(sSourceName) == eSourceTypes.Unknown ? false : true); }

        /// <summary>
        /// Classifies a source from its name alone, except the ".a" family, which also checks the
        /// disk. Each IndexOf(ext, iLenName - ext.Length) can only match at the very end, because
        /// the text from that start index is exactly as long as the extension. Keys such as
        /// "gisdocument=" are searched anywhere, so they work inside connection strings. Tests run
        /// top to bottom and the first hit wins. Example: "Roads.SHP" lowercases and pads to
        /// "roads.shp" (9 characters), and ".shp" is found at 5 = 9 - 4, giving ShapeFile.
        /// </summary>
        public static eSourceTypes TypeOfSource(string sSourceName)
        {
            // Padded so the longest extension test (".dxfv2000", 9 characters) never starts before
            // the name; a short name such as "a.dxf" would otherwise throw.
            string sExtension = sSourceName.ToLower().PadLeft(9);
            // The padded length is always at least 9, so every start index computed below is zero
            // or more.
            int iLenName = sExtension.Length;
            // Names shorter than 4 characters are rejected before any test. A null name has
            // already thrown at ToLower.
            if (sSourceName.Length < 4) return eSourceTypes.Unknown;

			if (sExtension.IndexOf(".shp", iLenName - 4) != -1) return eSourceTypes.ShapeFile;
			if (sExtension.IndexOf(".dvs", iLenName - 4) != -1) return eSourceTypes.DvssFile;
			if (sExtension.IndexOf(".bin", iLenName - 4) != -1) return eSourceTypes.DigiFile;
            // Plain .dgn and the .dgnv8 and .dgnv95 suffixes all map to DgnsFile; RcstOfSource
            // then inspects the file to choose the V8 or the older reader.
            if (sExtension.IndexOf(".dgn", iLenName - 4) != -1 ||
                sExtension.IndexOf(".dgnv8", iLenName - 6) != -1 ||
                sExtension.IndexOf(".dgnv95", iLenName - 7) != -1) return eSourceTypes.DgnsFile;
            // DXF and its version-suffixed forms all give DxfsFile; the suffix affects only this
            // classification.
            if (sExtension.IndexOf(".dxf", iLenName - 4) != -1 ||
                sExtension.IndexOf(".dxfv10", iLenName - 7) != -1 ||
                sExtension.IndexOf(".dxfv12", iLenName - 7) != -1 ||
                sExtension.IndexOf(".dxfv13", iLenName - 7) != -1 ||
                sExtension.IndexOf(".dxfv14", iLenName - 7) != -1 ||
                sExtension.IndexOf(".dxfv2000", iLenName - 9) != -1 ||
                sExtension.IndexOf(".dxfv2002", iLenName - 9) != -1 ||
                sExtension.IndexOf(".dxfv2004", iLenName - 9) != -1 ||
                sExtension.IndexOf(".dxfv2005", iLenName - 9) != -1 ||
                sExtension.IndexOf(".dxfv2006", iLenName - 9) != -1) return eSourceTypes.DxfsFile;
            // DWG and its version-suffixed forms all give DwgsFile. RcstOfSource produces a reader
            // for them only when cDwgFileIO reports its component handler available.
            if (sExtension.IndexOf(".dwg", iLenName - 4) != -1 ||
                sExtension.IndexOf(".dwgv10", iLenName - 7) != -1 ||
                sExtension.IndexOf(".dwgv12", iLenName - 7) != -1 ||
                sExtension.IndexOf(".dwgv13", iLenName - 7) != -1 ||
                sExtension.IndexOf(".dwgv14", iLenName - 7) != -1 ||
                sExtension.IndexOf(".dwgv2000", iLenName - 9) != -1 ||
                sExtension.IndexOf(".dwgv2002", iLenName - 9) != -1 ||
                sExtension.IndexOf(".dwgv2004", iLenName - 9) != -1 ||
                sExtension.IndexOf(".dwgv2005", iLenName - 9) != -1 ||
                sExtension.IndexOf(".dwgv2006", iLenName - 9) != -1) return eSourceTypes.DwgsFile;
			if (sExtension.IndexOf(".mdt", iLenName - 4) != -1) return eSourceTypes.MdtsFile;
            if (sExtension.IndexOf(".kml", iLenName - 4) != -1 || sExtension.IndexOf(".kmz", iLenName - 4) != -1) return eSourceTypes.KmlsFile;
            if (sExtension.IndexOf(".xyz", iLenName - 4) != -1) return eSourceTypes.PxyzFile;
			// Either ".mdb" or a "gisdocument=" key anywhere in the name means GisDocument.
			// RcstOfSource has no case for this type and rejects it with an exception.
			if (sExtension.IndexOf(".mdb", iLenName - 4) != -1 || sExtension.IndexOf("gisdocument=") != -1) return eSourceTypes.GisDocument;
			// The database-backed kinds accept either a pseudo-extension at the end or a key=value
			// item in a connection string. ExtractTableName and ExtractDatabaseItems later read
			// the same keys.
			if (sExtension.IndexOf(".tcsde", iLenName - 6) != -1 || sExtension.IndexOf("dbmsfeature=") != -1) return eSourceTypes.DbmsFile;
			if (sExtension.IndexOf(".tcmdb", iLenName - 6) != -1 || sExtension.IndexOf("gmdbfeature=") != -1) return eSourceTypes.GmdbFile;
            if (sExtension.IndexOf(".tcpnt", iLenName - 6) != -1 || sExtension.IndexOf("gpntfeature=") != -1) return eSourceTypes.GpntFile;
			// ".bt" is only 3 characters, so it is tested from iLenName - 3.
			if (sExtension.IndexOf(".acw", iLenName - 4) != -1 || sExtension.IndexOf(".bt", iLenName - 3) != -1 || sExtension.IndexOf(".dem", iLenName - 4) != -1) return eSourceTypes.HeightFile;
            // Web feature servers are recognised only by a key in the string, never by an
            // extension.
            if (sExtension.IndexOf("featureservertype=") != -1) return eSourceTypes.WebFile;
            // Terrain covers several raster extensions and a raster-server key; RcstOfSource has
            // no reader for it.
            if (sExtension.IndexOf(".ecw", iLenName - 4) != -1 || sExtension.IndexOf(".jp2", iLenName - 4) != -1 || sExtension.IndexOf(".sid", iLenName - 4) != -1 || sExtension.IndexOf("rasterservertype=") != -1) return eSourceTypes.Terrain;
			if (sExtension.IndexOf(".bmp", iLenName - 4) != -1 || sExtension.IndexOf(".jpg", iLenName - 4) != -1 || sExtension.IndexOf(".jpeg", iLenName - 5) != -1 || sExtension.IndexOf(".gif", iLenName - 4) != -1 || sExtension.IndexOf(".tga", iLenName - 4) != -1 || sExtension.IndexOf(".png", iLenName - 4) != -1 || sExtension.IndexOf(".tif", iLenName - 4) != -1 || sExtension.IndexOf(".tiff", iLenName - 5) != -1) return eSourceTypes.ImageFile;
            if (sExtension.IndexOf(".3ds", iLenName - 4) != -1) return eSourceTypes.ObjectFile;
            // Matches any name ending in ".a". If that file is absent, the name still classifies
            // as FiccFile. If it exists, the sibling files with extensions .a, .p, .s, .t and .x
            // must all be present, otherwise the name is Unknown.
            if (sExtension.IndexOf(".a", iLenName - 2) != -1)
            {
                if (!File.Exists(sSourceName)) return eSourceTypes.FiccFile;
                if (!File.Exists(Path.ChangeExtension(sSourceName, ".a")) ||
                    !File.Exists(Path.ChangeExtension(sSourceName, ".p")) ||
                    !File.Exists(Path.ChangeExtension(sSourceName, ".s")) ||
                    !File.Exists(Path.ChangeExtension(sSourceName, ".t")) ||
                    !File.Exists(Path.ChangeExtension(sSourceName, ".x"))) return eSourceTypes.Unknown;
                return eSourceTypes.FiccFile;
            }
            // Quadric sources are identified only by a key in the string.
            if (sExtension.IndexOf("quadrictype=") != -1) return eSourceTypes.Quadric;
            if (sExtension.IndexOf(".node", iLenName - 5) != -1 || sExtension.IndexOf(".poly", iLenName - 5) != -1 || sExtension.IndexOf(".smesh", iLenName - 6) != -1 || sExtension.IndexOf(".stl", iLenName - 4) != -1) return eSourceTypes.MeshFile;
            // Anything unmatched is Unknown; TypeOfSourceValid reports that as false, and
            // RcstOfSource turns it into an exception.
            return eSourceTypes.Unknown;
        }

        /// <summary>
        /// Asks a freshly constructed, unopened reader for the spatial reference code of
        /// sSourceName. A non-empty sUseExtension only changes the name used to choose the reader,
        /// and GetSRS still receives the original name. The result is 0 when no reader is produced,
        /// as for a .dwg without the component handler, and also 0 from the base GetSRS. An
        /// unsupported type throws from RcstOfSource.
        /// </summary>
        public static int SpatialReferenceSystemOfSource(string sSourceName, string sUseExtension)
        {
            IGisRecordset Frcst = RcstOfSource(sUseExtension != null && sUseExtension.Length > 0 ? Path.ChangeExtension(sSourceName, sUseExtension) : sSourceName);
            if (Frcst == null) { return 0; }
            return Frcst.GetSRS(sSourceName);
        }
        /// <summary>
        /// Same lookup, using the source's own name to choose the reader.
        /// </summary>
        public static int SpatialReferenceSystemOfSource(string sSourceName)
        { return SpatialReferenceSystemOfSource(sSourceName, null); }

        /// <summary>
        /// Builds, but does not open, the reader for a source. A "gisprovider=" item takes
        /// priority: the plug-in assembly creates the recordset from the parsed data and arguments.
        /// If no provider can be created, the name falls through to normal classification.
        /// Otherwise the TypeOfSource result selects the concrete class, and types without a case
        /// throw.
        /// </summary>
        public static IGisRecordset RcstOfSource(string sSourceName)
        {
            IGisRecordset FRecordset = null;

            if (IsKindOfSourceGisProvider(sSourceName))
            {
                string pProgramData; Hashtable pProgramArgs;
                IGisRecordsetProvider pRsProvider = RcstOfSourceGisProvider(sSourceName, out pProgramData, out pProgramArgs);
                // The plug-in's result is returned as is, even if CreateRecordset yields null.
                if (pRsProvider != null) { FRecordset = pRsProvider.CreateRecordset(pProgramData, pProgramArgs); return FRecordset; }
            }

            switch (TypeOfSource(sSourceName))
			{
				case eSourceTypes.MdtsFile:    FRecordset = new cMdtFileIO(); break;
				case eSourceTypes.ShapeFile:   FRecordset = new cShpFileIO(); break;
				case eSourceTypes.DigiFile:    FRecordset = new cDigiFileIO(); break;
				// DXF uses the DWG component reader when its handler is available and falls back
				// to the built-in DXF reader otherwise.
				case eSourceTypes.DxfsFile:    if(cDwgFileIO.CheckComponentHandler(true)) { FRecordset = new cDwgFileIO(); }else{ FRecordset = new cDxfFileIO(); } break;
				// DWG has no fallback, so without the handler FRecordset stays null and the method
				// returns null.
				case eSourceTypes.DwgsFile:    if(cDwgFileIO.CheckComponentHandler(true)) { FRecordset = new cDwgFileIO(); } break;
                // The design-file version is read from the file itself to choose between the V8
                // reader and the older one.
                case eSourceTypes.DgnsFile:    if(cDgnV8FileIO.DesignFileIsV8(sSourceName)) { FRecordset =new cDgnV8FileIO(); }else{ FRecordset = new cDgnFileIO(); } break;
				case eSourceTypes.WebFile:     FRecordset = new cWebFileIO(); break;
				case eSourceTypes.DvssFile:    FRecordset = new cDvsFileIO(); break;
				case eSourceTypes.PxyzFile:    FRecordset = new cXyzFileIO(); break;
				case eSourceTypes.FiccFile:    FRecordset = new cFICCFileIO(); break;
				// KML and KMZ readers come from a factory that receives the source name.
				case eSourceTypes.KmlsFile:    FRecordset = cKmlFileIO_base.CreateInstance(sSourceName); break;
				// For the database-backed kinds, backslashes become slashes before the feature
				// name is extracted. A feature name that then contains '/' selects cGvrsFileIO;
				// otherwise the type's own reader is used. Example: "GmdbFeature=roads/v1" yields
				// "roads/v1" and cGvrsFileIO, while "GmdbFeature=roads" yields cGmdbFileIO. The
				// same rule repeats for GpntFile and DbmsFile.
				case eSourceTypes.GmdbFile:    { string sTableName = ExtractTableName(sSourceName.Replace('\\', '/')); bool bHasName = (sTableName.IndexOf('/')==-1 ? false : true); if(bHasName) { FRecordset = new cGvrsFileIO(); }else{ FRecordset = new cGmdbFileIO(); } } break;
				case eSourceTypes.GpntFile:    { string sTableName = ExtractTableName(sSourceName.Replace('\\', '/')); bool bHasName = (sTableName.IndexOf('/')==-1 ? false : true); if(bHasName) { FRecordset = new cGvrsFileIO(); }else{ FRecordset = new cGpntFileIO(); } } break;
				case eSourceTypes.DbmsFile:    { string sTableName = ExtractTableName(sSourceName.Replace('\\', '/')); bool bHasName = (sTableName.IndexOf('/')==-1 ? false : true); if(bHasName) { FRecordset = new cGvrsFileIO(); }else{ FRecordset = new cDbmsFileIO(); } } break;
				// Types with no case here, such as GisDocument, HeightFile, Terrain, ImageFile,
				// ObjectFile, Quadric, MeshFile and Unknown, throw an exception whose message says
				// the format's IO is not implemented yet.
				default:  throw new Exception(string.Format("IO de formato CAD/GIS para {0} no implementado todavía", sSourceName));
            }
			return FRecordset;
		}

		/// <summary>
		/// Returns sSourceName with its feature or table name replaced. It searches a lowercased
		/// copy but cuts the original, so the rest of the string keeps its case. Example: "Data
		/// Source=a.mdb;DbmsFeature=roads;KeyField=id" with "rivers" gives "Data
		/// Source=a.mdb;DbmsFeature=rivers;KeyField=id". Likewise "C:/gis/roads.shp" gives
		/// "C:/gis/rivers.shp".
		/// </summary>
		public static string ReplaceTableName(string sSourceName, string sFeatureName)
		{
			string sExtension = sSourceName.ToLower();
			int idxIni = -1;
			int idxFin = -1;
			
			// All four keys are 12 characters long, which is why adding the length of
			// "featurename=" below skips whichever key matched. The || chain stops at the first
			// key found, in the order written.
			if((idxIni=sExtension.IndexOf("dbmsfeature="))!=-1 || (idxIni=sExtension.IndexOf("gmdbfeature="))!=-1 || (idxIni=sExtension.IndexOf("gpntfeature="))!=-1 || (idxIni=sExtension.IndexOf("featurename="))!=-1)
			{
				// When no ';' follows the key, idxFin stays -1, so the new name replaces
				// everything to the end of the string.
				idxFin = sExtension.IndexOf(';', idxIni);
				idxIni += "featurename=".Length;
			}else if((idxIni=sExtension.LastIndexOf('/'))!=-1 || (idxIni=sExtension.LastIndexOf('\\'))!=-1)
			{
				// Walks forward from the separator to the last '.', so "dir/a.b.shp" keeps only
				// ".shp" after the new name. With no dot, idxFin stays -1 and the new name ends
				// the string.
				int idxTmp = idxFin = sExtension.IndexOf('.', idxIni);
				while(idxTmp!=-1){ idxFin=idxTmp; idxTmp = sExtension.IndexOf('.', idxTmp+1); }
				// Steps past the separator so it stays in the prefix.
				++idxIni;
			}else if((idxIni=sExtension.LastIndexOf('.'))!=-1)
			{ idxFin = -1; }
			// With both cut points known, the result is the prefix, then the new name, then the
			// original text from idxFin on, which is the ';' or the extension.
			if(idxIni!=-1 && idxFin!=-1)
			{ return sSourceName.Substring(0, idxIni) + sFeatureName + sSourceName.Substring(idxFin); }
			if(idxIni!=-1){ return sSourceName.Substring(0, idxIni) + sFeatureName; }
			// With no key, separator or dot, the name is returned unchanged.
			return sSourceName;
		}

		/// <summary>
		/// Gets the feature or table name from a source. When one of the feature keys is present,
		/// the string is split on ';' and then on '=', and the first feature item's value is
		/// returned in its original case. If no item qualifies, the result is empty. Example: "Data
		/// Source=x.mdb;DbmsFeature=Roads" gives "Roads". Without keys the result is the file name
		/// without directory or extension, so "C:/gis/roads.shp" gives "roads".
		/// </summary>
		public static string ExtractTableName(string sSourceName)
		{
			string sExtension = sSourceName.ToLower();
			if(sExtension.IndexOf("dbmsfeature=")!=-1 || sExtension.IndexOf("gmdbfeature=")!=-1 || sExtension.IndexOf("gpntfeature=")!=-1  || sExtension.IndexOf("featurename=")!=-1)
			{
				string[] pTokenlis = sSourceName.Split(';'), pTokenVal;
				for(int i=0, n=pTokenlis.GetLength(0); i < n; ++i)
				{
					string sTokenlis = pTokenlis[i];
					pTokenVal = sTokenlis.Split('=');
					// Items that do not split into exactly two parts are skipped, so a value
					// containing '=' is never returned.
					if(pTokenVal.GetLength(0) != 2) continue;
					if(string.Compare(pTokenVal[0],   "DbmsFeature", true) == 0 || 
                        string.Compare(pTokenVal[0], "GmdbFeature", true) == 0 || 
                        string.Compare(pTokenVal[0], "GpntFeature", true) == 0 || 
                        string.Compare(pTokenVal[0], "FeatureName", true) == 0) { return pTokenVal[1]; }
				}
				return string.Empty;
			}
			return Path.GetFileNameWithoutExtension(sSourceName);
		}

		/// <summary>
		/// Splits a connection-like source into the feature name, the "Data Source" value and a
		/// connection string built from the remaining items. Feature items are left out of the
		/// connection text. "Data Source" is both reported and kept in it. KeyField, FieldX, FieldY
		/// and FieldZ are dropped. Example: "Provider=P;Data
		/// Source=d.mdb;DbmsFeature=roads;KeyField=id" gives feature "roads", database "d.mdb" and
		/// connection "Provider=P;Data Source=d.mdb;".
		/// </summary>
		internal static void ExtractDatabaseItems(string sSourceName, ref string sDbmsConnection, ref string sDbmsDatabase, ref string sDbmsFeature)
		{
			string[] pTokenlis = sSourceName.Split(';'), pTokenVal;
			for(int i=0, n=pTokenlis.GetLength(0); i < n; ++i)
			{
				string sTokenlis = pTokenlis[i];
				pTokenVal = sTokenlis.Split('=');
				// Items without exactly one '=' are skipped entirely, so a value that itself
				// contains '=' is missing from every output.
				if(pTokenVal.GetLength(0) != 2) continue;
				if(string.Compare(pTokenVal[0],   "DbmsFeature", true) == 0 || 
                    string.Compare(pTokenVal[0], "GmdbFeature", true) == 0 || 
                    string.Compare(pTokenVal[0], "GpntFeature", true) == 0 || 
                    string.Compare(pTokenVal[0], "FeatureName", true) == 0) { sDbmsFeature = pTokenVal[1]; continue; }
				if(string.Compare(pTokenVal[0], "Data Source", true) == 0){ sDbmsDatabase = pTokenVal[1]; }
                else if(string.Compare(pTokenVal[0], "KeyField", true) == 0 ||
                    string.Compare(pTokenVal[0], "FieldX", true) == 0 ||
                    string.Compare(pTokenVal[0], "FieldY", true) == 0 ||
                    string.Compare(pTokenVal[0], "FieldZ", true) == 0) { continue; }
				// Each kept item is appended with a trailing ';' to whatever sDbmsConnection
				// already held, so callers pass an empty string to get only this source's items.
				sDbmsConnection += sTokenlis + ";";
			}
		}

        /// <summary>
        /// True for the single-file vector formats that get a .tl3x index beside them; the
        /// database, raster, web and mesh kinds return false.
        /// </summary>
        public static bool CanGetIndexFileName(eSourceTypes eSourceType)
        {
            switch (eSourceType)
            {
                case eSourceTypes.ShapeFile:
                case eSourceTypes.DigiFile:
                case eSourceTypes.DgnsFile:
                case eSourceTypes.DxfsFile:
                case eSourceTypes.MdtsFile:
                case eSourceTypes.DvssFile:
                case eSourceTypes.PxyzFile:
                case eSourceTypes.DwgsFile:
                case eSourceTypes.FiccFile:
                case eSourceTypes.KmlsFile: return true;
                default: return false;
            }
        }
        public static bool CanGetIndexFileName(string sSourceName)
        { return (IGisRecordset.CanGetIndexFileName(IGisRecordset.TypeOfSource(sSourceName))); }
        /// <summary>
        /// The set of feature sources is defined as exactly the set of sources that have an index
        /// file.
        /// </summary>
        public static bool IsKindOfSourceFeature(eSourceTypes eSourceType)
        { return (CanGetIndexFileName(eSourceType)); }
        public static bool IsKindOfSourceFeature(string sSourceName)
        { return (IGisRecordset.IsKindOfSourceFeature(IGisRecordset.TypeOfSource(sSourceName))); }
        /// <summary>
        /// Same list as CanGetIndexFileName. ReadQuadTreeHeader uses this one to decide whether the
        /// index must be newer than its source file.
        /// </summary>
        public static bool IsKindOfSourceFile(eSourceTypes eSourceType)
        {
            switch (eSourceType)
            {
                case eSourceTypes.ShapeFile:
                case eSourceTypes.DigiFile:
                case eSourceTypes.DgnsFile:
                case eSourceTypes.DxfsFile:
                case eSourceTypes.MdtsFile:
                case eSourceTypes.DvssFile:
                case eSourceTypes.PxyzFile:
                case eSourceTypes.DwgsFile:
                case eSourceTypes.FiccFile:
                case eSourceTypes.KmlsFile: return true;
                default: return false;
            }
        }
        public static bool IsKindOfSourceFile(string sSourceName)
        { return (IGisRecordset.IsKindOfSourceFile(IGisRecordset.TypeOfSource(sSourceName))); }

        /// <summary>
        /// Renames a source and its companion files on disk. The .tl3x index is moved first, with
        /// failures ignored. A shapefile then moves each of .shp, .sbn, .sbx, .shx, .dbf, .dbt,
        /// .cdx and .sbe that exists, while the listed single-file kinds move only the named file.
        /// Other kinds return false. Any exception, such as File.Move finding the target already
        /// present, returns false and leaves the moves already made in place.
        /// </summary>
        public static bool RenameSource(string sOldSourceName, string sNewSourceName)
        {
            // Both index names come from GetIndexFileName, which for file kinds also deletes a
            // same-stem .tl3x file before returning stem.ext.tl3x. For kinds without an index it
            // returns an empty string, File.Exists reports false, and nothing moves.
            string sSourceName = GetIndexFileName(sOldSourceName), sChangeName = GetIndexFileName(sNewSourceName);
            try { if (File.Exists(sSourceName)) { File.Move(sSourceName, sChangeName); } }
            catch { }
            try
            {
                switch (IGisRecordset.TypeOfSource(sOldSourceName))
                {
                    // Companion names are derived with Path.ChangeExtension from each name, so the
                    // extension written in the new name is replaced; missing companions are
                    // skipped.
                    case eSourceTypes.ShapeFile:
                        sSourceName = Path.ChangeExtension(sOldSourceName, ".shp");
                        sChangeName = Path.ChangeExtension(sNewSourceName, ".shp");
                        if(File.Exists(sSourceName)) { File.Move(sSourceName, sChangeName); }
                        sSourceName = Path.ChangeExtension(sOldSourceName, ".sbn");
                        sChangeName = Path.ChangeExtension(sNewSourceName, ".sbn");
                        if(File.Exists(sSourceName)) { File.Move(sSourceName, sChangeName); }
                        sSourceName = Path.ChangeExtension(sOldSourceName, ".sbx");
                        sChangeName = Path.ChangeExtension(sNewSourceName, ".sbx");
                        if (File.Exists(sSourceName)) { File.Move(sSourceName, sChangeName); }
                        sSourceName = Path.ChangeExtension(sOldSourceName, ".shx");
                        sChangeName = Path.ChangeExtension(sNewSourceName, ".shx");
                        if (File.Exists(sSourceName)) { File.Move(sSourceName, sChangeName); }
                        sSourceName = Path.ChangeExtension(sOldSourceName, ".dbf");
                        sChangeName = Path.ChangeExtension(sNewSourceName, ".dbf");
                        if (File.Exists(sSourceName)) { File.Move(sSourceName, sChangeName); }
                        sSourceName = Path.ChangeExtension(sOldSourceName, ".dbt");
                        sChangeName = Path.ChangeExtension(sNewSourceName, ".dbt");
                        if (File.Exists(sSourceName)) { File.Move(sSourceName, sChangeName); }
                        sSourceName = Path.ChangeExtension(sOldSourceName, ".cdx");
                        sChangeName = Path.ChangeExtension(sNewSourceName, ".cdx");
                        if (File.Exists(sSourceName)) { File.Move(sSourceName, sChangeName); }
                        sSourceName = Path.ChangeExtension(sOldSourceName, ".sbe");
                        sChangeName = Path.ChangeExtension(sNewSourceName, ".sbe");
                        if(File.Exists(sSourceName)) { File.Move(sSourceName, sChangeName); }
                        return true;
                    case eSourceTypes.DigiFile:
                    case eSourceTypes.DgnsFile:
                    case eSourceTypes.DxfsFile:
                    case eSourceTypes.MdtsFile:
                    case eSourceTypes.PxyzFile:
                    case eSourceTypes.DwgsFile:
                    case eSourceTypes.FiccFile:
                    case eSourceTypes.KmlsFile:
                    case eSourceTypes.ImageFile:
                    // Single-file kinds, including images and height grids that have no index,
                    // move only the named file.
                    case eSourceTypes.HeightFile: if (File.Exists(sOldSourceName)) { File.Move(sOldSourceName, sNewSourceName); } return true;
                    default: return false;
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// Deletes a source's files using the same rules as RenameSource. The index goes first,
        /// with errors ignored; then every shapefile companion that exists, or the single named
        /// file. Other kinds return false, and an exception returns false after whatever was
        /// already deleted.
        /// </summary>
        public static bool DeleteSource(string sSourceName)
        {
            // For file kinds this call already removes a same-stem .tl3x file as a side effect,
            // and the name it returns is deleted next.
            string sTl3xName = GetIndexFileName(sSourceName);
            try { if (File.Exists(sTl3xName)) { File.Delete(sTl3xName); } }
            catch { }
            try
            {
                switch (IGisRecordset.TypeOfSource(sSourceName))
                {
                    case eSourceTypes.ShapeFile:
                        sTl3xName = Path.ChangeExtension(sSourceName, ".shp");
                        if (File.Exists(sTl3xName)) { File.Delete(sTl3xName); }
                        sTl3xName = Path.ChangeExtension(sSourceName, ".sbn");
                        if (File.Exists(sTl3xName)) { File.Delete(sTl3xName); }
                        sTl3xName = Path.ChangeExtension(sSourceName, ".sbx");
                        if (File.Exists(sTl3xName)) { File.Delete(sTl3xName); }
                        sTl3xName = Path.ChangeExtension(sSourceName, ".shx");
                        if (File.Exists(sTl3xName)) { File.Delete(sTl3xName); }
                        sTl3xName = Path.ChangeExtension(sSourceName, ".dbf");
                        if (File.Exists(sTl3xName)) { File.Delete(sTl3xName); }
                        sTl3xName = Path.ChangeExtension(sSourceName, ".dbt");
                        if (File.Exists(sTl3xName)) { File.Delete(sTl3xName); }
                        sTl3xName = Path.ChangeExtension(sSourceName, ".cdx");
                        if (File.Exists(sTl3xName)) { File.Delete(sTl3xName); }
                        sTl3xName = Path.ChangeExtension(sSourceName, ".sbe");
                        if (File.Exists(sTl3xName)) { File.Delete(sTl3xName); }
                        return true;
                    case eSourceTypes.DigiFile:
                    case eSourceTypes.DgnsFile:
                    case eSourceTypes.DxfsFile:
                    case eSourceTypes.MdtsFile:
                    case eSourceTypes.PxyzFile:
                    case eSourceTypes.DwgsFile:
                    case eSourceTypes.FiccFile:
                    case eSourceTypes.KmlsFile:
                    case eSourceTypes.ImageFile:
                    case eSourceTypes.HeightFile: if (File.Exists(sSourceName)) { File.Delete(sSourceName); } return true;
                    default: return false;
                }
            }
            catch { return false; }
        }

        /// <summary>
        /// Returns the path of a source's .tl3x spatial index. A name already ending in .tl3x, in
        /// any case, is returned as is, and kinds without an index give an empty string. For the
        /// rest, the index name is the full source name plus ".tl3x", so "roads.shp" becomes
        /// "roads.shp.tl3x", the name ReadQuadTreeHeader opens.
        /// </summary>
        public static string GetIndexFileName(string sSourceName)
        {
            if (String.Compare(Path.GetExtension(sSourceName), ".tl3x", true) == 0) { return sSourceName; }
            if(!IGisRecordset.CanGetIndexFileName(sSourceName)) return string.Empty;
            eSourceTypes eSourceType = IGisRecordset.TypeOfSource(sSourceName);
            switch (eSourceType)
            {
                case eSourceTypes.DbmsFile: return cDbmsFileIO.GetIndexFileName(sSourceName);
                case eSourceTypes.GmdbFile: return cGmdbFileIO.GetIndexFileName(sSourceName);
                case eSourceTypes.GpntFile: return cGpntFileIO.GetIndexFileName(sSourceName);
                default:
                    // Before returning, any file named by swapping the extension instead, such as
                    // "roads.tl3x", is deleted, with errors ignored.
                    string sTl3xName = Path.ChangeExtension(sSourceName, ".tl3x");
                    try { if (File.Exists(sTl3xName)) { File.Delete(sTl3xName); } }
                    catch { }
                    return sSourceName + ".tl3x";
            }
        }

        /// <summary>
        /// Reads the header of a source's .tl3x index and, when present, its table of per-record
        /// file positions. It returns false when the kind has no index, the index is missing or
        /// unreadable, a file-based index is older than its source, or the position table would run
        /// past the end of the file. pExtent is filled only when the caller passes an object.
        /// ppFposArray is replaced only when the table is actually read.
        /// </summary>
        public static bool ReadQuadTreeHeader(string sSourceName, ref cExtent pExtent, ref int pRecordCount, ref int[] ppFposArray)
        {
            if (!IGisRecordset.CanGetIndexFileName(sSourceName)) return false;
            // Built the same way as GetIndexFileName's result, without that method's deletion side
            // effect.
            string sTl3xName = sSourceName + ".tl3x";
            if(File.Exists(sTl3xName))
            {
                try
                {
                    FileStream iofStream = new FileStream(sTl3xName, FileMode.Open, FileAccess.Read);
                    BinaryReader Freader = new BinaryReader(iofStream);
                    double[] dExtentXYZ = new double[6];
                    int iRecordCount;

                    // An index last written before its source was changed is treated as absent.
                    if (IsKindOfSourceFile(sSourceName))
                    {
                        DateTime Tl3xDate = File.GetLastWriteTime(sTl3xName);
                        DateTime TypeDate = File.GetLastWriteTime(sSourceName);
                        if (Tl3xDate < TypeDate) { Freader.Close(); iofStream.Close(); Freader = null; iofStream = null; return false; }
                    }
                    // Header layout, read as BinaryReader decodes it: record count, max level,
                    // offset of the position table, five flag ints, six parameter doubles, then
                    // six extent doubles. That is 8 × 4 + 12 × 8 = 128 bytes.
                    iRecordCount = Freader.ReadInt32();
                    Freader.ReadInt32(); // MaxLevel
                    Int32 iValueOffsetPOS = Freader.ReadInt32();
                    Freader.ReadInt32(); // QTreeFlag1
                    Freader.ReadInt32(); // QTreeFlag2
                    Freader.ReadInt32(); // QTreeFlag3
                    Freader.ReadInt32(); // QTreeFlag4
                    Freader.ReadInt32(); // QTreeFlag5
                    Freader.ReadDouble(); // QTreeParam1
                    Freader.ReadDouble(); // QTreeParam2
                    Freader.ReadDouble(); // QTreeBufr1
                    Freader.ReadDouble(); // QTreeBufr2
                    Freader.ReadDouble(); // QTreeBufr3
                    Freader.ReadDouble(); // QTreeBufr4
                    // The extent is stored as x-low, x-high, y-low, y-high, z-low, z-high, so it
                    // is remapped into the cExtent fields below.
                    dExtentXYZ[0] = Freader.ReadDouble(); // Extent1
                    dExtentXYZ[1] = Freader.ReadDouble(); // Extent2
                    dExtentXYZ[2] = Freader.ReadDouble(); // Extent3
                    dExtentXYZ[3] = Freader.ReadDouble(); // Extent4
                    dExtentXYZ[4] = Freader.ReadDouble(); // Extent5
                    dExtentXYZ[5] = Freader.ReadDouble(); // Extent6
                    if (pExtent != null)
                    {
                        pExtent.xLow  = dExtentXYZ[0]; // Extent1;
                        pExtent.yLow  = dExtentXYZ[2]; // Extent3;
                        pExtent.zLow  = dExtentXYZ[4]; // Extent5;
                        pExtent.xHigh = dExtentXYZ[1]; // Extent2;
                        pExtent.yHigh = dExtentXYZ[3]; // Extent4;
                        pExtent.zHigh = dExtentXYZ[5]; // Extent6;
                    }
                    // The count is reported before the table bounds are checked, so it is already
                    // set even when that check fails.
                    pRecordCount = iRecordCount;
                    // A zero offset or an empty source means there is no position table; the
                    // header alone still counts as success.
                    if (iValueOffsetPOS > 0 && iRecordCount > 0)
                    {
                        // Checked in 64-bit arithmetic. For 1000 records at offset 128, the table
                        // spans bytes 128..4127, so the file must be at least 4128 bytes long.
                        if ((long)iValueOffsetPOS + (long)iRecordCount * sizeof(int) > iofStream.Length)
                        { Freader.Close(); iofStream.Close(); Freader = null; iofStream = null; return false; }
                        ppFposArray = new int[iRecordCount];
                        iofStream.Seek(iValueOffsetPOS, SeekOrigin.Begin);
                        int iMemSize = iRecordCount*sizeof(int);
                        // The int[] overload block-copies raw bytes, so positions are taken in the
                        // machine's native byte order.
                        ReadBufferedBytes(Freader, iMemSize, ppFposArray);
                    }
                    Freader.Close();
                    iofStream.Close();
                    Freader = null;
                    iofStream = null;
                    return true;
                }
                catch(Exception Ex) { string sMessage = Ex.Message; }
            }
		    // Exceptions are swallowed and reported as false, the same as a missing index.
		    return false;
		}

        // virtual external methods:
		public virtual int	 GetSRS(string sSourceName)         { return 0; }
        /// <summary>
        /// Default precision for readers that report none: the largest double.
        /// </summary>
        public virtual double GetCoordinatesPrecision()         { return double.MaxValue; }    
        /// <summary>
        /// The "shape" branch of GetDistinctFieldValues compares against the literal "shape", not
        /// against this value.
        /// </summary>
        public virtual string GetFieldShape()                   { return "shape"; }
        public virtual int GetFieldCount()                      { return m_oFields.Count; }
        public virtual int GetFieldIndex(string FieldName)      
		{
			return m_oFields.Index(FieldName);
		}

        public virtual ePropertyTypes GetFieldType(int index)
		{ return m_oFields[index].Type; }
        
		public virtual cFieldDef GetFieldInfo(int index)
        { return m_oFields[index]; }

		/// <summary>
		/// By-name access resolves the index through GetFieldIndex on every call. The typed getters
		/// use Convert, so a DBNull value throws for the bool, int and double forms and becomes an
		/// empty string for the string form.
		/// </summary>
		public virtual object GetFieldValue(string name)         { return GetFieldValue(GetFieldIndex(name)); }
        public virtual bool   GetFieldValueBLN(int index)        { return Convert.ToBoolean(GetFieldValue(index)); }
        public virtual int    GetFieldValueINT(int index)        { return Convert.ToInt32(GetFieldValue(index)); }
        public virtual double GetFieldValueDBL(int index)        { return Convert.ToDouble(GetFieldValue(index)); }
        public virtual string GetFieldValueSTR(int index)        { return Convert.ToString(GetFieldValue(index)); }
        public virtual bool   GetFieldValueBLN(string name)      { return Convert.ToBoolean(GetFieldValue(GetFieldIndex(name))); }
        public virtual int    GetFieldValueINT(string name)      { return Convert.ToInt32(GetFieldValue(GetFieldIndex(name))); }
        public virtual double GetFieldValueDBL(string name)      { return Convert.ToDouble(GetFieldValue(GetFieldIndex(name))); }
        public virtual string GetFieldValueSTR(string name)      { return Convert.ToString(GetFieldValue(GetFieldIndex(name))); }
        /// <summary>
        /// Returns the raw cursor, which can be -1 or m_iRecordCount at the ends. The
        /// distinct-value scans save it and pass it back to MoveTo when they finish.
        /// </summary>
        public virtual int GetCurrentIpos()                      { return m_iRecordIndex; }
		/// <summary>
		/// Does nothing on an empty source, which leaves IsBOF and IsEOF both true.
		/// </summary>
		public virtual void MoveFirst()                         { if(m_iRecordCount > 0) { MoveTo(0); } }
		/// <summary>
		/// Within range, the step goes through MoveTo. From the last record or beyond, the index is
		/// only incremented, which makes IsEOF true. Example: with 3 records at index 2, MoveNext
		/// sets the index to 3 and IsEOF sees 3 &gt; 2.
		/// </summary>
		public virtual void MoveNext()
		{
			if(m_iRecordIndex < m_iRecordCount-1)
			{ MoveTo(m_iRecordIndex+1); } else { ++m_iRecordIndex; }
		}
		/// <summary>
		/// Mirror of MoveNext. From index 0, or on an empty source, the index just drops, for
		/// example to -1, which makes IsBOF true without calling MoveTo.
		/// </summary>
		public virtual void MovePrevious()
		{
			if(m_iRecordIndex >0 && m_iRecordCount>0)
			{ MoveTo(m_iRecordIndex-1); } else { --m_iRecordIndex; }
		}
		public virtual void MoveLast()                          { if(m_iRecordCount > 0) { MoveTo(m_iRecordCount-1); } }
		/// <summary>
		/// An empty source counts as both EOF and BOF, whatever the index holds.
		/// </summary>
		public virtual bool IsEOF()                             { return (m_iRecordCount == 0 || m_iRecordIndex > m_iRecordCount-1); }
		public virtual bool IsBOF()                             { return (m_iRecordCount == 0 || m_iRecordIndex < 0); }

        // Métodos de extensión para bbdd: Relaciones-Consultas GIS-ALFA con o sin 'alfanumérica externa':
        public virtual bool CanResolveQuerySQLs()                                       { return false; }
        /// <summary>
        /// Default for sources without SQL support; GetDistinctFieldValues calls it only after
        /// CanResolveQuerySQLs returns true. That caller hands the reader and connection to
        /// AdoHelper.DisposeConnection when done. It applies ClassHelper.FixPageCode to strings
        /// when bNeedFixPageCode comes back true.
        /// </summary>
        public virtual IDataReader ResolveQuerySQL(string sSQLdef, DataTable oLkTableDef, ref bool bNeedFixPageCode, out IDbConnection pDbConnection) { pDbConnection = null; return null; }
        /// <summary>
        /// Returns the distinct values of one field, trying these in order: the geometry
        /// pseudo-field "shape", a computed expression, a SQL DISTINCT query when the source
        /// supports one, a full cursor scan when there is no filter, or a GeoSQL filter evaluation.
        /// The result is never null. The cursor-based branches move the cursor and restore the
        /// saved position afterwards.
        /// </summary>
        public virtual ArrayList  GetDistinctFieldValues(string sFieldName, string sSQLFilter, cRelGeoDBInfo oGeoLkInfo)
        {
            ArrayList pArrayValues = null;

            // field shape external:
            if (string.Compare(sFieldName, "shape", true) == 0)
            {
                // No records are read here. The candidate geometry type IDs come from the shape
                // type alone: one ID for point, line or polygon sources, and a fixed list of seven
                // for any other shape type.
                pArrayValues = new ArrayList();
                eShapeFileType eShapeType = GetShapeType();
                if (IsPointType(eShapeType))
                { pArrayValues.Add(cElement.TypeToID(eGeometryTypes.Point)); }
                else if (IsLineType(eShapeType))
                { pArrayValues.Add(cElement.TypeToID(eGeometryTypes.Line)); }
                else if (IsPolygonType(eShapeType))
                { pArrayValues.Add(cElement.TypeToID(eGeometryTypes.Polygon)); }
                else
                {
                    pArrayValues.Add(cElement.TypeToID(eGeometryTypes.Point, eGeometryStates.DimensionZ));
                    pArrayValues.Add(cElement.TypeToID(eGeometryTypes.Point));
                    pArrayValues.Add(cElement.TypeToID(eGeometryTypes.Line));
                    pArrayValues.Add(cElement.TypeToID(eGeometryTypes.Polygon));
                    pArrayValues.Add(cElement.TypeToID(eGeometryTypes.Point, eGeometryStates.Area));
                    pArrayValues.Add(cElement.TypeToID(eGeometryTypes.Point, eGeometryStates.Prepared));
                    pArrayValues.Add(cElement.TypeToID(eGeometryTypes.Point, eGeometryStates.Virtual));
                }
            }
            else if(sFieldName != null && sFieldName.Length > 2 && sFieldName[0] == (char)167 && sFieldName[1] == '(')
            {
                // A name whose first character has code 167 and whose second is '(' is an
                // expression. The text between those two characters and the final character is
                // parsed; for a 7-character name, Substring(2, 4) keeps characters 2 to 5. A parse
                // error is shown in a message box and yields an empty list.
                GeoSQLHandler Filter = null; try { Filter = GeoSQLHandler.ResolveExpression(sFieldName.Substring(2, sFieldName.Length - 3)); } catch (Exception Ex) { MessageBox.Show("KeyField:" + Environment.NewLine + Ex.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Asterisk); }
                if (Filter == null) return new ArrayList();
                Hashtable oValues = new Hashtable(64); int iRecordIndex = GetCurrentIpos();
                // A working element gets one property per table field. On each record, its
                // normal-typed properties are refreshed from the current row before the expression
                // is evaluated against it.
                cElement Element = new cElement(); Element.pProperties = GetTableDef().ToProperties(); MoveFirst();
                while (!IsEOF())
                {
                    foreach (cProperty Property in Element.pProperties)
                    {
                        if (cFieldDef.IsNormalType(Property.Type))
                        { Property.Value = GetFieldValue(Property.Name); }
                    }
                    object Value = cGisFile.ResolveExpr(Filter, Element);
                    // Null and DBNull results are skipped. The Hashtable keys compare by value, so
                    // each distinct result is kept once, and results come out in Hashtable
                    // enumeration order.
                    if (Value != null && Value.GetType() != typeof(DBNull) && !oValues.ContainsKey(Value))
                    {
                        oValues.Add(Value, 0);
                    }
                    MoveNext();
                }
                pArrayValues = new ArrayList(oValues.Count);
                System.Collections.IEnumerator pEnum = oValues.Keys.GetEnumerator(); while (pEnum.MoveNext())
                {
                    pArrayValues.Add(pEnum.Current);
                }
                // Restores the position saved before MoveFirst.
                MoveTo(iRecordIndex);
                Filter = null;
            }
            else if (CanResolveQuerySQLs())
            {
                // SQL path. The field is looked up in the table definition, extended with the
                // linked table's fields when a link table applies; an unknown field gives an empty
                // list.
                bool bEquivFixCode = false;
                pArrayValues = new ArrayList(256);
                System.Data.DataTable CR_LkTableDef = (oGeoLkInfo != null ? oGeoLkInfo.GetLkDataTableDef(GetTableName()) : null);
                cFieldsDef Frsctdef = new cFieldsDef(GetTableDef());
                if (CR_LkTableDef != null) { Frsctdef.AddRange(oGeoLkInfo.GetTableDef()); }
                cFieldDef CR_Field = Frsctdef[sFieldName]; if (CR_Field == null) return pArrayValues;

                System.Data.IDbConnection pRecordConnection;
                System.Data.IDataReader pRecordset;
                // Filter text that starts with "where " is used as a full WHERE clause; anything
                // else is a condition on the field itself. Example: field "pop" with filter "> 10"
                // gives SELECT DISTINCT pop FROM [t] WHERE (pop > 10) ORDER BY pop;. When the
                // field is the link field, it is written as [linkTable].[field].
                if (sSQLFilter != null && sSQLFilter.Length > 0) {
                    string sUserFieldName = sFieldName;
                    if (oGeoLkInfo != null && string.Compare(sFieldName, oGeoLkInfo.FieldName, true) == 0)
                    { sUserFieldName = "[" + oGeoLkInfo.TableName + "]" + ".[" + sFieldName + "]"; }
                    // The Length > 5 guard keeps Substring(0, 6) from running on filters shorter
                    // than six characters.
                    if (sSQLFilter.Length > 5 && sSQLFilter.ToLower().Substring(0, 6) == "where ")
                    {
                        pRecordset = ResolveQuerySQL(string.Format("SELECT DISTINCT {0} FROM [{1}] {2};", sUserFieldName, GetTableName(), sSQLFilter), CR_LkTableDef, ref bEquivFixCode, out pRecordConnection);
                    }
                    else
                    {
                        pRecordset = ResolveQuerySQL(string.Format("SELECT DISTINCT {0} FROM [{1}] WHERE ({2} {3}) ORDER BY {4};", sUserFieldName, GetTableName(), sUserFieldName, sSQLFilter, sUserFieldName), CR_LkTableDef, ref bEquivFixCode, out pRecordConnection);
                    }
                } else {
                    // Without a filter, a field marked IsGeoDB whose link can resolve its own SQL
                    // is read directly from the link database's table. Every other field goes
                    // through ResolveQuerySQL with no link definition.
                    pRecordset = (!CR_Field.IsGeoDB || oGeoLkInfo == null || !oGeoLkInfo.CanResolveLkSQLs() ?
                    ResolveQuerySQL(string.Format("SELECT DISTINCT {0} FROM [{1}] ORDER BY {2};", sFieldName, GetTableName(), sFieldName), null, ref bEquivFixCode, out pRecordConnection) :
                    AdoHelper.OpenRecordset(oGeoLkInfo.LkDatabase, string.Format("SELECT DISTINCT {0} FROM [{1}] ORDER BY {2};", sFieldName, oGeoLkInfo.TableName, sFieldName), out pRecordConnection));
                }

                // get Unique Recordset values:
                if (CR_Field.IsStringType())
                {
                    // String results are trimmed, and DBNull becomes an empty string. Page-code
                    // fixing applies when a link table was involved or the query asked for it. A
                    // row whose value fails to read is skipped.
                    while (pRecordset.Read()) { try { object Value = pRecordset.GetValue(0); if (Value == null) { continue; } if (Value is DBNull) { pArrayValues.Add(string.Empty); } else if (CR_LkTableDef != null || bEquivFixCode) { pArrayValues.Add(ClassHelper.FixPageCode(Value.ToString().Trim())); } else { pArrayValues.Add(Value.ToString().Trim()); } } catch { } } // [puede haber datos corruptos en BD]
                }
                else { while (pRecordset.Read()) { try { object Value = pRecordset.GetValue(0); { if (Value == null) { continue; } if (!(Value is DBNull)) { pArrayValues.Add(cFieldDef.ToPropertyValue(CR_Field.Type, Value)); } } } catch { } } } // [puede haber datos corruptos en BD]
                // Reader and connection are released together once all rows are read.
                AdoHelper.DisposeConnection(pRecordConnection, pRecordset);
            }
            else if (sSQLFilter == null || sSQLFilter.Length <= 0)
            {
                // Id 1) Obtiene Lista de Valores Únicos:
                int iFieldIndex = GetTableDef().IndexOf(sFieldName);
                // Full scan, used when there is neither SQL support nor a filter; an unknown field
                // throws with a message saying the attribute is not in the table.
                if (iFieldIndex < 0) { throw new Exception("Atributo no existente en la tabla alfanumérica"); }
                Hashtable oValues = new Hashtable(64);
                int iRecordIndex = GetCurrentIpos();
                MoveFirst();
                while (!IsEOF())
                {
                    object Value = GetFieldValue(iFieldIndex);
                    // Null and DBNull values are skipped, and the Hashtable keys keep one copy of
                    // each value.
                    if (Value != null && Value.GetType() != typeof(DBNull) && !oValues.ContainsKey(Value))
                    {
                        oValues.Add(Value, 0);
                    }
                    MoveNext();
                }

                // Id 2) Returns Array sorted list of Values:
                pArrayValues = new ArrayList(oValues.Count);
                // Values come out in Hashtable enumeration order.
                System.Collections.IEnumerator pEnum = oValues.Keys.GetEnumerator(); while (pEnum.MoveNext())
                {
                    pArrayValues.Add(pEnum.Current);
                }
                // Restores the position saved before the scan.
                MoveTo(iRecordIndex);
            }
            else
            {
                // Id 1) Obtiene Lista de Valores Únicos:
                if (sSQLFilter.Length > 5 && sSQLFilter.ToLower().Substring(0, 6) == "where ") { sSQLFilter = sSQLFilter.Substring(6); }
                // Filter path without SQL support. After any leading "where " is cut, GeoSQLFilter
                // evaluates the condition against this recordset and returns the matching elements
                // with their properties; no matches give an empty list.
                cElements oResultLis = GeoSQLFilter.EvalSQL(sSQLFilter, this, oGeoLkInfo);
                if (oResultLis == null || oResultLis.Count <= 0) { return new ArrayList(); }
                // The field's position is taken from the first result and reused for every result;
                // results without properties are skipped.
                int iFieldIndex = oResultLis[0].IndexOfProperty(sFieldName);
                if (iFieldIndex < 0) { throw new Exception("Atributo no existente en la tabla alfanumérica"); }
                Hashtable oValues = new Hashtable();
                for (int i = 0, n = oResultLis.Count; i < n; ++i)
                {
                    if (oResultLis[i].pProperties == null) { continue; }
                    object Value = oResultLis[i].pProperties[iFieldIndex].Value;
                    // Only null is excluded here, so a DBNull value can appear among the results.
                    if (Value != null && !oValues.ContainsKey(Value))
                    {
                        oValues.Add(Value, 0);
                    }
                }

                // Id 2) Returns Array sorted list of Values:
                pArrayValues = new ArrayList(oValues.Count);
                System.Collections.IEnumerator pEnum = oValues.Keys.GetEnumerator(); while (pEnum.MoveNext())
                {
                    pArrayValues.Add(pEnum.Current);
                }
            }

            if (pArrayValues == null) return new ArrayList();
            return pArrayValues;
        }
        /// <summary>
        /// Convenience overloads pass null for the filter and, in the shortest form, for the link
        /// as well.
        /// </summary>
        public virtual ArrayList GetDistinctFieldValues(string sFieldName, cRelGeoDBInfo oGeoLkInfo)
        { return GetDistinctFieldValues(sFieldName, null, oGeoLkInfo); }
        public virtual ArrayList GetDistinctFieldValues(string sFieldName)
        { return GetDistinctFieldValues(sFieldName, null, null); }
        
        /// <summary>
        /// Multi-field form. Each result is an object[] holding one distinct combination, with one
        /// value per requested name in the same order. A null or empty name list returns an empty
        /// list, and the branches follow the single-field version.
        /// </summary>
        public virtual ArrayList GetDistinctFieldValues(string[] pFieldNames, string sSQLFilter, cRelGeoDBInfo oGeoLkInfo)
        {
            if (pFieldNames == null || pFieldNames.GetLength(0) <= 0) return new ArrayList();
            int i, j = pFieldNames.GetLength(0);
            ArrayList pArrayValues = new ArrayList(256);
            object[] pUniqueFields;
            object UniqueField;

            if (CanResolveQuerySQLs())
            {
                bool bEquivFixCode = false;
                System.Data.DataTable CR_LkTableDef = (oGeoLkInfo != null ? oGeoLkInfo.GetLkDataTableDef(GetTableName()) : null);
                cFieldsDef Frsctdef = new cFieldsDef(GetTableDef());
                if (CR_LkTableDef != null) { Frsctdef.AddRange(oGeoLkInfo.GetTableDef()); }
                cFieldDef[] pCR_Fields = new cFieldDef[Frsctdef.Count];
                string sUserFieldNames = string.Empty;
                for (i = 0; i < j; ++i)
                {
                    // A requested name equal to the link attribute, when that attribute is also
                    // the link field, is qualified with this table's name as [table].name.
                    if (oGeoLkInfo != null && string.Compare(oGeoLkInfo.AttrbName, pFieldNames[i], true) == 0 && string.Compare(oGeoLkInfo.AttrbName, oGeoLkInfo.FieldName, true) == 0)
                    {
                        string sNextUserFieldname = string.Format("[{0}].{1}", GetTableName(), pFieldNames[i]);
                        sUserFieldNames += i == 0 ? sNextUserFieldname : "," + sNextUserFieldname;
                    }
                    else { sUserFieldNames += i == 0 ? pFieldNames[i] : "," + pFieldNames[i]; }
                    // A name missing from the definition leaves a null entry, and that position
                    // stays null in every row.
                    pCR_Fields[i] = Frsctdef[pFieldNames[i]];
                }
                System.Data.IDbConnection pRecordConnection;
                // Unlike the single-field form, the filter is appended verbatim after the table
                // name, so it must carry its own WHERE keyword.
                System.Data.IDataReader pRecordset = (sSQLFilter != null && sSQLFilter.Length > 0 ? 
                        ResolveQuerySQL(string.Format("SELECT DISTINCT {0} FROM [{1}] {2};", sUserFieldNames, GetTableName(), sSQLFilter), CR_LkTableDef, ref bEquivFixCode, out pRecordConnection) : 
                        ResolveQuerySQL(string.Format("SELECT DISTINCT {0} FROM [{1}];", sUserFieldNames, GetTableName()), CR_LkTableDef, ref bEquivFixCode, out pRecordConnection));

                while (pRecordset.Read())
                {
                    try
                    {
                        pUniqueFields = new object[j];
                        for (i = 0; i < j; ++i)
                        {
                            if (pCR_Fields[i] == null) continue;
                            // Strings are trimmed and DBNull becomes empty, with page-code fixing
                            // under the same rule as the single-field form; other types are
                            // converted with ToPropertyValue.
                            if (pCR_Fields[i].IsStringType())
                            {
                                UniqueField = pRecordset.GetValue(i);
                                string sUniqueValue = (UniqueField != null && !(UniqueField is DBNull) ? UniqueField.ToString() : string.Empty);
                                pUniqueFields[i] = (CR_LkTableDef != null || bEquivFixCode ? ClassHelper.FixPageCode(sUniqueValue.Trim()) : sUniqueValue.Trim());
                            }
                            else { UniqueField = pRecordset.GetValue(i); pUniqueFields[i] = cFieldDef.ToPropertyValue(pCR_Fields[i].Type, UniqueField); }
                        }
                        // A row that throws while being read is dropped whole. The database
                        // DISTINCT has already removed duplicates, so no further check is made
                        // here.
                        pArrayValues.Add(pUniqueFields);
                    }
                    catch { } // [puede haber datos corruptos en BD]
                }
                AdoHelper.DisposeConnection(pRecordConnection, pRecordset);
            }
            else if (sSQLFilter == null || sSQLFilter.Length <= 0)
            {
                // Id 1) Obtiene Lista de Valores Únicos:
                cFieldsDef TableDef = GetTableDef(); int[] pFieldIndexes = new int[j];
                // Every requested name must exist; the exception message carries the missing
                // name's position in pFieldNames.
                for (i = 0; i < j; ++i)
                {
                    pFieldIndexes[i] = TableDef.IndexOf(pFieldNames[i]);
                    if (pFieldIndexes[i] < 0) { throw new Exception(string.Format("Atributo {0} no existente en la tabla alfanumérica", i)); }
                }
                Hashtable oUniqueFields = new Hashtable(64); string sUniqueIndex;
                int iRecordIndex = GetCurrentIpos(); MoveFirst();
                while (!IsEOF())
                {
                    // The combination key joins each non-null value's text with '|', so ("A", 3)
                    // gives "A|3|". A null value adds nothing to the key, and the first row with a
                    // given key is kept.
                    sUniqueIndex = string.Empty;
                    pUniqueFields = new object[j];
                    for (i = 0; i < j; ++i)
                    {
                        UniqueField = GetFieldValue(pFieldIndexes[i]);
                        pUniqueFields[i] = UniqueField;
                        if (UniqueField != null) { sUniqueIndex += UniqueField.ToString() + '|'; }
                    }
                    if (!oUniqueFields.ContainsKey(sUniqueIndex)) { oUniqueFields.Add(sUniqueIndex, pUniqueFields); }
                    MoveNext();
                }
                // Restores the cursor position saved before the scan.
                MoveTo(iRecordIndex);

                // Id 2) Returns Array sorted list of Values:
                System.Collections.IEnumerator Iterator = oUniqueFields.Values.GetEnumerator(); while (Iterator.MoveNext()) { pArrayValues.Add(Iterator.Current); }
            }
            else
            {
                // Id 1) Obtiene Lista de Valores Únicos:
                if (sSQLFilter.Length > 5 && sSQLFilter.ToLower().Substring(0, 6) == "where ") { sSQLFilter = sSQLFilter.Substring(6); }
                // Filter path without SQL support, evaluated by GeoSQLFilter as in the
                // single-field form; no matches return the empty list.
                cElements oResultLis = GeoSQLFilter.EvalSQL(sSQLFilter, this, oGeoLkInfo);
                if (oResultLis == null || oResultLis.Count <= 0) { return pArrayValues; }
                int[] pFieldIndexes = new int[j];
                for (i = 0; i < j; ++i)
                {
                    // Positions come from the first result and are reused for every result.
                    pFieldIndexes[i] = oResultLis[0].IndexOfProperty(pFieldNames[i]);
                    if (pFieldIndexes[i] < 0) { throw new Exception(string.Format("Atributo {0} no existente en la tabla alfanumérica", i)); }
                }
                Hashtable oUniqueFields = new Hashtable(); string sUniqueIndex;
                for (int iResult = 0, nResults = oResultLis.Count; iResult < nResults; ++iResult)
                {
                    if (oResultLis[iResult].pProperties == null) { continue; }
                    sUniqueIndex = string.Empty;
                    pUniqueFields = new object[j];
                    for (i = 0; i < j; ++i)
                    {
                        UniqueField = oResultLis[iResult].pProperties[pFieldIndexes[i]].Value;
                        pUniqueFields[i] = UniqueField;
                        if (UniqueField != null) { sUniqueIndex += UniqueField.ToString() + '|'; }
                    }
                    if (!oUniqueFields.ContainsKey(sUniqueIndex))
                    {
                        oUniqueFields.Add(sUniqueIndex, pUniqueFields);
                    }
                }

                // Id 2) Returns Array sorted list of Values:
                System.Collections.IEnumerator Iterator = oUniqueFields.Values.GetEnumerator(); while (Iterator.MoveNext()) { pArrayValues.Add(Iterator.Current); }
            }
            // In the scan and filter branches, combinations come out in Hashtable enumeration
            // order.
            return pArrayValues;
        }
        public virtual ArrayList GetDistinctFieldValues(string[] pFieldNames, cRelGeoDBInfo oGeoLkInfo)
        { return GetDistinctFieldValues(pFieldNames, null, oGeoLkInfo); }
        public virtual ArrayList GetDistinctFieldValues(string[] pFieldNames)
        { return GetDistinctFieldValues(pFieldNames, null, null); }

        // Métodos de extensión Cad/Gis:
        public virtual bool		Is3D()
			{
				// A source counts as 3D when its shape type has Z and it is either empty or has a
				// 3D extent. An empty PointZ source is therefore 3D, while a populated one whose
				// extent is flat is not.
				if(IGisRecordset.Is3D(GetShapeType()))
				{ if(GetRecordCount() <= 0 || GetExtent().Is3D()) { return true; } }
				return false;
			}
        /// <summary>
        /// Z-capable types: PointZ, LineZ, PolygonZ and MultiPatch.
        /// </summary>
        public static bool		Is3D(eShapeFileType eShapeType)
        {
			switch(eShapeType)
			{
				case eShapeFileType.PointZ:
				case eShapeFileType.LineZ:
				case eShapeFileType.PolygonZ:
				case eShapeFileType.MultiPatch: return true;
			}
			return false;
		}
        public virtual bool		IsMD()                      { return IGisRecordset.IsMD(GetShapeType()); }
        /// <summary>
        /// Types carrying the M ordinate: PointM, LineM and PolygonM.
        /// </summary>
        public static bool		IsMD(eShapeFileType eShapeType)
        {
			switch(eShapeType)
			{
				case eShapeFileType.PointM:
				case eShapeFileType.LineM:
				case eShapeFileType.PolygonM: return true;
			}
			return false;
		}
        public virtual bool		IsPointType()               { return IGisRecordset.IsPointType(GetShapeType()); }
        public static bool      IsPointType(eShapeFileType eShapeType)
        {
			switch(eShapeType)
			{
				case eShapeFileType.Point:
				case eShapeFileType.PointM:
				case eShapeFileType.PointZ: return true;
			}
			return false;
		}
        public virtual bool		IsLineType()                { return IGisRecordset.IsLineType(GetShapeType()); }
        public static bool      IsLineType(eShapeFileType eShapeType)
        {
			switch(eShapeType)
			{
				case eShapeFileType.Line:
				case eShapeFileType.LineM:
				case eShapeFileType.LineZ: return true;
			}
			return false;
		}
        public virtual bool		IsPolygonType()             { return IGisRecordset.IsPolygonType(GetShapeType()); }
        public static bool		IsPolygonType(eShapeFileType eShapeType)
        {
			switch(eShapeType)
			{
				case eShapeFileType.Polygon:
				case eShapeFileType.PolygonM:
				case eShapeFileType.PolygonZ: return true;
			}
			return false;
		}
        /// <summary>
        /// Only MultiPatch counts as multi-part here.
        /// </summary>
        public virtual bool		IsMulPartType()             { return IGisRecordset.IsMulPartType(GetShapeType()); }
        public static bool		IsMulPartType(eShapeFileType eShapeType)
        {
			switch(eShapeType)
			{ case eShapeFileType.MultiPatch: return true; }
			return false;
		}


        /// <summary>
        /// Derives a shape type for one element. Point elements with more than one point become
        /// MultiPoint, and each kind takes its Z variant when the element's extent is 3D. Example:
        /// a three-point Point element with a 3D extent gives MultiPointZ. Other geometry types
        /// give NullShape. The extent is computed first, whatever the type.
        /// </summary>
        public static eShapeFileType GetShapeFileType(cElement oElement)
        {
			bool bIs3d = oElement.GetExtent().Is3D();
			switch(oElement.Type)
			{
				case eGeometryTypes.Point:
				{
					if(oElement.Geometry.NumPoints <= 1) return (bIs3d ? eShapeFileType.PointZ : eShapeFileType.Point);
					return (bIs3d ? eShapeFileType.MultiPointZ : eShapeFileType.MultiPoint);
				}
				case eGeometryTypes.Line:
				{
					return (bIs3d ? eShapeFileType.LineZ : eShapeFileType.Line);
				}
				case eGeometryTypes.Polygon:
				{
					return (bIs3d ? eShapeFileType.PolygonZ : eShapeFileType.Polygon);
				}
				default: return eShapeFileType.NullShape;	
			}
		}

        /// <summary>
        /// Point, line and polygon types in their plain, M and Z forms; multipoint, multipatch and
        /// null shapes are excluded.
        /// </summary>
        internal static bool     IsSingleType(eShapeFileType eShapeType)
        {
			switch(eShapeType)
			{
				case eShapeFileType.Point:
				case eShapeFileType.PointM:
				case eShapeFileType.PointZ: 			
				case eShapeFileType.Line: 
				case eShapeFileType.LineM: 
				case eShapeFileType.LineZ: 			
				case eShapeFileType.Polygon: 
				case eShapeFileType.PolygonM: 
				case eShapeFileType.PolygonZ: return true;
			}
			return false;
		}

        /// <summary>
        /// Fills an element's properties from the record at index. An element that already has
        /// properties returns true without re-reading, so its values stay until the caller clears
        /// pProperties. The cursor moves only if it is elsewhere, and a table without fields gives
        /// false. Geometry-typed fields take the element's geometry type rather than a stored
        /// value. PrepareFeatureID then sets the feature code.
        /// </summary>
        public virtual bool GetElementProps(int index, cElement oElement)
        {
            if (oElement.pProperties != null) return true;
            if (index != GetCurrentIpos()) { MoveTo(index); }
            cFieldsDef TableDef = GetTableDef();
            if (TableDef.Count <= 0) return false;
            oElement.pProperties = new cProperty[TableDef.Count];
            for (int i = 0, n = TableDef.Count; i < n; ++i)
            {
                oElement.pProperties[i] = cFieldDef.ToPropertyDef(TableDef[i]);
                if (oElement.pProperties[i].Type == ePropertyTypes.Geometry) { oElement.pProperties[i].Value = oElement.Type; }
                else { oElement.pProperties[i].Value = GetFieldValue(i); }
            }
            PrepareFeatureID(oElement, null);
            return true;
        }

        /// <summary>
        /// Builds the property list for a linked table. It starts with a copy of the link attribute
        /// renamed to sFieldName, followed by every normal-typed property except the two link
        /// names, kept only if oPreserveDef has it and oIgnoreDef does not. Example: (id, road,
        /// len) with attribute "road" and field "code" gives (code, id, len) when id and len pass.
        /// With no filter definitions, or a null input, the original array is returned.
        /// </summary>
        internal static cProperty[] GetElementLkProps(cProperty[] pProperties, cFieldsDef oPreserveDef, cFieldsDef oIgnoreDef, string sAttrbName, string sFieldName, ref Int16 pLkFdIndex)
        {
            if (oPreserveDef != null || oIgnoreDef != null)
            {
                if (pProperties != null && sAttrbName != null && sFieldName != null)
                {
                    int i, j; ArrayList AttrbArray = new ArrayList(pProperties.GetLength(0));
                    cProperty AttrbinFd = null;
                    // The attribute's position is looked up once and cached through pLkFdIndex.
                    // Later calls reuse it, so every array passed with the same cache must share
                    // one layout.
                    if (pLkFdIndex == -2) { pLkFdIndex = (Int16)cProperty.IndexOfProperty(sAttrbName, pProperties); }
                    // The copy keeps the original value under the new name. If the attribute is
                    // absent, the list starts directly with the filtered properties.
                    if (pLkFdIndex != -1) { AttrbinFd = new cProperty(pProperties[pLkFdIndex]); AttrbinFd.Name = sFieldName; AttrbArray.Add(AttrbinFd); }
                    for (i = 0, j = pProperties.GetLength(0); i < j; ++i)
                    {
                        AttrbinFd = pProperties[i];
                        if (!cFieldDef.IsNormalType(AttrbinFd.Type)) continue;
                        if (String.Compare(AttrbinFd.Name, sAttrbName, true) == 0 || String.Compare(AttrbinFd.Name, sFieldName, true) == 0) continue;
                        if (oPreserveDef != null && oPreserveDef[AttrbinFd.Name] == null) continue;
                        if (oIgnoreDef != null && oIgnoreDef[AttrbinFd.Name] != null) continue;
                        AttrbArray.Add(AttrbinFd);
                    }
                    return (cProperty[])AttrbArray.ToArray(typeof(cProperty));
                }
            }
            return pProperties;
        }

		internal static cProperty[] GetElementLkProps(cElement oElement, cFieldsDef oPreserveDef, cFieldsDef oIgnoreDef, string sAttrbName, string sFieldName, ref Int16 pLkFdIndex)
		{ return GetElementLkProps(oElement.pProperties, oPreserveDef, oIgnoreDef, sAttrbName, sFieldName, ref pLkFdIndex); }
        /// <summary>
        /// Instance forms keep only this table's fields and cache the attribute's position in
        /// m_iLkFdIndex.
        /// </summary>
        internal cProperty[] GetElementLkProps(cProperty[] pProperties, string sAttrbName, string sFieldName)        { return GetElementLkProps(pProperties, m_oFields, null, sAttrbName, sFieldName, ref m_iLkFdIndex); }
        internal cProperty[] GetElementLkProps(cElement oElement, string sAttrbName, string sFieldName) { return GetElementLkProps(oElement.pProperties, m_oFields, null, sAttrbName, sFieldName, ref m_iLkFdIndex); }


        /// <summary>
        /// Default for readers without M data: both entries are NaN.
        /// </summary>
        public virtual double[] GetRangeMD()
        {
            double[] dRangeMD = new double[2];
            dRangeMD[0] = Double.NaN;
            dRangeMD[1] = Double.NaN;
            return dRangeMD;
        }

		/// <summary>
		/// Sets the element's feature code. When a "feature" property exists, its value is used,
		/// but -9999 and 9999 are replaced by a code chosen from the element: 9998 for lines, 9999
		/// for polygons, 9996 for prepared elements and 9997 for other points. The checks run in
		/// that order, and the replacement is written back. Without the property, only an idFeature
		/// of -9999 is replaced the same way. Example: a prepared point with -9999 gets 9996,
		/// because the Prepared test precedes the Point test.
		/// </summary>
		internal void PrepareBaseFeatureID(cElement oElement, cGisFile oOwnerFile)
		{
			// Compute extent if is the empty before:
			if(oElement.pExtent == null && oElement.Geometry.pPoints != null) oElement.GetExtent();

			// Feature from fields:
            if (m_iFtFdIndex == -2) { m_iFtFdIndex = (Int16)oElement.IndexOfProperty("feature"); }
			if(m_iFtFdIndex != -1)
			{
                // Convert.ToInt32 throws when the property holds a value it cannot convert, such
                // as DBNull.
                oElement.idFeature = Convert.ToInt32(oElement.pProperties[m_iFtFdIndex].Value);
				if(oElement.idFeature == -9999 || oElement.idFeature == 9999) // no multi-feature value:
                { 
					// When no branch matches, the original -9999 or 9999 is kept and still written
					// back.
					if(oElement.Type == eGeometryTypes.Line) oElement.idFeature = 9998; 
					else if(oElement.Type == eGeometryTypes.Polygon) oElement.idFeature = 9999; 
					else if((oElement.State & eGeometryStates.Prepared) != 0) oElement.idFeature = 9996; 
					else if(oElement.Type == eGeometryTypes.Point) oElement.idFeature = 9997; 
					oElement.pProperties[m_iFtFdIndex].Value = oElement.idFeature;
				}
			}else if(oElement.idFeature == -9999)
            {
				// Each branch returns once a code is chosen, so the first match in this order
				// decides.
				if(oElement.Type == eGeometryTypes.Line) { oElement.idFeature = 9998; return; }
				if(oElement.Type == eGeometryTypes.Polygon) { oElement.idFeature = 9999; return; }
				if((oElement.State & eGeometryStates.Prepared) != 0) { oElement.idFeature = 9996; return; }
				if(oElement.Type == eGeometryTypes.Point) { oElement.idFeature = 9997; return; }
			}
		}
        /// <summary>
        /// Hook called by GetElementProps; the base applies only PrepareBaseFeatureID.
        /// </summary>
        internal virtual void PrepareFeatureID(cElement oElement, cGisFile oOwnerFile)
        { 
            PrepareBaseFeatureID(oElement, oOwnerFile); 
            return; 
        }

        // Métodos de extensión para bbdd SpatialHandler (de momento ni alfanumérica de caracteristicas para SQLServer).
        public virtual bool CanResolveSpatialSQLs() { return false; }
        /// <summary>
        /// Spatial-query default: unsupported, returning null.
        /// </summary>
        public virtual cElements ResolveSpatialSQL(cFeatureCursor oFeatureCursor, cExtent oExtent, DataTable oLkTableDef)	{ return null; }

        #endregion

        #region Reader Helper Methods....:

        /// <summary>
        /// Reads iMemSize bytes into the shared scratch buffer and returns that buffer itself, not
        /// a copy. The buffer can be longer than iMemSize, and its contents change on the next
        /// buffered read by any instance.
        /// </summary>
        internal static Byte[] ReadBufferedBytes(BinaryReader oFreader, int iMemSize)
        {
            if (ms_iTmpBufferSize < iMemSize) { ms_iTmpBufferSize = iMemSize; ms_pTmpBuffer = new byte[iMemSize]; }
            oFreader.Read(ms_pTmpBuffer, 0, iMemSize);
            return ms_pTmpBuffer;
        }

        /// <summary>
        /// Reads raw bytes into an array of blittable elements. The size is checked against the
        /// array's byte length, so 10 doubles allow at most 80 bytes. The array is then pinned so
        /// the bytes can be copied straight into its memory, and it is unpinned afterwards.
        /// </summary>
        internal static void ReadBufferedBytes(BinaryReader oFreader, int iMemSize, System.Array pOutArray)
        {
            if (iMemSize < 0 || (long)iMemSize > (long)pOutArray.Length * Marshal.SizeOf(pOutArray.GetType().GetElementType()))
            { throw new ArgumentOutOfRangeException("iMemSize"); }
            if (ms_iTmpBufferSize < iMemSize) { ms_iTmpBufferSize = iMemSize; ms_pTmpBuffer = new byte[iMemSize]; }
            GCHandle hPoints = GCHandle.Alloc(pOutArray, GCHandleType.Pinned);
            IntPtr  pBuffer = Marshal.UnsafeAddrOfPinnedArrayElement(hPoints.Target as System.Array, 0);
            // The lock keeps the shared buffer to one user from the read until the copy completes.
            lock (ms_pTmpBuffer) { oFreader.Read(ms_pTmpBuffer, 0, iMemSize); Marshal.Copy(ms_pTmpBuffer, 0, pBuffer, iMemSize); }
            hPoints.Free();
        }

        /// <summary>
        /// Typed overloads copy with Buffer.BlockCopy, whose count is in bytes, so 100 doubles need
        /// iMemSize = 800. A count larger than the array's byte length throws from BlockCopy.
        /// </summary>
        internal static void ReadBufferedBytes(BinaryReader oFreader, int iMemSize, double[] pOutArray)
        {
            if (ms_iTmpBufferSize < iMemSize) { ms_iTmpBufferSize = iMemSize; ms_pTmpBuffer = new byte[iMemSize]; }
            lock (ms_pTmpBuffer) { oFreader.Read(ms_pTmpBuffer, 0, iMemSize); System.Buffer.BlockCopy(ms_pTmpBuffer, 0, pOutArray, 0, iMemSize); }
        }

        internal static void ReadBufferedBytes(BinaryReader oFreader, int iMemSize, float[] pOutArray)
        {
            if (ms_iTmpBufferSize < iMemSize) { ms_iTmpBufferSize = iMemSize; ms_pTmpBuffer = new byte[iMemSize]; }
            lock (ms_pTmpBuffer) { oFreader.Read(ms_pTmpBuffer, 0, iMemSize); System.Buffer.BlockCopy(ms_pTmpBuffer, 0, pOutArray, 0, iMemSize); }
        }

        internal static void ReadBufferedBytes(BinaryReader oFreader, int iMemSize, int[] pOutArray)
        {
            if (ms_iTmpBufferSize < iMemSize) { ms_iTmpBufferSize = iMemSize; ms_pTmpBuffer = new byte[iMemSize]; }
            lock (ms_pTmpBuffer) { oFreader.Read(ms_pTmpBuffer, 0, iMemSize); System.Buffer.BlockCopy(ms_pTmpBuffer, 0, pOutArray, 0, iMemSize); }
        }

        /// <summary>
        /// Byte arrays need no scratch buffer and are read directly.
        /// </summary>
        internal static void ReadBufferedBytes(BinaryReader oFreader, int iMemSize, byte[] pOutArray)
        {
            oFreader.Read(pOutArray, 0, iMemSize);
        }

        #endregion

        #region Common DataBase Methods:

        /// <summary>
        /// Creates a table from field definitions plus optional single-column indexes. It returns
        /// false without touching the database when no column would be written. System fields, and
        /// types other than Integer, Double, String and Geometry, are skipped; Geometry is also
        /// skipped when bIgnoreGeometry is set. SQL errors propagate to the caller, and the command
        /// is always disposed.
        /// </summary>
        internal static bool CreateTable(cFieldsDef oTableDef, IDbConnection oDbConnection, string sTableName, string sPrimaryKey, bool bAutonumericKey, bool bIgnoreGeometry, params string[] pIndexesNames)
        {
            cFieldDef Field;
            bool bAtLeastOneField = false;
            bool bOleDbAccess = AdoHelper.IsAccessSchemaTable(oDbConnection);
            bool bHasPrimaryKey = (sPrimaryKey != null && sPrimaryKey.Length > 0 ? true : false);
            string sCreateText = string.Format("CREATE TABLE [{0}] (", sTableName);
            for (int i = 0, n = oTableDef.Count; i < n; ++i)
            {
                Field = oTableDef[i];
                switch (Field.Type)
                {
                    case ePropertyTypes.System: continue;
                    case ePropertyTypes.Integer:
                        // Only the primary-key column gets IDENTITY, and only when bAutonumericKey
                        // is set.
                        sCreateText += string.Format("[{0}] {1}, ", Field.Name, (bHasPrimaryKey && bAutonumericKey && string.Compare(sPrimaryKey, Field.Name, true) == 0 ? "INTEGER IDENTITY" : "INTEGER"));
                        bAtLeastOneField = true;
                        break;
                    case ePropertyTypes.Double:
                        // Access schemas take plain DOUBLE, and other providers get DOUBLE
                        // PRECISION; for Access the format leaves only an extra space.
                        sCreateText += string.Format("[{0}] DOUBLE {1}, ", Field.Name, (bOleDbAccess ? string.Empty : "PRECISION"));
                        bAtLeastOneField = true;
                        break;
                    case ePropertyTypes.String:
                        sCreateText += string.Format("[{0}] VARCHAR({1}), ", Field.Name, Field.Width);
                        bAtLeastOneField = true;
                        break;
                    case ePropertyTypes.Geometry:
                        if (bIgnoreGeometry) continue;
                        sCreateText += string.Format("[{0}] IMAGE NOT NULL, ", Field.Name);
                        bAtLeastOneField = true;
                        break;
                }
            }
            if (!bAtLeastOneField) return false;
            // Every column ends with ", ", and the last separator is cut before ");" is appended.
            // Example: an autonumeric key id plus a 20-character name give CREATE TABLE [t] ([id]
            // INTEGER IDENTITY, [name] VARCHAR(20), PRIMARY KEY ([id]));.
            if (bHasPrimaryKey) { sCreateText += string.Format("PRIMARY KEY ([{0}]), ", sPrimaryKey); }
            IDbCommand pCommand = oDbConnection.CreateCommand();
            try
            {
                pCommand.CommandType = CommandType.Text;
                pCommand.CommandText = sCreateText.Substring(0, sCreateText.Length - 2) + ");";
                pCommand.ExecuteNonQuery();
                if (pIndexesNames != null) {
                    foreach (string sIndexName in pIndexesNames) {
                        // Each index is named after the column it covers, so every entry must be
                        // an existing column name.
                        pCommand.CommandText = string.Format("CREATE INDEX [{1}] ON [{0}] ([{1}]);", sTableName, sIndexName);
                        pCommand.ExecuteNonQuery();
                    }
                }
                return true;
            }
            finally { if (pCommand != null) { pCommand.Dispose(); } }
        }

        internal static bool CreateTable(cFieldsDef oTableDef, IDbConnection oDbConnection, string sTableName, string sPrimaryKey, bool bAutonumericKey, bool bIgnoreGeometry, string sIndexName) { return CreateTable(oTableDef, oDbConnection, sTableName, sPrimaryKey, bAutonumericKey, bIgnoreGeometry, new string[] { sIndexName }); }
        /// <summary>
        /// The cast selects the params overload with a null array, which the index loop skips.
        /// </summary>
        internal static bool CreateTable(cFieldsDef oTableDef, IDbConnection oDbConnection, string sTableName, string sPrimaryKey, bool bAutonumericKey, bool bIgnoreGeometry) { return CreateTable(oTableDef, oDbConnection, sTableName, sPrimaryKey, bAutonumericKey, bIgnoreGeometry, (string[])null); }

        /// <summary>
        /// Inserts or updates one row from a property array and reports success. When an extent is
        /// given, any eminx, eminy, eminz, emaxx, emaxy or emaxz properties present are first
        /// overwritten with it, which changes the caller's array. Null-valued properties are never
        /// written. A failure fills pErrMsg with the time, the SQL text and the provider's message
        /// and returns false. Having nothing to write also returns false.
        /// </summary>
        internal static bool UpdateDbProperties(cProperty[] pProperties, cExtent oExtent, IDbConnection oDbConnection, bool bAddingRecord, string sTableName, string sKyFieldName, cProperty oRsKyProperty, out string pErrMsg)
        {
            IDbCommand pCommand      = null;
            Int32 iIndex             = -1;
            int iCount               = pProperties.GetLength(0);
            string sFieldText        = string.Empty;
            string sWhereText;
            cProperty Property       = null;
            pErrMsg                  = null;
            if (oExtent != null)
            {
                if ((iIndex = cProperty.IndexOfProperty("eminx", pProperties)) != -1) { pProperties[iIndex].Value = oExtent.xLow; }
                if ((iIndex = cProperty.IndexOfProperty("eminy", pProperties)) != -1) { pProperties[iIndex].Value = oExtent.yLow; }
                if ((iIndex = cProperty.IndexOfProperty("eminz", pProperties)) != -1) { pProperties[iIndex].Value = oExtent.zLow; }
                if ((iIndex = cProperty.IndexOfProperty("emaxx", pProperties)) != -1) { pProperties[iIndex].Value = oExtent.xHigh; }
                if ((iIndex = cProperty.IndexOfProperty("emaxy", pProperties)) != -1) { pProperties[iIndex].Value = oExtent.yHigh; }
                if ((iIndex = cProperty.IndexOfProperty("emaxz", pProperties)) != -1) { pProperties[iIndex].Value = oExtent.zHigh; }
            }

            // Insert/Update only dirty properties:
            bool bIsDirtyElement = false;
            byte[] pGeometrydata = null;
            if (bAddingRecord)
            {
                // name and value fields, the same ones (system fields and other types are not written):
                string sNamesText = string.Empty, sValuesText = string.Empty;
                // Insert: names and values are collected in step. Doubles use
                // ClassHelper.EngCultureInfo rather than the current culture, strings are quoted
                // with inner single quotes doubled, and Geometry becomes a '?' placeholder bound
                // later. Example: id=5 and name O'Neil give INSERT INTO [t] ([id], [name]) VALUES
                // (5, 'O''Neil');.
                for (iIndex = 0; iIndex < iCount; ++iIndex)
                {
                    Property = pProperties[iIndex]; if (Property.Value == null) continue;
                    switch (Property.Type)
                    {
                        case ePropertyTypes.Integer: sValuesText += string.Format("{0}, ", Property.Value); break;
                        case ePropertyTypes.Double: sValuesText += string.Format(ClassHelper.EngCultureInfo, "{0}, ", Property.Value); break;
                        case ePropertyTypes.String: sValuesText += string.Format("'{0}', ", Property.Value.ToString().Replace("'", "''")); break;
                        case ePropertyTypes.Geometry: sValuesText += "?, "; pGeometrydata = (Byte[])Property.Value; break;
                        default: continue;
                    }
                    sNamesText += string.Format("[{0}], ", Property.Name); bIsDirtyElement = true;
                }
                // The values text keeps its trailing ", " here; the shared step below cuts the
                // last two characters and adds ");".
                if (bIsDirtyElement)
                    sFieldText = string.Format("INSERT INTO [{0}] (", sTableName) + sNamesText.Substring(0, sNamesText.Length - 2) + ") VALUES (" + sValuesText;
            }
            else
            {
                // Update: the property named sKyFieldName becomes the WHERE condition, and every
                // other written property goes into SET. Example: key id=5 and name='x' give UPDATE
                // [t] SET [name]='x' WHERE ([id]=5);. Without a key property, nothing is executed.
                string sCondicional = null; bool bIsPrimary = false;
                sFieldText = string.Format("UPDATE [{0}] SET ", sTableName);
                for (iIndex = 0; iIndex < iCount; ++iIndex)
                {
                    Property = pProperties[iIndex]; if (Property.Value == null) continue;
                    bIsPrimary = (string.Compare(Property.Name, sKyFieldName, true) == 0);
                    switch (Property.Type)
                    {
                        case ePropertyTypes.Integer: sWhereText = string.Format("[{0}]={1}, ", Property.Name, Property.Value); break;
                        case ePropertyTypes.Double: sWhereText = string.Format(ClassHelper.EngCultureInfo, "[{0}]={1}, ", Property.Name, Property.Value); break;
                        case ePropertyTypes.String: sWhereText = string.Format("[{0}]='{1}', ", Property.Name, Property.Value.ToString().Replace("'", "''")); break;
                        // Geometry marks the row dirty even when it is the only non-key value. The
                        // last Geometry property seen supplies the bound parameter.
                        case ePropertyTypes.Geometry: sWhereText = string.Format("[{0}]=?, ", Property.Name); pGeometrydata = (Byte[])Property.Value; bIsDirtyElement = true; break;
                        default: continue;
                    }
                    if (!bIsPrimary) { sFieldText += sWhereText; bIsDirtyElement = true; } else { sCondicional = " WHERE (" + sWhereText; }
                }
                // The SET list loses its trailing separator before the condition is added; the
                // condition's own trailing ", " is cut later.
                if (sCondicional != null) { sFieldText = sFieldText.Substring(0, sFieldText.Length - 2) + sCondicional; } else { bIsDirtyElement = false; }
            }

            // Launch SQL-command to create-update:
            if (bIsDirtyElement)
            {
                try
                {
                    pCommand = oDbConnection.CreateCommand(); pCommand.CommandType = CommandType.Text;
                    pCommand.CommandText = sFieldText.Substring(0, sFieldText.Length - 2) + ");";
                    // A Geometry value is bound as one byte-array parameter named Geometry, and
                    // the command is prepared.
                    if(pGeometrydata != null)
                    {
                        IDataParameter Parameter = AdoHelper.CreateParameter(pCommand, "Geometry", typeof(byte[]), pGeometrydata.GetLength(0));
                        Parameter.Value = pGeometrydata;
                        pCommand.Parameters.Add(Parameter);
                        pCommand.Prepare();
                    }

                    // Execute SQL - 'StandarIO user caller error-message':
                    pCommand.ExecuteNonQuery();

                    // Get user-recordset last key created:
                    pCommand.Parameters.Clear();
                    // When a key holder is supplied without a value, the new identity is fetched
                    // through the same command after its parameters are cleared, and stored in the
                    // holder.
                    if (oRsKyProperty != null && oRsKyProperty.Value == null)
                    { if(pGeometrydata != null) pCommand.Prepare(); oRsKyProperty.Value = AdoHelper.GetLastIdentity(oDbConnection, pCommand, sTableName, sKyFieldName); }
                    pCommand.Dispose(); return true;
                }
                catch (Exception Ex) { pErrMsg = string.Format("### ERROR: UpdateDbProperties(). {0}:\n SQL: '{1}'\n MSG: {2}", DateTime.Now.ToString(), pCommand.CommandText, Ex.Message); if (pCommand != null) { pCommand.Dispose(); } }
            }
            // Reached when nothing was dirty or the command failed.
            return false;
        }
        internal static bool UpdateDbProperties(ArrayList oProperties, cExtent oExtent, IDbConnection oDbConnection, bool bAddingRecord, string sTableName, string sKyFieldName, cProperty oRsKyProperty, out string pErrMsg)
        { return UpdateDbProperties((cProperty[])(oProperties.ToArray(typeof(cProperty))), oExtent, oDbConnection, bAddingRecord, sTableName, sKyFieldName, oRsKyProperty, out pErrMsg); }

        /// <summary>
        /// Deletes the rows whose key equals oKyValue. Strings are quoted with inner single quotes
        /// doubled, and other values are formatted with ClassHelper.EngCultureInfo. Example: key
        /// "A'1" gives DELETE FROM [t] WHERE [k]='A''1';. A null key or any database error returns
        /// false, and the command is disposed in every case.
        /// </summary>
        internal static bool DeleteDbRecord(IDbConnection oDbConnection, string sTableName, string sKyFieldName, object oKyValue)
        {
            if (oKyValue == null) { return false; }
            string sSQLDeleteCommand = string.Format(ClassHelper.EngCultureInfo, "DELETE FROM [{0}] WHERE [{1}]={2};", sTableName, sKyFieldName,
                (oKyValue.GetType() == typeof(string) ? "'" + oKyValue.ToString().Replace("'", "''") + "'" : oKyValue)); IDbCommand pCommand = oDbConnection.CreateCommand();
            try { pCommand.CommandType = CommandType.Text; pCommand.CommandText = sSQLDeleteCommand; pCommand.ExecuteNonQuery(); return true; }
            catch (Exception Ex) { string sErrorMessage = Ex.Message; return false; }
            finally { pCommand.Dispose(); }
        }

        #endregion

        #region Versioning methods....:

        /// <summary>
        /// Versioning defaults: not supported, and no version list.
        /// </summary>
        public virtual bool CanVersioning()                             { return false; }
        public virtual string[] AvailableVersions(bool bFromVersionBase)     { return null; }

        #endregion

        #region User extension....:

        /// <summary>
        /// Case-insensitive test for a "gisprovider=" item; a null name is not a provider source.
        /// </summary>
        public static bool IsKindOfSourceGisProvider(string sSourceName)
        { return (sSourceName == null || sSourceName.ToLower().IndexOf("gisprovider=") == -1 ? false : true); }

        /// <summary>
        /// Parses a plug-in source string and creates the plug-in's provider object. GisProvider
        /// names the assembly path, FeatureName or SourceName becomes pProgramData, and any other
        /// item goes into pProgramArgs with the full text after its first '=' as its value.
        /// Example: "GisProvider=plugin.dll;FeatureName=roads;Filter=a=b" gives data "roads" and
        /// args {Filter: "a=b"}. A repeated argument key throws from Hashtable.Add. pProgramArgs is
        /// never null.
        /// </summary>
        public static IGisRecordsetProvider RcstOfSourceGisProvider(string sSourceName, out string pProgramData, out Hashtable pProgramArgs)
        {
            string sProgramName = null; pProgramData = null; pProgramArgs = new Hashtable();
            if (IsKindOfSourceGisProvider(sSourceName))
            {
                string[] pTokenlis = sSourceName.Split(';'), pTokenVal;
                for (int i = 0, n = pTokenlis.GetLength(0); i < n; ++i)
                {
                    string sTokenlis = pTokenlis[i];
                    pTokenVal = sTokenlis.Split('=');
                    if (pTokenVal.GetLength(0) < 2) continue;
                    if (string.Compare(pTokenVal[0], "GisProvider", true) == 0) { sProgramName = pTokenVal[1]; }
                    else if (string.Compare(pTokenVal[0], "FeatureName", true) == 0 || string.Compare(pTokenVal[0], "SourceName", true) == 0) { pProgramData = pTokenVal[1]; }
                    else { pProgramArgs.Add(pTokenVal[0], pTokenlis[i].Substring(pTokenVal[0].Length + 1)); }
                }
                // A provider is created only when the assembly file exists and data was given.
                // Otherwise null is returned, and RcstOfSource falls back to name classification.
                if (sProgramName != null && sProgramName.Length > 0 && File.Exists(sProgramName) && pProgramData != null && pProgramData.Length > 0)
                {
                    System.Reflection.Assembly DllAssembly = System.Reflection.Assembly.LoadFile(sProgramName);
                    System.Type[] pAssemblyTypes = DllAssembly.GetExportedTypes();
                    // The first exported type implementing IGisRecordsetProvider is created
                    // through its parameterless constructor; a type lacking one makes
                    // Activator.CreateInstance throw.
                    foreach (System.Type AssemblyType in pAssemblyTypes)
                    {
                        if (ClassHelper.IsInterfaceOfType(AssemblyType, typeof(IGisRecordsetProvider)))
                        {
                            IGisRecordsetProvider Program = (IGisRecordsetProvider)Activator.CreateInstance(AssemblyType);
                            return Program;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Convenience form that discards the parsed data and arguments.
        /// </summary>
        public static IGisRecordsetProvider RcstOfSourceGisProvider(string sSourceName)
        { string sProgramData; Hashtable pProgramArgs; return RcstOfSourceGisProvider(sSourceName, out sProgramData, out pProgramArgs); }

        #endregion

        #region Raster specific methods....:

        /// <summary>
        /// Raster defaults: no palette.
        /// </summary>
        public virtual bool HasColorPalette() { return false; }
        public virtual int[] GetColorPalette()          { return null; }

        #endregion

        #endregion

    }

    #endregion

}
