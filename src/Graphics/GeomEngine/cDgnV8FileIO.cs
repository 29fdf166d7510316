/*
 * Exposes a design file through the IGisRecordset record model by calling into a native helper
 * library. Open or Create obtains a native file handle, and GetRecordCount caches the file extent
 * and an ordered list of element ids; every record index after that is a position in that list.
 * Reading a record takes two calls for the same index: GetElementDef for type, counts and extent,
 * then GetElement for coordinates and, optionally, properties. MoveTo plus GetFieldValue instead
 * read the attributes of one current element held in shared fields. Writes turn properties into a
 * marshaled attribute struct, stage coordinates in the shared IGisRecordset.BUFFER_POINTS array,
 * and raise a flag so Close asks the native side to save; deleted records keep their index and are
 * marked with an id of -1.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Collections;
using System.IO;

namespace LORVETEC.Graphics.GeomEngine
{
	internal class cDgnV8FileIO : IGisRecordset, IDisposable
	{
		/// <summary>
		/// Full path of the open file, always with a .dgn extension because Open and Create force
		/// it; empty while closed.
		/// </summary>
		private string m_sFileName = string.Empty;
		/// <summary>
		/// Native file handle returned by DGNV8OpenFile; a non-zero value is what IsOpen, and most
		/// other methods, test to decide that a file is open.
		/// </summary>
		private IntPtr m_oFstream = IntPtr.Zero;
		/// <summary>
		/// Attributes of the current record, filled by SetCurrentFpos through the converting
		/// wrapper, so rotation here is already in degrees; GetFieldValue reads from it.
		/// </summary>
		private _tElementAttribs m_oAttElement = new _tElementAttribs();
		/// <summary>
		/// Native colour table fetched on Open and passed to every attribute read; HasColorPalette
		/// reports whether one was found.
		/// </summary>
		private IntPtr m_oColorTable = IntPtr.Zero;
		/// <summary>
		/// Native pointer to the current record's element, set by SetCurrentFpos; together with
		/// m_iRecordIndex it lets a repeated move to the same index return at once.
		/// </summary>
		private IntPtr m_pHdrElement = IntPtr.Zero;		
		/// <summary>
		/// Starts true and is reset to true by Close; when set, the three edit methods refuse to
		/// write and Close passes a save flag of 0.
		/// </summary>
		private bool m_bReadOnly = true;
		/// <summary>
		/// Set by each successful append, update or delete; Close passes 1 as the save flag only
		/// when this is set and the file is not read-only.
		/// </summary>
		private bool m_bNeedFlushing = false;
		/// <summary>
		/// Record index to native element id map, built once by GetRecordCount and extended by
		/// AppendElement; an entry of -1 marks a deleted record.
		/// </summary>
		private ArrayList m_mElmsFpos = null;
		/// <summary>
		/// Overall extent of the file, loaded by GetRecordCount from the native header and only
		/// grown by appends and updates.
		/// </summary>
		private cExtent m_oExtent = null;
		#region Element Types.
		/// <summary>
		/// Element type codes exchanged with the native library: GetElementDef maps the code it
		/// reads to a geometry type, and AppendElement picks one of them to create.
		/// </summary>
		private const int DGN_ET_NONE		= 0;
		private const int DGN_ET_CELLHDR	= 2;
		private const int DGN_ET_LINE		= 3;
		private const int DGN_ET_PATH		= 4;
		private const int DGN_ET_POLY		= 6;
		private const int DGN_ET_CURVE		= 11;
		private const int DGN_ET_CPATH		= 12;
		private const int DGN_ET_CPOLY		= 14;
		private const int DGN_ET_ELIP		= 15;
		private const int DGN_ET_ELA		= 16;
		private const int DGN_ET_TEXT		= 17;
		private const int DGN_ET_POINT      = 201;			
		#endregion				

		/// <summary>
		/// Each native entry point lives in TcMgrInteropHelper.dll and uses stdcall with ANSI
		/// strings; files, elements and colour tables are passed around as opaque IntPtr handles.
		/// </summary>
		[DllImportAttribute("TcMgrInteropHelper.dll",EntryPoint="DGNV8OpenFile",CharSet=CharSet.Ansi,SetLastError=false,CallingConvention=CallingConvention.StdCall)]
		private static extern IntPtr DGNV8OpenFile(string sFileName);
		[DllImportAttribute("TcMgrInteropHelper.dll",EntryPoint="DGNV8CloseFile",CharSet=CharSet.Ansi,SetLastError=false,CallingConvention=CallingConvention.StdCall)]
		private static extern void DGNV8CloseFile(IntPtr hDGN,int bSaveDesignFile,string sFileName);
		[DllImportAttribute("TcMgrInteropHelper.dll",EntryPoint="DGNV8CreateFile",CharSet=CharSet.Ansi,SetLastError=false,CallingConvention=CallingConvention.StdCall)]
		private static extern IntPtr DGNV8CreateFile(string sFileName, int iMustBe3D);
		[DllImportAttribute("TcMgrInteropHelper.dll",EntryPoint="DGNV8GetExtents",CharSet=CharSet.Ansi,SetLastError=false,CallingConvention=CallingConvention.StdCall)]
		private static extern void DGNV8GetExtents(IntPtr hDGN,double[] pExtent);
		[DllImportAttribute("TcMgrInteropHelper.dll",EntryPoint="DGNV8GetDimension",CharSet=CharSet.Ansi,SetLastError=false,CallingConvention=CallingConvention.StdCall)]
		private static extern Int32 DGNV8GetDimension(IntPtr hDGN);
		[DllImportAttribute("TcMgrInteropHelper.dll",EntryPoint="DGNV8GetElementCount",CharSet=CharSet.Ansi,SetLastError=false,CallingConvention=CallingConvention.StdCall)]
		private static extern Int32 DGNV8GetElementCount(IntPtr hDGN);
		[DllImportAttribute("TcMgrInteropHelper.dll",EntryPoint="DGNV8GetElementIdArray",CharSet=CharSet.Ansi,SetLastError=false,CallingConvention=CallingConvention.StdCall)]
		private static extern int DGNV8GetElementIdArray(IntPtr hDGN,Int64[] pFposArray);
		/// <summary>
		/// Looks an element up by the id stored in m_mElmsFpos; a zero pointer is treated by every
		/// caller as failure.
		/// </summary>
		[DllImportAttribute("TcMgrInteropHelper.dll",EntryPoint="DGNV8GetElement",CharSet=CharSet.Ansi,SetLastError=false,CallingConvention=CallingConvention.StdCall)]
		private static extern IntPtr DGNV8GetElement(IntPtr hDGN,Int64 element_id);
		/// <summary>
		/// Raw native read of an element's attributes; class code calls the instance overload of
		/// the same name instead, which adds the unit and text conversions.
		/// </summary>
		[DllImportAttribute("TcMgrInteropHelper.dll",EntryPoint="DGNV8GetElementAttribs",CharSet=CharSet.Ansi,SetLastError=false,CallingConvention=CallingConvention.StdCall)]
		private static extern Int32 DGNV8GetElementAttribs(IntPtr piElement,IntPtr piColorTable,ref _tElementAttribs pAttribs);		
		/// <summary>
		/// Writes the element type, point count and part count through the ref arguments and six
		/// extent values into pExtents; a return of 0 means failure.
		/// </summary>
		[DllImportAttribute("TcMgrInteropHelper.dll",EntryPoint="DGNV8GetElementDef",CharSet=CharSet.Ansi,SetLastError=false,CallingConvention=CallingConvention.StdCall)]
		private static extern int DGNV8GetElementDef(IntPtr piElement,ref int pElementType,ref int pNumPoints,ref int pNumParts,double[] pExtents);
		/// <summary>
		/// Fills pPoints with x, y, z triples and pIxParts with part start indices; a positive
		/// return means success.
		/// </summary>
		[DllImportAttribute("TcMgrInteropHelper.dll",EntryPoint="DGNV8GetElementGeometry",CharSet=CharSet.Ansi,SetLastError=false,CallingConvention=CallingConvention.StdCall)]
		private static extern Int32 DGNV8GetElementGeometry(IntPtr piElement,double[] pPoints,Int32[] pIxParts);
		/// <summary>
		/// Creates an element of the given type from numPts triples; the native side writes the new
		/// element's id back into pAttribs.id, which AppendElement then records.
		/// </summary>
		[DllImportAttribute("TcMgrInteropHelper.dll",EntryPoint="DGNV8CreateElement",CharSet=CharSet.Ansi,SetLastError=false,CallingConvention=CallingConvention.StdCall)]
		private static extern IntPtr DGNV8CreateElement(IntPtr hDGN,int eElementType,Int32 iNumPoints,double[] pPoints,Int32 iNumParts,Int32[] pIxParts
			,ref _tElementAttribs pAttribs);
		[DllImportAttribute("TcMgrInteropHelper.dll",EntryPoint="DGNV8UpdateElement",CharSet=CharSet.Ansi,SetLastError=false,CallingConvention=CallingConvention.StdCall)]
		private static extern Int32 DGNV8UpdateElement(IntPtr piElement, int iNumPoints, double[] pPoints,Int32 iNumParts,Int32[] pIxParts
			,ref _tElementAttribs pAttribs);
		[DllImportAttribute("TcMgrInteropHelper.dll",EntryPoint="DGNV8DeleteElement",CharSet=CharSet.Ansi,SetLastError=true,CallingConvention=CallingConvention.StdCall)]
		[SuppressUnmanagedCodeSecurity]
		private static extern Int32 DGNV8DeleteElement(IntPtr piElement);
		[DllImportAttribute("TcMgrInteropHelper.dll",EntryPoint="DGNV8FreePointer",CharSet=CharSet.Ansi,SetLastError=false,CallingConvention=CallingConvention.StdCall)]
		private static extern void DGNV8FreePointer(IntPtr pPointer);
		[DllImportAttribute("TcMgrInteropHelper.dll",EntryPoint="DGNV8DesignFileIsV8",CharSet=CharSet.Ansi,SetLastError=true,CallingConvention=CallingConvention.StdCall)]
		[SuppressUnmanagedCodeSecurity]
		private static extern Int32 DGNV8DesignFileIsV8(string sFileName);
		[DllImportAttribute("TcMgrInteropHelper.dll",EntryPoint="DGNV8GetColorTable",CharSet=CharSet.Ansi,SetLastError=true,CallingConvention=CallingConvention.StdCall)]
		[SuppressUnmanagedCodeSecurity]
		private static extern IntPtr DGNV8GetColorTable(IntPtr hDGN);
		[DllImportAttribute("TcMgrInteropHelper.dll",EntryPoint="DGNV8GetColorPaletteRGB",CharSet=CharSet.Ansi,SetLastError=true,CallingConvention=CallingConvention.StdCall)]
		[SuppressUnmanagedCodeSecurity]
		private static extern int DGNV8GetColorPaletteRGB(IntPtr hColorPalette,int[] colors);
		#region Structures used for communication with native library functions.
		/// <summary>
		/// Mirror of the native attribute record, passed by reference in both directions; the fixed
		/// sizes (256 attribute words, 255 text chars, 32 font and symbol chars) keep it in line
		/// with the native layout.
		/// </summary>
		struct _tElementAttribs 
		{
			public Int64 id;
			public Int32 feature;
			public Int32 mslink;
			public Int32 mstable;
			/// <summary>
			/// Number of meaningful entries at the front of attributes; it can be at most 256, the
			/// size of the inline array.
			/// </summary>
			public Int32 attributesSize;
			[MarshalAs(UnmanagedType.ByValArray,SizeConst=256,ArraySubType=UnmanagedType.U2)]
			public ushort[] attributes;
			public Int32 level;
			public Int32 color;
			public Int32 style;
			public Int32 weight;
			[MarshalAs(UnmanagedType.ByValTStr,SizeConst=255)]
			public string text;
			public double height;
			[MarshalAs(UnmanagedType.ByValTStr,SizeConst=32)]
			public string font; 
			public double rotation;
			public Int32 justification;
			public Int32 rgbcolor;
			[MarshalAs(UnmanagedType.ByValTStr,SizeConst=32)]
			public string symbol;
			public double xscale;
			public double yscale;
			public Int32 idfont;
			public double startAngle;
			public double endAngle;
		}	

		#endregion

		/// <summary>
		/// The extent is created here, not on Open, so Close can reset it and a reopened file
		/// reuses the same object.
		/// </summary>
		public cDgnV8FileIO()
		{
			this.m_oExtent = new cExtent(true);
		}

		/// <summary>
		/// Finalizer path that closes the native file if the object is collected while still open.
		/// </summary>
		~cDgnV8FileIO()
		{
			this.Dispose();
		}

		#region Implementación de eiGisFileIO.

		/// <summary>
		/// Closes only when a file is open, so calling it twice, or before Open, does nothing.
		/// </summary>
		public void Dispose()
		{
			if (IsOpen())
				Close();
		}

		/// <summary>
		/// Opens the .dgn sibling of the given name, for example "roads.dgnv8" becomes "roads.dgn",
		/// loads the colour table, counts the records and makes the first record current. Any
		/// exception closes whatever was opened and is rethrown with the file name added. Throws if
		/// another file is already open.
		/// </summary>
		public override bool Open(string sSourceName,bool bReadOnly) 
		{
			if (this.m_oFstream!=IntPtr.Zero)
				throw new Exception("Ya existe un fichero DGN abierto. Ciérrelo antes de abrir otro.");
			sSourceName = Path.ChangeExtension(sSourceName,".dgn");
			try 
			{
				this.m_oFstream = DGNV8OpenFile(sSourceName);
				this.m_oColorTable = DGNV8GetColorTable(this.m_oFstream);
				this.m_bReadOnly = bReadOnly;				
				this.m_pHdrElement = IntPtr.Zero;
				this.m_sFileName = sSourceName;
				// Counting here also builds m_mElmsFpos and the extent, which SetCurrentFpos needs
				// before it can resolve index 0.
				int iNumRecords = this.GetRecordCount();
				if (iNumRecords > 0) 
				{
					SetCurrentFpos(0);
				}
			}
			catch (Exception e) 
			{
				if (this.m_oFstream != IntPtr.Zero)
					this.Close();
				throw new Exception(string.Format("No ha sido posible abrir el fichero DGN ({0})\nError={1}",sSourceName,e.Message));
			}
			if (this.m_oFstream != IntPtr.Zero) 
			{
				// Builds the field list now so GetFieldValue and AssignElementProps have a
				// definition to follow.
				this.GetTableDef();
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Makes a new file and then opens it read-write. An existing file of that name is deleted
		/// first; a "SeedFile" entry in oUserParameters is copied in as the new file, otherwise the
		/// native side creates an empty one, in 3D only when oSeedRecordset reports Is3D. Returns
		/// false if native creation fails.
		/// </summary>
		public override bool Create(string sSourceName,IGisRecordset oSeedRecordset,Hashtable oUserParameters) 
		{
			if (this.m_oFstream!=IntPtr.Zero)
				throw new Exception("Ya existe un fichero DGN abierto. Ciérrelo antes de crear otro.");
			sSourceName = Path.ChangeExtension(sSourceName,".dgn");
			// Borrar el fichero si ya existe, porque si no da error.
			if (File.Exists(sSourceName)) 
				File.Delete(sSourceName);
			if (oUserParameters != null && oUserParameters.ContainsKey("SeedFile")) 
			{
				File.Copy((string) oUserParameters["SeedFile"],sSourceName);
			}
			else 
			{
				IntPtr pFileHeader = DGNV8CreateFile(sSourceName,(oSeedRecordset!= null && oSeedRecordset.Is3D()?1:0));
				if (pFileHeader != IntPtr.Zero) 
				{
					// The save flag of 1 makes the native close write the new file to disk so Open
					// can read it back.
					DGNV8CloseFile(pFileHeader,1,sSourceName);
					pFileHeader = IntPtr.Zero;
				}
				else 
				{
					return false;
				}
			}
			return this.Open(sSourceName,false);
		}

		/// <summary>
		/// Releases everything Open set up and returns the object to its just-constructed state, so
		/// another file can be opened. Errors from the native close are swallowed, and the handle
		/// is cleared in finally so IsOpen reports false even then.
		/// </summary>
		public override void Close() 
		{
			FreeCurrentElement();
			// Dropping the field list makes GetTableDef build it again for the next file.
			if (this.m_oFields != null) 
			{
				this.m_oFields.Clear();
				this.m_oFields = null;
			}
			if (this.m_oFstream!=IntPtr.Zero) 
			{
				try 
				{
					// Save flag: 0 when read-only or nothing changed, 1 only when writable and an
					// edit has happened.
					DGNV8CloseFile(this.m_oFstream,(this.m_bReadOnly || !this.m_bNeedFlushing?0:1),this.m_sFileName);
				}
				catch (Exception e) 
				{
					string s=e.Message;
				}
				finally 
				{ 
					this.m_oFstream = IntPtr.Zero;
				}
			}
			if (this.m_mElmsFpos != null)
				this.m_mElmsFpos.Clear();
			this.m_oColorTable = IntPtr.Zero;
			this.m_bNeedFlushing = false;
			this.m_bReadOnly = true;
			this.m_sFileName = string.Empty;
			// A record count of 0 also makes the next GetRecordCount query the native file again
			// instead of returning a cached value.
			this.m_iRecordCount = this.m_iRecordIndex = 0;
			this.m_oExtent.Dummy();
		}

		public override bool IsOpen() { return (this.m_oFstream != IntPtr.Zero); }

		public override string GetSourceName() 
		{
			return this.m_sFileName;
		}

		public override string GetTableName()
		{
			return Path.GetFileNameWithoutExtension(this.m_sFileName);
		}

		/// <summary>
		/// Builds the fixed field list once per open file. Its order is the contract for
		/// GetFieldValue: index 0 is shape, 1 fpos, and so on to 19 mstable, so adding or moving a
		/// field means changing that switch too.
		/// </summary>
		public override cFieldsDef GetTableDef() 
		{
			if (this.m_oFields == null && this.m_oFstream != IntPtr.Zero) 
			{
				this.m_oFields = new cFieldsDef();
				this.m_oFields.Add(new cFieldDef("shape",ePropertyTypes.Geometry,-1,0));				
				this.m_oFields.Add(new cFieldDef("fpos",ePropertyTypes.Long,-1,0));				
				this.m_oFields.Add(new cFieldDef("feature",ePropertyTypes.Long,-1,0));				
				this.m_oFields.Add(new cFieldDef("mslink",ePropertyTypes.Long,-1,0));				
				this.m_oFields.Add(new cFieldDef("attributes",ePropertyTypes.ObjectArray,-1,0));				
				this.m_oFields.Add(new cFieldDef("level",ePropertyTypes.Long,-1,0));				
				this.m_oFields.Add(new cFieldDef("color",ePropertyTypes.Long,-1,0));				
				this.m_oFields.Add(new cFieldDef("style",ePropertyTypes.Long,-1,0));				
				this.m_oFields.Add(new cFieldDef("weight",ePropertyTypes.Long,-1,0));				
				this.m_oFields.Add(new cFieldDef("text",ePropertyTypes.Text,255,0));				
				this.m_oFields.Add(new cFieldDef("height",ePropertyTypes.DoublePrecision,-1,0));				
				this.m_oFields.Add(new cFieldDef("font",ePropertyTypes.Text,255,0));				
				this.m_oFields.Add(new cFieldDef("rotation",ePropertyTypes.DoublePrecision,-1,0));				
				this.m_oFields.Add(new cFieldDef("justification",ePropertyTypes.Long,-1,0));				
				this.m_oFields.Add(new cFieldDef("rgbcolor",ePropertyTypes.Long,-1,0));							
				this.m_oFields.Add(new cFieldDef("symbol",ePropertyTypes.Text,255,0));				
				this.m_oFields.Add(new cFieldDef("xscale",ePropertyTypes.DoublePrecision,-1,0));				
				this.m_oFields.Add(new cFieldDef("yscale",ePropertyTypes.DoublePrecision,-1,0));
				this.m_oFields.Add(new cFieldDef("idfont",ePropertyTypes.Long,-1,0));
				this.m_oFields.Add(new cFieldDef("mstable",ePropertyTypes.Long,-1,0));
			}
			return this.m_oFields;
		}

		/// <summary>
		/// Returns the cached count once it is positive. Otherwise it reads the file extent (z set
		/// to 0 unless the design is 3D) and the element count, and appends the element ids in file
		/// order to m_mElmsFpos. A file with no elements is queried again on each call, but nothing
		/// is added to the list.
		/// </summary>
		public override int GetRecordCount() 
		{
			if (this.m_oFstream == IntPtr.Zero || this.m_iRecordCount > 0)
				return this.m_iRecordCount;
			int iDimension = DGNV8GetDimension(this.m_oFstream);
			double[] pExtent = new double[6];
			DGNV8GetExtents(this.m_oFstream,pExtent);
			this.m_oExtent.xLow = pExtent[0];
			this.m_oExtent.yLow = pExtent[1];
			this.m_oExtent.zLow = (iDimension== 3?pExtent[2]:0);
			this.m_oExtent.xHigh = pExtent[3];
			this.m_oExtent.yHigh = pExtent[4];
			this.m_oExtent.zHigh = (iDimension== 3?pExtent[5]:0);
			this.m_iRecordCount = DGNV8GetElementCount(this.m_oFstream);
			// Build list of element positions.
			if (this.m_mElmsFpos == null)
				this.m_mElmsFpos = new ArrayList();
			if (this.m_iRecordCount > 0) 
			{
				Int64[] pIdArrayElemets = new Int64[this.m_iRecordCount];
				DGNV8GetElementIdArray(this.m_oFstream,pIdArrayElemets);				
				this.m_mElmsFpos.AddRange(pIdArrayElemets);
			}
			return this.m_iRecordCount;
		}

		/// <summary>
		/// Returns one attribute of the current record, the one last loaded by MoveTo, using the
		/// field order from GetTableDef. Indices outside 0 to 19 return 0.
		/// </summary>
		public override  object GetFieldValue(int index) 
		{
			_tElementAttribs oAttribs = this.m_oAttElement;
			int iAttribsSizeOf;
			int[] pAttributes;
			switch (index) 
			{
				case 0 : return (int) -1;
				// Convert.ToInt32 throws OverflowException for an id outside the Int32 range.
				case 1 : return System.Convert.ToInt32(oAttribs.id);
				case 2 : return oAttribs.feature;
				case 3 : return oAttribs.mslink;
				// Copies only the first attributesSize entries; a record with none yields the
				// default pair {1, 9999}, the same default AssignElementProps uses.
				case 4 : 
					iAttribsSizeOf = this.m_oAttElement.attributesSize;
					pAttributes = null;
					if (iAttribsSizeOf > 0)
					{
						pAttributes = new int[iAttribsSizeOf];
						for (int i=0;i<iAttribsSizeOf;i++)							
							pAttributes[i] = this.m_oAttElement.attributes[i];
					}
					else 
					{
						pAttributes = new int[] {1,9999};
					}
					return pAttributes;
				case 5 : return oAttribs.level;
				case 6 : return oAttribs.color;
				case 7 : return oAttribs.style;
				case 8 : return oAttribs.weight;
				case 9 : return oAttribs.text;
				case 10 : return oAttribs.height;
				// This field always returns "Arial", whatever font the record has.
				case 11 : return  "Arial";
				case 12 : return oAttribs.rotation;
				case 13 : return oAttribs.justification;
				case 14 : return oAttribs.rgbcolor;
				case 15 : return oAttribs.symbol.Trim();
				case 16 : return oAttribs.xscale;
				case 17 : return oAttribs.yscale;
				case 18 : return oAttribs.idfont;
				case 19 : return oAttribs.mstable;
			}
			return 0;
		}
		
		/// <summary>
		/// Loads the attributes of that record into m_oAttElement; an index that is out of range or
		/// deleted leaves the previous current record unchanged.
		/// </summary>
		public override void MoveTo(int index) 
		{
			SetCurrentFpos(index);
		}
		
		public override eShapeFileType GetShapeType()
		{
			return eShapeFileType.MultiPatch;
		}

		/// <summary>
		/// Fills ppFposArray with the record index, or -1 for a deleted record; for example ids
		/// {10, -1, 42} give {0, -1, 2}. With bAssignMemory false, the caller's array must already
		/// hold m_iRecordCount entries, or the exception is caught and false is returned. Also
		/// returns false when closed or empty.
		/// </summary>
		public override bool LoadFposArray(ref int[] ppFposArray,bool bAssignMemory) 
		{
			this.GetRecordCount();
			if (this.m_oFstream == IntPtr.Zero || m_iRecordCount <= 0)
				return false;
			try 
			{
				if (bAssignMemory)
					ppFposArray = new int[this.m_iRecordCount];				
				for (int i=0;i<this.m_iRecordCount;i++) 
				{
					ppFposArray[i] = ((long) this.m_mElmsFpos[i]!=-1)?i:-1;
				}
				return true;
			}
			catch (Exception) 
			{
				return false;
			}
		}

		/// <summary>
		/// Counting first makes sure the extent has been read from the file before it is returned.
		/// </summary>
		public override cExtent GetExtent() 
		{
			this.GetRecordCount();
			return this.m_oExtent;
		}
	
		/// <summary>
		/// First of the two read steps for a record. It stores the native point and part counts
		/// straight into oElement.Geometry, sets the element's extent (z set to 0 for 2D designs)
		/// and maps the native type code to a geometry type and state flags. Returns false for a
		/// bad index, a native failure or an unmapped type code.
		/// </summary>
		public override bool GetElementDef(int index,cElement oElement) 
		{
			if (this.m_oFstream == IntPtr.Zero || index < 0 || index >= m_mElmsFpos.Count) 
			{
				return false; 
			}
			IntPtr pElement = DGNV8GetElement(this.m_oFstream,(long) this.m_mElmsFpos[index]);
			if (pElement == IntPtr.Zero) 
			{
				return false;
			}
			int dimension = DGNV8GetDimension(this.m_oFstream);
			double[] Extents = new double[6];
			int eType = 0;			
			if (DGNV8GetElementDef(pElement,ref eType,ref oElement.Geometry.NumPoints,ref oElement.Geometry.NumParts,Extents) == 0) 
			{
				return false;
			}
			
			if (oElement.pExtent == null) 
			{
				oElement.pExtent = new cExtent();
			}
			oElement.pExtent.xLow = Extents[0];
			oElement.pExtent.yLow = Extents[1];
			oElement.pExtent.zLow = (dimension == 3)?Extents[2]:0;
			oElement.pExtent.xHigh = Extents[3];
			oElement.pExtent.yHigh = Extents[4];
			oElement.pExtent.zHigh = (dimension == 3)?Extents[5]:0;
			switch (eType) 
			{
				case DGN_ET_POINT :
					oElement.Type = eGeometryTypes.Point;
					break;
				case DGN_ET_LINE :
					// A line element with only one point is reported as a point.
					oElement.Type = (oElement.Geometry.NumPoints == 1?eGeometryTypes.Point:eGeometryTypes.LineString);
					break;
				case DGN_ET_PATH : 	
				case DGN_ET_CPATH : 
					oElement.Type = eGeometryTypes.LineString;
					break;
				case DGN_ET_POLY :
				case DGN_ET_CPOLY :
					oElement.Type = eGeometryTypes.Polygon;
					break;
				case DGN_ET_CURVE :
					oElement.Type = eGeometryTypes.LineString;
					oElement.State |= eGeometryStates.kIsCurve;
					break;
				case DGN_ET_ELIP :
					oElement.Type = eGeometryTypes.Polygon;
					oElement.State |= eGeometryStates.kIsEllipse;
					break;
				case DGN_ET_ELA :
					oElement.Type = eGeometryTypes.LineString;
					oElement.State |= eGeometryStates.kIsArc;
					break;
				case DGN_ET_TEXT :
					oElement.Type = eGeometryTypes.Point;
					oElement.State |= eGeometryStates.kIsText;
					break;
				case DGN_ET_CELLHDR :
					oElement.Type = eGeometryTypes.Point;
					oElement.State |= eGeometryStates.kIsCell;
					break;
				default :
					oElement.Type = eGeometryTypes.Unknown;
					break;
			}		
			pElement = IntPtr.Zero;			
			return oElement.Type != eGeometryTypes.Unknown;
		}

		/// <summary>
		/// Second read step: copies coordinates into oElement.Geometry.pPoints using the NumPoints
		/// that GetElementDef stored for the same index, so that call must come first. Properties
		/// are filled only when bReadingProperties is set. Exceptions during the geometry copy are
		/// caught, and the result then reflects the last value of bSuccessful.
		/// </summary>
		public override bool GetElement(int index,cElement oElement,bool bReadingProperties) 
		{
			if (this.m_oFstream == IntPtr.Zero || index < 0 || index >= m_mElmsFpos.Count) 
			{
				return false; 
			}
			bool bSuccessful = true;
			IntPtr pElement = DGNV8GetElement(this.m_oFstream,(long) this.m_mElmsFpos[index]);
			if (pElement == IntPtr.Zero) 
			{
				return false;
			}		
			// The shared buffer holds three doubles per point, so it is regrown when this element
			// needs more; for example 500 points on a 300-point buffer gives a new array of 1500
			// doubles.
			if (oElement.Geometry.NumPoints > IGisRecordset.MAX_POINTS) 
			{
				IGisRecordset.MAX_POINTS = oElement.Geometry.NumPoints;
				IGisRecordset.BUFFER_POINTS = new double[3 * IGisRecordset.MAX_POINTS];
			}
			lock (IGisRecordset.BUFFER_POINTS.SyncRoot)
			{				
				if (oElement.Geometry.NumPoints > 0) 
				{
					try 
					{
						bSuccessful = DGNV8GetElementGeometry(pElement,IGisRecordset.BUFFER_POINTS,oElement.Geometry.pIxParts) > 0;
						if (bSuccessful) 
						{
							// Point i is read from buffer slots 3i, 3i+1 and 3i+2; point 2, for
							// instance, comes from slots 6, 7 and 8.
							int i=0,iNumPoints=oElement.Geometry.NumPoints,j=0;
							for (;i<iNumPoints;i++) 
							{
								oElement.Geometry.pPoints[i].x = IGisRecordset.BUFFER_POINTS[j++];
								oElement.Geometry.pPoints[i].y = IGisRecordset.BUFFER_POINTS[j++];
								oElement.Geometry.pPoints[i].z = IGisRecordset.BUFFER_POINTS[j++];
							}
							// A 2D design has no z, as its extent says.
							if (DGNV8GetDimension(this.m_oFstream) != 3)
								for (i = 0; i < iNumPoints; i++)
									oElement.Geometry.pPoints[i].z = 0;

							if(oElement.Type == eGeometryTypes.Polygon)
							{
								tPoint3D oFirstPoint;
								tPoint3D oLastPoint;

								// An end point that differs from the start point by no more than
								// the CmpDp3dTol tolerance is replaced by an exact copy of the
								// start, so the ring closes exactly before CloseRings and
								// FixCounterClockwiseRings run.
								foreach (cPart oPart in oElement.Geometry) 
								{
									oFirstPoint=oPart.pElmPoints [oPart.StartIndex];
									oLastPoint=oPart.pElmPoints [oPart.StartIndex + oPart.NumPoints-1];
									if(oFirstPoint != oLastPoint && oFirstPoint.CmpDp3dTol(oLastPoint))
										oElement.Geometry.pPoints[oPart.StartIndex + oPart.NumPoints-1]=oFirstPoint;
								}
								oElement.Geometry.CloseRings();
								oElement.Geometry.FixCounterClockwiseRings();
							}                     
						}
    				}
					catch (Exception e) 
					{
						string s=e.Message;
					}
				}
			}
			if (bSuccessful) 
			{
				if (bReadingProperties) {
					bSuccessful = this.AssignElementProps(pElement,oElement);
				}
			}
			return bSuccessful;
		}

		/// <summary>
		/// Creates a native element from oElement and returns its new record index, or -1 when
		/// closed, read-only, of an unsupported kind, or when native creation fails. Attributes
		/// come from oUseProperties, or from the element's own properties when that is null.
		/// </summary>
		public override int AppendElement(cElement oElement,cProperty[] oUseProperties) 
		{
			int iElement = -1;
			if (this.m_oFstream == IntPtr.Zero || this.m_bReadOnly)
				return iElement;
			if (oElement.Geometry.NumPoints > IGisRecordset.MAX_POINTS) 
			{
				IGisRecordset.MAX_POINTS = oElement.Geometry.NumPoints;
				IGisRecordset.BUFFER_POINTS = new double[3 * IGisRecordset.MAX_POINTS];
			}
			cParts parts = oElement.Geometry;
			int numPts = oElement.Geometry.NumPoints;
			// A part index array is passed only for more than one part, and its presence decides
			// between the simple and complex path or polygon codes.
			int[] ixParts = ((parts.pIxParts != null && parts.NumParts > 1)?parts.pIxParts:null);
			_tElementAttribs pAttribs = this.GetElementAttribs(oElement,oUseProperties);
			int eType = 0;
			#region Preparar estructuras para paso a DLL.
			// Order matters: line strings and polygons are decided by type alone, then the text,
			// cell, ellipse and arc state flags, and a plain point comes last, so a point with no
			// flags becomes a point element.
			if (oElement.Type == eGeometryTypes.LineString) 
			{
				eType = (ixParts != null?DGN_ET_CPATH:DGN_ET_PATH);
			}
			else if (oElement.Type == eGeometryTypes.Polygon) 
			{
				eType = (ixParts != null?DGN_ET_CPOLY:DGN_ET_POLY);
			}
			else if (oElement.Type == eGeometryTypes.Point && ((int) oElement.State & (int) eGeometryStates.kIsText)!= 0) 
			{
				eType = DGN_ET_TEXT;
			}
			else if (oElement.Type == eGeometryTypes.Point && ((int) oElement.State & (int) eGeometryStates.kIsCell)!= 0) 
			{
				eType = DGN_ET_CELLHDR;
			}
			else if ((oElement.State &  eGeometryStates.kIsEllipse)!=0) 
			{
				eType = DGN_ET_ELIP;
			}
			else if ((oElement.State &  eGeometryStates.kIsArc)!=0) 
			{
				eType = DGN_ET_ELA;
			}
			else if (oElement.Type == eGeometryTypes.Point) 
			{
				eType = DGN_ET_POINT;
			}
			else 
			{
				return -1;
			}		
			// An ellipse or arc given as more than one point is sent as a single centre point,
			// with the axis scales and the start and end angles from cEllipse.GetArcDef carried in
			// the attributes.
			if (numPts > 1 && ((eType==DGN_ET_ELIP) || (eType==DGN_ET_ELA))) 
			{
				tPoint3D oCenter;
				double xscale, yscale, startAngle, endAngle;
				cEllipse.GetArcDef(oElement,oUseProperties,out oCenter,out xscale, out yscale, out startAngle,out endAngle);
				IGisRecordset.BUFFER_POINTS[0] = oCenter.x;
				IGisRecordset.BUFFER_POINTS[1] = oCenter.y;
				IGisRecordset.BUFFER_POINTS[2] = oCenter.z;
				pAttribs.xscale = xscale;
				pAttribs.yscale = yscale;
				pAttribs.startAngle = startAngle;
				pAttribs.endAngle = endAngle;
				numPts = 1;
			} 
			else 
			{
				// Packs the points as consecutive x, y, z triples, point i in slots 3i to 3i+2,
				// the layout the native side reads.
				for (int i=0,n=0;i<numPts;i++,n+=3) 
				{
					IGisRecordset.BUFFER_POINTS[n] = parts.pPoints[i].x;
					IGisRecordset.BUFFER_POINTS[n+1] = parts.pPoints[i].y;
					IGisRecordset.BUFFER_POINTS[n+2] = parts.pPoints[i].z;
				}
			}
			#endregion
			IntPtr pElement = IntPtr.Zero;
			pElement = DGNV8CreateElement(this.m_oFstream,eType,numPts,IGisRecordset.BUFFER_POINTS,(ixParts != null?ixParts.GetLength(0):0),ixParts,ref pAttribs);
			if (pElement != IntPtr.Zero) 
			{
				// The id comes back through the struct passed by ref and becomes the new record's
				// entry; the new record's index is returned.
				this.m_mElmsFpos.Add(pAttribs.id);
				// With 5 records, for example, the new element gets index 5 and the count becomes
				// 6.
				iElement = this.m_iRecordCount++;
				this.m_oExtent.Add(oElement.GetExtent());
				this.m_bNeedFlushing = true;
			}
			return iElement;
		}
		
		/// <summary>
		/// Rewrites the geometry and attributes of an existing element in place and returns the
		/// same index, or -1 on a bad or read-only call or a native failure. The element keeps its
		/// native type; only the ellipse and arc state flags switch to the centre-plus-parameters
		/// form.
		/// </summary>
		public override int UpdateElement(int index,cElement oElement,cProperty[] oUseProperties) 
		{			
			if (this.m_oFstream == IntPtr.Zero || index < 0 || index  >= this.m_mElmsFpos.Count || this.m_bReadOnly)
				return -1;
			IntPtr pElement = DGNV8GetElement(this.m_oFstream,(long) this.m_mElmsFpos[index]);
			if (pElement == IntPtr.Zero) 
			{
				return -1;
			}
			if (oElement.Geometry.NumPoints > IGisRecordset.MAX_POINTS) 
			{
				IGisRecordset.MAX_POINTS = oElement.Geometry.NumPoints;
				IGisRecordset.BUFFER_POINTS = new double[3 * IGisRecordset.MAX_POINTS];
			}
			lock (IGisRecordset.BUFFER_POINTS.SyncRoot)
			{
				#region Preparar estructuras para paso a DLL.
				cParts parts = oElement.Geometry;
				int numPts = oElement.Geometry.NumPoints;
				int[] ixParts = ((parts.pIxParts != null && parts.NumParts > 1)?parts.pIxParts:null);
				_tElementAttribs pAttribs = this.GetElementAttribs(oElement,oUseProperties);
				if (numPts > 1 && (((int) oElement.State & (int) eGeometryStates.kIsEllipse) != 0 || ((int) oElement.State & (int) eGeometryStates.kIsArc) != 0)) 
				{
					tPoint3D oCenter;
					double xscale, yscale, startAngle, endAngle;
					cEllipse.GetArcDef(oElement,oUseProperties,out oCenter,out xscale, out yscale, out startAngle,out endAngle);
					IGisRecordset.BUFFER_POINTS[0] = oCenter.x;
					IGisRecordset.BUFFER_POINTS[1] = oCenter.y;
					IGisRecordset.BUFFER_POINTS[2] = oCenter.z;
					pAttribs.xscale = xscale;
					pAttribs.yscale = yscale;
					pAttribs.startAngle = startAngle;
					pAttribs.endAngle = endAngle;
					numPts = 1;
				} 
				else 
				{
					for (int i=0,n=0,j=parts.NumPoints;i<j;i++,n+=3) 
					{
						IGisRecordset.BUFFER_POINTS[n] = parts.pPoints[i].x;
						IGisRecordset.BUFFER_POINTS[n+1] = parts.pPoints[i].y;
						IGisRecordset.BUFFER_POINTS[n+2] = parts.pPoints[i].z;
					}
				}
				#endregion
				// A non-zero result means success; the id written back into pAttribs replaces the
				// stored one so later lookups for this index find the element.
				if(DGNV8UpdateElement(pElement,numPts,IGisRecordset.BUFFER_POINTS,(ixParts != null?ixParts.GetLength(0):0),ixParts,ref pAttribs) != 0) 
				{
					this.m_mElmsFpos[index] = pAttribs.id;
					// The extent only grows, so shrinking or moving an element leaves the old area
					// inside it.
					this.m_oExtent.Add(oElement.GetExtent());
					this.m_bNeedFlushing = true;
					return index;
				}
				else 
				{
					return -1;
				}
			}
		}

		/// <summary>
		/// Deletes the native element but keeps its slot, marked -1, so every other record keeps
		/// its index. A second delete of the same index, a read-only file or an out-of-range index
		/// returns false.
		/// </summary>
		public override bool DeleteElement(int index) 
		{	
			if (this.m_bReadOnly || index < 0 || index  >= this.m_mElmsFpos.Count || (long) this.m_mElmsFpos[index] == -1)
				return false;
			IntPtr pElement = DGNV8GetElement(this.m_oFstream,(long) this.m_mElmsFpos[index]);
			bool bDeleted = (pElement != IntPtr.Zero && DGNV8DeleteElement(pElement)!= 0);
			if (bDeleted) 
			{
				this.m_mElmsFpos[index] = -1L;
				this.m_bNeedFlushing = true;
			}
			return bDeleted;
		}

		/// <summary>
		/// Fills in defaults before an element is written here, after the base class has run: a
		/// level of 0 or below becomes 1, non-positive scales on ellipses and cells become 1.0, and
		/// text gets justification 7, font id 1 and the font "Arial" when these are missing or
		/// non-positive. A null attributes value becomes an empty array.
		/// </summary>
		internal override void PrepareFeatureID(cElement oElement,cGisFile oOwnerFile) 
		{
			base.PrepareFeatureID(oElement,oOwnerFile);
			if (oElement.pProperties != null && oElement.Geometry.pPoints != null && oOwnerFile != null) 
			{
				int i;
				cProperty[] props = oElement.pProperties;
				i = oElement.IndexOfProperty("level");
				if (i != -1 && System.ClassHelper.ToInt32(props[i].Value) <= 0) 
				{
					props[i].Value = 1;
				}
				if ((oElement.State & eGeometryStates.kIsEllipse)!=0) 
				{
					i = oElement.IndexOfProperty("xscale");
					if (i != -1 && System.ClassHelper.ToDouble(props[i].Value) <= 0) 
					{
						props[i].Value = 1.0;
					}
				}
				if ((oElement.State & eGeometryStates.kIsEllipse)!=0) 
				{
					i = oElement.IndexOfProperty("yscale");
					if (i != -1 && System.ClassHelper.ToDouble(props[i].Value) <= 0) 
					{
						props[i].Value = 1.0;
					}
				}
				if ((oElement.State & eGeometryStates.kIsCell)!=0) 	
				{
					i = oElement.IndexOfProperty("xscale");
					if (i != -1 && System.ClassHelper.ToDouble(props[i].Value) <= 0) 
					{
						props[i].Value = 1.0;
					}
					i = oElement.IndexOfProperty("yscale");
					if (i != -1 && System.ClassHelper.ToDouble(props[i].Value) <= 0) 
					{
						props[i].Value = 1.0;
					}
				}
				if ((oElement.State & eGeometryStates.kIsText)!=0) 
				{
					i = oElement.IndexOfProperty("justification");
					if (i != -1 && System.ClassHelper.ToInt32(props[i].Value) <= 0) 
					{
						props[i].Value = 7;
					}
					i = oElement.IndexOfProperty("idfont");
					if (i != -1 && System.ClassHelper.ToInt32(props[i].Value) <= 0) 
					{
						props[i].Value = 1;
					}
					i = oElement.IndexOfProperty("font");
					if (i != -1 && props[i].Type == ePropertyTypes.Text)
					{
						if (props[i].Value == null || props[i].Value.ToString().Length <= 0)
							props[i].Value = "Arial";
					}
				}
				i = oElement.IndexOfProperty("attributes");
				if (i != -1 && props[i].Value == null) 
				{
					props[i].Value = new int[]{};
				}
			}			
		}

		#endregion

		/// <summary>
		/// Decides by extension first, ignoring case: ".dgnv95" is never V8 and ".dgnv8" always is.
		/// Any other name must exist on disk and be reported as V8 by the native check returning 1.
		/// </summary>
		internal static bool DesignFileIsV8(string sFileName) 
		{
			if (Path.GetExtension(sFileName).ToLower() == ".dgnv95")			
				return false;
			else if (Path.GetExtension(sFileName).ToLower() == ".dgnv8")			
				return true;
			return (File.Exists(sFileName) && DGNV8DesignFileIsV8(sFileName) == 1);
		}

		/// <summary>
		/// Clears the current-element pointer so the next SetCurrentFpos loads it again.
		/// </summary>
		private void FreeCurrentElement() 
		{
			if (this.m_pHdrElement != IntPtr.Zero) 
			{
				this.m_pHdrElement = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Builds the native attribute struct from a property list, using a default for every
		/// property that is missing. The id comes from fpos, the feature from oElement.idFeature,
		/// the level defaults to 1, justification to 7, height to 10.0 and the scales to 1.0. The
		/// angles cover a full turn unless the arc path replaces them.
		/// </summary>
		private _tElementAttribs GetElementAttribs(cElement oElement,cProperty[] oUseProperties) 
		{
			int iProp;
			_tElementAttribs pAttribs = new _tElementAttribs();
			if (oUseProperties == null)
				oUseProperties = oElement.pProperties;
			iProp = cProperty.IndexOfProperty("fpos",oUseProperties);
			pAttribs.id = (iProp != -1?Convert.ToInt64(oUseProperties[iProp].Value):0);
			iProp = cProperty.IndexOfProperty("feature",oUseProperties);
			pAttribs.feature = (iProp != -1?Convert.ToInt32(oUseProperties[iProp].Value):oElement.idFeature);
			iProp = cProperty.IndexOfProperty("mslink",oUseProperties);
			pAttribs.mslink = (iProp != -1?Convert.ToInt32(oUseProperties[iProp].Value):-9999);
			iProp = cProperty.IndexOfProperty("mstable",oUseProperties);
			pAttribs.mstable= (iProp != -1?Convert.ToInt32(oUseProperties[iProp].Value):999);
			iProp = cProperty.IndexOfProperty("level",oUseProperties);
			pAttribs.level = (iProp != -1?Convert.ToInt32(oUseProperties[iProp].Value):1);
			iProp = cProperty.IndexOfProperty("color",oUseProperties);
			pAttribs.color = (iProp != -1?Convert.ToInt32(oUseProperties[iProp].Value):0);
			iProp = cProperty.IndexOfProperty("style",oUseProperties);
			pAttribs.style = (iProp != -1?Convert.ToInt32(oUseProperties[iProp].Value):0);
			iProp = cProperty.IndexOfProperty("weight",oUseProperties);
			pAttribs.weight = (iProp != -1?Convert.ToInt32(oUseProperties[iProp].Value):0);			
			iProp = cProperty.IndexOfProperty("text",oUseProperties);
			pAttribs.text = (iProp != -1 && oUseProperties[iProp].Value != null?(oUseProperties[iProp].Value).ToString().Trim():string.Empty);	
			iProp = cProperty.IndexOfProperty("height",oUseProperties);
			pAttribs.height = (iProp != -1?Convert.ToDouble(oUseProperties[iProp].Value):10.0);			
			iProp = cProperty.IndexOfProperty("font",oUseProperties);
			pAttribs.font = (iProp != -1 && oUseProperties[iProp].Value != null?(oUseProperties[iProp].Value).ToString():"Arial");					
			iProp = cProperty.IndexOfProperty("rotation",oUseProperties);
			// Properties hold rotation in degrees and the native struct wants radians; 90 becomes
			// about 1.5708.
			pAttribs.rotation = (iProp != -1?System.Math.PI * Convert.ToDouble(oUseProperties[iProp].Value)/180.0:0);			
			iProp = cProperty.IndexOfProperty("justification",oUseProperties);
			pAttribs.justification = (iProp != -1?Convert.ToInt32(oUseProperties[iProp].Value):7);			
			iProp = cProperty.IndexOfProperty("rgbcolor",oUseProperties);
			pAttribs.rgbcolor = (iProp != -1?Convert.ToInt32(oUseProperties[iProp].Value):0);			
			iProp = cProperty.IndexOfProperty("symbol",oUseProperties);
			pAttribs.symbol = (iProp != -1 && oUseProperties[iProp].Value != null? (oUseProperties[iProp].Value).ToString():string.Empty);			
			iProp = cProperty.IndexOfProperty("xscale",oUseProperties);
			pAttribs.xscale = (iProp != -1?Convert.ToDouble(oUseProperties[iProp].Value):1.0);			
			iProp = cProperty.IndexOfProperty("yscale",oUseProperties);
			pAttribs.yscale = (iProp != -1?Convert.ToDouble(oUseProperties[iProp].Value):1.0);			
			iProp = cProperty.IndexOfProperty("idfont",oUseProperties);
			pAttribs.idfont = (iProp != -1?Convert.ToInt32(oUseProperties[iProp].Value):0);			
			pAttribs.startAngle = 0.0;
			pAttribs.endAngle = 2.0 * System.Math.PI;
			pAttribs.attributesSize = 0;
			iProp = cProperty.IndexOfProperty("attributes",oUseProperties);
			// The value must be an int[]; each entry must fit in 0 to 65535 or Convert.ToUInt16
			// throws OverflowException, and at most 256 entries fit in the inline array.
			if (iProp != -1 && oUseProperties[iProp].Value != null) 
			{
				int[] pAttributesArray = (int[]) oUseProperties[iProp].Value;					
				if (pAttribs.attributes == null)
					pAttribs.attributes = new ushort[256];
				pAttribs.attributesSize = pAttributesArray.GetLength(0);					
				for (iProp = 0; iProp < pAttribs.attributesSize; iProp++) 
				{
					pAttribs.attributes[iProp] = Convert.ToUInt16(pAttributesArray[iProp]);
				}
			}
			return pAttribs;
		}

		/// <summary>
		/// Copies the element's attributes into its properties, creating the property list from the
		/// field definitions when the element has none. Returns false if the native attribute read
		/// fails, leaving the properties as they were.
		/// </summary>
		private bool AssignElementProps(IntPtr piElement,cElement oElement) 
		{
			bool bResult = false;
			_tElementAttribs pAttribs = this.ReadElementProps(piElement,out bResult);
			if (!bResult)
				return false;			
			if (oElement.pProperties == null)
				oElement.pProperties = this.m_oFields.ToProperties();			
			oElement.GetProperty("shape").Value = oElement.Type;
			oElement.GetProperty("fpos").Value = Convert.ToInt32(pAttribs.id);
			oElement.GetProperty("feature").Value = pAttribs.feature;
			oElement.GetProperty("mslink").Value = pAttribs.mslink;
			oElement.GetProperty("mstable").Value = pAttribs.mstable;
			if (pAttribs.attributesSize> 0) 
			{
				int[] pAttributes = new int[pAttribs.attributesSize];
				for (int i=0,j=pAttributes.GetLength(0);i<j;i++)
					pAttributes[i] = pAttribs.attributes[i];
				oElement.GetProperty("attributes").Value = pAttributes;
			}
			else 
			{
				oElement.GetProperty("attributes").Value = new int[] {1,9999};
			}
			oElement.GetProperty("level").Value = pAttribs.level;
			oElement.GetProperty("color").Value = pAttribs.color;
			oElement.GetProperty("style").Value = pAttribs.style;
			oElement.GetProperty("weight").Value = pAttribs.weight;
			oElement.GetProperty("text").Value = pAttribs.text;
			oElement.GetProperty("height").Value = pAttribs.height;
			oElement.GetProperty("font").Value = pAttribs.font;
			oElement.GetProperty("rotation").Value = pAttribs.rotation;
			oElement.GetProperty("justification").Value = pAttribs.justification;
			oElement.GetProperty("rgbcolor").Value = pAttribs.rgbcolor;
			oElement.GetProperty("symbol").Value = pAttribs.symbol;
			oElement.GetProperty("xscale").Value = pAttribs.xscale;
			oElement.GetProperty("yscale").Value = pAttribs.yscale;
			oElement.GetProperty("idfont").Value = pAttribs.idfont;
			return true;
		}

		/// <summary>
		/// Goes through the converting instance overload, so rotation arrives in degrees and text
		/// is trimmed.
		/// </summary>
		private _tElementAttribs ReadElementProps(IntPtr piElement,out bool bResult) 
		{
			_tElementAttribs pAttribs = new _tElementAttribs();
			bResult = this.DGNV8GetElementAttribs(piElement,ref pAttribs) != 0;
			return pAttribs;
		}

		/// <summary>
		/// Makes the given index the current record and loads its attributes into m_oAttElement. A
		/// repeated call for the same, already loaded index returns at once. An index out of range,
		/// a deleted record or a native failure returns false.
		/// </summary>
		private bool SetCurrentFpos(int index) 
		{
			if (this.m_iRecordIndex == index && this.m_pHdrElement != IntPtr.Zero) 
				return true;
			FreeCurrentElement();
			// Deleted records carry an id of -1 and take the same path as an out-of-range index.
			long iOffsetFpos = (index >= 0 && index < this.m_iRecordCount?(long) this.m_mElmsFpos[index]:-1L);	
			if (iOffsetFpos != -1 && this.m_oFstream != IntPtr.Zero) 
			{
				this.m_pHdrElement	= DGNV8GetElement(this.m_oFstream,iOffsetFpos);
				if (this.m_pHdrElement != IntPtr.Zero && this.DGNV8GetElementAttribs(this.m_pHdrElement,ref this.m_oAttElement)!= 0) 
				{
					this.m_iRecordIndex = index;
					return true;
				}
				else 
				{
					return false;
				}
			}
			else 
			{
				return false;
			}
		}
		
		/// <summary>
		/// Wraps the native read with conversions the rest of the class relies on: rotation from
		/// radians to degrees (π/2 becomes 90), trimmed text, and a white RGB value reported as 0.
		/// </summary>
		private int DGNV8GetElementAttribs(IntPtr piElement,ref _tElementAttribs pAttribs) 
		{
			int iReturnValue = DGNV8GetElementAttribs(piElement,this.m_oColorTable,ref pAttribs);
			pAttribs.rotation *= (180.0/System.Math.PI);
			pAttribs.text = pAttribs.text.Trim();
			if (pAttribs.rgbcolor == System.ClassHelper.ToRGB(255,255,255)) 
			{
				pAttribs.rgbcolor = 0;
			}
			return iReturnValue;
		}

		public override bool HasColorPalette()
		{
			return (this.m_oColorTable != IntPtr.Zero);
		}
		/// <summary>
		/// Returns the 256 RGB entries of the file's colour table, or null when there is no table
		/// or the native read returns 0 or less.
		/// </summary>
		public override int[] GetColorPalette() 
		{
			int[] pPalette = new int[256];
			if (!HasColorPalette() || DGNV8GetColorPaletteRGB(this.m_oColorTable,pPalette) <= 0)
				return null;
			return pPalette;
		}

	}
}
