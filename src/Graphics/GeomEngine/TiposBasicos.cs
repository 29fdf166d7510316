using System;
using System.Security;
using System.Xml.Serialization;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Source types. Only Shape source type is supported for input operations.
	/// Others are only allowed for output operations.
	/// </summary>
	[Serializable()]
	public enum eSourceTypes
	{
		/// <summary>
		/// A large negative value kept apart from every real source code.
		/// </summary>
		Unknown 			= -9999,
		// file sources
		ShapeFile			= 0x00000000,
		DbmsFile			= 0x00000001,
		GmdbFile			= 0x00000002,
		GpntFile			= 0x00000003,
		DigiFile			= 0x00000004,
		DgnsFile			= 0x00000005,
		WebFile				= 0x00000006,
		DxfsFile			= 0x00000007,
		MdtsFile			= 0x00000008,
		DvssFile			= 0x00000009,
		PxyzFile			= 0x0000000A,
		DwgsFile			= 0x0000000B,
		FiccFile			= 0x0000000C,
		KmlsFile			= 0x0000000D,

		// image format
		ImageFile			= 100,
		/// <summary>
		/// Terrain is 0x96, which is 150, so the image group takes the values 100, 101 and 150.
		/// </summary>
		HeightFile			= 101,
		Terrain				= 0x00000096,

		// single objects
		ObjectFile			= 0x000000C8,
		Quadric				= 0x000000C9,
		MeshFile			= 0x000000CA,

		// GisItems files
		GisDocument			= 0x0000012C,
	}

	namespace es.selrevel.seldavo
	{
		/// <summary>
		/// Gis file geometry types
		/// </summary>
		[System.Xml.Serialization.XmlType( Namespace = "http://www.selrevel.es/" )]
		public enum eGeometryTypes
		{
			Null		= 0x00000000,
			Point		= 0x00000001,
			Line		= 0x00000002,
			Polygon		= 0x00000003
		}

		/// <summary>
		/// Gis database field types
		/// </summary>
		[System.Xml.Serialization.XmlType( Namespace = "http://www.selrevel.es/" )]
		public enum ePropertyTypes
		{
			Unknown		= 0x000000,
			Integer		= 0x000001,
			Double		= 0x000002,
			String		= 0x000003,
			Boolean		= 0x000004,
			IntegerP	= 0x000005,
			DoubleP		= 0x000006,
			StringP		= 0x000007,
			Geometry	= 0x000008,
			Extent		= 0x000009,
			PropertyP	= 0x00000A
		}
	}

	/// <summary>
	/// ESRI Shape file types
	/// </summary>
	[Serializable()]
	public enum eShapeFileType
	{
		/// <summary>
		/// Values match the shape type codes stored in shapefile headers, so they must not be
		/// renumbered; the Z and M variants are the base code plus 10 and plus 20.
		/// </summary>
		NullShape		= 0,
		Point			= 1,
		Line			= 3,
		Polygon			= 5,
		MultiPoint		= 8,
		PointZ			= 11,
		LineZ			= 13,
		PolygonZ		= 15,
		MultiPointZ		= 18,
		PointM			= 21,
		LineM			= 23,
		PolygonM		= 25,
		MultiPointM		= 28,
		MultiPatch		= 31,
		Null			= NullShape,
		PolyLine		= Line,
		PolyLineZ		= LineZ,
		SFT_POINT		= Point,
		SFT_POINT_Z		= PointZ,
		SFT_ARC			= Line,
		SFT_ARC_Z		= LineZ,
		SFT_POLYGON		= Polygon,
		SFT_POLYGON_Z	= PolygonZ
	}
}
