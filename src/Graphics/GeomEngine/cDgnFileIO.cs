using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using LORVETEC.Data;
using LORVETEC.Graphics.Win32;
using Microsoft.Win32;
using LORVETEC.Utils;


namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// USTATION FILES MANAGEMENT CLASS.
	/// </summary>
	internal class cDgnFileIO : IGisRecordset, IDisposable
	{
		private const int DGNT_CELL_HEADER			= 2;
		private const int DGNT_LINE					= 3;
		private const int DGNT_LINE_STRING			= 4;
		private const int DGNT_CURVE				= 11;
		private const int DGNT_COMPLEX_CHAIN_HEADER	= 12;
		private const int DGNT_COMPLEX_SHAPE_HEADER	= 14;
		private const int DGNT_ELLIPSE				= 15;
		private const int DGNT_ARC					= 16;
		private const int DGNT_TEXT					= 17;
		private const int DGNT_SHARED_CELL_ELEM		= 35;
		private const int DGNT_GROUP_HOLE			= 99;

		private const int DGNSUT_SOLID			= 0;

		

		private const int DGNPF_HOLE			= 0x8000;
		private const int DGNCF_USE_SEED_UNITS				= 0x0001;
		private const int DGNCF_USE_SEED_ORIGIN				= 0x0002;
		private const int DGNCF_COPY_SEED_FILE_COLOR_TABLE	= 0x0004;
		private const int DGNCF_COPY_WHOLE_SEED_FILE		= 0x0008;

		private string		m_sFileName			= string.Empty;
		private IntPtr		m_oFstream			= IntPtr.Zero;
		private tPoint3D	m_oOrgToUOR			= tPoint3D.Empty;
		private double		m_dDivToUOR			= 1000;

		private IntPtr			m_pHdrElement		= IntPtr.Zero;
		private bool			m_bHdrElementComplete	= false;

		private ArrayList		m_mElmsIpos			= null;
		private cExtent			m_oExtent			= null;

		private	string	m_sUstationFile		= string.Empty;
		private	string	m_sCellFile			= string.Empty;
		private	bool	m_bRedefineCELLs	= false;
		private	bool	m_bRedefineJTXTs	= false;

		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr DGNOpen(string sFileName, int iUpdate);
		
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr DGNCreate(string sFileName, string sSeedFile, int iCreationFlags,
												double dOriginX, double dOriginY, double dOriginZ,
												int iMasterUnitPerSubUnit, int iUORPerSubUnit, string sMasterUnits, string sSubUnits);
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern void DGNClose(IntPtr hDGN);
		

		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern void DGNGetExtents(IntPtr hDGN, double[] pExtent);
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern int DGNGetDimension(IntPtr hDGN);
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern int DGNGetOrigin(IntPtr hDGN, double[] pOrigin);
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern double DGNGetPrecision(IntPtr hDGN);
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern int DGNGetColorRGB(IntPtr hDGN, int index_color);
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern int DGNGetElementCount(IntPtr hDGN);
		
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern int DGNGetIposArray(IntPtr hDGN, int[] pIposArray);

		

		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr DGNReadElementHeader(IntPtr hDGN);
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern IntPtr DGNReadElement2(IntPtr hDGN);
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern int DGNReadElementExtents(IntPtr hDGN, IntPtr psElement, double[] pExtents);
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern int DGNReadElementFeature(IntPtr hDGN, IntPtr psElement);
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern int DGNReadElementMslink(IntPtr hDGN, IntPtr psElement);
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern int DGNReadElementMstable(IntPtr hDGN, IntPtr psElement);
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern int DGNReadElementAttrCount(IntPtr hDGN, IntPtr psElement);
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern int DGNReadElementAttributes2(IntPtr hDGN, IntPtr psElement, int[] pAttributes);
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern int DGNFreeElement(IntPtr hDGN, IntPtr psElement);
		
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern int DGNGotoElement(IntPtr hDGN, int element_id);


		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern int DGNGetElementDef(IntPtr hDGN, IntPtr psElement,
												   ref int pElemType, ref int pNumPoints, ref int pNumParts);
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern int DGNGetElementGeometry(IntPtr hDGN, IntPtr psElement, double[] pPoints, int[] pIxParts);

		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern int DGNGetElementFpos(IntPtr psElement);
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern int DGNGetElementLevel(IntPtr hDGN, IntPtr psElement);
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern int DGNGetElementColor(IntPtr hDGN, IntPtr psElement);
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern int DGNGetElementStyle(IntPtr hDGN, IntPtr psElement);
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern int DGNGetElementWeight(IntPtr hDGN, IntPtr psElement);
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern int DGNGetElementFontID(IntPtr psElement);
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern int DGNGetElementJustification(IntPtr psElement);
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern double DGNGetElementRotation(IntPtr psElement);
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern double DGNGetElementHeight(IntPtr psElement);
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
		private static extern int DGNGetElementCellScale(IntPtr psElement, ref double pXscale, ref double pYscale);
		
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, SetLastError=true, CallingConvention = CallingConvention.StdCall)]
		[System.Security.SuppressUnmanagedCodeSecurity]
		private static extern IntPtr DGNGetElementCellName(IntPtr psElement);
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, SetLastError=true, CallingConvention = CallingConvention.StdCall)]
		[System.Security.SuppressUnmanagedCodeSecurity]
		private static extern IntPtr DGNGetElementText(IntPtr psElement);
		

		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, SetLastError=true, CallingConvention = CallingConvention.StdCall)]
		private static extern int DGNUpdateElemCore(IntPtr hDGN, IntPtr psElement, int iLevel, int iGraphicGroup, int iColor, int iWeight, int iStyle);
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, SetLastError=true, CallingConvention = CallingConvention.StdCall)]
		[System.Security.SuppressUnmanagedCodeSecurity]
		private static extern unsafe IntPtr DGNCreateMultiPointElem(IntPtr hDGN, int eGeometryType, int iPointCount, void* pPoints );
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, SetLastError=true, CallingConvention = CallingConvention.StdCall)]
		[System.Security.SuppressUnmanagedCodeSecurity]

		private static extern unsafe IntPtr DGNAddRawAttrLink(IntPtr hDGN, IntPtr psElement, int iLinkCount, byte* pLinkData );
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, SetLastError=true, CallingConvention = CallingConvention.StdCall)]
		[System.Security.SuppressUnmanagedCodeSecurity]
		private static extern unsafe IntPtr DGNCreateComplexHeaderFromGroup(IntPtr hDGN, int eGeometryType, int nSurfType, int iNumElements, void* psElements );
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, SetLastError=true, CallingConvention = CallingConvention.StdCall)]
		[System.Security.SuppressUnmanagedCodeSecurity]
		private static extern unsafe IntPtr DGNCreateComplexCellFromGroup(IntPtr hDGN, string sHeaderName, int iNumElements, void* psElements );

		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, SetLastError=true, CallingConvention = CallingConvention.StdCall)]
		[System.Security.SuppressUnmanagedCodeSecurity]
		private static extern IntPtr DGNCreateTextElem2(IntPtr hDGN, string sText, int iFontID, int eJustification, double dHeight, double dRotation,
														double dOriginX, double dOriginY, double dOriginZ);
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, SetLastError=true, CallingConvention = CallingConvention.StdCall)]
		[System.Security.SuppressUnmanagedCodeSecurity]
		private static extern IntPtr DGNCreateArcElem2(IntPtr hDGN, int nType, double dOriginX, double dOriginY, double dOriginZ,
													   double dPrimaryAxis, double dSecondaryAxis, double dStartAngle, double dSweepAngle, double dRotation);

		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, SetLastError=true, CallingConvention = CallingConvention.StdCall)]
		[System.Security.SuppressUnmanagedCodeSecurity]
		private static extern int DGNWriteElement2(IntPtr hDGN, IntPtr psElement);
		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, SetLastError=true, CallingConvention = CallingConvention.StdCall)]
		[System.Security.SuppressUnmanagedCodeSecurity]
		private static extern int DGNDeleteElement2(IntPtr hDGN, int element_id);

		[DllImport("EvneZo.dll", ExactSpelling=true, CharSet =CharSet.Ansi, SetLastError=true, CallingConvention = CallingConvention.StdCall)]
		[System.Security.SuppressUnmanagedCodeSecurity]
		private static extern int DGNGetColorPaletteRGB(IntPtr hDGN, int[] colors);
		

		/// <summary>
		/// CONSTRUCTOR 
		/// </summary>

		public cDgnFileIO()
		{
			m_oExtent			= new cExtent(true);
		}
		/// <summary>
		/// DESTRUCTOR
		/// </summary>
		~cDgnFileIO()
		{
			Dispose();
		}
		public void Dispose()
		{
			if (IsOpen())
				Close();
		}

		/// <summary>
		/// OPEN AN EXISTING DGN FILE.
		/// Fail if target file doesn't exist.
		/// </summary>
		/// <param name="sSourceName">May provide a unqualified file name or a absolute path name.</param>
		/// <returns>Returns true if the file is succesfully opened otherwhise returns false.</returns>
		public override bool Open(string sSourceName, bool bReadOnly)
		{
			if (m_oFstream != IntPtr.Zero)
				throw new Exception("Ya existe un fichero DGN abierto. Ciérrelo antes de abrir otro.");

			if (Path.GetExtension(sSourceName).ToLower().IndexOf(".dgn")!=-1)
				sSourceName = Path.ChangeExtension(sSourceName, ".dgn");

			try
			{	
				m_oFstream = DGNOpen(sSourceName, bReadOnly ? 0 : 1 );
				
				m_pHdrElement = IntPtr.Zero;
				m_sFileName = sSourceName;

				int iRecordCount = GetRecordCount();
				if (iRecordCount>0)
					SetCurrentFpos(0, true);
			}
			catch(Exception e)
			{
				if (m_oFstream != IntPtr.Zero) Close();
				throw new Exception(String.Format("No ha sido posible abrir el fichero DGN ({0})\nError={1}",
					                               sSourceName, e.Message) );
			}

			if (m_oFstream != IntPtr.Zero)
			{
				GetTableDef();
				return true;
			}
			return false;
		}
		/// <summary>
		/// CREATES A NEW DGN FILE.
		/// </summary>
		/// <param name="sSourceName">Must provide a absolute path name.</param>
		/// <param name="oSeedRecordset">Must provide a opened recordset for seed file. If it is not a DGN file, the 2D or 3D template file is used.</param>
		/// <returns></returns>
		public override bool Create(string sSourceName, IGisRecordset oSeedRecordset,
									Hashtable oUserParameters)
		{
			if (m_oFstream != IntPtr.Zero)
				throw new Exception("Ya existe un fichero DGN abierto. Ciérrelo antes de crear otro.");

			if (Path.GetExtension(sSourceName).ToLower().IndexOf(".dgn")!=-1)
				sSourceName = Path.ChangeExtension(sSourceName, ".dgn");

			// IF EXISTS ... COMPLETELY REMOVE (BECAUSE STILL THE NEW CAN BE NON-COMPATIBLE):

			if (File.Exists(sSourceName))
				File.Delete(sSourceName);

			m_bRedefineCELLs = false;

			if (oUserParameters!=null && oUserParameters.ContainsKey("UstationFile"))
				m_sUstationFile = (string)oUserParameters["UstationFile"];

			if (oUserParameters!=null && oUserParameters.ContainsKey("CellFile"))
			{
				m_sCellFile = (string)oUserParameters["CellFile"];
				
				string[] asCellFile = m_sCellFile.Split((char)59);
				if (asCellFile!=null && asCellFile.GetLength(0)>1)
				{
					m_sCellFile = string.Empty;
					for(int i=0, n=asCellFile.GetLength(0); i<n; i++)
						if (asCellFile[i].Length>0)
							if (m_sCellFile.Length<=0) m_sCellFile	= asCellFile[i];
							else					   m_sUstationFile	= asCellFile[i];
				}

				if (!File.Exists(m_sCellFile))
					m_sCellFile = string.Empty;
			}

			m_sUstationFile = LocateUstationFile(m_sUstationFile);
			
			m_bRedefineJTXTs = false;
			if (oUserParameters!=null && oUserParameters.ContainsKey("TextsForUsview"))
			{
				string j = oUserParameters["TextsForUsview"].ToString();
				m_bRedefineJTXTs = File.Exists(m_sUstationFile) && (j=="true"||j=="1");
			}

			// BUILD A TEMPORARY FILE:

			string	sSeedFile	= FileHelper.GetTempFileName("dgn");

			if (oUserParameters!=null && oUserParameters.ContainsKey("SeedFile"))
				File.Copy((string)oUserParameters["SeedFile"], sSeedFile);
			else if (oSeedRecordset is cDgnFileIO)
				sSeedFile = oSeedRecordset.GetSourceName();
			else
			{
				ResourceHelper.InitResourceHelper("LORVETEC.Graphics.GeomEngine");
			
				if (!ResourceHelper.SaveFile(oSeedRecordset.Is3D() ? "DgnTemplate3D.dgn" : "DgnTemplate2D.dgn", sSeedFile))
					return false;
			}

			// FINALLY CREATES THE DGN FILE:

			try
			{
				if (oUserParameters!=null && oUserParameters.ContainsKey("Origin") && oUserParameters.ContainsKey("Precision"))
				{
					m_oOrgToUOR	= new tPoint3D(oUserParameters["Origin"]);
					m_dDivToUOR	= ClassHelper.ToDouble( oUserParameters["Precision"] );

					m_oFstream	= DGNCreate(sSourceName, sSeedFile, DGNCF_COPY_WHOLE_SEED_FILE,
											m_oOrgToUOR.x, m_oOrgToUOR.y, m_oOrgToUOR.z,
											(int)m_dDivToUOR, 1, "MU", "SU");
				}
				else
				{
					if (oSeedRecordset is cDgnFileIO)
					{
						m_oFstream	= DGNCreate(sSourceName, sSeedFile, DGNCF_USE_SEED_UNITS | DGNCF_USE_SEED_ORIGIN | DGNCF_COPY_SEED_FILE_COLOR_TABLE,
												m_oOrgToUOR.x, m_oOrgToUOR.y, m_oOrgToUOR.z,
												(int)m_dDivToUOR, 1, "MU", "SU");
						sSeedFile = string.Empty;
					}
					else
					{
						File.Move(sSeedFile, sSourceName);
						sSeedFile = string.Empty;
					}
				}
			}
			finally
			{
				if (m_oFstream!=IntPtr.Zero)
				{
					DGNClose(m_oFstream);
					m_oFstream = IntPtr.Zero;
				}
				// ONLY THE TEMPORARY COPY IS REMOVED, NEVER THE SEED RECORDSET'S OWN FILE:
				if (sSeedFile.Length>0 && File.Exists(sSeedFile) &&
					!(oSeedRecordset is cDgnFileIO && sSeedFile == oSeedRecordset.GetSourceName()))
					File.Delete(sSeedFile);
			}

			return Open(sSourceName, false);
		}

		/// <summary>
		/// RELEASES ALL MEMORY ASIGNADED TO DGN FILE AND CLOSES THE INPUT FILE.
		/// </summary>
		public override void Close()
		{
			if (m_oFields!=null)
			{
				m_oFields.Clear();
				m_oFields = null;
			}

			if (m_pHdrElement!=IntPtr.Zero)
			{
				DGNFreeElement(m_oFstream, m_pHdrElement);
				m_pHdrElement = IntPtr.Zero;
			}

			if (m_oFstream!=IntPtr.Zero)
			{
				DGNClose(m_oFstream);
				m_oFstream = IntPtr.Zero;
			}

			if (m_bRedefineCELLs)
			{
				if (File.Exists(m_sCellFile))
				{
					string sDgnFileName = m_sFileName;
					string sUstationFile = m_sUstationFile;
					string sMdlProgName = "procele.ma";
					string[] ppMdlParms = new string[2];
					ppMdlParms[0] = "te:2";
					ppMdlParms[1] = "/updcell:" + Win32.Win32.GetShortPathName2(m_sCellFile); 
					ExecuteUstationProgram(sDgnFileName, sUstationFile, sMdlProgName, ppMdlParms);
					
					FileUtils.DeleteFiles ( Path.GetDirectoryName(m_sFileName) + @"\*.lis" );
				}
				m_sCellFile = string.Empty;
				m_bRedefineCELLs = false;
			}
			if (m_bRedefineJTXTs)
			{
				ExecuteUstationProgram(m_sFileName, m_sUstationFile, "MeldaNia.ma");
				m_bRedefineJTXTs = false;
			}
			
			m_sFileName = string.Empty;
			m_iRecordCount = m_iRecordIndex = 0;
			// The record positions go with the file; the next one read makes its own.
			m_mElmsIpos = null;
			m_oExtent.Dummy();
		}

		/// <summary>
		/// CHECK WHETHER THE FILE IS OPEN OR NOT.
		/// </summary>
		/// <returns>Returns true if the file is open.</returns>
		public override bool IsOpen()
		{
			return (m_oFstream!=IntPtr.Zero);
		}

		/// <summary>
		/// RETURNS THE FILE NAME OF DGN FILE OPENED.
		/// </summary>
		/// <returns>Returns the FULL NAME (PATH+FILE+EXTENSION) of DGN FILE OPENED.</returns>
		public override string GetSourceName()
		{
			return m_sFileName;
		}

		/// <summary>
		/// RETURNS THE TABLE (FILE) NAME OF DGN FILE OPENED.
		/// </summary>
		/// <returns>Returns the FILE NAME, without extension, of DGN FILE OPENED.</returns>
		public override string GetTableName()
		{
			return Path.GetFileNameWithoutExtension(m_sFileName);
		}

		
		/// <summary>
		/// RETURNS THE DEFINITION OF FIELDS OF DGN ELEMENTS.
		/// </summary>
		/// <returns>Returns a cFieldsDef object.</returns>
		public override cFieldsDef GetTableDef()
		{
			if (m_oFields==null &&
				m_oFstream!=IntPtr.Zero)
			{
				m_oFields = new cFieldsDef();

				const int iDefTextLong = 255;

				m_oFields.Add ( new cFieldDef ( "shape",		ePropertyTypes.ShapeIndex,		-1,				0	));
				m_oFields.Add ( new cFieldDef ( "fpos",			ePropertyTypes.Integer,			-1,				0	));
				m_oFields.Add ( new cFieldDef ( "feature",		ePropertyTypes.Integer,			-1,				0	));
				m_oFields.Add ( new cFieldDef ( "mslink",		ePropertyTypes.Integer,			-1,				0	));
				m_oFields.Add ( new cFieldDef ( "attributes",	ePropertyTypes.IArray,			-1,				0	));
				m_oFields.Add ( new cFieldDef ( "level",		ePropertyTypes.Integer,			-1,				0	));
				m_oFields.Add ( new cFieldDef ( "color",		ePropertyTypes.Integer,			-1,				0	));
				m_oFields.Add ( new cFieldDef ( "style",		ePropertyTypes.Integer,			-1,				0	));
				m_oFields.Add ( new cFieldDef ( "weight",		ePropertyTypes.Integer,			-1,				0	));
				m_oFields.Add ( new cFieldDef ( "text",			ePropertyTypes.String,		iDefTextLong,		0	));
				m_oFields.Add ( new cFieldDef ( "height",		ePropertyTypes.Real,			-1,				0	));
				m_oFields.Add ( new cFieldDef ( "font",			ePropertyTypes.String,		iDefTextLong,		0	));
				m_oFields.Add ( new cFieldDef ( "rotation",		ePropertyTypes.Real,			-1,				0	));
				m_oFields.Add ( new cFieldDef ( "justification",ePropertyTypes.Integer,			-1,				0	));
				m_oFields.Add ( new cFieldDef ( "rgbcolor",        ePropertyTypes.Integer,			-1,				0	));
				
				m_oFields.Add ( new cFieldDef ( "symbol",		ePropertyTypes.String,		iDefTextLong,		0	));
				m_oFields.Add ( new cFieldDef ( "xscale",		ePropertyTypes.Real,			-1,				0	));
				m_oFields.Add ( new cFieldDef ( "yscale",		ePropertyTypes.Real,			-1,				0	));
				m_oFields.Add ( new cFieldDef ( "idfont",		ePropertyTypes.Integer,			-1,				0	));
				m_oFields.Add ( new cFieldDef ( "mstable",		ePropertyTypes.Integer,			-1,				0	));
			}
			return m_oFields;
		}

		/// <summary>
		/// READS THE RECORD COUNT OF DGN FILE OPENED.
		/// </summary>
		/// <returns>The number of records of DGN file.</returns>
		public override int GetRecordCount()
		{
			if ( m_oFstream!=IntPtr.Zero && m_iRecordCount<=0 )
			{
				int[] m_Feat = null;
				if (IGisRecordset.ReadQuadTreeHeader(m_sFileName, ref m_oExtent, ref m_iRecordCount, ref m_Feat))
				{
					if (m_Feat!=null && m_iRecordCount>0)
					{
						m_mElmsIpos	= new ArrayList(m_iRecordCount);
						m_mElmsIpos.AddRange(m_Feat);
						m_Feat		= null;

						return m_iRecordCount;
					}
					m_iRecordCount = 0;
					m_oExtent.Dummy();
				}

				if (m_mElmsIpos==null)
					m_mElmsIpos	= new ArrayList();

				int		iDimension = DGNGetDimension ( m_oFstream ) ;

				double[] pExtent = new double[6];
				DGNGetExtents(m_oFstream, pExtent);
				m_oExtent.xLow		= pExtent[0];
				m_oExtent.yLow		= pExtent[1];
				m_oExtent.zLow		= iDimension == 3 ? pExtent[2] : 0;
				m_oExtent.xHigh		= pExtent[3];
				m_oExtent.yHigh		= pExtent[4];
				m_oExtent.zHigh		= iDimension == 3 ? pExtent[5] : 0 ;

				double[] pOrigin	= new double[3];
				
				DGNGetOrigin(m_oFstream, pOrigin);
				m_oOrgToUOR.x		= pOrigin[0];
				m_oOrgToUOR.y		= pOrigin[1];
				m_oOrgToUOR.z		= pOrigin[2];

				m_dDivToUOR			= DGNGetPrecision(m_oFstream);

				m_iRecordCount		= DGNGetElementCount (m_oFstream);

				if (m_iRecordCount>0)
				{
					int[] mFposArray	= new int[m_iRecordCount];
					
					DGNGetIposArray(m_oFstream, mFposArray);

					m_mElmsIpos.AddRange(mFposArray);
				}	
			}
			return m_iRecordCount;
		}
		
		/// <summary>
		/// GET AN SPECIFIED FIELD FROM CURRENT RECORD.
		/// </summary>
		/// <param name="index">Request's field position.</param>
		/// <returns></returns>
		public override object GetFieldValue(int index)
		{
			switch(index)
			{
				case 0:		return -1;
				case 1:		return DGNGetElementFpos (m_pHdrElement);
				case 2:		return DGNReadElementFeature (m_oFstream, m_pHdrElement);
				case 3:		return DGNReadElementMslink (m_oFstream, m_pHdrElement);
				case 19:	return DGNReadElementMstable (m_oFstream, m_pHdrElement);
				case 5:		return DGNGetElementLevel(m_oFstream, m_pHdrElement);
				case 6:		return DGNGetElementColor(m_oFstream, m_pHdrElement);
				case 14:	return DGNGetColorRGB(m_oFstream, DGNGetElementColor(m_oFstream, m_pHdrElement) );
				case 7:		return DGNGetElementStyle(m_oFstream, m_pHdrElement);
				case 8:		return DGNGetElementWeight(m_oFstream, m_pHdrElement);
				case 15:	return Marshal.PtrToStringAnsi( DGNGetElementCellName(m_pHdrElement) ).Trim();
				case 11:	return "Arial";
				case 18:	return DGNGetElementFontID(m_pHdrElement);
				case 9:		return Marshal.PtrToStringAnsi( DGNGetElementText(m_pHdrElement) );
				case 10:	return DGNGetElementHeight(m_pHdrElement);
				case 13:	return DGNGetElementJustification(m_pHdrElement);
				case 12:	return DGNGetElementRotation(m_pHdrElement);
				case 16:
				case 17:	double dxScale=1, dyScale=1;
							DGNGetElementCellScale(m_pHdrElement, ref dxScale, ref dyScale);
							return (index == DGNT_ARC) ? dxScale : dyScale;
				case 4:
					{
						int nAttrCount = DGNReadElementAttrCount(m_oFstream, m_pHdrElement);
						int[] mAttributes = null;
						if (nAttrCount > 0)
						{
							mAttributes = new int[nAttrCount];
							DGNReadElementAttributes2(m_oFstream, m_pHdrElement, mAttributes);
						}
						else
						{
							mAttributes = new int[]{1,9999};
						}
						return mAttributes;
					}
				default:	return 0;
			}
		}
		

		public override void MoveTo (int index)
		{
			SetCurrentFpos (index, true );
		}

		/// <summary>
		/// Returns physical, data base, precision.
		/// </summary>
		/// <returns></returns>
		public override double GetCoordinatesPrecision()
		{
			return m_dDivToUOR;
		}

		/// <summary>
		/// Gets the feature type.
		/// </summary>
		/// <returns></returns>
		public override eShapeFileType GetShapeType()
		{
			return eShapeFileType.MultiPatch;
		}

		/// <summary>
		/// RESTORES THE INDEX OF FPOS ARRAY FROM INDEX CONTAINED IN THE FILE.
		/// </summary>
		public override bool LoadFposArray(ref int[] ppFposArray, bool bAssignMemory)
		{
			int		nRecCount = GetRecordCount();
			if (m_oFstream==IntPtr.Zero || nRecCount<=0) return false;

			try
			{
				if (bAssignMemory) ppFposArray = new int[m_iRecordCount];
				m_mElmsIpos.CopyTo(0, ppFposArray, 0, m_iRecordCount);
				return true;
			}
			catch(Exception)
			{
				// Falla la reserva de memoria para el índice del fichero:
				return false;
			}
		}
		
		/// <summary>
		/// READ CURRENT EXTENT.
		/// </summary>
		public override cExtent GetExtent()
		{
			GetRecordCount();
			return m_oExtent;
		}

		public override bool GetElementDef(int index, cElement oElement)
		{
			if (m_oFstream==System.IntPtr.Zero) 
				return false;

			if (!SetCurrentFpos(index, false))
				return false;

			int		iDimension = DGNGetDimension ( m_oFstream ) ;

			double[] pExtent = new double[6];

			if (DGNReadElementExtents ( m_oFstream, m_pHdrElement, pExtent ) == 0)
				return false;

			oElement.pExtent.xLow	= pExtent[0];
			oElement.pExtent.yLow	= pExtent[1];
			oElement.pExtent.zLow	= iDimension == 3 ? pExtent[2] : 0;
			oElement.pExtent.xHigh	= pExtent[3];
			oElement.pExtent.yHigh	= pExtent[4];
			oElement.pExtent.zHigh	= iDimension == 3 ? pExtent[5] : 0 ;

			int		iElemType=0;

			if (DGNGetElementDef ( m_oFstream, m_pHdrElement, 
										ref iElemType,
										ref oElement.Geometry.NumPoints,
										ref oElement.Geometry.NumParts) == 0)
				return false;

			switch(iElemType)
			{
				case DGNT_TEXT:			oElement.Type = eGeometryTypes.Point; oElement.State |= eGeometryStates.Text;   break;
				case DGNT_LINE:			oElement.Type =	oElement.Geometry.NumPoints == 1 ? eGeometryTypes.Point :
																					eGeometryTypes.Polyline; break;
				case DGNT_CURVE:
										oElement.Type = eGeometryTypes.Polyline; oElement.State |= eGeometryStates.Spline; break;
				case DGNT_COMPLEX_CHAIN_HEADER:
										oElement.Type = eGeometryTypes.Polyline; break;
				case DGNT_GROUP_HOLE:
				case DGNT_COMPLEX_SHAPE_HEADER:
										oElement.Type = eGeometryTypes.Polygon; break;
				case DGNT_ELLIPSE:
										oElement.Type = eGeometryTypes.Polygon; oElement.State |= eGeometryStates.Ellipse; break;
				case DGNT_ARC:
										oElement.Type = eGeometryTypes.Polyline; oElement.State |= eGeometryStates.Curve; break;
				case DGNT_SHARED_CELL_ELEM:
				case DGNT_CELL_HEADER:
										oElement.Type = eGeometryTypes.Point; oElement.State |= eGeometryStates.Symbol;	 break;
				default:				oElement.Type =	eGeometryTypes.Unknown;	 break;
			}

			return oElement.Type != eGeometryTypes.Unknown;
		}

		/// <summary>
		/// READ, FROM CURRENT POSITION, A FEATURE IN THE FILE.
		/// </summary>
		/// <param name="bReadingProperties">Specify wether read properties before geometry, or not.</param>
		/// <returns>Return a cFeature structure.</returns>
		public override bool GetElement(int index, cElement oElement, bool bReadingProperties)
		{
			if (m_oFstream==System.IntPtr.Zero) 
				return false;

			bool	bRslt = true;

			if (!SetCurrentFpos (index, true))
				return false;
			
			// RESERVATION HAS TO BE OUTSIDE FROM locked block !!!

			if (oElement.Geometry.NumPoints > IGisRecordset.MAX_POINTS)
			{
				IGisRecordset.MAX_POINTS	= oElement.Geometry.NumPoints;
				IGisRecordset.BUFFER_POINTS	= new double[3*IGisRecordset.MAX_POINTS];
			}

			lock(IGisRecordset.BUFFER_POINTS.SyncRoot)
			{
				// TRYING TO PREVENT VIRTUAL MEMORY FAIL WHEN SEVERAL THREADS USING IT:

				if (oElement.Geometry.NumPoints>0)
				{
					try
					{
						bRslt = DGNGetElementGeometry ( m_oFstream, m_pHdrElement, IGisRecordset.BUFFER_POINTS, oElement.Geometry.pIxParts ) > 0;

						if (bRslt)
						{
							// TRANSLATING THE BUFFER DATA ON THE FEATURE GEOMETRY STRUCTURE:
						
							tPoint3D[]	pPoints = oElement.Geometry.pPoints;
							int			iPoint;
							int			nPoints = oElement.Geometry.NumPoints;
							int			nBuffIdx = 0;

							for(iPoint=0; iPoint<nPoints; iPoint++)
							{
								pPoints[iPoint].x = IGisRecordset.BUFFER_POINTS[nBuffIdx++];
								pPoints[iPoint].y = IGisRecordset.BUFFER_POINTS[nBuffIdx++];
								pPoints[iPoint].z = IGisRecordset.BUFFER_POINTS[nBuffIdx++];
							}
							if ( DGNGetDimension (m_oFstream) == 2 )
								for(iPoint=0; iPoint<nPoints; iPoint++)
									pPoints[iPoint].z = 0 ; // ZERO IN DOUBLEPRECISION FOR SHAPELIB REASONS...
						
							if (oElement.Type == eGeometryTypes.Polygon)
							{
								// WHEN POINTS COINCIDING, THE LAST TENDS TO SEPARATES FROM FIRST.
								//	THIS FIX METHOD FIX THE PROBLEM ON Ustation ASIUS VIEWER...
								foreach (cPart pPart in oElement.Geometry)
								{
									tPoint3D	oPnt1, oPnt2;
									oPnt1 = pPart.pElmPoints[ pPart.StartIndex ];
									oPnt2 = pPart.pElmPoints[ pPart.StartIndex+pPart.NumPoints-1 ];
									if (oPnt1!=oPnt2 && oPnt1.CmpDp3dTol(oPnt2))
										oElement.Geometry.pPoints[ pPart.StartIndex+pPart.NumPoints-1 ] = oPnt1;
								}
							
								oElement.Geometry.FixCounterClockwiseRings ();
							}
						}
					}
					catch(Exception e) 
					{
						#if DEBUG
							Console.WriteLine ( e.Message );
						#endif
					}
				}
			}

			if (bRslt)
				if (bReadingProperties)
					if (!GetElementProps(index, oElement))
						bRslt = false;

			return bRslt;
		}

		/// <summary>
		/// UPDATE CURRENT FEATURE IN THE FILE, WITH CURRENT (OR INDICATED) PROPERTIES.
		/// </summary>
		/// <param name="oUseProperties">If defined with array of values, be use these values as properties. 
		/// In another case, be use current <c>cFeature.pProperties</c></param>
		private int UpdateElement(cElement oElement, cProperty[] oUseProperties)
		{
			if (oElement.Type == eGeometryTypes.Unknown || oElement.Geometry.pPoints == null) 
				return -1;

			cProperty[]	pPropset  = oUseProperties == null ? oElement.pProperties : oUseProperties;
			cProperty	oProperty = null;
			int			index;

			#region BUILD ESPECIAL PROPERTIES:

			IntPtr	pHdrElement			= IntPtr.Zero;
			ArrayList	mCreatedElements	= new ArrayList(32);
			bool		bFeatureOnAttribs	= false;
			
			bool		bPreventOldAttribs;
			bool		bSetFeatureHardEncod = true;
			int			nElementFposIdx		= -1;
			int			iLength;

			ArrayList pElemAttribsList = new ArrayList ( 64 ) ;

			index = cProperty.IndexOfProperty ( "attribsOk", pPropset );
			bPreventOldAttribs = index != -1 ? ClassHelper.ToInt32( pPropset[index].Value ) != 0 : false;
			
			if (!bPreventOldAttribs)
			{
				if (oElement.Type == eGeometryTypes.Polygon)
				{
					bool	bLineStrAttr = false;
					index = cProperty.IndexOfProperty ( "attributes", pPropset );
					if (index != -1)
					{
						int[]	xAttributes = (int[])pPropset[index].Value;
						bLineStrAttr = xAttributes!=null && xAttributes.GetLength(0)>=4 && 
										xAttributes[0]==0 && xAttributes[1]==0 && xAttributes[2]==0 &&xAttributes[3]==0;
					}

					if (!bLineStrAttr)
					{
						pElemAttribsList.Add ( 0 );								// tagId
						pElemAttribsList.Add ( 0 );								// tagVal
						pElemAttribsList.Add ( 0 );								// tagSet
						pElemAttribsList.Add ( 0 );								// tagProp
					}
				}

				// CATCH FEATURE FROM OWNERFILE (CALCULATED FROM PROCONL):

				index = cProperty.IndexOfProperty ( "Feature", pPropset );
				int	nFeature = index != -1 ? ClassHelper.ToInt32( pPropset[index].Value ) : oElement.idFeature;
				if (nFeature != -9999)
				{
					int	ad = (short)(nFeature%65536), w = (short)(nFeature/65536);
					pElemAttribsList.Add ( 0x1007 );							// tagId
					pElemAttribsList.Add ( 0x5E62 );							// tagVal
					pElemAttribsList.Add ( 0x0F81 );							// tagSet
					pElemAttribsList.Add ( 2 );								// tagProp
					pElemAttribsList.Add ( ad );								// word low
					pElemAttribsList.Add ( w );								// word high
					pElemAttribsList.Add ( 0 );
					pElemAttribsList.Add ( 0 );
				}

				// CATCH FEATURE FROM PROPS:
			
				int	nFeatureIdx;
				int	nNumProps = pPropset.GetLength(0);
				for ( nFeatureIdx = 0 ; nFeatureIdx < nNumProps ; nFeatureIdx++ )
				{
					oProperty = pPropset[nFeatureIdx];
					if (oProperty.Name.Length>8 && 
						String.Compare(oProperty.Name.Substring(0,8), "feature_", true)==0)
					{
						nFeature = ClassHelper.ToInt32(oProperty.Value);
						int sLowWord = (short)(nFeature%65536), sHigWord = (short)(nFeature/65536);

						pElemAttribsList.Add ( 0x1007 );							// tagId
						pElemAttribsList.Add ( 0x5E62 );							// tagVal
						pElemAttribsList.Add ( 0x0F81 );							// tagSet
						pElemAttribsList.Add ( 2 );								// tagProp
						pElemAttribsList.Add ( sLowWord );						// word low
						pElemAttribsList.Add ( sHigWord );						// word high
						pElemAttribsList.Add ( 0 );
						pElemAttribsList.Add ( 0 );
						bFeatureOnAttribs = true;
					}
				}

				index = cProperty.IndexOfProperty ( "mslink", pPropset );			// APPROACH to OLD MSLINK COMPATIBLE VALUES: 
				if (index == -1)													// IN ANY EXIST MSLINK, TAKE IT
					index = cProperty.IndexOfProperty ( "ObjectID", pPropset );			// OTHERWHISE, USE ObjectID AS MSLINK...
				if (index != -1)
				{
					// MSTABLE PROPERTY IS OPTIONAL, FOR BACKWARD COMPATIBLE ONLY
					// IN CASE OF NOT EXIST MSTABLE, WE MUST GUESS ITS VALUE...
					
					int iMsTableIdx = cProperty.IndexOfProperty("mstable", pPropset);
					int msTable = iMsTableIdx != -1 ? ClassHelper.ToInt32( pPropset[iMsTableIdx].Value ) : 999;
					if (msTable != -9999)
					{
						int iMSLINK = ClassHelper.ToInt32( pPropset[index].Value);
						int	wl = (short)(iMSLINK%65536), wh =(short)(iMSLINK/65536);
						pElemAttribsList.Add ( 0x1007 );				// tagId
						pElemAttribsList.Add ( 0x5E62 );				// tagVal
						pElemAttribsList.Add ( 0x0F81 );				// tagSet
						pElemAttribsList.Add ( msTable );				// Mslink Set
						pElemAttribsList.Add ( wl );					// Mslink [LOW WORD]
						pElemAttribsList.Add ( wh );					// Mslink [HIGH WORD]
						pElemAttribsList.Add ( 0 );
						pElemAttribsList.Add ( 0 );
					}
				}
			}

			// INCORPORATION OF ORIGINAL ATTRIBUTES:

			index = cProperty.IndexOfProperty ( "attributes", pPropset );
			if (index != -1)
			{
				if (pPropset[index].Type == ePropertyTypes.IArray &&
					pPropset[index].Value != null)
				{
					int[]	xAttributes = (int[])pPropset[index].Value;

					for(index=0, iLength=xAttributes.GetLength(0); index<iLength; index+=4)
					{
						if (((iLength-index)%4)!=0) break;

						if (!bPreventOldAttribs)
							if ((xAttributes[index]&0x1000)!=0)
								if (xAttributes[index+1]==0x6091 || xAttributes[index+1]==0x1971 ||
									xAttributes[index+1]==0x3948 || xAttributes[index+1]==0x71F3 ||
									xAttributes[index+1]==0x5E62)
									if (xAttributes[index+2]==0x0F81)
									{
										// ELIMINATING PREVIOUS RESERVED

										if (bSetFeatureHardEncod || bFeatureOnAttribs || xAttributes[index+3]!=2)
										{
											bSetFeatureHardEncod = false;
											index+=4;
											continue;
										}
									}

						pElemAttribsList.Add ( xAttributes[index] );
						pElemAttribsList.Add ( xAttributes[index+1] );
						pElemAttribsList.Add ( xAttributes[index+2] );
						pElemAttribsList.Add ( xAttributes[index+3] );
					}
				}
			}

			// ADDS A JUSTIFICATION FOR TEXTS HUNG FROM A POINT:
			if (m_bRedefineJTXTs && ((int)oElement.State & (int)eGeometryStates.Text) != 0)
			{
				index = cProperty.IndexOfProperty ( "justification", pPropset );
				int	nJustification = index != -1 ? ClassHelper.ToInt32( pPropset[index].Value ) : 7;

				pElemAttribsList.Add ( 0x1003 );							// tagId
				pElemAttribsList.Add ( 0x6789 );							// tagVal
				pElemAttribsList.Add ( nJustification );					// tagSet
				pElemAttribsList.Add ( 0x9876 );							// tagProp
			}
			
			byte[]	pElemAttribs = new byte[iLength = pElemAttribsList.Count*2];
			for(int i=index=0; i<iLength; i+=2, index++)
			{
				int iValue = (int)pElemAttribsList[index];
				pElemAttribs[i]		= (byte)( iValue & 0xFF );
				pElemAttribs[i+1]	= (byte)( (iValue >> 8) & 0xFF );
			}
			
			#endregion

			// ELEMENT LEVEL MANAGMENT:

			index			= cProperty.IndexOfProperty ( "level", pPropset );
			int nLevel		= index != -1 ? ClassHelper.ToInt32(pPropset[index].Value): 1;
			
			index			= cProperty.IndexOfProperty ( "color", pPropset );
			int nColor		= index != -1 ? ClassHelper.ToInt32( pPropset[index].Value ) : (int)oElement.Type;
			
			index			= cProperty.IndexOfProperty ( "style", pPropset );
			int nStyle		= index != -1 ? ClassHelper.ToInt32( pPropset[index].Value ) : 0;
			
			index			= cProperty.IndexOfProperty ( "weight", pPropset );
			int nWeight		= index != -1 ? ClassHelper.ToInt32( pPropset[index].Value ) : 0;
			
			if (nLevel<1)
				nLevel = 1;

			if (((int)oElement.State & (int)eGeometryStates.Curve) != 0 ||
				((int)oElement.State & (int)eGeometryStates.Ellipse) != 0)
			{
				index	= cProperty.IndexOfProperty ( "rotation", pPropset);
				double	dRotation = index != -1 ? ClassHelper.ToDouble( pPropset[index].Value ) : 0;

				double	dPrimaryAxis, dSecondaryAxis, dStartAngle, dEndAngle;
				tPoint3D	oArcCenter;

				cEllipse.GetArcDef(oElement, oUseProperties, out oArcCenter, out dPrimaryAxis, out dSecondaryAxis, out dStartAngle, out dEndAngle);

				dStartAngle *= Math2._180overPI;
				dEndAngle   *= Math2._180overPI;

				bool	bClosed = ((int)oElement.State & (int)eGeometryStates.Ellipse)!=0;

				pHdrElement	= DGNCreateArcElem2(m_oFstream, bClosed ? DGNT_ELLIPSE : DGNT_ARC, 
											oArcCenter.x, oArcCenter.y, oArcCenter.z,
											dPrimaryAxis, dSecondaryAxis, dStartAngle, dEndAngle-dStartAngle, dRotation);
				
				if (pHdrElement != IntPtr.Zero)
					mCreatedElements.Add ( pHdrElement );
			}
			else if (oElement.Type == eGeometryTypes.Polyline || oElement.Type == eGeometryTypes.Polygon)
			{
				pHdrElement = CreateSplitElement(oElement, pElemAttribs, mCreatedElements);
			}
			else if (oElement.Type == eGeometryTypes.Point && ((int)oElement.State & (int)eGeometryStates.Text) != 0)
			{
				index = cProperty.IndexOfProperty( "text", pPropset );
				string sText = index != -1 ? pPropset[index].Value.ToString() : "<- ??? ->";
				
				index = cProperty.IndexOfProperty( "idfont", pPropset);
				int iFontID = index != -1 ? ClassHelper.ToInt32 ( pPropset[index].Value ) : 1 ;
				
				index = cProperty.IndexOfProperty ( "height", pPropset );
				double dHeight = index != -1 ? ClassHelper.ToDouble( pPropset[index].Value ) : 10;
				
				index = cProperty.IndexOfProperty ( "rotation", pPropset );
				double dRotation = index != -1 ? ClassHelper.ToDouble( pPropset[index].Value ) : 0;
				
				index = cProperty.IndexOfProperty ( "justification", pPropset );
				int iJustif = index != -1 ? ClassHelper.ToInt32( pPropset[index].Value ) : 7;

				if (m_bRedefineJTXTs) iJustif = 2;

				tPoint3D	oPoint = oElement.Geometry.pPoints[0];
				pHdrElement = DGNCreateTextElem2(m_oFstream, sText, iFontID,
												 iJustif, dHeight, dRotation, 
												 oPoint.x, oPoint.y, oPoint.z);
				if (pHdrElement != IntPtr.Zero)
					mCreatedElements.Add ( pHdrElement );
			}
			else if (oElement.Type == eGeometryTypes.Point && ((int)oElement.State & (int)eGeometryStates.Symbol) != 0)
			{
				index = cProperty.IndexOfProperty( "symbol", pPropset );
				if (index == -1)
				{
					tPoint3D[] pPoints = new tPoint3D[2];

					pPoints[0] = oElement.Geometry.pPoints[0];
					pPoints[1] = oElement.Geometry.pPoints[0];
					unsafe 
					{ 
						fixed (tPoint3D* pPntLock = pPoints) 
						{
							pHdrElement	= DGNCreateMultiPointElem(m_oFstream, DGNT_LINE, 2, pPntLock);
						}
					}
					if (pHdrElement != IntPtr.Zero)
						mCreatedElements.Add ( pHdrElement );
				}
				else
				{
					string sSymbol = pPropset[index].Value.ToString().Trim();

					index = cProperty.IndexOfProperty ( "rotation", pPropset );
					if (index!=-1) ClassHelper.ToDouble(pPropset[index].Value );

					index = cProperty.IndexOfProperty ( "xscale", pPropset );
					if (index!=-1) ClassHelper.ToDouble(pPropset[index].Value );

					index = cProperty.IndexOfProperty ( "yscale", pPropset );
					if (index!=-1) ClassHelper.ToDouble(pPropset[index].Value );

					nStyle = nWeight = 0;
					tPoint3D	oPoint = oElement.Geometry.pPoints[0];
					pHdrElement = DGNCreateTextElem2(m_oFstream, sSymbol, 1, 7, 5, 0, oPoint.x, oPoint.y, oPoint.z);
					if (pHdrElement != IntPtr.Zero)
					{
						mCreatedElements.Add ( pHdrElement );

						IntPtr[] pElementsList = new IntPtr[]{ pHdrElement };

						unsafe 
						{ 
							fixed (IntPtr* pElemLock = pElementsList) 
							{
								pHdrElement = DGNCreateComplexCellFromGroup(m_oFstream, sSymbol, 1, pElemLock);
							}
						}
						mCreatedElements.Insert(0, pHdrElement);
					}
					m_bRedefineCELLs = true;
				}
			}
			else if (oElement.Type == eGeometryTypes.Point)
			{
				tPoint3D[] pPoints = new tPoint3D[2];

				pPoints[0] = oElement.Geometry.pPoints[0];
				pPoints[1] = oElement.Geometry.pPoints[0];
				unsafe 
				{ 
					fixed (tPoint3D* pPntLock = pPoints) 
					{
						pHdrElement	= DGNCreateMultiPointElem(m_oFstream, DGNT_LINE, 2, pPntLock);
					}
				}
				if (pHdrElement != IntPtr.Zero)
					mCreatedElements.Add ( pHdrElement );
			}

			if (pHdrElement != IntPtr.Zero)
			{
				WriteAttributes(pHdrElement, pElemAttribs);
			}

			for(index=0,iLength=mCreatedElements.Count; index<iLength; index++)
			{
				pHdrElement = (System.IntPtr)mCreatedElements[index];
				if (pHdrElement==IntPtr.Zero) continue;
				
				DGNUpdateElemCore(m_oFstream, pHdrElement, nLevel, 0, nColor, nWeight, nStyle);
				
				int nElementFpos=DGNWriteElement2(m_oFstream, pHdrElement);
				if (nElementFposIdx==-1)
					nElementFposIdx = nElementFpos;

				DGNFreeElement(m_oFstream, pHdrElement);
				pHdrElement = IntPtr.Zero;
			}

			return nElementFposIdx;
		}

		/// <summary>
		/// APPEND NEW FEATURE IN THE FILE, WITH CURRENT (OR INDICATED) PROPERTIES.
		/// </summary>
		/// <param name="oUseProperties">If defined with array of values, be use these values as properties. In another case, be use current <c>cFeature.pProperties</c></param>
		public override int AppendElement(cElement oElement, cProperty[] oUseProperties)
		{
			int		iFpos = UpdateElement(oElement, oUseProperties);
			if (iFpos != -1)
			{
				cProperty	pFposProp = oElement.GetProperty("fpos");
				if (pFposProp!=null && ClassHelper.ToInt32(pFposProp.Value)<=0)
					pFposProp.Value = iFpos;

				m_mElmsIpos.Add(iFpos);
				
				if (m_iRecordCount==0)
					m_oExtent.Copy ( oElement.GetExtent() ) ;
				else
					m_oExtent.Add ( oElement.GetExtent() ) ;
				++m_iRecordCount;
				return iFpos;
			}
			return -1;
		}


		/// <summary>
		/// UPDATE THE RECORD OF (INDICATED) ID IN THE FILE, WITH CURRENT (OR INDICATED) PROPERTIES.
		/// </summary>
		/// <param name="oUseProperties">If defined with array of values, be use these values as properties. In another case, be use current <c>cFeature.pProperties</c></param>
		public override int UpdateElement(int index, cElement oElement, cProperty[] oUseProperties)
		{
			if (index < 0 || index >= m_mElmsIpos.Count || (int)m_mElmsIpos[index] == -1)
				return -1;

			// The new element is written before the old one is deleted, so one that cannot be
			// written leaves the record as it was.
			int		iFpos = UpdateElement(oElement, oUseProperties);
			if (iFpos != -1 && DeleteElement(index))
			{
				m_mElmsIpos[index] = iFpos;
				m_oExtent.Add ( oElement.GetExtent() );
				return iFpos;
			}
			return -1;
		}

		/// <summary>
		/// DELETES (PHYSICALLY) A RECORD FROM FILE.
		/// </summary>
		/// <returns></returns>
		public override bool DeleteElement (int index)
		{
			if ( index >= 0 && index < m_mElmsIpos.Count &&
				 ((int)m_mElmsIpos[index]) != -1 &&
				 DGNDeleteElement2 ( m_oFstream, (int)m_mElmsIpos[index]) != 0)
			{
				// The element read last is released, so the next read of this index goes to the file.
				FreeCurrentElement();
				m_mElmsIpos[index] = -1; // MUST REMOVE FROM QUADTREE INDEX
				return true;
			}
			return false;
		}

		internal override void PrepareFeatureID(cElement oElement, cGisFile	oOwnerFile)
		{
			base.PrepareFeatureID(oElement, oOwnerFile);
			
			if (oElement.pProperties!=null && oElement.Geometry.pPoints!=null && oOwnerFile!=null)
			{
				int	k;
				// AN IMPORTANT CONTROL OF SOME PROPERTIES:

				cProperty[] pReqProp = oElement.pProperties;

				k = oElement.IndexOfProperty("level");
				if (k!=-1)
				{
					int	nLevel = ClassHelper.ToInt32( pReqProp[k].Value );
					if (nLevel<=0)
						pReqProp[k].Value = (int)1;
				}
			
				if (((int)oElement.State & (int)eGeometryStates.Ellipse) != 0)
				{
					k = oElement.IndexOfProperty("radius");
					if (k!=-1)
					{
						double dValue = ClassHelper.ToDouble( pReqProp[k].Value );
						if (dValue<=0)
							pReqProp[k].Value = (double)1;
					}
					k = oElement.IndexOfProperty("xscale");
					if (k!=-1)
					{
						double dValue = ClassHelper.ToDouble( pReqProp[k].Value );
						if (dValue<=0)
							pReqProp[k].Value = (double)1;
					}
					k = oElement.IndexOfProperty("yscale");
					if (k!=-1)
					{
						double dValue = ClassHelper.ToDouble( pReqProp[k].Value );
						if (dValue<=0)
							pReqProp[k].Value = (double)1;
					}
				}

				if (((int)oElement.State & (int)eGeometryStates.Symbol) != 0)
				{
					k = oElement.IndexOfProperty("xscale");
					if (k!=-1)
					{
						double dValue = ClassHelper.ToDouble( pReqProp[k].Value );
						if (dValue<=0)
							pReqProp[k].Value = (double)1;
					}
					k = oElement.IndexOfProperty("yscale");
					if (k!=-1)
					{
						double dValue = ClassHelper.ToDouble( pReqProp[k].Value );
						if (dValue<=0)
							pReqProp[k].Value = (double)1;
					}
				}

				if (((int)oElement.State & (int)eGeometryStates.Text) != 0)
				{
					k = oElement.IndexOfProperty("justification");
					if (k!=-1)
					{
						int nValue = ClassHelper.ToInt32( pReqProp[k].Value );
						if (nValue<=0)
							pReqProp[k].Value = (int)7;
					}
					k = oElement.IndexOfProperty("idfont");
					if (k!=-1)
					{
						int nValue = ClassHelper.ToInt32( pReqProp[k].Value );
						if (nValue<=0)
							pReqProp[k].Value = (int)1;
					}
					k = oElement.IndexOfProperty("font");
					if (k!=-1)
						if (pReqProp[k].Type == ePropertyTypes.String)
							if (pReqProp[k].Value==null || pReqProp[k].Value.ToString().Length<=0) 
								pReqProp[k].Value = "Arial";
				}
				k = oElement.IndexOfProperty("attributes");
				if (k!=-1)
				{
					if (pReqProp[k].Value==null) pReqProp[k].Value = new int[]{};
				}
			}
		}

		/// <summary>
		/// RELEASE ONLY THE MEMORY ASOCIATE TO FPOS.
		/// </summary>
		private void FreeCurrentElement()
		{
			 if (m_pHdrElement != IntPtr.Zero)
			{
				DGNFreeElement(m_oFstream, m_pHdrElement);
				m_pHdrElement = IntPtr.Zero;
			}
		}

		public static string LocateUstationFile(string sUstationFile)
		{
			if (File.Exists(sUstationFile))
				return sUstationFile;

			try
			{
				// APPROACH TO LATIN CONVENTION:

				sUstationFile = @"C:\Win32app\ustation\ustation.exe";
				if (!File.Exists(sUstationFile))
					sUstationFile = @"D:\Win32app\ustation\ustation.exe";
				if (!File.Exists(sUstationFile))
					sUstationFile = @"E:\Win32app\ustation\ustation.exe";

				if (!File.Exists(sUstationFile))
				{
					// APPROACH TO.NET REGISTRY SETTINGS (INHERITANCE OF *.DGN CHARACTERIZATION)
					//	HKEY_LOCAL_MACHINE
					//		SOFTWARE
					//			Bentley
					//				MicroStation
					//					05.05
					//						PathName = "C:\Win32app\ustation\ustation.exe"

					try
					{
						RegistryKey oKey = 
							Microsoft.Win32.Registry.LocalMachine.OpenSubKey ( @"SOFTWARE\Bentley\MicroStation\05.05" );
						if (oKey==null)
							oKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey ( @"SOFTWARE\Bentley\MicroStation\07.01" );
						if (oKey==null)
							oKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey ( @"SOFTWARE\Bentley\MicroStation\07.00" );
						
						if (oKey!=null)
						{
							object	oClassType = oKey.GetValue ( "PathName" );
							if (oClassType != null) 
								sUstationFile = oClassType.ToString();
						}
					}
					catch
					{
					}
				}
			}
			catch
			{
				sUstationFile = @"C:\Win32app\ustation\ustation.exe";
			}
			return sUstationFile;
		}

		private static bool ExecuteUstationProgram(string sDgnFileName, string sUstationFile,
			string sMdlProgramName, string[] pMdlParameters)
		{
			bool	bRslt = false;
			if (File.Exists(sUstationFile))
			{
				
				string	sUstationMdlFile = FileHelper.GetTempFileName("ma");
				string sParams	= "-wa" + Win32.Win32.GetShortPathName2(sUstationMdlFile)	+
								" -i" + Win32.Win32.GetShortPathName2(sDgnFileName);
				if (pMdlParameters!=null)
					foreach(string sParmVal in pMdlParameters)
					sParams += " -i" + sParmVal;

				if (ResourceHelper.SaveFile(sMdlProgramName, sUstationMdlFile))
				{
					try
					{
						Process	oProcess	= new Process();
						oProcess.StartInfo.WorkingDirectory =
								FileHelper.NormalizeDirectory(Path.GetDirectoryName(Win32.Win32.GetShortPathName2(sDgnFileName)));
						oProcess.StartInfo.FileName			= Win32.Win32.GetShortPathName2(sUstationFile);
						oProcess.StartInfo.Arguments		= sParams;
						oProcess.StartInfo.WindowStyle		= ProcessWindowStyle.Hidden;
						oProcess.Start();
						oProcess.WaitForExit();
						bRslt = true;
					}	
					catch(Exception e)
					{
						#if DEBUG
							Console.WriteLine ( e.Message );
						#endif
					}
					File.Delete(sUstationMdlFile);
				}
			}
			return bRslt;
		}
		private static bool ExecuteUstationProgram(string sDgnFileName, string sUstationFile,
			string sMdlProgramName, string sMdlParameter)
		{
			return ExecuteUstationProgram(sDgnFileName, sUstationFile, sMdlProgramName, new string[] { sMdlParameter } );
		}
		private static bool ExecuteUstationProgram(string sDgnFileName, string sUstationFile,
			string sMdlProgramName)
		{
			return ExecuteUstationProgram(sDgnFileName, sUstationFile, sMdlProgramName, (string[])null);
		}

		private bool SetCurrentFpos (int index, bool bReadComplete)
		{
			if ( m_bHdrElementComplete == bReadComplete &&
				 m_pHdrElement!=IntPtr.Zero &&
				 m_iRecordIndex == index) return true;

			FreeCurrentElement();

			int		iFpos = index >=0 && index < m_iRecordCount ? (int)m_mElmsIpos[index] : -1;
			if (iFpos != -1 && m_oFstream != IntPtr.Zero)
			{
				if (DGNGotoElement ( m_oFstream, iFpos ) == 0) return false;
				
				m_iRecordIndex			= index;
				m_bHdrElementComplete	= bReadComplete;
				m_pHdrElement			= m_bHdrElementComplete ? DGNReadElement2(m_oFstream) : DGNReadElementHeader(m_oFstream); 
				return m_pHdrElement	!= IntPtr.Zero;
			}
			return false;
		}
   
		private unsafe void WriteAttributes ( IntPtr pHdrElement, byte[] pAttribs )
		{
			if (pAttribs != null && pAttribs.GetLength(0) > 0)
			{
            fixed (byte* pRawAttrBufferLock = pAttribs)
				{
					DGNAddRawAttrLink(m_oFstream, pHdrElement, pAttribs.GetLength(0), pRawAttrBufferLock);
				}
      }
		}
				
		private unsafe int CreateSplitElement (cPart oGeometry, ArrayList pRsltElements)
		{
			IntPtr	pHdrElement = IntPtr.Zero;
			int		iSubPart;
			int		MAX_PER_ELEM = 100 ;
			int		iCreated = 0;
			int		nFullElementsCount = (oGeometry.NumPoints-1)/MAX_PER_ELEM ;
			int		nLatestElementPoints = oGeometry.NumPoints - MAX_PER_ELEM * nFullElementsCount;

			fixed (tPoint3D* pPntLock = oGeometry.pElmPoints) 
			{ 
				tPoint3D* pPntPtr = pPntLock + oGeometry.StartIndex;
				for (iSubPart=0 ; iSubPart < nFullElementsCount ; iSubPart++ )
				{
					pHdrElement =  DGNCreateMultiPointElem(m_oFstream, DGNT_LINE_STRING, MAX_PER_ELEM+1, pPntPtr);
					if (pHdrElement != IntPtr.Zero)
					{
						pRsltElements.Add ( pHdrElement );
						++iCreated;
					}
					pPntPtr += MAX_PER_ELEM;
				}
				if (nLatestElementPoints > 1)
				{
					pHdrElement =  DGNCreateMultiPointElem(m_oFstream, nLatestElementPoints<=2 ? DGNT_LINE : DGNT_LINE_STRING, 
															nLatestElementPoints, pPntPtr);
					if (pHdrElement != IntPtr.Zero)
					{
						pRsltElements.Add ( pHdrElement );
						++iCreated;
					}
				}
			}
			return iCreated;
		}

		private unsafe IntPtr CreateSplitElement (cElement oElement, byte[] pAttribs, ArrayList pRsltElements)
		{
			int		iRsltCurr = pRsltElements.Count;
			int		iRsltIni  = iRsltCurr;
			int		iCmplxElem = -1;
			
			if ( (oElement.Type == eGeometryTypes.Polyline &&
				oElement.Geometry.pIxParts==null &&
				oElement.Geometry.NumPoints<=(1+100)  ) )
			{
				iCmplxElem = CreateSplitElement (oElement.Geometry[0], pRsltElements)>0 ?
								iRsltIni : -1;
			}
			else
			{
				IntPtr	hComplexElm = IntPtr.Zero;
				int		iPart;
				int		nSubParts;
				int		relCreated;
				ArrayList	mPartsElements = new ArrayList();
				int			numParts = oElement.Geometry.GetSafeNumParts(), iRslt;
		
				for (iPart=0 ; iPart < numParts ; ++iPart)
				{
					cPart	oGeometry = oElement.Geometry[iPart];

					if ((relCreated=CreateSplitElement (oGeometry, pRsltElements))>0 )
					{
						iRslt = 0;
						if ( oElement.Type == eGeometryTypes.Polygon && oGeometry.IsCCW() )
							iRslt |= DGNPF_HOLE ;
						IntPtr[]	rgMslVal = new IntPtr[relCreated];
						for(nSubParts=0; nSubParts<relCreated; ++nSubParts)
								rgMslVal[nSubParts] = (System.IntPtr)pRsltElements[iRsltCurr+nSubParts];

						unsafe	{ fixed (IntPtr* rgMslValPtr = rgMslVal) 
						{	
							hComplexElm = DGNCreateComplexHeaderFromGroup(m_oFstream, 
											oElement.Type == eGeometryTypes.Polyline ? DGNT_COMPLEX_CHAIN_HEADER : DGNT_COMPLEX_SHAPE_HEADER, 
											iRslt, rgMslVal.GetLength(0), rgMslValPtr);
										}
							}

						if ( hComplexElm != IntPtr.Zero )
						{
							WriteAttributes(hComplexElm, pAttribs);	
							mPartsElements.Add ( hComplexElm );
							for( nSubParts=0 ; nSubParts < relCreated ; ++nSubParts)
								mPartsElements.Add(rgMslVal[nSubParts]);
							pRsltElements.Insert(iRsltCurr , hComplexElm);
							iRsltCurr+= (relCreated+1);
						}
					}
				}
				if (numParts > 1)
				{
					IntPtr[] rgMslVal = (IntPtr[])mPartsElements.ToArray(typeof(IntPtr));
					unsafe	{ fixed (IntPtr* rgMslValPtr = rgMslVal) 
							{
								hComplexElm = DGNCreateComplexCellFromGroup(m_oFstream, "", mPartsElements.Count, rgMslValPtr);
							}
							}
					if (hComplexElm != IntPtr.Zero)
						pRsltElements.Insert(iCmplxElem=iRsltIni , hComplexElm);
				}
			}
			return iCmplxElem == -1 ? IntPtr.Zero : (IntPtr)pRsltElements[iCmplxElem];
		}
		
		public override bool HasColorPalette()
		{
			return true;
		}

		public override int[] GetColorPalette()
		{
			int[]	mRgbPalette = new int[256];
			return DGNGetColorPaletteRGB(m_oFstream, mRgbPalette) > 0 ? mRgbPalette : null;
		}

	}

}
