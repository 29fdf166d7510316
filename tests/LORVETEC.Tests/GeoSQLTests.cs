/*
 * The tests run GeoSQL where-clauses against a fixed sample and compare the names of the elements
 * kept, in order. Sample mixes polygons, a line and a point with Z, an element without pop or
 * activo, a deleted element and a null entry. Names joins the results of EvalSQL with commas.
 * Separate tests cover expression resolution to text, syntax-error positions, and searching a
 * temporary file with a progress event.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using LORVETEC.Catalog.GeoSQL;
using LORVETEC.Graphics.GeomEngine;
using Xunit;

namespace LORVETEC.Tests
{
	public class GeoSQLTests
	{
		/// <summary>
		/// pNameValues alternates names and values, so it must have an even length or pNameValues[i
		/// + 1] runs past the end.
		/// </summary>
		private static cElement Element(string sName, eGeometryTypes eType, params object[] pNameValues)
		{
			cElement oElement = new cElement();
			oElement.Type = eType;
			oElement.SetProperty("Name", sName);
			for (int i = 0; i < pNameValues.Length; i += 2)
				oElement.SetProperty((string)pNameValues[i], pNameValues[i + 1]);
			return oElement;
		}

		private static cElements Sample()
		{
			// It has pop 100 yet appears in no result, not even for "pop >= 100", because deleted
			// elements are skipped.
			cElement oDeleted = Element("Borrado", eGeometryTypes.Point, "pop", 100);
			oDeleted.State |= eGeometryStates.Deleted;
			cElement oPointZ = Element("Vigo", eGeometryTypes.Point, "pop", 300, "area", 2.5, "activo", true);
			oPointZ.State |= eGeometryStates.DimensionZ;
			// The null entry is never returned either, so the empty filter yields the four live
			// elements.
			return new cElements(new cElement[] {
				Element("Madrid", eGeometryTypes.Polygon, "pop", 100, "area", 12.5, "activo", true),
				Element("Lugo", eGeometryTypes.Line, "pop", 50, "area", 7.0, "activo", false),
				Element("Soria", eGeometryTypes.Polygon, "area", 3.0), oPointZ, oDeleted, null });
		}

		private static string Names(string sSQL, Hashtable mConvAttrToFdNames = null)
		{
			// Properties are set as "Name" but read as "name", and the test expects this lookup to
			// match.
			return string.Join(",", GeoSQLFilter.EvalSQL(sSQL, Sample(), mConvAttrToFdNames).Cast<cElement>().Select(o => (string)o.GetProperty("name").Value));
		}

		[Theory]
		[InlineData("pop >= 100", "Madrid,Vigo")]
		[InlineData("pop <> 100", "Lugo,Vigo")]
		[InlineData("pop != 100 AND area <= 7", "Lugo,Vigo")]
		[InlineData("area > 3 AND area < 12.5", "Lugo")]
		[InlineData("name = 'MADRID '", "Madrid")]
		[InlineData("name > 'm'", "Madrid,Soria,Vigo")]
		[InlineData("'50' = pop", "Lugo")]
		[InlineData("activo = TRUE", "Madrid,Vigo")]
		[InlineData("WHERE activo", "Madrid,Vigo")]
		[InlineData("", "Madrid,Lugo,Soria,Vigo")]
		public void EvalSQL_Comparisons(string sSQL, string sExpected)
		{
			Assert.Equal(sExpected, Names(sSQL));
		}

		[Theory]
		[InlineData("NOT (pop > 60 OR name = 'Lugo') OR area = 7", "Lugo")]
		[InlineData("pop = 50 OR pop = 300 AND activo", "Lugo,Vigo")]
		[InlineData("(pop = 50 OR pop = 300) AND NOT activo", "Lugo")]
		[InlineData("NOT pop > 60", "Lugo")]
		[InlineData("pop IS NULL", "Soria")]
		[InlineData("pop IS NOT NULL AND falta IS NULL", "Madrid,Lugo,Vigo")]
		[InlineData("pop * 2 - area / 2.5 = 195", "Madrid")]
		public void EvalSQL_LogicParenthesesAndNulls(string sSQL, string sExpected)
		{
			Assert.Equal(sExpected, Names(sSQL));
		}

		[Theory]
		[InlineData("name LIKE 'm%'", "Madrid")]
		[InlineData("name LIKE '_UGO'", "Lugo")]
		[InlineData("name NOT LIKE '%r%'", "Lugo,Vigo")]
		[InlineData("name LIKE 'L.g_'", "")]
		[InlineData("pop IN (50, 300)", "Lugo,Vigo")]
		[InlineData("name NOT IN ('lugo', 'vigo')", "Madrid,Soria")]
		[InlineData("pop BETWEEN 50 AND 100", "Madrid,Lugo")]
		[InlineData("area NOT BETWEEN 3 AND 12", "Madrid,Vigo")]
		public void EvalSQL_LikeInBetween(string sSQL, string sExpected)
		{
			Assert.Equal(sExpected, Names(sSQL));
		}

		[Fact]
		public void EvalSQL_ShapeQuotedNamesAndAttributeMap()
		{
			Assert.Equal("Madrid,Soria", Names("shape = " + cElement.TypeToID(eGeometryTypes.Polygon)));
			// The Z state changes the shape id, so only Vigo matches here.
			Assert.Equal("Vigo", Names("shape = " + cElement.TypeToID(eGeometryTypes.Point, eGeometryStates.DimensionZ)));
			Assert.Equal("Lugo", Names("[name] = 'Lugo' AND \"Activo\" = false"));
			// The map key is lowercase "nombre" and maps Nombre to the Name attribute.
			Assert.Equal("Lugo", Names("Nombre = 'Lugo'", new Hashtable { { "nombre", "Name" } }));
		}

		[Fact]
		public void ResolveExpression_GivesTheValueAsText()
		{
			cElement oElement = Sample()[0];
			// Madrid: 100 * 2 + 1 = 201.
			Assert.Equal("201", cGisFile.ResolveExpr("pop * 2 + 1", oElement));
			Assert.Equal("Madrid (12.5)", cGisFile.ResolveExpr("name + ' (' + area + ')'", oElement));
			Assert.Equal("MADRID-100", cGisFile.ResolveExpr("upper(name) & '-' & pop", oElement));
			// The callback gets the unknown function name and its arguments; for other names it
			// returns null.
			Assert.Equal("x:100", cGisFile.ResolveExpr("prefijo(pop)", oElement, (s, a) => s == "prefijo" ? "x:" + a[0] : null));
			Assert.Equal(0.25, cGisFile.ResolveExprAsDouble("1 / 4"));
			// An attribute the element lacks makes the whole result null.
			Assert.Null(cGisFile.ResolveExpr("falta + 1", oElement));
			Assert.Equal(string.Empty, cGisFile.ResolveExpr("", oElement));
		}

		[Theory]
		[InlineData("pop > ", 7)]
		[InlineData("name = 'Lugo", 8)]
		[InlineData("(pop = 1", 9)]
		[InlineData("pop NOT = 1", 9)]
		[InlineData("pop = 1 area = 2", 9)]
		[InlineData("pop ? 1", 5)]
		public void SyntaxError_ThrowsWithItsPosition(string sSQL, int iPosition)
		{
			SyntaxErrorException e = Assert.Throws<SyntaxErrorException>(() => GeoSQLHandler.ResolveSQLWhere(sSQL));
			Assert.Contains("(posición " + iPosition + ")", e.Message);
		}

		[Fact]
		public void Search_FiltersTheElementsOfAFile()
		{
			string sFile = Path.Combine(Path.GetTempPath(), "geosql_" + Guid.NewGuid().ToString("N") + ".xyz");
			File.WriteAllLines(sFile, new[] { "P1 10 20 1", "Q2 11 21 2", "P3 12 22 3" });
			cGisFile oFile = new cGisFile();
			int iProgress = 0;
			// Keeps the last percentage reported.
			cGpcProgressDlg.PercentDoneEventHandler fn = (i, c) => iProgress = i;
			try
			{
				Assert.True(oFile.Open(sFile, true, false));
				// The event is static, so it is attached only around the search and removed in
				// finally so it cannot reach other tests.
				cGisFile.OnSearchPercentDone += fn;
				cElements oFound = oFile.Search("id LIKE 'p%' AND mslink > 0");
				Assert.Equal(new[] { "P3" }, oFound.Cast<cElement>().Select(o => (string)o.GetProperty("id").Value));
				Assert.Equal(3, iProgress);
			}
			finally
			{
				cGisFile.OnSearchPercentDone -= fn;
				oFile.Close();
				File.Delete(sFile);
			}
		}
	}
}
