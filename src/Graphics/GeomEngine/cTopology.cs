/*
 * Builds polygon elements from boundary lines and centroid elements with NetTopologySuite.
 * Boundaries are noded and polygonized, and each face is given to the first centroid that lies
 * inside it. Thin overloads accept arrays, split one mixed set by geometry type, or drop elements
 * through an IgnoreElementHandler. The catalogue overload repeats the build once per available
 * IDCR. For each one it pairs the centroids of the old feature with the lines of the listed
 * features, and retags the resulting polygons with the new feature.
 */
namespace LORVETEC.Graphics.GeomEngine
{
	using System;
	using System.Collections.Generic;

	using LORVETEC.Graphics;
	using LORVETEC.Catalog.GeoModel;
	using NetTopologySuite.Geometries;
	using NetTopologySuite.Index.Strtree;
	using NetTopologySuite.Operation.Polygonize;
	using NtsGeometry = NetTopologySuite.Geometries.Geometry;

	[Serializable]
	class cTopology
	{
		/// <summary>
		/// The polygons that the boundary lines close around each centroid. The lines (and the rings
		/// of boundary polygons) are noded where they cross or touch, NetTopologySuite's Polygonizer
		/// builds every closed face with its holes, and a centroid strictly inside a face takes it: a
		/// new polygon with the centroid's feature, name and a copy of its properties, its outer ring
		/// clockwise and its holes counter-clockwise. A face goes to the first centroid inside it;
		/// centroids in no closed face, and faces with no centroid, give nothing. Null or empty sets
		/// give an empty result.
		/// </summary>
		public cElements CreateTopology(cElements oCentroids, cElements oLines)
		{
			cElements oTopology = new cElements();
			if (oCentroids == null || oLines == null || oCentroids.Count == 0)
				return oTopology;

			GeometryFactory oFactory = new GeometryFactory();
			List<NtsGeometry> pLines = new List<NtsGeometry>();
			foreach (cElement oLine in oLines)
				if (oLine.Type == eGeometryTypes.Line || oLine.Type == eGeometryTypes.Polygon)
					foreach (cPart oPart in oLine.Geometry)
						if (oPart.NumPoints > 1)
						{
							// A polygon ring that is not closed gets its first point repeated;
							// with 4 points the coordinate array has 5, and i=4 maps back to
							// StartIndex+0.
							bool bClose = oLine.Type == eGeometryTypes.Polygon && !oPart.IsClosed();
							Coordinate[] pCoords = new Coordinate[oPart.NumPoints + (bClose ? 1 : 0)];
							for (int i = 0; i < pCoords.Length; i++)
							{
								tPoint3D p = oPart.pElmPoints[oPart.StartIndex + i % oPart.NumPoints];
								pCoords[i] = new CoordinateZ(p.x, p.y, p.z);
							}
							pLines.Add(oFactory.CreateLineString(pCoords));
						}
			if (pLines.Count == 0)
				return oTopology;

			// The union nodes the lines, which the Polygonizer needs.
			Polygonizer oPolygonizer = new Polygonizer();
			oPolygonizer.Add(oFactory.BuildGeometry(pLines).Union());
			// Faces are indexed by envelope, so each centroid is tested only against faces whose
			// bounds contain it.
			STRtree<Polygon> oFaces = new STRtree<Polygon>();
			foreach (NtsGeometry oFace in oPolygonizer.GetPolygons())
				oFaces.Insert(oFace.EnvelopeInternal, (Polygon)oFace);

			// Records faces already given to a centroid, so a second centroid in the same face
			// gets nothing.
			HashSet<Polygon> oTaken = new HashSet<Polygon>();
			foreach (cElement oCentroid in oCentroids)
			{
				if (oCentroid.Geometry.NumPoints <= 0)
					continue;
				// Point centroids use their own first point; any other element type uses its
				// computed centroid.
				tPoint3D p = oCentroid.Type == eGeometryTypes.Point ? oCentroid.Geometry.pPoints[0] : oCentroid.GetCentroid(eCentroidSearchingModes.optimal);
				Point oPoint = oFactory.CreatePoint(new Coordinate(p.x, p.y));
				foreach (Polygon oFace in oFaces.Query(oPoint.EnvelopeInternal))
					if (!oTaken.Contains(oFace) && oFace.Contains(oPoint))
					{
						oTaken.Add(oFace);
						oTopology.Add(ToElement(oFace, oCentroid));
						break;
					}
			}
			return oTopology;
		}

		private static cElement ToElement(Polygon oFace, cElement oCentroid)
		{
			cElement oPolygon = new cElement();
			oPolygon.Type = eGeometryTypes.Polygon;
			oPolygon.idFeature = oCentroid.idFeature;
			oPolygon.Name = oCentroid.Name;
			if (oCentroid.pProperties != null)
			{
				oPolygon.pProperties = new cProperty[oCentroid.pProperties.Length];
				for (int i = 0; i < oPolygon.pProperties.Length; i++)
					oPolygon.pProperties[i] = oCentroid.pProperties[i] != null ? new cProperty(oCentroid.pProperties[i]) : null;
				cProperty oShape = oPolygon.GetProperty("shape");
				// A shape property, when present, is retagged as a polygon.
				if (oShape != null)
					oShape.Value = eGeometryTypes.Polygon;
			}
			// The exterior ring goes first, followed by the holes.
			List<LineString> pRings = new List<LineString>(oFace.InteriorRings);
			pRings.Insert(0, oFace.ExteriorRing);
			foreach (LineString oRing in pRings)
			{
				tPoint3D[] pPoints = new tPoint3D[oRing.NumPoints];
				for (int i = 0; i < pPoints.Length; i++)
				{
					Coordinate c = oRing.GetCoordinateN(i);
					// Coordinates with no Z value get 0.
					pPoints[i] = new tPoint3D(c.X, c.Y, double.IsNaN(c.Z) ? 0 : c.Z);
				}
				oPolygon.Geometry.Add(pPoints, true);
			}
			oPolygon.Geometry.FixCounterClockwiseRings();
			return oPolygon;
		}

