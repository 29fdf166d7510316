/*
 * Converts geometry data between the program's own types (points, extents, properties and
 * elements) and the matching types of a web feature service proxy, and sets up that proxy's
 * credentials and address. The constructor configures the inherited proxy once. The static To-Web
 * methods build service-side objects to send, and the To methods rebuild local objects from what
 * comes back. Element conversion is the hub: it calls the property, point and extent converters
 * for each part, and ToElements applies it to a whole result array. Null elements and extents pass
 * through as null.
 */
#region USING DIRECTIVES

using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Data.OleDb;
using System.Data.Common;
using System.Security.Principal;
using System.Net;
using System.Web;
using System.Web.Services;
using System.Windows.Forms;

using LORVETEC.Utils;
using LORVETEC.Data;

using LORVETEC.Graphics;


#endregion

namespace LORVETEC.Graphics.GeomEngine 
{
	#region COMMON-SPECIAL OPERATIONS LIBRARY CLASS

	/// <summary>
	/// Manages full webservice clients possible methods.
	/// Class Common/Special methods.
	/// </summary>
	internal class cWebFeatureProvider : LORVETEC.Graphics.GeomEngine.es.selrevel.seldavo.featureServer
	{
		/// <summary>
		/// Creates a feature web provider.
		/// </summary>
		/// <param name="sUsername">Username</param>
		/// <param name="sPassword">Password</param>
		/// <param name="sUrl">Url</param>
		public cWebFeatureProvider(string sUsername, string sPassword, string sUrl)
		{
			// authentication
			if (sUsername != null)
			{
				// A null username leaves the inherited credentials as they are. An empty one
				// selects the default credentials of the running user, and any other builds a
				// NetworkCredential from the name and password, so an empty name and a null name
				// behave differently.
				try
			{		
					Credentials = (sUsername.Length > 0) ? 
					new NetworkCredential(sUsername, sPassword) : System.Net.CredentialCache.DefaultCredentials;

					// PreAuthenticate sends the credentials with the first request instead of
					// waiting for the server to challenge.
					PreAuthenticate = true;
				}
				catch (Exception x)
			{
					// A failure is shown in a warning box and construction goes on, so the
					// provider can exist without its credentials set.
					MessageBox.Show(x.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}

			// url
			if (sUrl != null && sUrl.Length > 0)
			{
				// Url is set only for a non-empty string; otherwise the proxy keeps the address it
				// already has.
				try
				{
					Url = sUrl;
				}
				catch (Exception x)
				{
					// As with the credentials, a rejected address only raises a warning box and
					// the object is still built.
					MessageBox.Show(x.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}	
			}
		}


		/// <summary>
		/// Destructor
		/// </summary>
		~cWebFeatureProvider() { Dispose(); }

		
		/// <summary>
		/// To web point
		/// </summary>
		public static es.selrevel.seldavo.tPoint3D ToWebPoint(tPoint3D oPoint)
			{
				// Copies the three coordinates into a new service point and leaves the input
				// unchanged.
				es.selrevel.seldavo.tPoint3D oWebPoint = new es.selrevel.seldavo.tPoint3D();
				oWebPoint.x = oPoint.x;
				oWebPoint.y = oPoint.y;
				oWebPoint.z = oPoint.z;

				return oWebPoint;
		}


		/// <summary>
		/// To web extent
		/// </summary>
		public static es.selrevel.seldavo.cExtent ToWebExtent(cExtent oExtent)
		{
			// A null extent gives null rather than an empty box.
			if (oExtent != null)
			{
				es.selrevel.seldavo.cExtent oWebExtent = new es.selrevel.seldavo.cExtent();

				oWebExtent.xLow = oExtent.xLow;
				oWebExtent.yLow = oExtent.yLow;
				oWebExtent.zLow = oExtent.zLow;
				oWebExtent.xHigh = oExtent.xHigh;
				oWebExtent.yHigh = oExtent.yHigh;
				oWebExtent.zHigh = oExtent.zHigh;

				return oWebExtent;
			}

			return null;
		}


		/// <summary>
		/// To web property
		/// </summary>
		public static es.selrevel.seldavo.cProperty ToWebProperty(cProperty oProperty)
		{
			es.selrevel.seldavo.cProperty oWebProperty = new es.selrevel.seldavo.cProperty();

			// Each local type maps to the service type of the same name without the ut prefix. A
			// value not listed here leaves the new object's Type at its default.
			switch (oProperty.Type)
			{
				case ePropertyTypes.utUnknown:
					oWebProperty.Type = es.selrevel.seldavo.ePropertyTypes.Unknown;
					break;
				case ePropertyTypes.utInteger:
					oWebProperty.Type = es.selrevel.seldavo.ePropertyTypes.Integer;
					break;
				case ePropertyTypes.utIntegerP:
					oWebProperty.Type = es.selrevel.seldavo.ePropertyTypes.IntegerP;
					break;
				case ePropertyTypes.utDouble:
					oWebProperty.Type = es.selrevel.seldavo.ePropertyTypes.Double;
					break;
				case ePropertyTypes.utDoubleP:
					oWebProperty.Type = es.selrevel.seldavo.ePropertyTypes.DoubleP;
					break;
				case ePropertyTypes.utBoolean:
					oWebProperty.Type = es.selrevel.seldavo.ePropertyTypes.Boolean;
					break;
				case ePropertyTypes.utString:
					oWebProperty.Type = es.selrevel.seldavo.ePropertyTypes.String;
					break;
				case ePropertyTypes.utStringP:
					oWebProperty.Type = es.selrevel.seldavo.ePropertyTypes.StringP;
					break;
				case ePropertyTypes.utGeometry:
					oWebProperty.Type = es.selrevel.seldavo.ePropertyTypes.Geometry;
					break;
				case ePropertyTypes.utExtent:
					oWebProperty.Type = es.selrevel.seldavo.ePropertyTypes.Extent;
					break;
			}

			// Name and Value are assigned without conversion; only Type needs mapping.
			oWebProperty.Name = oProperty.Name;
			oWebProperty.Value = oProperty.Value;

			return oWebProperty;
		}


		/// <summary>
		/// To web element 
		/// </summary>
		public static es.selrevel.seldavo.cElement ToWebElement(cElement  oElement)
		{
			// A null element gives null before any field is read.
			if (oElement == null)
			{
				return null;
			}

			es.selrevel.seldavo.cElement oWebElement = new es.selrevel.seldavo.cElement();

			oWebElement.Name = oElement.Name;
			oWebElement.id = oElement.id;
			oWebElement.idFeature = oElement.idFeature;

			// element geometry
			
			switch (oElement.Type)
			{
				// Geometry types map by name, for example gtPoint to Point. Any other value leaves
				// the default.
				case eGeometryTypes.gtNull:
					oWebElement.Type = es.selrevel.seldavo.eGeometryTypes.Null;
					break;
				case eGeometryTypes.gtPoint:
					oWebElement.Type = es.selrevel.seldavo.eGeometryTypes.Point;
					break;
				case eGeometryTypes.gtLine:
					oWebElement.Type = es.selrevel.seldavo.eGeometryTypes.Line;
					break;
				case eGeometryTypes.gtPolygon:
					oWebElement.Type = es.selrevel.seldavo.eGeometryTypes.Polygon;
					break;
			}

			// element properties
			// Each property is converted one by one; an element without properties (a search
			// element) goes without them.
			if (oElement.pProperties != null)
			{
				oWebElement.pProperties = new es.selrevel.seldavo.cProperty[oElement.pProperties.GetLength(0)];
				for (int i = 0; i < oElement.pProperties.GetLength(0); i++)
				{
					oWebElement.pProperties[i] = ToWebProperty(oElement.pProperties[i]);
				}
			}

			// element geometry

			// A new web element holds no geometry, so it gets its own.
			oWebElement.Geometry = new es.selrevel.seldavo.cParts();
			// The part count, part index array and point count are assigned as they stand; only
			// the points need a conversion per item.
			oWebElement.Geometry.NumParts = oElement.Geometry.NumParts;
			oWebElement.Geometry.pIxParts = oElement.Geometry.pIxParts;
			oWebElement.Geometry.NumPoints = oElement.Geometry.NumPoints;
			// With a NumPoints of 0 or less, pPoints becomes null instead of an empty array. With
			// a NumPoints of 3, a three-slot array is filled from the first three source points,
			// so the source must hold at least NumPoints points.
			oWebElement.Geometry.pPoints = (oElement.Geometry.NumPoints > 0)?
				new es.selrevel.seldavo.tPoint3D[oElement.Geometry.NumPoints]: null;
			if (oWebElement.Geometry.pPoints != null)
			{
			    for (int i = 0; i < oElement.Geometry.NumPoints; i++)
				{
					// Web points are objects: each slot gets a new one.
					oWebElement.Geometry.pPoints[i] = ToWebPoint(oElement.Geometry.pPoints[i]);
				}
			}

			// element extent

			if (oElement.pExtent != null)
			{
				// The extent is converted only when present, so a missing one leaves the web
				// element's extent unset.
				oWebElement.pExtent = ToWebExtent(oElement.pExtent);
			}
			
			return oWebElement;
		}


		/// <summary>
		/// To point 
		/// </summary>
		public static tPoint3D ToPoint(es.selrevel.seldavo.tPoint3D oWebPoint)
		{
			
			// Builds a fresh local point from the service point's three coordinates.
			return new tPoint3D(oWebPoint.x, oWebPoint.y, oWebPoint.z); 
		}


		/// <summary>
		/// To extent 
		/// </summary>
		public static cExtent ToExtent(es.selrevel.seldavo.cExtent oWebExtent)
		{
			if (oWebExtent != null)
			{

				// The constructor takes both the x and y bounds first and the z bounds last,
				// unlike the field order. For xLow 0, yLow 1, zLow 2, xHigh 5, yHigh 6 and zHigh
				// 7, the call is (0, 1, 5, 6, 2, 7).
				return new cExtent(oWebExtent.xLow, oWebExtent.yLow, oWebExtent.xHigh, oWebExtent.yHigh, 
					oWebExtent.zLow, oWebExtent.zHigh); 
			}

			return null;
		}


		/// <summary>
		/// To property 
		/// </summary>
		public static cProperty ToProperty(es.selrevel.seldavo.cProperty oWebProperty)
		{
			
			cProperty oProperty = new cProperty();

			// This is the reverse of the mapping in ToWebProperty, listed in a different order. An
			// unlisted service type leaves the default Type.
			switch (oWebProperty.Type)
			{
				case es.selrevel.seldavo.ePropertyTypes.Unknown:
					oProperty.Type = ePropertyTypes.utUnknown;
					break;
				case es.selrevel.seldavo.ePropertyTypes.Geometry:
					oProperty.Type = ePropertyTypes.utGeometry;
					break;
				case es.selrevel.seldavo.ePropertyTypes.Extent:
					oProperty.Type = ePropertyTypes.utExtent;
					break;
				case es.selrevel.seldavo.ePropertyTypes.Boolean:
					oProperty.Type = ePropertyTypes.utBoolean;
					break;
				case es.selrevel.seldavo.ePropertyTypes.Integer:
					oProperty.Type = ePropertyTypes.utInteger;
					break;
				case es.selrevel.seldavo.ePropertyTypes.IntegerP:
					oProperty.Type = ePropertyTypes.utIntegerP;
					break;
				case es.selrevel.seldavo.ePropertyTypes.Double:
					oProperty.Type = ePropertyTypes.utDouble;
					break;
				case es.selrevel.seldavo.ePropertyTypes.DoubleP:
					oProperty.Type = ePropertyTypes.utDoubleP;
					break;
				case es.selrevel.seldavo.ePropertyTypes.String:
					oProperty.Type = ePropertyTypes.utString;
					break;
				case es.selrevel.seldavo.ePropertyTypes.StringP:
					oProperty.Type = ePropertyTypes.utStringP;
					break;
			}

			oProperty.Name = oWebProperty.Name;
			oProperty.Value = oWebProperty.Value;

			return oProperty; 
		}


		/// <summary>
		/// To element 
		/// </summary>
		public static cElement ToElement(es.selrevel.seldavo.cElement  oWebElement)
		{
			
			if (oWebElement == null)
			{
				return null;
			}

			// Mirrors ToWebElement field for field, in the opposite direction.
			cElement oElement = new cElement();

			oElement.Name = oWebElement.Name;
			oElement.id = oWebElement.id;
			oElement.idFeature = oWebElement.idFeature;

			// element geometry

			switch (oWebElement.Type)
			{
				case es.selrevel.seldavo.eGeometryTypes.Null:
					oElement.Type = eGeometryTypes.gtNull;
					break;
				case es.selrevel.seldavo.eGeometryTypes.Point:
					oElement.Type = eGeometryTypes.gtPoint;
					break;
				case es.selrevel.seldavo.eGeometryTypes.Line:
					oElement.Type = eGeometryTypes.gtLine;
					break;
				case es.selrevel.seldavo.eGeometryTypes.Polygon:
					oElement.Type = eGeometryTypes.gtPolygon;
					break;
			}


			// element properties

			// A web element sent without properties stays without them.
			if (oWebElement.pProperties != null)
			{
				oElement.pProperties = new cProperty[oWebElement.pProperties.GetLength(0)];
				for (int i = 0; i < oWebElement.pProperties.GetLength(0); i++)
				{
					oElement.pProperties[i] = ToProperty(oWebElement.pProperties[i]);
				}
			}

			// element geometry

			oElement.Geometry.NumParts = oWebElement.Geometry.NumParts;
			// Geometry is written into the object the new element already holds, not into a newly
			// created one as in ToWebElement.
			oElement.Geometry.pIxParts = oWebElement.Geometry.pIxParts;
			oElement.Geometry.NumPoints = oWebElement.Geometry.NumPoints;
			// As on the way out, a point count of zero or less gives null points.
			oElement.Geometry.pPoints = (oWebElement.Geometry.NumPoints > 0) ?
				new tPoint3D[oWebElement.Geometry.NumPoints] : null;
			if (oElement.Geometry.pPoints != null)
			{
				for (int i = 0; i < oWebElement.Geometry.NumPoints; i++)
				{
					// Coordinates are written field by field into the new array's slots instead of
					// going through ToPoint.
					oElement.Geometry.pPoints[i].x = oWebElement.Geometry.pPoints[i].x;
					oElement.Geometry.pPoints[i].y = oWebElement.Geometry.pPoints[i].y;
					oElement.Geometry.pPoints[i].z = oWebElement.Geometry.pPoints[i].z;
				}
			}

			// element extent

			if (oWebElement.pExtent != null)
			{
				// The extent is converted only when the service sent one.
				oElement.pExtent = ToExtent(oWebElement.pExtent);
			}

			return oElement;
		}


		/// <summary>
		/// To elements 
		/// </summary>
		public static cElement[] ToElements(es.selrevel.seldavo.cElement[] oWebElements)
		{
			// A null array gives null, not an empty array.
			if (oWebElements == null)
			{
				return null;
			}

			int i;

			// The result has exactly as many slots as the input, in the same order. An empty input
			// gives an empty array, and a null entry stays null through ToElement.
			int iNumFeatures = oWebElements.GetLength(0);
			cElement[] pElements = new cElement[iNumFeatures];
			for (i = 0; i < iNumFeatures; i++)
			{
				pElements[i] = ToElement(oWebElements[i]);
			}

			return pElements;
		}
	}

	#endregion

}
