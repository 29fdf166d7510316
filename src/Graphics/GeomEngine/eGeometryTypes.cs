using System;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Tipos de geometría de los elementos. Cada concepto tiene un valor, con la numeración del servicio web;
	/// los demás nombres que usan los distintos lectores son alias del mismo valor.
	/// </summary>
	[Serializable]
	public enum eGeometryTypes
	{
		Null = 0x00,
		Unknown = Null, Undefined = Null, GEOM_UNSUPPORTED = Null, eUnknow = Null, error = Null, gisNONE = Null,
		gtNone = Null, gtNothing = Null, gtNull = Null, gvtNone = Null, lixtEMPTY_OBJECT = Null,

		Point = 0x01,
		point = Point, ePoint = Point, GEOM_POINT = Point, gisPOINT = Point, gtPoint = Point, gvtPoint = Point,
		TcPoint2D = Point, lixtPOINT_ELEMENT = Point, Shape = Point,
		/// <summary>Los centroides de una topología son elementos puntuales.</summary>
		Centroid = Point,

		Line = 0x02,
		line = Line, LineString = Line, Polyline = Line, GEOM_POLYLINE = Line, GeoPolyline = Line, gisLINESTRING = Line,
		gtLine = Line, gvtPolyLine = Line, TcLine2D = Line,

		Polygon = 0x03,
		polygon = Polygon, GEOM_POLYGON = Polygon, GeoPolygon = Polygon, gisPOLYGON = Polygon, gtPolygon = Polygon,
		gvtPolygon = Polygon, TcPolygon2D = Polygon
	}
}
