/*
 * Tests UTM projection, angle conversions and the ED50 to ETRS89 shift. The UTM tests project a
 * point, invert it back, and check the zone chosen automatically against a zone the caller forces.
 * DatumShiftTests writes a small grid file beside the library's assembly. It checks that points
 * inside the grid are shifted by bilinear interpolation of its nodes and that points just outside
 * fall back to the formula. With no file, the formula alone is used. Shift coordinates are arc
 * seconds, with western longitudes negative.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using LORVETEC.Utils.Coordinates;
using Xunit;

namespace LORVETEC.Tests
{
	public class CoordinateUtilsTests
	{
		[Fact]
		public void GeodesicalToUTM_PicksTheZoneAndInvertsBack()
		{
			// A zone of 0 lets the call choose one and write it back through the ref: -3.7038 lies
			// between 6 W and 0, zone 30.
			int iZone = 0;
			double x, y;
			cCoordinateUtils.GeodesicalToUTM(-3.7038, 40.4168, eDatum.ETRS89, out x, out y, ref iZone);
			Assert.Equal(30, iZone);
			Assert.Equal(440290.458, x, 3);
			Assert.Equal(4474257.382, y, 3);

			double dLon, dLat;
			cCoordinateUtils.UTMToGeodesical(x, y, iZone, eDatum.ETRS89, out dLon, out dLat);
			Assert.Equal(-3.7038, dLon, 7);
			Assert.Equal(40.4168, dLat, 7);

			// ED50 uses the international ellipsoid: the same point lands elsewhere.
			int iZoneEd50 = 0;
			double xEd50, yEd50;
			cCoordinateUtils.GeodesicalToUTM(-3.7038, 40.4168, eDatum.ED50, out xEd50, out yEd50, ref iZoneEd50);
			Assert.Equal(30, iZoneEd50);
			Assert.InRange(yEd50 - y, 50, 150);
			cCoordinateUtils.UTMToGeodesical(xEd50, yEd50, iZoneEd50, eDatum.ED50, out dLon, out dLat);
			Assert.Equal(40.4168, dLat, 7);
		}

		[Fact]
		public void GeodesicalToUTM_ZoneBoundaryUsesTheZonesOwnMeridian()
		{
			int iZone = 0;
			double x, y;
			// -6 is the boundary between zones 29 and 30, and the point is given zone 30.
			cCoordinateUtils.GeodesicalToUTM(-6, 37, eDatum.ETRS89, out x, out y, ref iZone);
			Assert.Equal(30, iZone);
			Assert.Equal(233037.880, x, 3);

			// A zone given by the caller forces its meridian.
			int iForced = 29;
			// -6 lies 3 degrees west of zone 30's meridian (-3) and 3 degrees east of zone 29's
			// (-9), so the two eastings mirror round 500000: 233037.880 + 766962.120 = 1000000.
			cCoordinateUtils.GeodesicalToUTM(-6, 37, eDatum.ETRS89, out x, out y, ref iForced);
			Assert.Equal(29, iForced);
			Assert.Equal(766962.120, x, 3);
		}

		[Fact]
		public void AngleConversions()
		{
			int iDeg = 0, iMin = 0;
			double dSec = 0;
			bool bNorthEast = true;
			// The sign goes in the flag, not in the degrees: -0.5 gives 0° 30' 0" with bNorthEast
			// false.
			cCoordinateUtils.DegreesToSexagesimal(-0.5, ref iDeg, ref iMin, ref dSec, ref bNorthEast);
			Assert.Equal(0, iDeg);
			Assert.Equal(30, iMin);
			Assert.Equal(0, dSec, 6);
			Assert.False(bNorthEast);
			Assert.Equal(-3.5, cCoordinateUtils.SexagesimalToDegrees(3, 30, 0, false), 12);
			// 40° 30' 45" = 40 + 30/60 + 45/3600 = 40.5125.
			Assert.Equal(40.5125, cCoordinateUtils.SexagesimalToDegrees(40, 30, 45, true), 12);

			Assert.Equal(Math.PI / 2, cCoordinateUtils.CentesimalToRadians(100), 12);
			Assert.Equal(100, cCoordinateUtils.RadiansToCentesimal(Math.PI / 2), 12);
			Assert.Equal(Math.PI, cCoordinateUtils.DegreesToRadians(180), 12);
			Assert.Equal(180, cCoordinateUtils.RadiansToDegrees(Math.PI), 12);
			// Fix truncates toward zero, so -2.7 gives -2, not -3.
			Assert.Equal(-2, cCoordinateUtils.Fix(-2.7));
		}
	}

	/// <summary>
	/// The grid and the formula fallback share the grid file beside the assembly, so they run in one class.
	/// </summary>
	public class DatumShiftTests
	{
		static string GridPath
		{
			// Writing or deleting this file beside the assembly of cCoordinateUtils switches the
			// shift between grid and formula for the tests below.
			get { return Path.Combine(Path.GetDirectoryName(typeof(cCoordinateUtils).Assembly.Location), "sped2et.gsb"); }
		}

		static void Label(BinaryWriter w, string s)
		{
			// Every label takes 8 ASCII bytes padded with spaces; values are also 8 bytes (a
			// double, an int followed by a zero int, or another label), so every record is 16
			// bytes.
			w.Write(Encoding.ASCII.GetBytes(s.PadRight(8)));
		}

		// Shifts in arc seconds, linear over the nodes, so the bilinear interpolation gives them exactly.
		static double LatShift(double dCol, double dRow) { return -6.0 + 0.1 * dCol + 0.2 * dRow; }
		/// <summary>
		/// Worked: at dCol 1.4 and dRow 0.8 the shifts are -6 + 0.14 + 0.16 = -5.7" in latitude and
		/// 4 + 0.42 - 0.08 = 4.34" in longitude.
		/// </summary>
		static double LonShift(double dCol, double dRow) { return 4.0 + 0.3 * dCol - 0.1 * dRow; }

		/// <summary>
		/// One sub-grid from 40 to 41 degrees north and 3 to 4 degrees west (longitudes grow westward), 1800" apart.
		/// </summary>
		static void WriteGrid(string sFile)
		{
			using (BinaryWriter w = new BinaryWriter(File.Create(sFile)))
			{
				// There are 11 header records (NUM_OREC to MINOR_T) and 11 sub-grid records
				// (SUB_NAME to GS_COUNT), matching the counts written here.
				Label(w, "NUM_OREC"); w.Write(11); w.Write(0);
				Label(w, "NUM_SREC"); w.Write(11); w.Write(0);
				Label(w, "NUM_FILE"); w.Write(1); w.Write(0);
				Label(w, "GS_TYPE"); Label(w, "SECONDS");
				Label(w, "VERSION"); Label(w, "TEST");
				Label(w, "SYSTEM_F"); Label(w, "ED50");
				Label(w, "SYSTEM_T"); Label(w, "ETRS89");
				Label(w, "MAJOR_F"); w.Write(6378388.0);
				Label(w, "MINOR_F"); w.Write(6356911.946);
				Label(w, "MAJOR_T"); w.Write(6378137.0);
				Label(w, "MINOR_T"); w.Write(6356752.314);

				Label(w, "SUB_NAME"); Label(w, "PRUEBA");
				Label(w, "PARENT"); Label(w, "NONE");
				Label(w, "CREATED"); Label(w, "20261213");
				Label(w, "UPDATED"); Label(w, "20261213");
				// Bounds in arc seconds: 144000 = 40°, 147600 = 41°, 10800 = 3°, 14400 = 4°. With
				// 1800" steps that makes 3 rows by 3 columns, the 9 nodes of GS_COUNT.
				Label(w, "S_LAT"); w.Write(144000.0);
				Label(w, "N_LAT"); w.Write(147600.0);
				Label(w, "E_LONG"); w.Write(10800.0);
				Label(w, "W_LONG"); w.Write(14400.0);
				Label(w, "LAT_INC"); w.Write(1800.0);
				Label(w, "LONG_INC"); w.Write(1800.0);
				Label(w, "GS_COUNT"); w.Write(9); w.Write(0);
				// Nodes go row by row from the south, each row from the east edge westward. Each
				// node holds a latitude shift, a longitude shift and two zero accuracies, all as
				// 4-byte floats.
				for (int iRow = 0; iRow < 3; iRow++)
					for (int iCol = 0; iCol < 3; iCol++)
					{
						w.Write((float)LatShift(iCol, iRow));
						w.Write((float)LonShift(iCol, iRow));
						w.Write(0f);
						w.Write(0f);
					}
			}
		}

		[Fact]
		public void ShiftsThroughTheGridWhenItCanBeRead()
		{
			// Less than a cell south (3.5 W 39.95 N) or east (2.95 W 40.5 N) of the grid: the formula, as with no grid.
			double[][] pOutside = { new[] { -12600.0, 143820.0 }, new[] { -10620.0, 145800.0 } };
			// Computed before the grid is written, so these are the formula's results.
			double[][] pFormula = pOutside.Select(p => { double x = 0, y = 0; cCoordinateUtils.ED50ToETRS89(p[0], p[1], ref x, ref y); return new[] { x, y }; }).ToArray();
			string sGrid = GridPath;
			// The finally block deletes the file, so FallsBackToTheFormulaWithoutTheGrid finds
			// none.
			WriteGrid(sGrid);
			try
			{
				for (int i = 0; i < pOutside.Length; i++)
				{
					double x = 0, y = 0;
					cCoordinateUtils.ED50ToETRS89(pOutside[i][0], pOutside[i][1], ref x, ref y);
					Assert.Equal(pFormula[i], new[] { x, y });
				}

				double dLonEd50 = -13320.0, dLatEd50 = 145440.0; // -3.7, 40.4 degrees
				double dLon = 0, dLat = 0;
				cCoordinateUtils.ED50ToETRS89(dLonEd50, dLatEd50, ref dLon, ref dLat);

				// dCol = (13320 - 10800) / 1800 = 1.4 and dRow = (145440 - 144000) / 1800 = 0.8.
				// Expected latitude is 145440 - 5.7 = 145434.3"; expected longitude is -13320 -
				// 4.34 = -13324.34", since the grid's westward-positive shift is subtracted.
				double dCol = (-dLonEd50 - 10800.0) / 1800.0, dRow = (dLatEd50 - 144000.0) / 1800.0;
				Assert.Equal(dLatEd50 + LatShift(dCol, dRow), dLat, 4);
				Assert.Equal(dLonEd50 - LonShift(dCol, dRow), dLon, 4);

				double dLonBack = 0, dLatBack = 0;
				// The reverse shift must land back within 0.001" of the ED50 point.
				cCoordinateUtils.ETRS89ToED50(dLon, dLat, ref dLonBack, ref dLatBack);
				Assert.Equal(dLonEd50, dLonBack, 3);
				Assert.Equal(dLatEd50, dLatBack, 3);
			}
			finally
			{
				File.Delete(sGrid);
			}
		}

		[Fact]
		public void FallsBackToTheFormulaWithoutTheGrid()
		{
			// Precondition: the grid test of this class has deleted its file.
			Assert.False(File.Exists(GridPath));
			double dLonEd50 = -13320.0, dLatEd50 = 145440.0;
			double dLon = 0, dLat = 0;
			cCoordinateUtils.ED50ToETRS89(dLonEd50, dLatEd50, ref dLon, ref dLat);

			// ETRS89 lies some metres west and south of ED50 in Spain.
			Assert.InRange(dLon - dLonEd50, -7.0, -2.0);
			Assert.InRange(dLat - dLatEd50, -6.0, -3.0);

			double dLonBack = 0, dLatBack = 0;
			cCoordinateUtils.ETRS89ToED50(dLon, dLat, ref dLonBack, ref dLatBack);
			// The formula round trip is only checked to 0.01".
			Assert.Equal(dLonEd50, dLonBack, 2);
			Assert.Equal(dLatEd50, dLatBack, 2);
		}
	}
}
