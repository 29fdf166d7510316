using System.Collections;
using LORVETEC.Data;
using System.IO;
using System;
using System.Text;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	///		DXF files DataBase Handler
	/// </summary>
	internal class cDxfFileIO : IGisRecordset, IDisposable
	{
	#region Internal classes
		private class _cDxfLayer
		{
			public string LayerName;
			public string TLineName;
			public byte Flags;
			public byte Color;

			public _cDxfLayer()
			{
			}
		}
	#endregion

	#region Parser enums and consts
		private enum eDxfVersionTypes
		{
			VER_R10			= 10,	// R10
			VER_R12			= 12,	// DXF R12
			VER_R13			= 13,	// DXF R13
			VER_R14			= 14,	// DXF 14
			VER_2000		= 15,	// DXF 15
			VER_2002		= 16	// DXF 16
		}

		/// <summary>
		///		DXF entity types supported
		/// </summary>
		private class _cDxfParserInfo
		{
			public const int	DL_DXF_MAXGROUPCODE= 1100;
			public const int	DL_DXF_STEP_READERFILE = 131072;

			// general
			public const int	DL_UNKNOWN = 0;		// unknown entity (no constant in dxf file)
			public const int	DL_SECTION = 1000;
			public const int	DL_ENDSEC = 1001;
			public const int	DL_LAYER = 10;
			public const int	DL_BLOCK = 11;
			public const int	DL_ENDBLK = 12;
			public const int	DL_LINETYPE = 13;
			public const int	DL_SETTING = 50;
			// entities
			public const int	DL_ENTITY_POINT = 100;
			public const int	DL_ENTITY_LINE = 101;
			public const int	DL_ENTITY_POLYLINE = 102;
			public const int	DL_ENTITY_LWPOLYLINE = 103;
			public const int	DL_ENTITY_VERTEX = 104;
			public const int	DL_ENTITY_ARC = 105;
			public const int	DL_ENTITY_CIRCLE = 106;
			public const int	DL_ENTITY_ELLIPSE = 107;
			public const int	DL_ENTITY_INSERT = 108;
			public const int	DL_ENTITY_TEXT = 109;
			public const int	DL_ENTITY_MTEXT = 110;
			public const int	DL_ENTITY_DIMENSION = 111;
			public const int	DL_ENTITY_LEADER = 112;
			public const int	DL_ENTITY_HATCH = 113;
			public const int	DL_ENTITY_ATTRIB = 114;
			public const int	DL_ENTITY_IMAGE = 115;
			public const int	DL_ENTITY_IMAGEDEF = 116;
			public const int	DL_ENTITY_SEQEND = 117;

			public int			CurrDxfCode;
			public string[]		pDxfValues;
			public byte[]		pBufferLine;
			public byte[]		pBufferFile;
			public int			iBuffPosFile;
			public int			iGlbPosFile;

			public _cDxfParserInfo()
			{
				CurrDxfCode = DL_UNKNOWN;
				pDxfValues = new string[DL_DXF_MAXGROUPCODE];

				pBufferLine = new byte[DL_DXF_STEP_READERFILE];
				pBufferFile = null;
				iBuffPosFile = 0;
				iGlbPosFile = 0;
			}

			public static int GetEntityDxfType(string sEntityName)
			{
				if (sEntityName == null || sEntityName.Length <= 0) return DL_UNKNOWN;

				if (sEntityName[0] == '$') return DL_SETTING;
				if (string.Compare(sEntityName, "SECTION") == 0) return DL_SECTION;
				if (string.Compare(sEntityName, "ENDSEC") == 0) return DL_ENDSEC;
				if (string.Compare(sEntityName, "LAYER") == 0) return DL_LAYER;
				if (string.Compare(sEntityName, "LINE") == 0) return DL_ENTITY_LINE;
				if (string.Compare(sEntityName, "POLYLINE") == 0) return DL_ENTITY_POLYLINE;
				if (string.Compare(sEntityName, "LWPOLYLINE") == 0) return DL_ENTITY_LWPOLYLINE;
				if (string.Compare(sEntityName, "VERTEX") == 0) return DL_ENTITY_VERTEX;
				if (string.Compare(sEntityName, "POINT") == 0) return DL_ENTITY_POINT;
				if (string.Compare(sEntityName, "TEXT") == 0) return DL_ENTITY_TEXT;
				if (string.Compare(sEntityName, "MTEXT") == 0) return DL_ENTITY_MTEXT;
				if (string.Compare(sEntityName, "INSERT") == 0) return DL_ENTITY_INSERT;
				if (string.Compare(sEntityName, "ARC") == 0) return DL_ENTITY_ARC;
				if (string.Compare(sEntityName, "CIRCLE") == 0) return DL_ENTITY_CIRCLE;
				if (string.Compare(sEntityName, "SEQEND") == 0) return DL_ENTITY_SEQEND;

				return DL_UNKNOWN;
			}

			public static string GetEntityDxfNameType(cElement oElement)
			{
				if ((oElement.State & (eGeometryStates.Labeled | eGeometryStates.Text)) != 0)  return "TEXT";
				if ((oElement.State & eGeometryStates.Pointed) != 0) return "TEXT";
				if ((oElement.State & eGeometryStates.Arced) != 0) return "ARC";
				if ((oElement.State & eGeometryStates.Circled) != 0) return "CIRCLE";
				if (oElement.Type == eGeometryTypes.gvtPoint) return "POINT";
				// if TYPE IS OTHERS UNSUPPORTED IT WILL BE HANDLED FOR POLYLINE
				return "POLYLINE";
			}

			public static eGeometryTypes GetEntityType(string eEntityName, int ePolylineType, out eGeometryStates pGeometryState)
			{
				return GetEntityType(GetEntityDxfType(eEntityName), ePolylineType, out pGeometryState);
			}

			public static eGeometryTypes GetEntityType(int eEntityName, int ePolylineType, out eGeometryStates pGeometryState)
			{
				pGeometryState = 0;
				switch (eEntityName)
				{
					case DL_ENTITY_ARC:
						pGeometryState = eGeometryStates.Arced;
						return eGeometryTypes.gvtPolyLine;
					case DL_ENTITY_CIRCLE:
					case DL_ENTITY_ELLIPSE:
						pGeometryState = eGeometryStates.Circled;
						return eGeometryTypes.gvtPolygon;
					case DL_ENTITY_INSERT:
						pGeometryState = eGeometryStates.Pointed;
						return eGeometryTypes.gvtPoint;
					case DL_ENTITY_TEXT:
					case DL_ENTITY_MTEXT:
						pGeometryState = eGeometryStates.Labeled;
						return eGeometryTypes.gvtPoint;
					case DL_ENTITY_POINT:
						return eGeometryTypes.gvtPoint;
					case DL_ENTITY_LINE:
						return eGeometryTypes.gvtPolyLine;
					case DL_ENTITY_POLYLINE:
					case DL_ENTITY_LWPOLYLINE:
						{
							// 1 = This is a closed polyline (or a polygon mesh closed in the M direction)
							// 2 = Curve-fit vertices have been added
							// 4 = Spline-fit vertices have been added
							// 8 = This is a 3D polyline
							// 16 = This is a 3D polygon mesh
							// 32 = The polygon mesh is closed in the N direction
							// 64 = The polyline is a polyface mesh
							// 128 = The linetype pattern is generated continuously around the vertices of this polyline. <- UNSUPPORTED!
							if ((ePolylineType & 1) != 1) return eGeometryTypes.gvtPolyLine;	// is NOT closed polyline
							else return eGeometryTypes.gvtPolygon;	// IS closed polyline
						}
					default:
						return eGeometryTypes.gvtNone;// UNSUPORTED
				}
			}

			public void Clear()
			{
				for (int i=1; i<DL_DXF_MAXGROUPCODE; i++)
				{
					pDxfValues[i] = null;
				}
			}
		}
	#endregion
	
	#region Consts
		private static tPoint3D[] ms_pCoorsBuffer = new tPoint3D[15640];
		private static int ms_iFalseBkColor = ClassHelper.ToRGB(251, 251, 251);	// this is CLOSE to the 255,255,255 color and it's needed to avoid white background to completelly vanish
		private static double[,] dxfColors = new double[,] {
// BYLAYER color... 0 to 256
{0.0, 0.0, 0.0},
// Colors 1 - 9
{1.0, 0.0, 0.0}, {1.0000, 1.0000, 0.0000}, {0.0000, 1.0000, 0.0000}, {0.0000, 1.0000, 1.0000}, {0.0000, 0.0000, 1.0000}, {1.0000, 0.0000, 1.0000}, {1.0000, 1.0000, 1.0000}, {0.5000, 0.5000, 0.5000}, {0.7500, 0.7500, 0.7500},
// Colors 10 - 249
// 1
{1.0000, 0.0000, 0.0000}, {1.0000, 0.5000, 0.5000}, {0.6500, 0.0000, 0.0000}, {0.6500, 0.3250, 0.3250}, {0.5000, 0.0000, 0.0000}, {0.5000, 0.2500, 0.2500}, {0.3000, 0.0000, 0.0000}, {0.3000, 0.1500, 0.1500}, {0.1500, 0.0000, 0.0000}, {0.1500, 0.0750, 0.0750},
// 2
{1.0000, 0.2500, 0.0000}, {1.0000, 0.6250, 0.5000}, {0.6500, 0.1625, 0.0000}, {0.6500, 0.4063, 0.3250}, {0.5000, 0.1250, 0.0000}, {0.5000, 0.3125, 0.2500}, {0.3000, 0.0750, 0.0000}, {0.3000, 0.1875, 0.1500}, {0.1500, 0.0375, 0.0000}, {0.1500, 0.0938, 0.0750},
// 3
{1.0000, 0.5000, 0.0000}, {1.0000, 0.7500, 0.5000}, {0.6500, 0.3250, 0.0000}, {0.6500, 0.4875, 0.3250}, {0.5000, 0.2500, 0.0000}, {0.5000, 0.3750, 0.2500}, {0.3000, 0.1500, 0.0000}, {0.3000, 0.2250, 0.1500}, {0.1500, 0.0750, 0.0000}, {0.1500, 0.1125, 0.0750},
// 4
{1.0000, 0.7500, 0.0000}, {1.0000, 0.8750, 0.5000}, {0.6500, 0.4875, 0.0000}, {0.6500, 0.5688, 0.3250}, {0.5000, 0.3750, 0.0000}, {0.5000, 0.4375, 0.2500}, {0.3000, 0.2250, 0.0000}, {0.3000, 0.2625, 0.1500}, {0.1500, 0.1125, 0.0000}, {0.1500, 0.1313, 0.0750},
// 5
{1.0000, 1.0000, 0.0000}, {1.0000, 1.0000, 0.5000}, {0.6500, 0.6500, 0.0000}, {0.6500, 0.6500, 0.3250}, {0.5000, 0.5000, 0.0000}, {0.5000, 0.5000, 0.2500}, {0.3000, 0.3000, 0.0000}, {0.3000, 0.3000, 0.1500}, {0.1500, 0.1500, 0.0000}, {0.1500, 0.1500, 0.0750},
// 6
{0.7500, 1.0000, 0.0000}, {0.8750, 1.0000, 0.5000}, {0.4875, 0.6500, 0.0000}, {0.5688, 0.6500, 0.3250}, {0.3750, 0.5000, 0.0000}, {0.4375, 0.5000, 0.2500}, {0.2250, 0.3000, 0.0000}, {0.2625, 0.3000, 0.1500}, {0.1125, 0.1500, 0.0000}, {0.1313, 0.1500, 0.0750},
// 7
{0.5000, 1.0000, 0.0000}, {0.7500, 1.0000, 0.5000}, {0.3250, 0.6500, 0.0000}, {0.4875, 0.6500, 0.3250}, {0.2500, 0.5000, 0.0000}, {0.3750, 0.5000, 0.2500}, {0.1500, 0.3000, 0.0000}, {0.2250, 0.3000, 0.1500}, {0.0750, 0.1500, 0.0000}, {0.1125, 0.1500, 0.0750},
// 8
{0.2500, 1.0000, 0.0000}, {0.6250, 1.0000, 0.5000}, {0.1625, 0.6500, 0.0000}, {0.4063, 0.6500, 0.3250}, {0.1250, 0.5000, 0.0000}, {0.3125, 0.5000, 0.2500}, {0.0750, 0.3000, 0.0000}, {0.1875, 0.3000, 0.1500}, {0.0375, 0.1500, 0.0000}, {0.0938, 0.1500, 0.0750},
// 9
{0.0000, 1.0000, 0.0000}, {0.5000, 1.0000, 0.5000}, {0.0000, 0.6500, 0.0000}, {0.3250, 0.6500, 0.3250}, {0.0000, 0.5000, 0.0000}, {0.2500, 0.5000, 0.2500}, {0.0000, 0.3000, 0.0000}, {0.1500, 0.3000, 0.1500}, {0.0000, 0.1500, 0.0000}, {0.0750, 0.1500, 0.0750},
// 10
{0.0000, 1.0000, 0.2500}, {0.5000, 1.0000, 0.6250}, {0.0000, 0.6500, 0.1625}, {0.3250, 0.6500, 0.4063}, {0.0000, 0.5000, 0.1250}, {0.2500, 0.5000, 0.3125}, {0.0000, 0.3000, 0.0750}, {0.1500, 0.3000, 0.1875}, {0.0000, 0.1500, 0.0375}, {0.0750, 0.1500, 0.0938},
// 11
{0.0000, 1.0000, 0.5000}, {0.5000, 1.0000, 0.7500}, {0.0000, 0.6500, 0.3250}, {0.3250, 0.6500, 0.4875}, {0.0000, 0.5000, 0.2500}, {0.2500, 0.5000, 0.3750}, {0.0000, 0.3000, 0.1500}, {0.1500, 0.3000, 0.2250}, {0.0000, 0.1500, 0.0750}, {0.0750, 0.1500, 0.1125},
// 12
{0.0000, 1.0000, 0.7500}, {0.5000, 1.0000, 0.8750}, {0.0000, 0.6500, 0.4875}, {0.3250, 0.6500, 0.5688}, {0.0000, 0.5000, 0.3750}, {0.2500, 0.5000, 0.4375}, {0.0000, 0.3000, 0.2250}, {0.1500, 0.3000, 0.2625}, {0.0000, 0.1500, 0.1125}, {0.0750, 0.1500, 0.1313},
// 13
{0.0000, 1.0000, 1.0000}, {0.5000, 1.0000, 1.0000}, {0.0000, 0.6500, 0.6500}, {0.3250, 0.6500, 0.6500}, {0.0000, 0.5000, 0.5000}, {0.2500, 0.5000, 0.5000}, {0.0000, 0.3000, 0.3000}, {0.1500, 0.3000, 0.3000}, {0.0000, 0.1500, 0.1500}, {0.0750, 0.1500, 0.1500},
// 14
{0.0000, 0.7500, 1.0000}, {0.5000, 0.8750, 1.0000}, {0.0000, 0.4875, 0.6500}, {0.3250, 0.5688, 0.6500}, {0.0000, 0.3750, 0.5000}, {0.2500, 0.4375, 0.5000}, {0.0000, 0.2250, 0.3000}, {0.1500, 0.2625, 0.3000}, {0.0000, 0.1125, 0.1500}, {0.0750, 0.1313, 0.1500},
// 15
{0.0000, 0.5000, 1.0000}, {0.5000, 0.7500, 1.0000}, {0.0000, 0.3250, 0.6500}, {0.3250, 0.4875, 0.6500}, {0.0000, 0.2500, 0.5000}, {0.2500, 0.3750, 0.5000}, {0.0000, 0.1500, 0.3000}, {0.1500, 0.2250, 0.3000}, {0.0000, 0.0750, 0.1500}, {0.0750, 0.1125, 0.1500},
// 16
{0.0000, 0.2500, 1.0000}, {0.5000, 0.6250, 1.0000}, {0.0000, 0.1625, 0.6500}, {0.3250, 0.4063, 0.6500}, {0.0000, 0.1250, 0.5000}, {0.2500, 0.3125, 0.5000}, {0.0000, 0.0750, 0.3000}, {0.1500, 0.1875, 0.3000}, {0.0000, 0.0375, 0.1500}, {0.0750, 0.0938, 0.1500},
// 17
{0.0000, 0.0000, 1.0000}, {0.5000, 0.5000, 1.0000}, {0.0000, 0.0000, 0.6500}, {0.3250, 0.3250, 0.6500}, {0.0000, 0.0000, 0.5000}, {0.2500, 0.2500, 0.5000}, {0.0000, 0.0000, 0.3000}, {0.1500, 0.1500, 0.3000}, {0.0000, 0.0000, 0.1500}, {0.0750, 0.0750, 0.1500},
// 18
{0.2500, 0.0000, 1.0000}, {0.6250, 0.5000, 1.0000}, {0.1625, 0.0000, 0.6500}, {0.4063, 0.3250, 0.6500}, {0.1250, 0.0000, 0.5000}, {0.3125, 0.2500, 0.5000}, {0.0750, 0.0000, 0.3000}, {0.1875, 0.1500, 0.3000}, {0.0375, 0.0000, 0.1500}, {0.0938, 0.0750, 0.1500},
// 19
{0.5000, 0.0000, 1.0000}, {0.7500, 0.5000, 1.0000}, {0.3250, 0.0000, 0.6500}, {0.4875, 0.3250, 0.6500}, {0.2500, 0.0000, 0.5000}, {0.3750, 0.2500, 0.5000}, {0.1500, 0.0000, 0.3000}, {0.2250, 0.1500, 0.3000}, {0.0750, 0.0000, 0.1500}, {0.1125, 0.0750, 0.1500},
// 20
{0.7500, 0.0000, 1.0000}, {0.8750, 0.5000, 1.0000}, {0.4875, 0.0000, 0.6500}, {0.5688, 0.3250, 0.6500}, {0.3750, 0.0000, 0.5000}, {0.4375, 0.2500, 0.5000}, {0.2250, 0.0000, 0.3000}, {0.2625, 0.1500, 0.3000}, {0.1125, 0.0000, 0.1500}, {0.1313, 0.0750, 0.1500},
// 21
{1.0000, 0.0000, 1.0000}, {1.0000, 0.5000, 1.0000}, {0.6500, 0.0000, 0.6500}, {0.6500, 0.3250, 0.6500}, {0.5000, 0.0000, 0.5000}, {0.5000, 0.2500, 0.5000}, {0.3000, 0.0000, 0.3000}, {0.3000, 0.1500, 0.3000}, {0.1500, 0.0000, 0.1500}, {0.1500, 0.0750, 0.1500},
// 22
{1.0000, 0.0000, 0.7500}, {1.0000, 0.5000, 0.8750}, {0.6500, 0.0000, 0.4875}, {0.6500, 0.3250, 0.5688}, {0.5000, 0.0000, 0.3750}, {0.5000, 0.2500, 0.4375}, {0.3000, 0.0000, 0.2250}, {0.3000, 0.1500, 0.2625}, {0.1500, 0.0000, 0.1125}, {0.1500, 0.0750, 0.1313},
// 23
{1.0000, 0.0000, 0.5000}, {1.0000, 0.5000, 0.7500}, {0.6500, 0.0000, 0.3250}, {0.6500, 0.3250, 0.4875}, {0.5000, 0.0000, 0.2500}, {0.5000, 0.2500, 0.3750}, {0.3000, 0.0000, 0.1500}, {0.3000, 0.1500, 0.2250}, {0.1500, 0.0000, 0.0750}, {0.1500, 0.0750, 0.1125},
// 24
{1.0000, 0.0000, 0.2500}, {1.0000, 0.5000, 0.6250}, {0.6500, 0.0000, 0.1625}, {0.6500, 0.3250, 0.4063}, {0.5000, 0.0000, 0.1250}, {0.5000, 0.2500, 0.3125}, {0.3000, 0.0000, 0.0750}, {0.3000, 0.1500, 0.1875}, {0.1500, 0.0000, 0.0375}, {0.1500, 0.0750, 0.0938},
// Greys ... 250 to 255
{0.3300, 0.3300, 0.3300}, {0.4640, 0.4640, 0.4640}, {0.5980, 0.5980, 0.5980}, {0.7320, 0.7320, 0.7320}, {0.8660, 0.8660, 0.8660}, {1.0000, 1.0000, 1.0000},};
	#endregion

	#region Properties
		/// <summary>
		///		Gets the DXF version of the opened file
		/// </summary>
		public int Version
		{
			get { return (int)m_eDxfVersion; }
		}
	#endregion

	#region Constructor methods
		/// <summary>
		///		Class DXFRecordset constructor
		///		(initializes the instance parameters)
		/// </summary>
		public cDxfFileIO() { m_oExtent = new cExtent(true); }

		/// <summary>
		///		Class DXFRecordset destructor
		///		(unloads the instance parameters)
		/// </summary>
		~cDxfFileIO() { Dispose(); }

		/// <summary>
		///		Dispose the DXF source instance
		/// </summary>
		public void Dispose()
		{
			if (IsOpen()) Close();
		}
	#endregion

	#region Methods
		/// <summary>
		///		Open a file as a DXF type instance
		/// </summary>
		/// <param name="sSourceName">The fully qualifed name of the file including path on disk</param>
		/// <param name="bReadOnly">Open the instance in readonly mode</param>
		/// <returns>Returns a boolean indicating the success working with the source</returns>
		public override bool Open(string sSourceName, bool bReadOnly)
		{
			if (m_oFstream != null) throw new Exception("Ya existe un fichero DXF abierto. Ciérrelo antes de abrir otro.");
			try
			{
				m_oFstream = new FileStream(sSourceName, FileMode.Open, bReadOnly ? FileAccess.Read : FileAccess.ReadWrite);
				m_oFreader = new BinaryReader(m_oFstream, Encoding.ASCII);
				if (!bReadOnly) m_oFwriter = new BinaryWriter(m_oFstream, Encoding.GetEncoding(1252));
				m_sFileName = sSourceName;

				// Count all of the records and the extent
				int			iRecordCount = GetRecordCount();

				// Read the extent if not set and assigned
				if (iRecordCount > 0)
				{
					if (m_oExtent.IsDummy() || double.IsNaN(m_oExtent.zLow) || double.IsNaN(m_oExtent.zHigh))
					{
						cElement oElement = new cElement();
						oElement.pExtent = new cExtent();
						// Merge extents for data
						m_oExtent.zLow = 1e+20;
						m_oExtent.zHigh = -1e+20;
						for (int i=0; i<iRecordCount; i++)
						{
							this.GetElementDef(i, oElement);
							if (i == 0) m_oExtent.Copy(oElement.pExtent);
							else m_oExtent.Add(oElement.pExtent);
						}
					}

					SetCurrentFpos(0);
				}
			}
			catch (Exception e)
			{
				if (m_oFwriter != null) { m_oFwriter.Close(); m_oFwriter = null; }
				if (m_oFreader != null) { m_oFreader.Close(); m_oFreader = null; }
				if (m_oFstream != null) { m_oFstream.Close(); m_oFstream = null; }
				throw new Exception(string.Format("No ha sido posible abrir el fichero DXF ({0})\nError={1}", sSourceName, e.Message));
			}
			if (m_oFstream != null)
			{
				GetTableDef();
				return true;
			}
			return false;
		}

		/// <summary>
		///		Creates a new file as a DXF type instance
		/// </summary>
		/// <param name="sSourceName">The fully qualifed name of the file including path on disk</param>
		/// <param name="oSeedRecordset">Optinally a record set can be passed to take the desired properties from.</param>
		/// <param name="oUserParameters">Optinally the parameters that the driver can require will be passed inside a string.</param>
		/// <returns>Returns a boolean indicating the success creating the source</returns>
		/// <remarks>The only supported parameter yet is "SeedFile", the file to copy as the new source</remarks>
		public override bool Create(string sSourceName, IGisRecordset oSeedRecordset, Hashtable oUserParameters)
		{
			if (m_oFstream != null) throw new Exception("Ya existe un fichero DXF abierto. Ciérrelo antes de abrir otro.");
			if (File.Exists(sSourceName)) File.Delete(sSourceName);
			if (oUserParameters != null && oUserParameters.ContainsKey("SeedFile"))
			{
				System.IO.File.Copy((string)(oUserParameters["SeedFile"]), sSourceName);
			}
			else
			{
				ResourceHelper.InitResourceHelper("LORVETEC.Graphics.GeomEngine");
				if (!ResourceHelper.SaveFile("DxfTemplate_v12.dxf", sSourceName)) return false;
			}
			return Open(sSourceName, false);
		}

		/// <summary>
		///		Closes the currently opened source, if any
		/// </summary>
		public override void Close()
		{
			// Clear temporal
			this.m_mDxfLayers.Clear();
			m_oDxfParser.Clear();

			// Write the updated extent
			WriteExtentHeader(m_oExtent);

			// Clear the rest
			for (int i=0, iLength=m_pGlbsFpos.GetLength(0); i<iLength; i++) { m_pGlbsFpos[i] = 0; }
			m_pGlbsFpos[4] = 65535;
			if (m_oFields != null) { m_oFields.Clear(); m_oFields = null; }
			if (m_oFwriter != null) { m_oFwriter.Close(); m_oFwriter = null; }
			if (m_oFreader != null) { m_oFreader.Close(); m_oFreader = null; }
			// The stream and the record positions go with the file, so the reader can open another one
			m_oFstream = null;
			m_mElmsIpos = null;
			m_sFileName = string.Empty;
			m_iRecordCount = m_iRecordIndex = 0;
			m_oExtent.Dummy();
		}

		/// <summary>
		///		Checks if the source is opened or closed
		/// </summary>
		/// <returns>Returns a boolean indicating the current status of the source instance</returns>
		public override bool IsOpen()
		{
			if (m_oFstream == null) return false;
			if (!m_oFstream.CanRead) return false;
			if (m_oFstream.SafeFileHandle == null) return false;
			return true;
		}

		/// <summary>
		///		Gets the fully qualified name of the source as "accesible path on disk name"
		/// </summary>
		/// <returns>Returns a string with the name of the source as a system resource</returns>
		public override string GetSourceName()
		{
			return m_sFileName;
		}

		/// <summary>
		///		Gets the name of the source as "file name without path and extension"
		/// </summary>
		/// <returns>Returns a string with the name of the source as the containing folder handler</returns>
		public override string GetTableName()
		{
			return Path.GetFileNameWithoutExtension(m_sFileName);
		}

		/// <summary>
		///		Gets a list of available fields
		/// </summary>
		/// <returns>Returns a cFieldsDef instance filled with a list of available fields and theirs properties</returns>
		public override cFieldsDef GetTableDef()
		{
			if (m_oFields == null && m_oFstream != null)
			{
				m_oFields = new cFieldsDef();
				m_oFields.Add(new cFieldDef("shape", ePropertyTypes.ptBinary));
				m_oFields.Add(new cFieldDef("fpos", ePropertyTypes.ptInteger));
				m_oFields.Add(new cFieldDef("feature", ePropertyTypes.ptInteger));
				m_oFields.Add(new cFieldDef("mslink", ePropertyTypes.ptInteger));
				m_oFields.Add(new cFieldDef("attributes", ePropertyTypes.ptText));
				m_oFields.Add(new cFieldDef("layer", ePropertyTypes.ptString, 50));
				m_oFields.Add(new cFieldDef("color", ePropertyTypes.ptInteger));
				m_oFields.Add(new cFieldDef("style", ePropertyTypes.ptInteger));
				m_oFields.Add(new cFieldDef("weight", ePropertyTypes.ptInteger));
				m_oFields.Add(new cFieldDef("text", ePropertyTypes.ptString, 255));
				m_oFields.Add(new cFieldDef("height", ePropertyTypes.ptDouble));
				m_oFields.Add(new cFieldDef("font", ePropertyTypes.ptString, 255));
				m_oFields.Add(new cFieldDef("rotation", ePropertyTypes.ptDouble));
				m_oFields.Add(new cFieldDef("justification", ePropertyTypes.ptInteger));
				m_oFields.Add(new cFieldDef("rgbcolor", ePropertyTypes.ptInteger));
				m_oFields.Add(new cFieldDef("symbol", ePropertyTypes.ptString, 255));
				m_oFields.Add(new cFieldDef("xscale", ePropertyTypes.ptDouble));
				m_oFields.Add(new cFieldDef("yscale", ePropertyTypes.ptDouble));
			}
			return m_oFields;
		}

		/// <summary>
		///		Gets the count of the records the instance has
		/// </summary>
		/// <returns>Returns the count of available records</returns>
		public override int GetRecordCount()
		{
			if ((m_oFstream == null) || (m_iRecordCount > 0)) return m_iRecordCount;

			bool bTryToReadHeader = false;
			int[] pDummy = null;
			if (IGisRecordset.ReadQuadTreeHeader(m_sFileName, ref m_oExtent, ref m_iRecordCount, ref pDummy))
			{
				if (pDummy != null && m_iRecordCount > 0)
				{
					m_mElmsIpos = new ArrayList(m_iRecordCount);
					m_mElmsIpos.AddRange(pDummy);
					pDummy = null;
					bTryToReadHeader = true;
				}
				else { m_iRecordCount = 0; m_oExtent.Dummy(); }
			}

			// Initialize
			if (m_mElmsIpos == null) m_mElmsIpos = new ArrayList();

			// Check I am not at the end of the file
			if (m_oFstream.Position >= m_oFstream.Length) return 0;

			// Scan count of records
			long iPrevPos = m_oFstream.Position;
			// From the start of the file and of the parser's buffer (a file opened before left its own)
			SetFileFpos(0);

			// Parser helper
			long iFposCode = -1;
			long iCompleteLength = m_oFstream.Length;

			// Load first entry allways
			int iCurDxfCode = dxfparser_read_dxfcode();

			// Parser
			bool bReadExtents = false;
			bool bStopScan = false;
			while (!bStopScan && m_oDxfParser.iGlbPosFile < iCompleteLength)
			{
				m_oDxfParser.CurrDxfCode = iCurDxfCode;
				iFposCode = m_oDxfParser.iGlbPosFile;
				iCurDxfCode = dxfparser_read_dxfgroup();
				if (bReadExtents) { m_pGlbsFpos[1] = (int)iFposCode; bReadExtents = false; }

				// parser state M/C
				switch (_cDxfParserInfo.GetEntityDxfType(m_oDxfParser.pDxfValues[0]))
				{
					case _cDxfParserInfo.DL_SECTION:
						// skeep section
						if (string.Compare(m_oDxfParser.pDxfValues[2], "ENTITIES") == 0) { m_pGlbsFpos[2] = (int)iFposCode; }
						break;
					case _cDxfParserInfo.DL_ENDSEC:
						if (m_pGlbsFpos[2] != 0 && m_pGlbsFpos[3] == 0) { m_pGlbsFpos[3] = (int)iFposCode; }
						break;
					case _cDxfParserInfo.DL_LAYER:
						{
							//0
							//LAYER
							//2
							//0
							//70
							//0
							//62
							//7
							//6
							//CONTINUOUS
							_cDxfLayer lay = new _cDxfLayer();
							lay.LayerName = dxfparser_toString(2);
							lay.TLineName = dxfparser_toString(6);
							lay.Color = (byte)dxfparser_toInt32(62);
							lay.Flags = (byte)dxfparser_toInt32(70);
							if (!m_mDxfLayers.ContainsKey(lay.LayerName)) m_mDxfLayers.Add(lay.LayerName, lay);
						}
						break;
					case _cDxfParserInfo.DL_SETTING:
						{
							if (m_oDxfParser.pDxfValues[0] == "$EXTMIN")
							{
								m_pGlbsFpos[0] = (int)iFposCode; bReadExtents = true;
								double d = 0;
								d = dxfparser_toDouble(10); if (d != 1e+20) m_oExtent.xLow = d;
								d = dxfparser_toDouble(20); if (d != 1e+20) m_oExtent.yLow = d;
								d = dxfparser_toDouble(30); if (d != 1e+20) m_oExtent.zLow = d;
								if ((int)m_eDxfVersion < (int)eDxfVersionTypes.VER_R12) m_oExtent.zLow = double.NaN;	// R10 doesn't handle 3D
							}
							else if (m_oDxfParser.pDxfValues[0] == "$EXTMAX")
							{
								bReadExtents = true;
								double d = 0;
								d = dxfparser_toDouble(10); if (d != -1e+20) m_oExtent.xHigh = d;
								d = dxfparser_toDouble(20); if (d != -1e+20) m_oExtent.yHigh = d;
								d = dxfparser_toDouble(30); if (d != -1e+20) m_oExtent.zHigh = d;
								if ((int)m_eDxfVersion < (int)eDxfVersionTypes.VER_R12) m_oExtent.zHigh = double.NaN;	// R10 doesn't handle 3D
							}
							else if (m_oDxfParser.pDxfValues[0] == "$ACADVER")
							{
								// For the current version
								string sCurDxfVer = dxfparser_toString(1);
								if (string.Compare(sCurDxfVer, "AC1006") == 0) m_eDxfVersion = eDxfVersionTypes.VER_R10;
								else if (string.Compare(sCurDxfVer, "AC1009") == 0) m_eDxfVersion = eDxfVersionTypes.VER_R12;
								else if (string.Compare(sCurDxfVer, "AC1012") == 0) m_eDxfVersion = eDxfVersionTypes.VER_R13;
								else if (string.Compare(sCurDxfVer, "AC1014") == 0) m_eDxfVersion = eDxfVersionTypes.VER_R14;
								else if (string.Compare(sCurDxfVer, "AC1015") == 0) m_eDxfVersion = eDxfVersionTypes.VER_2000;
								else if (string.Compare(sCurDxfVer, "AC1016") == 0) m_eDxfVersion = eDxfVersionTypes.VER_2002;
							}
							else if (m_oDxfParser.pDxfValues[0] == "$HANDSEED") m_pGlbsFpos[4] = (int)iFposCode;
						}
						break;
					// SUPPORTED entities
					case _cDxfParserInfo.DL_ENTITY_POINT:
					case _cDxfParserInfo.DL_ENTITY_LINE:
					case _cDxfParserInfo.DL_ENTITY_POLYLINE:	// R10
					case _cDxfParserInfo.DL_ENTITY_LWPOLYLINE:	// R > 12
					case _cDxfParserInfo.DL_ENTITY_ARC:
					case _cDxfParserInfo.DL_ENTITY_CIRCLE:
					case _cDxfParserInfo.DL_ENTITY_ELLIPSE:
					case _cDxfParserInfo.DL_ENTITY_INSERT:
					case _cDxfParserInfo.DL_ENTITY_TEXT:
					case _cDxfParserInfo.DL_ENTITY_MTEXT:
						if (m_pGlbsFpos[2] != 0) // in ENTITIES section
						{
							if (bTryToReadHeader && m_pGlbsFpos[3] != 0) { bStopScan = true; break; } // records already known from the header
							else if (!bTryToReadHeader)
							{
								// Append cached records FPOS
								m_mElmsIpos.Add((int)iFposCode);
								m_iRecordCount++;
							}
						}
						break;
					default:
						// DXF GENERAL and UNSUPPORTED ENTITIES continue
						break;
				}
			}

			m_oFstream.Seek(iPrevPos, SeekOrigin.Begin);
			return m_iRecordCount;
		}

		/// <summary>
		///		Gets the user defined properties values for this instance
		/// </summary>
		/// <param name="index">The number of the field which the value will be loaded from.</param>
		/// <returns>
		///		Returns the property value as a object instance; depending on the source handler this 
		///		could be double[], Int32[], String[] or whatelse which is specified inside the method documentation
		/// </returns>
		public override object GetFieldValue(int index)
		{
			switch (index)
			{
				case 0: return -1;
				case 1:
					{
						// fpos
						return m_mElmsIpos != null ? (int)m_mElmsIpos[m_iRecordIndex] : -1;
					}
				case 2:
					{
						// feature as: 100000*Layer + 100*Color + 1*EntityType
						int iType = 0;
						eGeometryStates eState;
						eGeometryTypes eGeomType = _cDxfParserInfo.GetEntityType(m_oDxfParser.pDxfValues[0], dxfparser_toInt32(70), out eState);
						// if TYPE IS OTHERS UNSUPPORTED THIS WILL BE HANDLED FOR POLYLINE OR POLYGON
						if ((eState & eGeometryStates.Pointed) != 0) iType = 2;
						else if ((eState & eGeometryStates.Donuted) != 0) iType = 11;
						else if ((eState & eGeometryStates.Circled) != 0) iType = 15;
						else if ((eState & eGeometryStates.Arced) != 0) iType = 16;
						else if ((eState & eGeometryStates.Labeled) != 0) iType = 17;
						else
						{
							switch (eGeomType)
							{
								case eGeometryTypes.gvtPoint : iType = 3; break;
								case eGeometryTypes.gvtPolyLine : iType = 12; break;
								default: iType = 14; break;
							}
						}
						return 100000*ClassHelper.ToInt32(dxfparser_toString(8)) + 100*dxfparser_toInt32(62) + iType;
					}
				case 3: return 9999;
				case 4:
					{
						// attributes
						return new int[] { 1, 9999 };
					}
				case 5:
					{
						// layer
						return dxfparser_toString(8);
					}
				case 6:
					{
						// color
						return dxfparser_toInt32(62);
					}
				case 14:
					{
						// rgbcolor
						int r = 0, g = 0, b = 0;
						// No colour group means BYLAYER (256), the layer's colour.
						int iClr = dxfparser_toInt32(62, 256);
						if (iClr == 256)
						{
							_cDxfLayer lay = m_mDxfLayers[dxfparser_toString(8)] as _cDxfLayer;
							iClr = lay == null ? 0 : lay.Color;
						}
						r = (int)(255 * dxfColors[iClr, 0]);
						g = (int)(255 * dxfColors[iClr, 1]);
						b = (int)(255 * dxfColors[iClr, 2]);
						int iRGBClr = ClassHelper.ToRGB((byte)r, (byte)g, (byte)b);
						return iRGBClr < ms_iFalseBkColor ? iRGBClr : 0;
					}
				case 7:
					{
						// style
						return 0;
					}
				case 8:
					{
						// weight
						return 1;	// NO DXF weight handler yet
					}
				case 15:
					{
						// symbol
						if (m_oDxfParser.CurrDxfCode != _cDxfParserInfo.DL_ENTITY_INSERT) return string.Empty;
						return dxfparser_toString(2);
					}
				case 16:
					{
						// xscale
						switch (m_oDxfParser.CurrDxfCode)
						{
							case _cDxfParserInfo.DL_ENTITY_INSERT : { double h = dxfparser_toDouble(41); return h > 0 ? h : 1; }
							case _cDxfParserInfo.DL_ENTITY_ARC :
							case _cDxfParserInfo.DL_ENTITY_CIRCLE :
							case _cDxfParserInfo.DL_ENTITY_ELLIPSE : { double h = dxfparser_toDouble(40); return h > 0 ? h : 1; }
							default: return -1d;
						}
					}
				case 17:
					{
						// yscale
						switch (m_oDxfParser.CurrDxfCode)
						{
							case _cDxfParserInfo.DL_ENTITY_INSERT : { double h = dxfparser_toDouble(42); return h > 0 ? h : 1; }
							case _cDxfParserInfo.DL_ENTITY_ARC :
							case _cDxfParserInfo.DL_ENTITY_CIRCLE :
							case _cDxfParserInfo.DL_ENTITY_ELLIPSE : { double h = dxfparser_toDouble(40); return h > 0 ? h : 1; }
							default: return -1d;
						}
					}
				case 11:
					{
						// font
						return "Arial";
					}
				case 9:
					{
						// text
						string sVal = dxfparser_toString(1);
						if (sVal.Length > 9 && string.Compare(sVal.Substring(0, 9), "_INSERT: ", true) == 0) sVal = sVal.Substring(9);
						return sVal;
					}
				case 10:
					{
						// height
						return dxfparser_toDouble(40);
					}
				case 13:
					{
						// justification
						return dxfparser_toInt32(72);
					}
				case 12:
					{
						// rotation
						switch (m_oDxfParser.CurrDxfCode)
						{
							case _cDxfParserInfo.DL_ENTITY_ARC :
							case _cDxfParserInfo.DL_ENTITY_CIRCLE :
							case _cDxfParserInfo.DL_ENTITY_ELLIPSE : return 0d;
							default: return dxfparser_toDouble(50);
						}
					}
				default: return 0;
			}
		}

		/// <summary>
		///		Move the record set position to the specified index,
		///		later you will retrieve it with overloads of GetShape
		/// </summary>
		/// <param name="index">The index to load the element to memory</param>
		public override void MoveTo(int index)
		{
			SetCurrentFpos(index);
		}

		/// <summary>
		///		Gets the type of the shape defined for this source
		/// </summary>
		/// <returns>Returns a cGisEnums.ShapeFileTypes instance defined for this file source</returns>
		public override eShapeFileType GetShapeType()
		{
			return eShapeFileType.MultiPatch;
		}

		/// <summary>
		///		Copies the file positions of all of the records into an array
		/// </summary>
		/// <param name="ppFposArray">The array to fill with the records positions</param>
		/// <param name="bAssignMemory">Specify if the array should be allocated by this method</param>
		/// <returns>Returns a boolean indicating the success loading the positions</returns>
		public override bool LoadFposArray(ref int[] ppFposArray, bool bAssignMemory)
		{
			GetRecordCount();
			if (m_oFstream == null || m_iRecordCount <= 0) return false;

			// Write the updated extent, as it moves the records positions
			WriteExtentHeader(m_oExtent);
			try
			{
				if (bAssignMemory) ppFposArray = new int[m_iRecordCount];
				m_mElmsIpos.CopyTo(0, ppFposArray, 0, m_iRecordCount);
				return true;
			}
			catch (Exception) { return false; }
		}

		/// <summary>
		///		Gets the Extent of all loaded records so far
		/// </summary>
		/// <returns>Returns the Extent instance filled with the higher and lower coordinates defined for this feature set source</returns>
		public override cExtent GetExtent()
		{
			GetRecordCount();
			return m_oExtent;
		}

		/// <summary>
		///		Gets the information needed to allocate a gvElement instance
		/// </summary>
		/// <param name="index">The number of the record of the source</param>
		/// <param name="oElement">Object instance to create</param>
		/// <returns>Returns a boolean indicating the success loading the element. Coordinates and geometry are always ommited</returns>
		public override bool GetElementDef(int index, cElement oElement)
		{
			if (m_oFstream == null) return false;
			if (!SetCurrentFpos(index)) return false;

			switch (_cDxfParserInfo.GetEntityDxfType(m_oDxfParser.pDxfValues[0]))
			{
				case _cDxfParserInfo.DL_ENTITY_ARC :
					{
						cElement oArc = cEllipse.CreateArc(new tPoint3D(dxfparser_toDouble(10), dxfparser_toDouble(20), dxfparser_toDouble(30)),
							dxfparser_toDouble(40), Math2.ToRadians(dxfparser_toDouble(50)), Math2.ToRadians(dxfparser_toDouble(51)));
						oElement.Type = eGeometryTypes.gvtPolyLine;
						oElement.State |= eGeometryStates.Arced;
						oElement.Geometry.NumPoints = oArc.Geometry.NumPoints;
						oElement.pExtent.Copy(oArc.GetExtent());
						break;
					}
				case _cDxfParserInfo.DL_ENTITY_CIRCLE :
				case _cDxfParserInfo.DL_ENTITY_ELLIPSE :
					{
						cElement oCircle = cEllipse.CreateCircle(new tPoint3D(dxfparser_toDouble(10), dxfparser_toDouble(20), dxfparser_toDouble(30)),
							dxfparser_toDouble(40), true);
						oElement.Type = eGeometryTypes.gvtPolygon;
						oElement.State |= eGeometryStates.Circled;
						oElement.Geometry.NumPoints = oCircle.Geometry.NumPoints;
						oElement.pExtent.Copy(oCircle.GetExtent());
						break;
					}
				case _cDxfParserInfo.DL_ENTITY_POINT:
					{
						oElement.Type = eGeometryTypes.gvtPoint;
						oElement.Geometry.NumPoints = 1;
						oElement.pExtent.xLow = oElement.pExtent.xHigh = dxfparser_toDouble(10);
						oElement.pExtent.yLow = oElement.pExtent.yHigh = dxfparser_toDouble(20);
						oElement.pExtent.zLow = oElement.pExtent.zHigh = dxfparser_toDouble(30);
						break;
					}
				case _cDxfParserInfo.DL_ENTITY_INSERT:
					{
						oElement.Type = eGeometryTypes.gvtPoint;
						oElement.State |= eGeometryStates.Pointed;
						oElement.Geometry.NumPoints = 1;
						oElement.pExtent.xLow = oElement.pExtent.xHigh = dxfparser_toDouble(10);
						oElement.pExtent.yLow = oElement.pExtent.yHigh = dxfparser_toDouble(20);
						oElement.pExtent.zLow = oElement.pExtent.zHigh = dxfparser_toDouble(30);
						break;
					}
				case _cDxfParserInfo.DL_ENTITY_LINE : // >= R10
					{
						oElement.Type = eGeometryTypes.gvtPolyLine;
						oElement.Geometry.NumPoints = 2;
						// The end point may lie left of, below or under the start point
						oElement.pExtent.xLow = Math.Min(dxfparser_toDouble(10), dxfparser_toDouble(11));
						oElement.pExtent.yLow = Math.Min(dxfparser_toDouble(20), dxfparser_toDouble(21));
						oElement.pExtent.zLow = Math.Min(dxfparser_toDouble(30), dxfparser_toDouble(31));
						oElement.pExtent.xHigh = Math.Max(dxfparser_toDouble(10), dxfparser_toDouble(11));
						oElement.pExtent.yHigh = Math.Max(dxfparser_toDouble(20), dxfparser_toDouble(21));
						oElement.pExtent.zHigh = Math.Max(dxfparser_toDouble(30), dxfparser_toDouble(31));
						break;
					}
				case _cDxfParserInfo.DL_ENTITY_POLYLINE : // R10
					{
						// Check for polyline explicit extent
						bool bIsClosedPolyLine = (dxfparser_toInt32(70) & 1) == 1;
						oElement.Type = bIsClosedPolyLine ? eGeometryTypes.gvtPolygon : eGeometryTypes.gvtPolyLine;
						// Increase Z for levelled entities
						double dWeigth = dxfparser_toDouble(30);
						dxfparser_read_dxfgroup();
						// The vertices are counted from zero, also in an element reused from another record
						oElement.Geometry.NumPoints = 0;
						while (_cDxfParserInfo.GetEntityDxfType(m_oDxfParser.pDxfValues[0]) == _cDxfParserInfo.DL_ENTITY_VERTEX)
						{
							EnsureCoorsBuffer(oElement.Geometry.NumPoints + 1);
							ms_pCoorsBuffer[oElement.Geometry.NumPoints].x = dxfparser_toDouble(10);
							ms_pCoorsBuffer[oElement.Geometry.NumPoints].y = dxfparser_toDouble(20);
							ms_pCoorsBuffer[oElement.Geometry.NumPoints].z = dxfparser_toDouble(30);
							if (ms_pCoorsBuffer[oElement.Geometry.NumPoints].z == 0 && ms_pCoorsBuffer[oElement.Geometry.NumPoints].z < dWeigth)
								ms_pCoorsBuffer[oElement.Geometry.NumPoints].z += dWeigth;
							oElement.Geometry.NumPoints++;
							dxfparser_read_dxfgroup();
						}
						// Add extents
						oElement.pExtent.Dummy3D();
						for (int i=0; i<oElement.Geometry.NumPoints; i++)
							oElement.pExtent.Add(ms_pCoorsBuffer[i]);
						// Check if polyline should be closed and is not
						if (bIsClosedPolyLine && oElement.Geometry.NumPoints > 0 &&
							tPoint3D.CmpDp3dTol(ms_pCoorsBuffer[0], ms_pCoorsBuffer[oElement.Geometry.NumPoints-1]) == false)
							oElement.Geometry.NumPoints += 1;
						break;
					}
				case _cDxfParserInfo.DL_ENTITY_LWPOLYLINE : // R > 12
					{
						// Check for polyline explicit extent
						bool bIsClosedPolyLine = (dxfparser_toInt32(70) & 1)  != 0;
						oElement.Type = bIsClosedPolyLine ? eGeometryTypes.gvtPolygon : eGeometryTypes.gvtPolyLine;
						// Browse number of vertices
						oElement.Geometry.NumPoints = dxfparser_toInt32(90);
						if (oElement.Geometry.NumPoints < 0) oElement.Geometry.NumPoints = 0;
						int iFpos = (int)m_mElmsIpos[m_iRecordIndex];
						SetFileFpos(iFpos);
						dxfparser_read_dxfgroup(10);
						for (int i=0, j=oElement.Geometry.NumPoints; i<j; i++)
						{
							if (m_oDxfParser.iGlbPosFile >= m_oFstream.Length) { oElement.Geometry.NumPoints = i; break; }
							EnsureCoorsBuffer(i + 1);
							dxfparser_read_dxfelem(-10);
							ms_pCoorsBuffer[i].x = dxfparser_toDouble(10);
							ms_pCoorsBuffer[i].y = dxfparser_toDouble(20);
							ms_pCoorsBuffer[i].z = dxfparser_toDouble(30);
						}
						// Add extents
						oElement.pExtent.Dummy3D();
						for (int i=0; i<oElement.Geometry.NumPoints; i++)
							oElement.pExtent.Add(ms_pCoorsBuffer[i]);
						// Check if polyline should be closed and is not
						if (bIsClosedPolyLine && oElement.Geometry.NumPoints > 0 &&
							tPoint3D.CmpDp3dTol(ms_pCoorsBuffer[0], ms_pCoorsBuffer[oElement.Geometry.NumPoints-1]) == false)
							oElement.Geometry.NumPoints += 1;
						break;
					}
				case _cDxfParserInfo.DL_ENTITY_TEXT :
				case _cDxfParserInfo.DL_ENTITY_MTEXT :
					{
						oElement.Type = eGeometryTypes.gvtPoint;
						oElement.State |= eGeometryStates.Labeled;
						oElement.Geometry.NumPoints = 1;
						// Texts written as symbol inserts are handled as pointed elements
						string sVal = dxfparser_toString(1);
						if (sVal.Length > 9 && string.Compare(sVal.Substring(0, 9), "_INSERT: ", true) == 0)
						{
							oElement.State &= ~eGeometryStates.Labeled;
							oElement.State |= eGeometryStates.Pointed;
						}
						oElement.pExtent.xLow = dxfparser_toDouble(10);
						oElement.pExtent.yLow = dxfparser_toDouble(20);
						oElement.pExtent.zLow = dxfparser_toDouble(30);
						oElement.pExtent.xHigh = dxfparser_toDouble(11);
						oElement.pExtent.yHigh = dxfparser_toDouble(21);
						oElement.pExtent.zHigh = dxfparser_toDouble(31);
						if (oElement.pExtent.xHigh < oElement.pExtent.xLow) oElement.pExtent.xHigh = oElement.pExtent.xLow;
						if (oElement.pExtent.yHigh < oElement.pExtent.yLow) oElement.pExtent.yHigh = oElement.pExtent.yLow;
						if (oElement.pExtent.zHigh < oElement.pExtent.zLow) oElement.pExtent.zHigh = oElement.pExtent.zLow;
						break;
					}
				default:
					{
						// UNKNOWN
						oElement.Type = eGeometryTypes.gvtNone;
						break;
					}
			}

			return (oElement.Type != eGeometryTypes.gvtNone);
		}

		/// <summary>
		///		Gets the information of a specified record
		/// </summary>
		/// <param name="index">The number of the record of the source</param>
		/// <param name="oElement">Object instance to fill with informtion</param>
		/// <param name="bReadingProperties">Specify if the gvElement instance should be loaded with this records properies array</param>
		/// <returns>Returns a boolean indicating the success loading the element</returns>
		public override bool GetElement(int index, cElement oElement, bool bReadingProperties)
		{
			if (m_oFstream == null) return false;
			bool bResult = true;
			if (!SetCurrentFpos(index)) return false;

			// Bind user properties
			if (bReadingProperties) 
			{
				if (!GetElementProps(index, oElement)) return false;
			}

			// Geometry check
			if (oElement.Geometry.NumPoints > 0 && oElement.Geometry.pPoints != null)
			{
				try
				{
					// parser state M/C
					switch (_cDxfParserInfo.GetEntityDxfType(m_oDxfParser.pDxfValues[0]))
					{
						// SUPPORTED entities
						case _cDxfParserInfo.DL_ENTITY_ARC :
							{
								cElement oArc = cEllipse.CreateArc(new tPoint3D(dxfparser_toDouble(10), dxfparser_toDouble(20), dxfparser_toDouble(30)),
									dxfparser_toDouble(40), Math2.ToRadians(dxfparser_toDouble(50)), Math2.ToRadians(dxfparser_toDouble(51)));
								oElement.Geometry.pPoints = oArc.Geometry.pPoints;
								break;
							}
						case _cDxfParserInfo.DL_ENTITY_CIRCLE :
						case _cDxfParserInfo.DL_ENTITY_ELLIPSE :
							{
								cElement oCircle = cEllipse.CreateCircle(new tPoint3D(dxfparser_toDouble(10), dxfparser_toDouble(20), dxfparser_toDouble(30)),
									dxfparser_toDouble(40), true);
								oElement.Geometry.pPoints = oCircle.Geometry.pPoints;
								break;
							}
						case _cDxfParserInfo.DL_ENTITY_POINT:
						case _cDxfParserInfo.DL_ENTITY_INSERT:
						case _cDxfParserInfo.DL_ENTITY_MTEXT:
						case _cDxfParserInfo.DL_ENTITY_TEXT:
							{
								oElement.Geometry.pPoints[0].x = dxfparser_toDouble(10);
								oElement.Geometry.pPoints[0].y = dxfparser_toDouble(20);
								oElement.Geometry.pPoints[0].z = dxfparser_toDouble(30);
								break;
							}
						case _cDxfParserInfo.DL_ENTITY_LINE : // >= R10
							{
								oElement.Geometry.pPoints[0].x = dxfparser_toDouble(10);
								oElement.Geometry.pPoints[0].y = dxfparser_toDouble(20);
								oElement.Geometry.pPoints[0].z = dxfparser_toDouble(30);
								oElement.Geometry.pPoints[1].x = dxfparser_toDouble(11);
								oElement.Geometry.pPoints[1].y = dxfparser_toDouble(21);
								oElement.Geometry.pPoints[1].z = dxfparser_toDouble(31);
								break;
							}
						case _cDxfParserInfo.DL_ENTITY_POLYLINE : // R10
							{
//								Attributes
//								70  -> Polyline flag (bit-coded); default is 0
//								1   -> This is a closed polyline (or a polygon mesh closed in the M direction)
//								2   -> Curve-fit vertices have been added
//								4   -> Spline-fit vertices have been added
//								8   -> This is a 3D polyline
//								16  -> This is a 3D polygon mesh
//								32  -> The polygon mesh is closed in the N direction
//								64  -> The polyline is a polyface mesh
//								128 -> The linetype pattern is generated continuously around the vertices of this polyline

								// Increase Z for levelled entities
								double dWeigth = dxfparser_toDouble(30);
								dxfparser_read_dxfgroup();
								int iPo=0;
								while (_cDxfParserInfo.GetEntityDxfType(m_oDxfParser.pDxfValues[0]) == _cDxfParserInfo.DL_ENTITY_VERTEX)
								{
									oElement.Geometry.pPoints[iPo].x = dxfparser_toDouble(10);
									oElement.Geometry.pPoints[iPo].y = dxfparser_toDouble(20);
									oElement.Geometry.pPoints[iPo].z = dxfparser_toDouble(30);
									if (oElement.Geometry.pPoints[iPo].z == 0 && oElement.Geometry.pPoints[iPo].z < dWeigth)
										oElement.Geometry.pPoints[iPo].z += dWeigth;
									iPo++;
									dxfparser_read_dxfgroup();
								}
								// Check if polyline should be closed and is not
								if (oElement.Type == eGeometryTypes.gvtPolygon)
								{
									if (tPoint3D.CmpDp3dTol(oElement.Geometry.pPoints[0], oElement.Geometry.pPoints[oElement.Geometry.NumPoints-1]) == false)
										oElement.Geometry.pPoints[oElement.Geometry.NumPoints-1] = oElement.Geometry.pPoints[0];
									// Close it now
									cPart oPart = new cPart(oElement.Geometry, 0);
									// Close it anticlockwise
									if (oPart.IsCCW()) oPart.SwapPoints();
								}
								break;
							}
						case _cDxfParserInfo.DL_ENTITY_LWPOLYLINE : // R > 12
							{
								//90 --> Number of vertices
								//70 --> Polyline flag (bit-coded); default is 0:
								//		1 = Closed; 128 = Plinegen
								int iNumVertex = dxfparser_toInt32(90);
								int iFpos = (int)m_mElmsIpos[m_iRecordIndex];
								this.SetFileFpos(iFpos);
								dxfparser_read_dxfgroup(10);
								for (int i=0, j=iNumVertex; i<j; i++)
								{
									dxfparser_read_dxfelem(-10);
									oElement.Geometry.pPoints[i].x = dxfparser_toDouble(10);
									oElement.Geometry.pPoints[i].y = dxfparser_toDouble(20);
									oElement.Geometry.pPoints[i].z = dxfparser_toDouble(30);
								}

								// Check if polyline should be closed and is not
								if (oElement.Type == eGeometryTypes.gvtPolygon)
								{
									if (tPoint3D.CmpDp3dTol(oElement.Geometry.pPoints[0], oElement.Geometry.pPoints[oElement.Geometry.NumPoints-1]) == false)
										oElement.Geometry.pPoints[oElement.Geometry.NumPoints-1] = oElement.Geometry.pPoints[0];
									// Close it now
									cPart oPart = new cPart(oElement.Geometry, 0);
									// Close it anticlockwise
									if (oPart.IsCCW()) oPart.SwapPoints();
								}
								break;
							}
						default:
							{
								bResult = false;
								break;
							}
					}
				}
				catch (Exception error)
				{
					System.Diagnostics.Debug.WriteLine(error.Message);
					bResult = false;
				}
			}

			return bResult;
		}

		/// <summary>
		///		Appends a new element to the source, it also handles and updates automatically internal fields
		///		of identification, user data properties, feature id and other system data fields. If you
		///		want to avoid automatic updates of this type of internal fields, you should use a cRecordset instance
		/// </summary>
		/// <param name="oElement">Element instance to be saved to disk source</param>
		/// <param name="oUseProperties">If omitted user properties of the instance will be used instead</param>
		/// <returns>Returns the assigned index of the record created, or -1 is something goes wrong</returns>
		public override int AppendElement(cElement oElement, cProperty[] oUseProperties)
		{
			// Write the element and save the new FPOS for this element
			int iFpos = WriteElement(oElement, oUseProperties, -1, -1, -1);
			if (iFpos != -1)
			{
				// Append cached records FPOS
				m_mElmsIpos.Add(iFpos);
				this.m_iRecordCount++;
				return iFpos;
			}
			return -1;
		}

		/// <summary>
		///		Updates a element from the feature source, it also handles and updates automatically internal fields
		///		of identification, dates and other system data fields. If you
		///		want to avoid automatic updates of this type of internal fields, you should use a cRecordset instance
		/// </summary>
		/// <param name="index">The index of the record to to modify</param>
		/// <param name="oElement">Element instance to be saved to disk source, usuallly the element is retrieved with a search/executesql operation</param>
		/// <param name="oUseProperties">If omitted user properties of the instance will be used instead</param>
		/// <returns>Returns the assigned index of the record after modifications, or -1 is something goes wrong</returns>
		public override int UpdateElement(int index, cElement oElement, cProperty[] oUseProperties)
		{
			if (index < 0 || index >= m_mElmsIpos.Count || (int)m_mElmsIpos[index] == -1) return -1;
			// Get rec fpos
			int iOldRecFpos = (int)m_mElmsIpos[index];
			// Get next rec fpos for offsetting in the new fpos
			int iNextRecFpos = GetNextFpos(index);
			// Write the element and save the new FPOS for this element
			int iFpos = WriteElement(oElement, oUseProperties, index, iOldRecFpos, iNextRecFpos);
			if (iFpos != -1)
			{
				// Update cached records FPOS
				m_mElmsIpos[index] = iFpos;
				return iFpos;
			}
			return -1;
		}

		/// <summary>
		///		Deletes a specified record from within the source
		/// </summary>
		/// <param name="index">The element's finder index to be deleted from data source</param>
		/// <returns>Returns a boolean indicating the success deleting the element from source</returns>
		public override bool DeleteElement(int index)
		{
			if (index < 0 || index >= m_mElmsIpos.Count || (int)m_mElmsIpos[index] == -1) return false;
			// Get rec fpos
			int iOldRecFpos = (int)m_mElmsIpos[index];
			// Get next rec fpos for offsetting in the new fpos
			int iNextRecFpos = GetNextFpos(index);
			int iFpos = WriteElement(null, null, index, iOldRecFpos, iNextRecFpos);
			if (iFpos != -1)
			{
				// Mark cached records FPOS as deleted
				m_mElmsIpos[index] = -1;
				return true;
			}
			return false;
		}

		/// <summary>
		///		Prepares a gvElement instance to be saved into the source, with all of its required fields
		///		initialized before issueing an append, update, delete or other write-to-file command
		/// </summary>
		/// <param name="oElement">Element instance to be saved to disk source</param>
		/// <param name="oOwnerFile">If omitted, oElement.m_poFather will be used instead</param>
		internal override void PrepareFeatureID(cElement oElement, cGisFile oOwnerFile)
		{
			base.PrepareFeatureID(oElement, oOwnerFile);
			if (oElement.pProperties != null && oElement.Geometry.pPoints != null && oOwnerFile != null)
			{
				cProperty[] pProps = oElement.pProperties;
				int iIndex;
				// Check some required fields for entities
				iIndex = oElement.IndexOfProperty("layer");
				if (iIndex != -1 && (pProps[iIndex].Value == null || pProps[iIndex].Value.ToString().Length <= 0)) pProps[iIndex].Value = "0";
				if ((oElement.State & eGeometryStates.Circled) != 0)
				{
					iIndex = oElement.IndexOfProperty("Radius");
					if (iIndex != -1 && ClassHelper.ToInt32(pProps[iIndex].Value) <= 0) pProps[iIndex].Value = 1.0;
				}
				if ((oElement.State & eGeometryStates.Pointed) != 0)
				{
					iIndex = oElement.IndexOfProperty("xscale");
					if (iIndex != -1 && ClassHelper.ToInt32(pProps[iIndex].Value) <= 0) pProps[iIndex].Value = 1.0;
					iIndex = oElement.IndexOfProperty("yscale");
					if (iIndex != -1 && ClassHelper.ToInt32(pProps[iIndex].Value) <= 0) pProps[iIndex].Value = 1.0;
				}
				if ((oElement.State & (eGeometryStates.Labeled | eGeometryStates.Text)) != 0)
				{
					iIndex = oElement.IndexOfProperty("justification");
					if (iIndex != -1 && ClassHelper.ToInt32(pProps[iIndex].Value) <= 0) pProps[iIndex].Value = 7;
					iIndex = oElement.IndexOfProperty("font");
					if (iIndex != -1 && pProps[iIndex].Type == ePropertyTypes.ptString)
					{
						if (pProps[iIndex].Value == null || pProps[iIndex].Value.ToString().Length <= 0)
							pProps[iIndex].Value = "Arial";
					}
				}
			}
		}
	#endregion

	#region Internal helper methods for DXF round-tripping
		/// <summary>
		///		Sets the place on the file's stream where the next record should be located
		/// </summary>
		/// <param name="index">The new record index that will be used</param>
		/// <returns>Returns A boolean indicating the success on such this metod</returns>
		bool SetCurrentFpos(int index)
		{
			if (m_oFstream != null && (int)m_mElmsIpos[index] != -1)
			{
				int iFpos = (int)m_mElmsIpos[index];
				m_iRecordIndex = index;
				SetFileFpos(iFpos);
				dxfparser_read_dxfgroup();
				m_oDxfParser.CurrDxfCode = _cDxfParserInfo.GetEntityDxfType(m_oDxfParser.pDxfValues[0]);
				return true;
			}
			return false;
		}

		/// <summary>
		///		Gets where the first record after the given one that is not deleted starts
		/// </summary>
		/// <param name="index">The record index</param>
		/// <returns>The fpos of that record, or -1 if there is none (the end of the entities section follows)</returns>
		int GetNextFpos(int index)
		{
			for (int i=index+1; i<m_mElmsIpos.Count; i++)
				if ((int)m_mElmsIpos[i] != -1) return (int)m_mElmsIpos[i];
			return -1;
		}

		/// <summary>
		///		Grows the shared coordinates buffer so it can hold the given count of points
		/// </summary>
		/// <param name="iCount">The count of points that must fit in the buffer</param>
		private static void EnsureCoorsBuffer(int iCount)
		{
			if (iCount <= ms_pCoorsBuffer.Length) return;
			Array.Resize(ref ms_pCoorsBuffer, Math.Max(iCount, ms_pCoorsBuffer.Length * 2));
		}

		/// <summary>
		///		Sets the position of the file and also handles the file buffer reseting
		/// </summary>
		/// <param name="iFpos">The fpos to set</param>
		void SetFileFpos(int iFpos)
		{
			m_oFstream.Position = iFpos;
			m_oDxfParser.iGlbPosFile = iFpos;
			m_oDxfParser.pBufferFile = null;
		}

		/// <summary>
		///		Writes the EOF tag, and sets the writting position to the start of empty files space
		///		after any write-to-file operation
		/// </summary>
		void WriteEmptyEOF()
		{
			WriteEmptyEOF(m_oFstream.Position, (int)(m_oFstream.Length - m_oFstream.Position));
		}

		/// <summary>
		///		Writes the EOF tag, and sets the writting position to the start of empty files space
		///		after any write-to-file operation
		/// </summary>
		void WriteEmptyEOF(long iStartFpos, int iFposLength)
		{
			char[] pNewLine = "\n".ToCharArray();
			this.m_oFstream.Position = iStartFpos;
			for (int i=0, j=iFposLength; i<j; i++)
			{
				m_oFwriter.Write(pNewLine);
			}
		}

		/// <summary>
		///		Updates the information of the spatial extent on the header of the source
		/// </summary>
		/// <param name="oExtent">The cExtent instance to write into dxf file header</param>
		/// <returns>Returns a boolean indicating the success</returns>
		bool WriteExtentHeader(cExtent oExtent)
		{
			if (m_oFwriter == null) return false;
			if ((m_oState & eGeometryStates.Dirty) == 0) return false;
			if (m_pGlbsFpos[1] == 0) return false;	// no extent support

			int iStartFpos = m_pGlbsFpos[0];
			int iEndFpos = m_pGlbsFpos[1];
			long iPrevPos = m_oFstream.Position;
			byte[] pReadFileAfterInsertFpos = ReadFile(iEndFpos, (int)(m_oFstream.Length - iEndFpos));
			// Reset the init of extents string to insert the new extents after it
			m_oFstream.Position = iStartFpos;
			m_oFwriter.Write(string.Format("{0}\n", "$EXTMIN").ToCharArray());
			m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 10\n{0}\n", oExtent.xLow).ToCharArray());
			m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 20\n{0}\n", oExtent.yLow).ToCharArray());
			if ((int)m_eDxfVersion >= (int)eDxfVersionTypes.VER_R12) m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 30\n{0}\n", oExtent.zLow).ToCharArray());
			m_oFwriter.Write(string.Format("  9\n").ToCharArray());
			m_oFwriter.Write(string.Format("{0}\n", "$EXTMAX").ToCharArray());
			m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 10\n{0}\n", oExtent.xHigh).ToCharArray());
			m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 20\n{0}\n", oExtent.yHigh).ToCharArray());
			if ((int)m_eDxfVersion >= (int)eDxfVersionTypes.VER_R12) m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 30\n{0}\n", oExtent.zHigh).ToCharArray());
			m_oFwriter.Write(string.Format("  9\n").ToCharArray());
			// Position of rest un-saved entries of DXF
			iEndFpos = (int)m_oFstream.Position - iEndFpos;

			// Update all of the internal elements fposes of the FPOS array, and update
			// also the latest operation that will follow to get out of the read-file buffer stage
			// (deleted records keep their -1 mark, and the header's tail moves too)
			for (int i=0; i<m_iRecordCount; i++) if ((int)m_mElmsIpos[i] != -1) m_mElmsIpos[i] = (int)m_mElmsIpos[i] + iEndFpos;
			m_pGlbsFpos[1] += iEndFpos;
			m_pGlbsFpos[3] += iEndFpos;
			// Write the rest un-saved stuff
			m_oFwriter.Write(pReadFileAfterInsertFpos);

			// Insert EOF NewLines and reset Fstream position for the pair of open/write things
			WriteEmptyEOF();
			m_oFstream.Position = iPrevPos;
			m_oState &= ~eGeometryStates.Dirty;
			return true;
		}

		/// <summary>
		///		Adds a new element to the datasource file, or replaces or deletes an existing one.
		/// </summary>
		/// <param name="oElement">Element instance to be saved to disk source; if null, inserted value at iElemFpos will be deleted</param>
		/// <param name="oUseProperties">If omitted user properties of the instance will be used instead</param>
		/// <param name="index">The index of the record being updated or deleted, -1 when appending</param>
		/// <param name="iElemFpos">Specifies where to add a new element, if -1 it will be appended at the end of the entities section</param>
		/// <param name="iNextElemFpos">Specifies where the content that follows the written element starts, if -1 the end of the entities section is used</param>
		/// <returns>Returns the start point of the new record, -1 if something goes wrong</returns>
		int WriteElement(cElement oElement, cProperty[] oUseProperties, int index, int iElemFpos, int iNextElemFpos)
		{
			// Without an ENTITIES section there is no place for elements (and position 0 is the file's start)
			if (m_pGlbsFpos[3] == 0) return -1;
			string sTypeName = null;
			if (oElement != null)
			{
				if (oUseProperties == null) oUseProperties = oElement.pProperties;
				if (m_oFwriter == null || oUseProperties == null || oElement.Geometry.pPoints == null) return -1;
				sTypeName = _cDxfParserInfo.GetEntityDxfNameType(oElement);
				if (sTypeName.Length <= 0) return -1;
			}
			else sTypeName = "deleted";
			if (iNextElemFpos == -1) iNextElemFpos = m_pGlbsFpos[3];
			if (iElemFpos == -1) iElemFpos = m_pGlbsFpos[3];
			// Read the file after the point we want to insert
			int i;
			long iPrevPos = m_oFstream.Position;
			byte[] pReadFileAfterInsertFpos = ReadFile(iNextElemFpos, (int)(m_oFstream.Length - iNextElemFpos));
			// Reset the start position to insert the element at this point
			m_oFstream.Position = iElemFpos;

			if (oElement != null)
			{
				// Updates the extent of the file after this writting
				if (this.m_iRecordCount == 0) m_oExtent.Copy(oElement.GetExtent());
				else m_oExtent.Add(oElement.GetExtent());
				// Set the flag to mark that we have modified extents of the file
				m_oState |= eGeometryStates.Dirty;

				// Write the entity
				//0
				//LWPOLYLINE<- entity(first)
				//5<- entitys id gis_id that is unique for each file
				//A2F<- entitys id <<<<
				m_oFwriter.Write(string.Format("{0}\n", sTypeName).ToCharArray());
				string sLayer = string.Empty;
				i = cProperty.IndexOfProperty("layer", oUseProperties);
				if (i != -1) sLayer = oUseProperties[i].Value.ToString();
				if (sLayer.Length <= 0)
				{
					i = cProperty.IndexOfProperty("level", oUseProperties);
					if (i != -1) sLayer = oUseProperties[i].Value.ToString();
				}
				if (sLayer.Length <= 0) sLayer = "0";
				m_oFwriter.Write(string.Format("  8\n{0}\n", sLayer).ToCharArray());
				m_oFwriter.Write(string.Format("  5\n{0:X}\n", iElemFpos).ToCharArray());
				//62
				//3
				i = cProperty.IndexOfProperty("color", oUseProperties);
				int iColor = i != -1 ? ClassHelper.ToInt32(oUseProperties[i].Value) : 256;
				m_oFwriter.Write(string.Format(" 62\n{0}\n", iColor).ToCharArray());
				if (oElement.Type == eGeometryTypes.gvtPolyLine || oElement.Type == eGeometryTypes.gvtPolygon)
				{
					// 40/41
					i = cProperty.IndexOfProperty("weight", oUseProperties);
					int iWeight = i != -1 ? ClassHelper.ToInt32(oUseProperties[i].Value) : 0;
					if (iWeight > 1)
					{
						m_oFwriter.Write(string.Format(" 40\n{0}\n", iWeight).ToCharArray());
						m_oFwriter.Write(string.Format(" 41\n{0}\n", iWeight).ToCharArray());
					}
				}

				// Deltas
				if ((oElement.State & (eGeometryStates.Labeled | eGeometryStates.Text)) != 0)
				{
					i = cProperty.IndexOfProperty("text", oUseProperties);
					string sText = i != -1 ? oUseProperties[i].Value.ToString() : "<- ??? ->";
					i = cProperty.IndexOfProperty("height", oUseProperties);
					double dHeight = i != -1 ? ClassHelper.ToDouble(oUseProperties[i].Value) : 10;
					i = cProperty.IndexOfProperty("rotation", oUseProperties);
					double dRotat = i != -1 ? ClassHelper.ToDouble(oUseProperties[i].Value) : 0;
					i = cProperty.IndexOfProperty("justification", oUseProperties);
					int iJustify = i != -1 ? ClassHelper.ToInt32(oUseProperties[i].Value) : 0;
					// x, y, z
					m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, "  1\n{0}\n", sText).ToCharArray());
					m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 40\n{0}\n", dHeight).ToCharArray());
					m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 50\n{0}\n", dRotat).ToCharArray());
					tPoint3D pPosition1 = oElement.Geometry.pPoints[0];
					m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 10\n{0}\n", pPosition1.x).ToCharArray());
					m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 20\n{0}\n", pPosition1.y).ToCharArray());
					m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 30\n{0}\n", pPosition1.z).ToCharArray());
				}
				else if ((oElement.State & eGeometryStates.Pointed) != 0)
				{
					// '1'= symbol's name
					string sBlockName = string.Empty;
					i = cProperty.IndexOfProperty("symbol", oUseProperties);
					if (i != -1) sBlockName = oUseProperties[i].Value.ToString();
					if (sBlockName.Length <= 0)
					{
						i = cProperty.IndexOfProperty("text", oUseProperties);
						if (i != -1) sBlockName = oUseProperties[i].Value.ToString();
					}
					if (sBlockName.Length <= 0) sBlockName = "<- ??? ->";
					// Deltas
					i = cProperty.IndexOfProperty("rotation", oUseProperties);
					double dRotat = i != -1 ? ClassHelper.ToDouble(oUseProperties[i].Value) : 0;
					i = cProperty.IndexOfProperty("xscale", oUseProperties);
					double dScale = i != -1 ? ClassHelper.ToDouble(oUseProperties[i].Value) : 1;
					i = cProperty.IndexOfProperty("yscale", oUseProperties);
					double dYScale = i != -1 ? ClassHelper.ToDouble(oUseProperties[i].Value) : 1;
					if (sBlockName.Length <= 9 || string.Compare(sBlockName.Substring(0, 9), "_INSERT: ", true) != 0) sBlockName = "_INSERT: " + sBlockName;
					m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, "  1\n{0}\n", sBlockName).ToCharArray());
					// Scale & rotation
					m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 50\n{0}\n", dRotat).ToCharArray());
					m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 40\n{0}\n", dScale).ToCharArray());
					// x, y, z
					tPoint3D pPosition = oElement.Geometry.pPoints[0];
					m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 10\n{0}\n", pPosition.x).ToCharArray());
					m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 20\n{0}\n", pPosition.y).ToCharArray());
					m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 30\n{0}\n", pPosition.z).ToCharArray());
				}
				else if ((oElement.State & eGeometryStates.Circled) != 0 || (oElement.State & eGeometryStates.Arced) != 0)
				{
					// Center, radius and angles of the arc or circle
					tPoint3D pCenter;
					double dRadius, dMinorRadius, dStartAngle, dEndAngle;
					cEllipse.GetArcDef(oElement, oUseProperties, out pCenter, out dRadius, out dMinorRadius, out dStartAngle, out dEndAngle);
					m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 10\n{0}\n", pCenter.x).ToCharArray());
					m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 20\n{0}\n", pCenter.y).ToCharArray());
					m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 30\n{0}\n", pCenter.z).ToCharArray());
					m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 40\n{0}\n", dRadius).ToCharArray());
					if ((oElement.State & eGeometryStates.Arced) != 0)
					{
						// Angles are written in degrees, from the x axis: GetArcDef measures them from the axes
						// turned by the "rotation" property
						i = cProperty.IndexOfProperty("rotation", oUseProperties);
						double dAxes = i != -1 ? ClassHelper.ToDouble(oUseProperties[i].Value) : 0;
						dStartAngle = dStartAngle * Math2._180overPI + dAxes;
						dEndAngle = dEndAngle * Math2._180overPI + dAxes;
						m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 50\n{0}\n", dStartAngle).ToCharArray());
						m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 51\n{0}\n", dEndAngle).ToCharArray());
					}
				}
				else if (oElement.Type == eGeometryTypes.gvtPoint)
				{
					// x, y, z
					tPoint3D pPosition = oElement.Geometry.pPoints[0];
					m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 10\n{0}\n", pPosition.x).ToCharArray());
					m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 20\n{0}\n", pPosition.y).ToCharArray());
					m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 30\n{0}\n", pPosition.z).ToCharArray());
				}
				else
				{
					// "70"= 1:closed/0:open, 128:smooth surface fitted, 8:layer continuous across vertices
					int iFlags = 8;
					if (oElement.Type == eGeometryTypes.gvtPolygon) iFlags |= 1;
					m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 66\n1\n").ToCharArray());
					m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 70\n{0}\n", iFlags).ToCharArray());
					for (i=0; i<oElement.Geometry.NumPoints; i++)
					{
						tPoint3D pVertex = oElement.Geometry.pPoints[i];
						m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, "  0\nVERTEX\n").ToCharArray());
						m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, "  8\n{0}\n", sLayer).ToCharArray());
						m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, "  5\n{0:X}\n", m_oFstream.Position).ToCharArray());
						m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 70\n32\n").ToCharArray());
						m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 10\n{0}\n", pVertex.x).ToCharArray());
						m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 20\n{0}\n", pVertex.y).ToCharArray());
						m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, " 30\n{0}\n", pVertex.z).ToCharArray());
					}
					m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, "  0\nSEQEND\n").ToCharArray());
					m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, "  8\n{0}\n", sLayer).ToCharArray());
					m_oFwriter.Write(string.Format(ClassHelper.EngCultureInfo, "  5\n{0:X}\n", m_oFstream.Position).ToCharArray());
				}
				//0
				m_oFwriter.Write(string.Format("  0\n").ToCharArray());
			}
			iNextElemFpos = oElement != null ? (int)m_oFstream.Position - iNextElemFpos : iElemFpos - iNextElemFpos;
			// Update all of the internal elements fposes of the FPOS array, and update
			// also the latest operation that will follow to get out of the read-file buffer stage
			// (deleted records keep their -1 mark)
			if (index != -1) for (i=index+1; i<m_iRecordCount; i++) if ((int)m_mElmsIpos[i] != -1) m_mElmsIpos[i] = (int)m_mElmsIpos[i] + iNextElemFpos;
			m_pGlbsFpos[3] += iNextElemFpos;
			// Write the rest un-saved stuff
			m_oFwriter.Write(pReadFileAfterInsertFpos);
			// Insert EOF NewLines and reset Fstream position for writing a new element
			WriteEmptyEOF();
			m_oFstream.Position = iPrevPos;

			// Return new fpos to be appended to the datastore
			return iElemFpos;
		}

		/// <summary>
		///		Reads a chunk of binary data from the InputStream to a internal File buffer,
		///		and returns it to the caller routine
		/// </summary>
		/// <param name="iStartFpos">The starting point of the file</param>
		/// <param name="iNumBytes">The number of bytes to read</param>
		/// <returns>Returns the newly read byte array</returns>
		byte[] ReadFile(int iStartFpos, int iNumBytes)
		{
			int iReaded = 0, iOffset = 0;
			byte[] pContent = new byte[iNumBytes];

			long iPrevPos = m_oFstream.Position;
			m_oFstream.Position = iStartFpos;
			while (iNumBytes > 0)
			{
				iReaded = iNumBytes <= _cDxfParserInfo.DL_DXF_STEP_READERFILE ? m_oFreader.Read(pContent, iOffset, iNumBytes) : m_oFreader.Read(pContent, iOffset, _cDxfParserInfo.DL_DXF_STEP_READERFILE);
				iOffset += iReaded;
				iNumBytes -= iReaded;
			}
			m_oFstream.Position = iPrevPos;

			iNumBytes = pContent.GetLength(0);
			iOffset = 0;
			for (iReaded=iNumBytes-1; iReaded>=0; iReaded--) { if (pContent[iReaded] != 10) break; else if (pContent[iReaded] == 10) iOffset++; }
			if (iOffset > 0) pContent = (byte[])ClassHelper.Realloc(pContent, iNumBytes - iOffset);

			return pContent;
		}
	#endregion

	#region Private DXF parser helper methods
		/// <summary>
		///		Reads a group code, returning it as an int and moving the buffer pointer
		///		This stripes the EOF of code as well as white spaces
		/// </summary>
		/// <returns>Returns the integer value of the group code</returns>
		int dxfparser_read_dxfcode()
		{
			string sDxfCode = dxfparser_read_dxfitem();
			if (sDxfCode.Length <= 0) return -1;
			return System.Convert.ToInt32(sDxfCode);
		}

		/// <summary>
		///		Reads the next item line in the buffer.
		///		This stripes the EOF of code as well as white spaces
		/// </summary>
		/// <returns>Returns the string value of the item</returns>
		string dxfparser_read_dxfitem()
		{
			string sBuffer = dxfparser_read_dxfline();
			return dxfparser_strip_wspace(sBuffer);
		}

		/// <summary>
		///		Reads the next line of text in the buffer
		///		This stripes the carriage return characters
		/// </summary>
		/// <returns>Returns the string readed from file</returns>
		string dxfparser_read_dxfline()
		{
			int i, iFileLength;
			for (i=0, iFileLength=(int)m_oFstream.Length; m_oDxfParser.iGlbPosFile < iFileLength;)
			{
				// Read a new chunk from DXF file
				byte pChar;
				if (m_oDxfParser.pBufferFile == null || m_oDxfParser.iBuffPosFile == _cDxfParserInfo.DL_DXF_STEP_READERFILE)
				{
					int iChunkSize = (m_oFstream.Length - m_oDxfParser.iGlbPosFile) >= _cDxfParserInfo.DL_DXF_STEP_READERFILE ? _cDxfParserInfo.DL_DXF_STEP_READERFILE : (int)(m_oFstream.Length - m_oFstream.Position);
					m_oDxfParser.pBufferFile = IGisRecordset.ReadBufferedBytes(this.m_oFreader, iChunkSize);
					m_oDxfParser.iBuffPosFile = 0;
				}

				// Parse it as a dxf interchange file
				pChar = m_oDxfParser.pBufferFile[m_oDxfParser.iBuffPosFile++];
				m_oDxfParser.iGlbPosFile++;
				switch(pChar)
				{
					case 10:
						{
							// Parse the value of the group code, in STRING format
							return ClassHelper.ToString(m_oDxfParser.pBufferLine, 0, i);
						}
					case 13: // Windows!
						{
							// NO BREAK YET!
						}
						break;
					default:
						{
							// Concatenate the value of the group code, in STRING format
							m_oDxfParser.pBufferLine[i++] = (byte)pChar;
						}
						break;
				}
			}
			return ClassHelper.ToString(m_oDxfParser.pBufferLine, 0, i);
		}

		/// <summary>
		///		Strips leading and traling whitespaces and EOF CRLF characters
		/// </summary>
		/// <param name="sBuffer">The buffer to be unbound of spaces, tabs and EOF</param>
		/// <returns>Returns the unwished characters stripped out string buffer</returns>
		private string dxfparser_strip_wspace(string sBuffer)
		{
			try
			{
				if (sBuffer != null && sBuffer.Length > 0) return sBuffer.Trim(new Char[] {' ', '\t', '\r', '\n', '\0'});
				else return string.Empty;
			}
			catch (Exception e) { System.Diagnostics.Debug.WriteLine(e.Message); return string.Empty; }
		}

		/// <summary>
		///		Reads a full entity: its name and all of its groups until
		///		the next entity or the group code 9 is reached.
		/// </summary>
		/// <returns>
		///		the last group code that was read.
		/// </returns>
		int dxfparser_read_dxfgroup()
		{
			return dxfparser_read_dxfgroup(9);
		}

		/// <summary>
		///		Reads a full entity: its name and all of its groups until
		///		the next entity or the specified group code is reached.
		/// </summary>
		/// <returns>
		///		the last group code that was read.
		/// </returns>
		int dxfparser_read_dxfgroup(int iDxfCodeStopper)
		{
			m_oDxfParser.pDxfValues[0] = dxfparser_read_dxfitem();
			return dxfparser_read_dxfelem(iDxfCodeStopper);
		}

		/// <summary>
		///		Reads the groups of an entity until the next entity
		///		or the group code 9 is reached.
		/// </summary>
		/// <returns>
		///		the last group code that was read.
		/// </returns>
		int dxfparser_read_dxfelem()
		{
			return dxfparser_read_dxfelem(9);
		}

		/// <summary>
		///		Reads the groups of an entity until the next entity
		///		or the specified group code is reached. A negative stopper means
		///		that its group code was already read.
		/// </summary>
		/// <returns>
		///		the last group code that was read.
		/// </returns>
		int dxfparser_read_dxfelem(int iDxfCodeStopper)
		{
			m_oDxfParser.Clear();
			int iCode = (iDxfCodeStopper < 0 ? 9999 : dxfparser_read_dxfcode());
			for (int iFileLength=(int)m_oFstream.Length; m_oDxfParser.iGlbPosFile < iFileLength && iCode != 0 && iCode != Math.Abs(iDxfCodeStopper); iCode = dxfparser_read_dxfcode())
			{
				string sVal = dxfparser_read_dxfline();
				if (iCode == 9999) iCode = Math.Abs(iDxfCodeStopper);
				if (iCode >= 0 && iCode < _cDxfParserInfo.DL_DXF_MAXGROUPCODE) m_oDxfParser.pDxfValues[iCode] = sVal;
			}
			return iCode;
		}

		/// <summary>
		///		Returns the array element of pDxfValue's index with no parameters conversion
		/// </summary>
		/// <param name="iDxfCode">Array index</param>
		/// <returns>Array element</returns>
		string dxfparser_toString(int iDxfCode)
		{
			return dxfparser_toString(iDxfCode, string.Empty);
		}

		/// <summary>
		///		Returns the array element of pDxfValue's index with no parameters conversion
		/// </summary>
		/// <param name="iDxfCode">Array index</param>
		/// <param name="pDefVal">Value to return in case readed value is null</param>
		/// <returns>Array element</returns>
		string dxfparser_toString(int iDxfCode, string pDefVal)
		{
			string sBuffer = dxfparser_strip_wspace(m_oDxfParser.pDxfValues[iDxfCode]);
			if (sBuffer == null || sBuffer.Length <= 0) return pDefVal;
			return sBuffer;
		}

		/// <summary>
		///		Returns the array element of pDxfValue's index as int32 value
		/// </summary>
		/// <param name="iDxfCode">Array index</param>
		/// <returns>Array element</returns>
		int dxfparser_toInt32(int iDxfCode)
		{
			return dxfparser_toInt32(iDxfCode, 0);
		}

		/// <summary>
		///		Returns the array element of pDxfValue's index as int32 value
		/// </summary>
		/// <param name="iDxfCode">Array index</param>
		/// <param name="iDefVal">Value to return in case readed value is null</param>
		/// <returns>Array element</returns>
		int dxfparser_toInt32(int iDxfCode, int iDefVal)
		{
			string sBuffer = dxfparser_strip_wspace(m_oDxfParser.pDxfValues[iDxfCode]);
			if (sBuffer == null || sBuffer.Length <= 0) return iDefVal;
			return Convert.ToInt32(sBuffer);
		}

		/// <summary>
		///		Returns the array element of pDxfValue's index as double value
		/// </summary>
		/// <param name="iDxfCode">Array index</param>
		/// <returns>Array element</returns>
		double dxfparser_toDouble(int iDxfCode)
		{
			return dxfparser_toDouble(iDxfCode, 0);
		}

		/// <summary>
		///		Returns the array element of pDxfValue's index as double value
		/// </summary>
		/// <param name="iDxfCode">Array index</param>
		/// <param name="dDefVal">Value to return in case readed value is null</param>
		/// <returns>Array element</returns>
		double dxfparser_toDouble(int iDxfCode, double dDefVal)
		{
			string sBuffer = dxfparser_strip_wspace(m_oDxfParser.pDxfValues[iDxfCode]);
			if (sBuffer == null) return dDefVal;
			sBuffer = sBuffer.Replace(',', '.');
			if (sBuffer != null && sBuffer.Length > 0)
				return Convert.ToDouble(sBuffer, ClassHelper.EngCultureInfo);
			else return dDefVal;
		}
	#endregion

	#region Driver implementation fields
		#region File structure
		/// <summary>
		///		The FileStream object which handles the dxf file stream
		/// </summary>
		private FileStream					m_oFstream;
		/// <summary>
		///		The BinaryReader which handles the dxf file read-only stream
		/// </summary>
		private BinaryReader				m_oFreader;
		/// <summary>
		///		The BinaryWriter which handles the dxf file readwrite stream
		/// </summary>
		private BinaryWriter				m_oFwriter;
		/// <summary>
		///		Array of integers to locate each record. Indexes of this array are sorted to retrieve allways records in a specific order criteria.
		///		This is considered an internal implementation temporal cache, do not relay the index to be absolutely coherent with data source.
		/// </summary>
		private ArrayList					m_mElmsIpos;
		/// <summary>
		///		The cExtent class instance on which the file extent is defined
		/// </summary>
		private cExtent						m_oExtent;
		/// <summary>
		///		State flags of the source; Dirty when the extent of the header must be rewritten
		/// </summary>
		private eGeometryStates				m_oState;
		#endregion
		#region DXF structure
		/// <summary>
		///		An Hashtable of _cDxfLayer instances, keyed by layer name, which represent the currently defined layers on the DXF file
		/// </summary>
		private Hashtable					m_mDxfLayers = new Hashtable();
		/// <summary>
		///		File positions needed to rewrite the file: [0] $EXTMIN, [1] end of the extents,
		///		[2] ENTITIES section, [3] end of the ENTITIES section, [4] $HANDSEED
		/// </summary>
		private int[]						m_pGlbsFpos = { 0, 0, 0, 0, 0xFFFF };
		/// <summary>
		///		DXF helper needed variables to speed up the parser and for correct reading from the backend stream
		/// </summary>
		private _cDxfParserInfo				m_oDxfParser = new _cDxfParserInfo();
		/// <summary>
		///		Version like 10, 12, 13, 14, 15, 16 : [ DXF 10, DXF 12, DXF 13, DXF 14, DXF 15, DXF 16 ]
		/// </summary>
		private eDxfVersionTypes			m_eDxfVersion = eDxfVersionTypes.VER_R12;
		#endregion
		#region Basic Source & Recordset Information
		/// <summary>
		///		The name of the file including path on disk
		/// </summary>
		private string						m_sFileName = string.Empty;
		#endregion
		#endregion

	} // End Of Class DXF_FILEIO
} // End Of Namespace LORVETEC.Graphics.GeomEngine
