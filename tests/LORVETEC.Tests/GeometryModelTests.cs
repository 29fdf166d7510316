/*
 * The tests cover the geometry model. Field definitions are round-tripped through their binary and
 * XML forms, and spatial predicates are checked between polygons, lines, points, extents and
 * circles. Area, perimeter, ring orientation, centroid and arc reconstruction are checked too.
 * Ring turns flat x,y lists into z = 0 points, and Element adds each array as its own part.
 * SquareWithHole is the fixture for most spatial checks.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using LORVETEC.Graphics.GeomEngine;
using Xunit;

namespace LORVETEC.Tests
{
	public class GeometryModelTests
	{
		#region Helpers

		private static tPoint3D[] Ring(params double[] xy)
		{
			// Pairs are taken by integer division, so an odd trailing value is dropped.
			tPoint3D[] p = new tPoint3D[xy.Length / 2];
			for (int i = 0; i < p.Length; i++)
				p[i] = new tPoint3D(xy[2 * i], xy[2 * i + 1], 0);
			return p;
		}

		private static cElement Element(eGeometryTypes eType, params tPoint3D[][] pParts)
		{
			cElement oElement = new cElement();
			oElement.Type = eType;
			foreach (tPoint3D[] p in pParts)
				oElement.Geometry.Add(p, true);
			return oElement;
		}

		/// <summary>Square 0..10 (counter-clockwise) with the hole 4..6 (clockwise).</summary>
		private static cElement SquareWithHole()
		{
			return Element(eGeometryTypes.Polygon,
				Ring(0, 0, 10, 0, 10, 10, 0, 10, 0, 0),
				Ring(4, 4, 4, 6, 6, 6, 6, 4, 4, 4));
		}

		#endregion

		#region Field definitions

		[Fact]
		public void FieldsDef_BinaryFormRoundTrips()
		{
			cFieldDef oGeo = new cFieldDef("Cota", ePropertyTypes.Double, 18, 3);
			oGeo.IsGeoDB = true;
			cFieldsDef oFields = new cFieldsDef(new cFieldDef("Nombre", ePropertyTypes.String), oGeo, new cFieldDef("Codigo", ePropertyTypes.Integer, 9));

			// Rebuilds from the bytes, and every field must keep its type, width, decimals and
			// IsGeoDB.
			cFieldsDef oRead = new cFieldsDef(oFields.ToBytes());

			Assert.Equal(new[] { "Nombre", "Cota", "Codigo" }, oRead.GetFieldNames());
			for (int i = 0; i < oFields.Count; i++)
			{
				Assert.Equal(oFields[i].Type, oRead[i].Type);
				Assert.Equal(oFields[i].Width, oRead[i].Width);
				Assert.Equal(oFields[i].Decimals, oRead[i].Decimals);
				Assert.Equal(oFields[i].IsGeoDB, oRead[i].IsGeoDB);
			}
			// The lookup by name ignores case and returns the same instance as the index lookup.
			Assert.Same(oRead[1], oRead["COTA"]);
			// An empty set round-trips to zero fields.
			Assert.Equal(0, new cFieldsDef(new cFieldsDef().ToBytes()).Count);
		}

		[Fact]
		public void FieldDef_XmlFormIsReadAndTheBinaryFormKeepsItsCore()
		{
			string sXml = "<Field Name=\"Altura\" Type=\"2\" Width=\"12\" Decimals=\"2\" IsGeoDB=\"true\" AliasName=\"Altura (m)\" State=\"3\" DefaultValue=\"1.5\">"
				+ "<EnumValues><Value Value=\"1.5\" Name=\"baja\"/><Value Value=\"9\" Name=\"alta\"/></EnumValues></Field>";
			XPathNavigator oNav = new XPathDocument(new StringReader(sXml)).CreateNavigator();
			oNav.MoveToChild(XPathNodeType.Element);
			cFieldDef oField = new cFieldDef();
			oField.Serialize(oNav);

			Assert.Equal("Altura", oField.Name);
			Assert.Equal(ePropertyTypes.Double, oField.Type);
			Assert.Equal(12, oField.Width);
			Assert.Equal(2, oField.Decimals);
			Assert.True(oField.IsGeoDB);
			Assert.Equal("Altura (m)", oField.AliasName);
			// State 3 in the XML reads as Visible | ReadOnly.
			Assert.Equal(cFieldDef.eFieldStates.Visible | cFieldDef.eFieldStates.ReadOnly, oField.State);
			Assert.Equal(1.5, oField.DefaultValue);
			// Enum values are keyed by the converted default type, so 9 is looked up as 9.0.
			Assert.Equal("alta", oField.AvailableEnumValues[9.0]);

			cFieldDef oRead = new cFieldsDef(new cFieldsDef(oField).ToBytes())[0];
			// The binary form keeps the core but drops ReadOnly from State and loses AliasName.
			Assert.Equal(new object[] { "Altura", ePropertyTypes.Double, 12, 2, true, cFieldDef.eFieldStates.Visible, null },
				new object[] { oRead.Name, oRead.Type, oRead.Width, oRead.Decimals, oRead.IsGeoDB, oRead.State, oRead.AliasName });
		}

		#endregion

		#region Spatial rules

		[Theory]
		[InlineData(2, 2, true)]
		[InlineData(12, 2, false)]
		[InlineData(5, 5, false)]
		[InlineData(0, 5, true)]
		[InlineData(4, 5, true)]
		public void PointInPolygonHonoursTheHole(double x, double y, bool bInside)
		{
			cElement oPolygon = SquareWithHole();
			tPoint3D p = new tPoint3D(x, y, 0);

			// The same answer is expected from containment and from INTERSECTS in both directions.
			Assert.Equal(bInside, oPolygon.IsPointContained(p));
			Assert.Equal(bInside, oPolygon.CheckSpatial(eSearchingModes.INTERSECTS, p.ToElement()));
			Assert.Equal(bInside, p.ToElement().CheckSpatial(eSearchingModes.INTERSECTS, oPolygon));
		}

		[Fact]
		public void LinesAndPolygonsIntersectByCrossingOrContainment()
		{
			cElement oPolygon = SquareWithHole();
			Assert.True(Element(eGeometryTypes.Line, Ring(-5, 2, 15, 2)).CheckSpatial(eSearchingModes.INTERSECTS, oPolygon));
			// Lies wholly inside the shell without crossing it.
			Assert.True(Element(eGeometryTypes.Line, Ring(1, 1, 2, 3)).CheckSpatial(eSearchingModes.INTERSECTS, oPolygon));
			// Lies wholly inside the hole, so it does not touch the polygon.
			Assert.False(Element(eGeometryTypes.Line, Ring(4.5, 4.5, 5.5, 5.5)).CheckSpatial(eSearchingModes.INTERSECTS, oPolygon));
			// A polygon enclosing the whole square intersects it.
			Assert.True(oPolygon.CheckSpatial(eSearchingModes.INTERSECTS, Element(eGeometryTypes.Polygon, Ring(-1, -1, -1, 11, 11, 11, 11, -1))));
			Assert.False(Element(eGeometryTypes.Line, Ring(-5, 12, 15, 11)).CheckSpatial(eSearchingModes.INTERSECTS, oPolygon));
		}

		[Fact]
		public void ExtentIntersectsALineThatCrossesIt()
		{
			cExtent oExtent = new cExtent(0, 0, 10, 10, 0, 0);

			// From (-5,-3) to (3,15) the line is at y = 8.25 when x = 0, so it crosses the box.
			Assert.True(oExtent.CheckSpatial(eSearchingModes.INTERSECTS, Element(eGeometryTypes.Line, Ring(-5, -3, 3, 15))));
			Assert.True(oExtent.CheckSpatial(eSearchingModes.INTERSECTS, Element(eGeometryTypes.Line, Ring(2, 2, 3, 3))));
			// At x = 0 this line is at y = 10.5, above the box, so it misses.
			Assert.False(oExtent.CheckSpatial(eSearchingModes.INTERSECTS, Element(eGeometryTypes.Line, Ring(-5, 3, 3, 15))));
			// An extent built with true intersects nothing, even this segment inside 0..10.
			Assert.False(new cExtent(true).CheckSpatial(eSearchingModes.INTERSECTS, Element(eGeometryTypes.Line, Ring(2, 2, 3, 3))));
		}

		[Fact]
		public void CircleSearchTouchesWithinTheRadius()
		{
			cElement oLine = Element(eGeometryTypes.Line, Ring(0, 0, 10, 0));
			// The centre is 2 from the line y = 0, so radius 2.5 reaches it and 1.5 does not.
			Assert.True(new cEllipse(new tPoint3D(5, 2, 0), 2.5).CheckSpatial(eSearchingModes.INTERSECTS, oLine));
			Assert.False(new cEllipse(new tPoint3D(5, 2, 0), 1.5).CheckSpatial(eSearchingModes.INTERSECTS, oLine));
			Assert.True(new cEllipse(new tPoint3D(2, 2, 0), 0.5).CheckSpatial(eSearchingModes.INTERSECTS, SquareWithHole()));
		}

		[Fact]
		public void ZIsProjectedOnTheTrianglePlane()
		{
			cElement oTriangle = Element(eGeometryTypes.Polygon, new[] {
				new tPoint3D(0, 0, 0), new tPoint3D(10, 0, 10), new tPoint3D(0, 10, 20), new tPoint3D(0, 0, 0) });
			// The plane through the three corners is z = x + 2y, so (2,3) projects to 2 + 6 = 8.
			Assert.Equal(8.0, oTriangle.GetZproject(new tPoint3D(2, 3, 0)), 9);
			Assert.Equal(20.0, oTriangle.GetZproject(new tPoint3D(0, 10, 0)), 9);
		}

		#endregion

		#region Measures and ring orientation

		[Fact]
		public void AreaSubtractsHolesWhateverTheOrientation()
		{
			cElement oPolygon = SquareWithHole();
			// 100 for the shell minus 4 for the hole.
			Assert.Equal(96.0, oPolygon.GetArea(), 9);
			oPolygon.Geometry.SwapPoints();
			Assert.Equal(96.0, oPolygon.GetArea(), 9);
			// Both rings count: 40 + 8 = 48.
			Assert.Equal(48.0, oPolygon.GetPerimeter(), 9);
		}

		[Fact]
		public void FixCounterClockwiseRingsMakesShellsClockwiseAndHolesCounterClockwise()
		{
			cElement oPolygon = SquareWithHole();
			oPolygon.Geometry.Add(Ring(20, 0, 20, 5, 25, 5, 25, 0, 20, 0), true);
			// Shells end up clockwise and holes counter-clockwise.
			oPolygon.Geometry.FixCounterClockwiseRings();

			Assert.False(oPolygon.Geometry[0].IsCCW());
			Assert.True(oPolygon.Geometry[1].IsCCW());
			Assert.False(oPolygon.Geometry[2].IsCCW());
			// The new shell still starts at (20,0).
			Assert.Equal(new tPoint3D(20, 0, 0), oPolygon.Geometry.pPoints[oPolygon.Geometry[2].StartIndex]);
			// 96 for the holed square plus 25 for the 5 x 5 square.
			Assert.Equal(121.0, oPolygon.GetArea(), 9);
		}

		[Fact]
		public void OptimalCentroidFallsInsideAConcaveRing()
		{
			// A C-shaped ring whose bounding-box centre (5,5) lies in the notch, outside the ring.
			cPart oRing = new cPart(Ring(0, 0, 10, 0, 10, 2, 2, 2, 2, 8, 10, 8, 10, 10, 0, 10, 0, 0), 0, 9);
			tPoint3D p = oRing.CalculateCentroid(eCentroidSearchingModes.optimal);

			Assert.True(Element(eGeometryTypes.Polygon, Ring(0, 0, 10, 0, 10, 2, 2, 2, 2, 8, 10, 8, 10, 10, 0, 10, 0, 0)).IsPointContained(p));
			Assert.False(oRing.GetExtent().IsDummy());
		}

		[Fact]
		public void ArcDefinitionIsReadBackFromTheCreatedArc()
		{
			// Circular arc of radius 4 centred at (100,50,7) from PI/2 to PI.
			cElement oArc = cEllipse.CreateArc(new tPoint3D(100, 50, 7), 4, Math.PI / 2, Math.PI);
			tPoint3D c;
			double a, b, s, e;
			cEllipse.GetArcDef(oArc, null, out c, out a, out b, out s, out e);

			Assert.True(c.CmpDp3dTol(new tPoint3D(100, 50, 7)));
			// The two radii come back equal, as the arc is circular.
			Assert.Equal(4.0, a, 6);
			Assert.Equal(4.0, b, 6);
			Assert.Equal(Math.PI / 2, s, 6);
			Assert.Equal(Math.PI, e, 6);
		}

		#endregion
	}
}