		public cElements CreateTopology(cElement[] pCentroids, cElement[] pLines)
		{
			return CreateTopology(new cElements(pCentroids), new cElements(pLines));
		}

		public cElements CreateTopology(cElements oElements)
		{
			// Centroids and lines are split from the one set by geometry type.
			cElements oCentroids = oElements != null ? oElements.GetElements(eGeometryTypes.Centroid) : null;
			cElements oLines = oElements != null ? oElements.GetElements(eGeometryTypes.Line) : null;
			return CreateTopology(oCentroids, oLines);
		}

		public cElements CreateTopology(cElement[] pElements)
		{
			return CreateTopology(new cElements(pElements));
		}

		public cElements CreateTopology(cElements oElements, IgnoreElementHandler pfMustbeIgnoredHandler)
		{
			return CreateTopology(Filter(oElements, pfMustbeIgnoredHandler));
		}

		private static cElements Filter(cElements oElements, IgnoreElementHandler pfMustbeIgnoredHandler)
		{
			// Keeps the input order; elements for which the handler returns true are dropped.
			cElements oRealElements = new cElements(oElements.Count);
			cElement oElement;
			for (int i=0; i<oElements.Count; i++)
			{
				oElement = oElements[i];
				if (!pfMustbeIgnoredHandler(oElement))
					oRealElements.Add(oElement);
			}
			return oRealElements;
		}

		public cElements CreateTopology(cElements oElements, cEcfConfiguration oEcfContext)
		{
			int i;
			int iCount = oElements.Count;

			cElements oTopology = new cElements(iCount);
			// Without a catalogue context the result is empty.
			if (oEcfContext != null)
			{
				cElement oElement;
				cProperty oProperty;

				int[] pIDCRs = oEcfContext.AvailableIDCRs();
				if (pIDCRs != null)
				{
					int idNewFeature, idOldFeature, idObject;
					int[] pIDFeatures;
					foreach (int idcr in pIDCRs)
					{
						// For example, idOldFeature 10, pIDFeatures {20,21} and idNewFeature 30
						// build polygons from feature-10 centroids and feature-20/21 lines, tagged
						// 30.
						if (oEcfContext.GetFeatureByIDCR(idcr, out idNewFeature, out idOldFeature, out idObject, out pIDFeatures))
						{
							cElements oCheckTopoElements = null;
							cElements oCheckFeaturedElements = new cElements();
							cElements oFeaturedElements = new cElements();
							for (i=0; i<iCount; i++)
							{
								oElement = oElements[i];
								// An element of the old feature is used only as a centroid, even
								// if its feature is also in the line list.
								if (oElement.idFeature == idOldFeature)
									oFeaturedElements.Add(oElement);
								else
									if (MatchsFeature(oElement.idFeature, pIDFeatures))
									oCheckFeaturedElements.Add(oElement);
							}

							oCheckTopoElements = CreateTopology(oFeaturedElements, oCheckFeaturedElements);
							if (oCheckTopoElements != null)
							{
								for (i=0; i<oCheckTopoElements.Count; i++)
								{
									oElement = oCheckTopoElements[i];
									oElement.idFeature = idNewFeature;
									// The Feature property, when present, is kept equal to
									// idFeature.
									oProperty=oElement.GetProperty("Feature");
									if (oProperty != null)
										oProperty.Value = idNewFeature;
								}
								oTopology.AddRange(oCheckTopoElements);
								oCheckTopoElements.Clear();
							}
							oCheckFeaturedElements.Clear();
							oFeaturedElements.Clear();
						}
					}
				}
			}
			return oTopology;
		}
		/// <summary>
		/// Filters as the handler overload does, then follows the catalogue's rules on the elements
		/// kept (not on polygons already built from them).
		/// </summary>
		public cElements CreateTopology(cElements oElements, cEcfConfiguration oEcfContext, IgnoreElementHandler pfMustbeIgnoredHandler)
		{
			oElements = Filter(oElements, pfMustbeIgnoredHandler);
			return CreateTopology(oElements, oEcfContext);
		}

		private static bool MatchsFeature(int idFeature, int[] pCheckFeatures)
		{
			// A linear scan; feature lists are searched in full for each element.
			for (int i=0, iCount=pCheckFeatures.GetLength(0); i<iCount; i++)
				if (idFeature == pCheckFeatures[i])
					return true;
			return false;
		}

		/// <summary>
		/// Returning true excludes the element from topology building.
		/// </summary>
		public delegate bool IgnoreElementHandler(cElement oElement);
	}
}
