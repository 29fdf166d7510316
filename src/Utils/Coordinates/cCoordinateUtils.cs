/*
 * Converts angles between degrees, radians, gons and degree-minute-second form, projects
 * geographic coordinates to and from UTM on an ED50 or ETRS89 ellipsoid, and shifts points between
 * ED50 and ETRS89. The ED50-to-ETRS89 shift reads an embedded grid-shift resource, picks the
 * finest subgrid that holds the point and interpolates the shifts at the four corners of its cell.
 * If that throws, it projects the point to UTM, applies a small planar affine transform and
 * unprojects it on the other ellipsoid, using the same zone. ETRS89 to ED50 inverts the grid step
 * by repeated forward calls. The datum-shift methods take and return arc-seconds with
 * east-positive longitude. No state is shared, and each grid call reopens the resource.
 */
using System;
using LORVETEC.Data;

namespace LORVETEC.Utils.Coordinates
{

    internal class cCoordinateUtils
    {
        #region Constantes

        const double STD_K0 = 0.9996;          // factor de escala
        const double STD_FALSE_EAST = 500000.0;   // Falso Este Huso Estándar
        const double STD_FALSE_NORTH = 10000000.0; // Falso Norte Huso Estándar
        const int STD_ZERO_LON = 0;         // Meridiano Central del Huso Estándar
        const int STD_ZERO_LAT = 0;

        //Elipsoides usados por el producto
        const double ETRS89_A = 6378137.0;


        /// <summary>
        /// Used as an inverse flattening: the UTM code takes 1/ap as the flattening f.
        /// </summary>
        const double ETRS89_AP = 298.257223563002;

        /// <summary>
        /// Semi-major axis in metres. Any datum other than ED50 gets the ETRS89 pair.
        /// </summary>
        const double ED50_A = 6378388.0;


        const double ED50_AP = 297;


        /// <summary>
        /// Capacity of the per-subgrid arrays in the grid reader. The grid file must not declare
        /// more subfiles than this, or those arrays index out of range.
        /// </summary>
        const int NREJS = 150;
        #endregion


        /// <summary>
        /// Truncates toward zero: Fix(2.7) is 2 and Fix(-2.7) is -2, where Math.Floor would give
        /// -3.
        /// </summary>
        static public int Fix(double number)
        {
            if (Math.Sign(number) != 0)
            {
                if (Math.Sign(number) < 0)
                    return (int) Math.Ceiling(number);
                else
                    return (int) Math.Floor(number);
            }
            else return 0;
        }

        static public double DegreesToRadians(double degrees)
        {
            return degrees*Math.PI/180.0;
        }

        /// <summary>
        /// Planar affine pair, made of a scale near 1, a small cross term and two offsets. The
        /// datum fallbacks apply it to UTM easting and northing in metres.
        /// </summary>
        private static class cConversionCoordenadas
        {
            public static double[] wgs2ed(double x, double y)
            {
                double[] vector = new double[2];
                vector[0] = 1.0000024*x - 0.0000138822*y + 170.9192833;
                vector[1] = 1.0000024*y + 0.0000138822*x + 189.3928519;
                return vector;
            }
            public static double[] ed2wgs(double x, double y)
            {
                double[] vector = new double[2];
                // Subtracts the offsets, flips the cross-term sign and divides by the scale. The
                // cross term uses the ED50-side values, so a round trip through wgs2ed matches
                // only to within that small term.
                vector[0] = (x + 0.0000138822*y - 170.9192833)/1.0000024;
                vector[1] = (y - 0.0000138822*x - 189.3928519)/1.0000024;
                return vector;
            }
        }

        #region Conversiones Radianes - Grados
        static public double RadiansToDegrees(double radians)
        {
            return radians*180.0/Math.PI;
        }

        #endregion

        #region Conversiones Centesimal <-> Radianes

        static public double CentesimalToRadians(double centesimal)
        {
            return centesimal*Math.PI/200.0;
        }

        static public double RadiansToCentesimal(double radians)
        {
            return radians*200.0/Math.PI;
        }
        #endregion

        #region Conversiones Decimal - Sexagesimal
        /// <summary>
        /// Splits a decimal angle into whole degrees, whole minutes and fractional seconds, with
        /// the hemisphere carried in bNorthEast. Example: -3.7525 gives bNorthEast false and 3
        /// degrees; 0.7525*60 = 45.15 gives 45 minutes; 0.15*60 gives about 9 seconds.
        /// </summary>
        static public void DegreesToSexagesimal(double angle, ref int degrees, ref int minutes, ref double seconds, 
                                            ref bool bNorthEast)
        {
            double rMinutos;
            double rSegundos;

            int iSigno = Math.Sign(angle);
            // Zero counts as north/east, so only strictly negative angles clear the flag.
            bNorthEast = (iSigno < 0) ? false : true;

            int iGrados = Math.Abs(Fix(angle));
            rMinutos = (Math.Abs(angle) - iGrados) * 60.0;
            rSegundos = (rMinutos - Fix(rMinutos)) * 60.0;

            degrees = Convert.ToInt32(iGrados);
            minutes = Fix(rMinutos);
            seconds = rSegundos;
        }

        /// <summary>
        /// Inverse of DegreesToSexagesimal. Example: (3, 45, 9.0, false) gives -(3 + 0.75 + 0.0025)
        /// = -3.7525. All parts should be non-negative, because the sign comes only from the flag.
        /// </summary>
        static public double SexagesimalToDegrees(int degrees, int minutes, double seconds, bool bNorthEast)
        {
            double sign = (bNorthEast) ? 1.0 : -1.0;
            return (sign * (degrees + (minutes / 60.0) + (seconds / 3600.0)));
        }
        #endregion

        #region Conversiones UTM <-> Geodésicas

        /// <summary>
        /// Chooses the ED50 ellipsoid for eDatum.ED50 and the ETRS89 one for any other value, then
        /// runs the inverse projection with the standard false easting.
        /// </summary>
        static public void UTMToGeodesical(double utmX, double utmY, int timeZone, eDatum datum, out double longitude,
                                           out double latitude)
        {
            double a = (datum == eDatum.ED50) ? ED50_A : ETRS89_A;
            double ap = (datum == eDatum.ED50) ? ED50_AP : ETRS89_AP;

            UTMToGeodesical(utmX, utmY, timeZone, a, ap, STD_FALSE_EAST, STD_FALSE_NORTH, 
                            out longitude, out latitude);
        }
       
        /// <summary>
        /// Forward counterpart of UTMToGeodesical with the same ellipsoid choice. When timeZone is
        /// 0 on entry, it comes back holding the zone that was computed.
        /// </summary>
        static public void GeodesicalToUTM(double longitude, double latitude, eDatum datum, 
                                           out double utmX, out double utmY, ref int timeZone)
        {

            double a = (datum == eDatum.ED50) ? ED50_A : ETRS89_A;
            double ap = (datum == eDatum.ED50) ? ED50_AP : ETRS89_AP;

            GeodesicalToUTM(longitude, latitude, a, ap, STD_FALSE_EAST, STD_FALSE_NORTH, out utmX, out utmY, ref timeZone);
        }


        static private void UTMToGeodesical(double utmX, double utmY, int timeZone, double a, 
                                            double ap, double falseEast, double falseNorth, 
                                            out double longitude, out double latitude)
        {
            double MC;
            double e2;
            double e1;
            double m1;
            double m0;
            double fi1rad;
            double j2;
            double c1;
            double n1;
            double t1;
            double m;
            double x;
            double fi;
            double lambda;
            double k0 = STD_K0;

            double lambdaCentralHusoRad;

            // Squared eccentricity from the flattening f = 1/ap: e2 = 2f - f².
            e2 = (2 * (1 / ap) - Math.Pow(1 / ap, 2));
            e1 = ((1 - Math.Sqrt(1 - e2)) / (1 + Math.Sqrt(1 - e2)));

            // Central meridian from the zone number: zone 30 gives -3 degrees, zone 29 gives -9,
            // and zone 31 gives +3. This matches the forward conversion.
            if (timeZone < 31)
                lambdaCentralHusoRad = (((timeZone - 30) * 6 - 3) * Math.PI / 180);
            else
                lambdaCentralHusoRad = (((timeZone - 31) * 6 + 3) * Math.PI / 180);

            // Meridian arc at latitude 0, which evaluates to 0, so MC reduces to utmY / k0.
            m0 = a * ((1 - e2 / 4 - 3 * Math.Pow(e2, 2) / 64 - 5 * Math.Pow(e2, 3) / 256) * 0 -
                (3 * e2 / 8 + 3 * Math.Pow(e2, 2) / 32 + 45 * Math.Pow(e2, 3) / 1024) * Math.Sin(2 * 0) +
                (15 * Math.Pow(e2, 2) / 256 + 45 * Math.Pow(e2, 3) / 1024) * Math.Sin(4 * 0) -
                (35 * Math.Pow(e2, 3) / 3072) * Math.Sin(6 * 0));

            MC = m0 + utmY / k0;

            // Dividing the arc length by the ellipsoid's arc factor gives the rectifying latitude,
            // in radians.
            m1 = MC / (a * (1 - e2 / 4 - 3 * Math.Pow(e2, 2) / 64 -
                            5 * Math.Pow(e2, 3) / 256));

            // Footpoint latitude: a series in e1 that corrects the rectifying latitude toward the
            // geodetic latitude whose meridian arc equals MC.
            fi1rad = m1 + (3 * e1 / 2 - 27 * Math.Pow(e1, 3) / 32) * Math.Sin(2 * m1) +
                     (21 * Math.Pow(e1, 2) / 16 - 55 * Math.Pow(e1, 4) / 32) * Math.Sin(4 * m1) + (151 * Math.Pow(e1, 3) / 96) *
                     Math.Sin(6 * m1) + (1097 * Math.Pow(e1, 4) / 512) * Math.Sin(8 * m1);

            j2 = (e2 / (1 - e2));

            c1 = j2 * Math.Pow(Math.Cos(fi1rad), 2);
            t1 = Math.Pow(Math.Tan(fi1rad), 2);
            n1 = a / (Math.Sqrt(1 - e2 * Math.Pow(Math.Sin(fi1rad), 2)));

            m = a * (1 - e2) / (Math.Sqrt(Math.Pow(1 - e2 * Math.Pow(Math.Sin(fi1rad), 2), 3)));

            // Easting distance from the central meridian, scaled by the radius of curvature at the
            // footpoint and by k0. It drives both series below.
            x = (utmX - falseEast) / (n1 * k0);
            fi = fi1rad - (n1 * Math.Tan(fi1rad) / m) * (Math.Pow(x, 2) / 2 - (5 + 3 * t1 + 10 * c1 -
                                                                               4 * Math.Pow(c1, 2) - 9 * j2) * Math.Pow(x, 4) /
                                                         24 + (61 + 90 * t1 + 298 * c1 + 45 * Math.Pow(t1, 2) - 252 * j2 - 3 *
                                                               Math.Pow(c1, 2)) * Math.Pow(x, 6) / 720);
            // Longitude offset from the central meridian, in radians. The series is divided by cos
            // of the footpoint latitude, so it grows toward the poles.
            lambda = (x - (1 + 2 * t1 + c1) * Math.Pow(x, 3) / 6 +
                      (5 - 2 * c1 + 28 * t1 - 3 * Math.Pow(c1, 2) + 8 * j2 + 24 * Math.Pow(t1, 2)) * Math.Pow(x, 5) / 120) /
                     Math.Cos(fi1rad);

            // The series gives an offset only, so the zone's central meridian is added back here.
            lambda = lambdaCentralHusoRad + lambda;

            longitude = RadiansToDegrees(lambda);
            latitude = RadiansToDegrees(fi);
        }
       
        /// <summary>
        /// Forward transverse Mercator series. It rejects latitudes beyond ±84 degrees and
        /// longitudes beyond ±180, in both cases with a generic Exception.
        /// </summary>
        static private void GeodesicalToUTM(double longitude, double latitude, double a, double ap, 
                                            double falseEast, double falseNorth, out double utmX, 
                                            out double umtY, ref int timeZone)
        {
            double m;

            double e2;
            double ep2;
            int signoLambda;
            double el2;
            double meridCentralHusoRad;
            double t1, c1, l1, lambda, n1, lambdaMaxRad, fiMaxRad;
            int huso;
            const double a1 = 0.0;
            const double a3 = 0.0;
            double lambdaRad;
            double fiRad;
            const double k0 = STD_K0;

            fiMaxRad = DegreesToRadians(84.0);
            lambdaMaxRad = DegreesToRadians(180.0);

            lambdaRad = DegreesToRadians(longitude);
            fiRad = DegreesToRadians(latitude);


            if (fiRad < -fiMaxRad || fiRad > fiMaxRad)
                throw new Exception("latRad < -fMax || latRad > fMax");

            if (lambdaRad < -lambdaMaxRad || lambdaRad > lambdaMaxRad)
                throw new Exception("lonRad < -lMax || lonRad > lMax");

            falseNorth = (a3 < 0) ? STD_FALSE_NORTH : 0;

            // el2 is the semi-minor axis b = a(1 - f), and e2 = (a² - b²) / a², which equals 2f -
            // f².
            el2 = a * (1 - (1 / ap));
            e2 = (Math.Pow(a, 2) - Math.Pow(el2, 2)) / Math.Pow(a, 2);

            signoLambda = Math.Sign(lambdaRad);

            if (signoLambda == 0)
                signoLambda = 1;

            huso = (int) (Math.Floor(Math.Abs(lambdaRad) / DegreesToRadians(6.0)));

            // Zone 0 means compute it. A given zone forces its own central meridian, even for a
            // point outside that zone.
            // The central meridian comes from the same 6-degree column as the zone number below.
            if (timeZone == 0)
                meridCentralHusoRad = (Math.Floor(lambdaRad/DegreesToRadians(6.0))*6 + 3)*Math.PI/180;
            else
            {
                // A supplied zone maps to its central meridian exactly as in UTMToGeodesical: zone
                // 30 gives -3 degrees and zone 31 gives +3.
                if (timeZone <= 30)
                    meridCentralHusoRad = ((-3 - ((30 - timeZone)*6))*Math.PI)/180;
                else
                    meridCentralHusoRad = ((3 + ((timeZone - 31)*6))*Math.PI)/180;
            }


            // Second eccentricity squared, then the usual C and T terms at the point's latitude.
            ep2 = (e2/(1 - e2));
            c1 = ep2*Math.Pow(Math.Cos(fiRad), 2);
            t1 = (Math.Pow(Math.Tan(fiRad), 2));

            // Radius of curvature in the prime vertical at this latitude.
            n1 = a/(Math.Sqrt(1 - e2*Math.Pow(Math.Sin(fiRad), 2)));

            m = a*((1 - (e2/4) - (3*Math.Pow(e2, 2)/64) - (5*Math.Pow(e2, 3)/256))*a1 - (((3*e2/8) + (3*(Math.Pow(e2, 2))/32) + (45*(Math.Pow(e2, 3))/1024))
                *Math.Sin(2*a1)) +
                (((15*(Math.Pow(e2, 2))/256) + (45*(Math.Pow(e2, 3)/1024))) *Math.Sin(4*a1)) - (35*(Math.Pow(e2, 3))/3072)*Math.Sin(6*a1));


            // Meridian arc length from the equator to the point's latitude, in metres.
            l1 = a*((1 - (e2/4) - (3*(Math.Pow(e2, 2))/64) - (5*(Math.Pow(e2, 3))/256))*fiRad -
                    (((3*e2/8) + (3*Math.Pow(e2, 2)/32) + (45*(Math.Pow(e2, 3))/1024))*Math.Sin(2*fiRad)) +
                    (((15*(Math.Pow(e2, 2))/256) + (45*(Math.Pow(e2, 3))/1024))*Math.Sin(4*fiRad)) -
                    ((35*(Math.Pow(e2, 3))/(3072))*Math.Sin(6*fiRad)));

            // Longitude offset from the central meridian, scaled by cos(latitude). Both the
            // easting and northing series expand in powers of this value.
            lambda = (lambdaRad - meridCentralHusoRad)*Math.Cos(fiRad);



            // Easting: the series is scaled by k0 and the false easting is added, so a point on
            // the central meridian gets exactly falseEast.
            utmX = k0*n1*(lambda + (1 - t1 + c1)*Math.Pow(lambda, 3)/6 +
                          ((5 - 18*t1 + Math.Pow(t1, 2) + 72*c1 - 58*ep2)*Math.Pow(lambda, 5)/120)) + falseEast;

            // Northing: the arc length plus the series, scaled by k0, plus falseNorth as it stands
            // after the assignment above.
            umtY = (k0*(l1 - m + n1*Math.Tan(fiRad)*
                        ((Math.Pow(lambda, 2)/2) + ((5 - t1 + 9*c1 + 4*(Math.Pow(c1, 2))) * Math.Pow(lambda, 4)/24) +
                         ((61 - 58*t1 + (Math.Pow(t1, 2)) + 600*c1 - 330*ep2)*Math.Pow(lambda, 6)/720)))) + falseNorth;
            // The zone is written back only when the caller asked for it, from the same 6-degree
            // column as the central meridian. Example: longitude -3.7 gives floor(-0.617) = -1, so
            // zone 30.
            if (timeZone == 0) timeZone = 31 + (int) (Math.Floor(lambdaRad/DegreesToRadians(6.0)));
        }

        #endregion

        #region Conversiones ED50 <-> ETRS89
        //Matrices rejillas
        internal struct header_mia
        {
            /// <summary>
            /// Header records are 16 bytes each: an 8-character label followed by either a double,
            /// or an Int32 plus a padding Int32. FileUtils.ReadStructure maps them in this field
            /// order.
            /// </summary>
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr,
                SizeConst = 8)] public string eti1;
            public Int32 NUM_OREC; // TNumOREC: Integer;  
            public Int32 padding1;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)] public string eti2;
            public Int32 NUM_SREC; // TNumSREC: Integer;   
            public Int32 padding2;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)] public string eti3;
            public Int32 NUM_FILE; //TNumOfSubFiles: Integer;
            public Int32 padding3;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)] public string eti4;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)]
            public string GS_TYPE; //TGridShiftType: array[1..8] of Char;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)] public string eti5;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)]
            public string VERSION; //TVersion: array[1..8] of Char; 
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)] public string eti6;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)]
            public string SYSTEM_F; //TFromGridSystem: array[1..8] of Char;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)] public string eti7;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)]
            public string SYSTEM_T; //TToGridSystem: array[1..8] of Char;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)] public string eti8;
            public double MAJOR_F; //TSemiMajor1: Double;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)] public string eti9;
            public double MINOR_F; //TSemiMinor1: Double;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)] public string eti10;
            public double MAJOR_T; //TSemiMajor2: Double;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)] public string eti11;
            public double MINOR_T; //TSemiMinor2: Double;
        }
        /// <summary>
        /// Subgrid header, read right after the file header or right after the previous subgrid's
        /// nodes. Its bounds and increments use the same units as the coordinates passed to the
        /// grid reader.
        /// </summary>
        internal struct sub_grid
        {
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)] public string eti1;//8
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)] public string SUB_NAME;//TSubFileName: array[1..8] of Char;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)] public string eti2;//8
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)] public string PARENT;//TParent: array[1..8] of Char;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)] public string eti3;//8
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)] public string CREATED;//TCreated: array[1..8] of Char;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)] public string eti4;//8
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)] public string UPDATED;//TUpdated: array[1..8] of Char;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)] public string eti5;//8
            public double S_LAT;//TSBndLat: Double;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)] public string eti6;//8
            public double N_LAT;//TNBndLat: Double;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)] public string eti7;//8
            public double E_LONG;//TELongBnd: Double;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)] public string eti8;//8
            public double W_LONG;//TWLongBnd: Double;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)] public string eti9;//8
            public double LAT_INC;//TLatInc: Double;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)] public string eti10;//8
            public double LONG_INC;//TLongInc: Double;
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 8)] public string eti11;//8
            /// <summary>
            /// Node count of this subgrid. The nodes follow the header directly, 16 bytes each, so
            /// the reader can skip them with GSCOUNT * 16.
            /// </summary>
            public Int32 GSCOUNT;//TGSCount: Integer;
            public Int32 padding;
        }

        /// <summary>
        /// One grid node of four floats, 16 bytes, which sets the stride used for seeking. Only
        /// ilat and ilon feed the interpolation.
        /// </summary>
        internal struct nodo
        {
            public float ilat;
            public float ilon;
            public float plat;
            public float plon;
        }

        /// <summary>
        /// Conversión de coordenadas ED50 a ETRS89
        /// </summary>
        static private void ED50ToETRS89_Internal(double lonED50, double latED50, ref double lonETRS89, ref double latETRS89)
        {

            double n1;

            double n2;

            double n3;

            double n4;

            double lon;

            double lat;

            double ds;

            double dl;

            double dsl;

            double dsd;

            double dmi;


            int i;
            // Per-subgrid scratch arrays: row count, column count, the point's row and column, and
            // the byte offset where that subgrid's nodes start.
            int[] RecI = new int[NREJS];
            int[] RecJ = new int[NREJS];

            int[] mm = new int[NREJS];

            int[] c = new int[NREJS];

            int[] nn = new int[4];

            int[] num_sube = new int[NREJS];
            nodo[] nod = new nodo[4];
            header_mia header_1;
            sub_grid[] sub_1 = new sub_grid[NREJS];
            int mi = -1;
            dmi = 1000000.0;
            // Inside this method longitude is west-positive, because columns count from E_LONG
            // toward W_LONG.
            lonED50 = -lonED50;
            System.IO.BinaryReader br;
            // The resource is opened again on every call.
            System.IO.Stream ms = LORVETEC.Data.ResourceHelper.GetFile("sped2et.gsb");
            br = new System.IO.BinaryReader(ms);
            header_1 = (header_mia) FileUtils.ReadStructure(br,typeof(header_mia));
            for (int j = 0; j <= header_1.NUM_FILE - 1; j++)
            {
                sub_1[j] = (sub_grid) FileUtils.ReadStructure(br,typeof(sub_grid));
                // Records where this subgrid's node block starts. The next line skips the block so
                // the loop lands on the next subgrid header.
                c[j] = (int) ((long) br.BaseStream.Position);
                br.BaseStream.Seek(((sub_1[j].GSCOUNT*16) + c[j]), System.IO.SeekOrigin.Begin);
                // Rows and columns of nodes. Example: a span of 600 with an increment of 60 gives
                // 11 nodes.
                RecI[j] = (int)(1.0 + (Math.Round((sub_1[j].N_LAT - sub_1[j].S_LAT) / sub_1[j].LAT_INC)));
                RecJ[j] = (int)(1.0 + (Math.Round((sub_1[j].W_LONG - sub_1[j].E_LONG) / sub_1[j].LONG_INC)));
                // 1-based row and column of the cell holding the point. Example: 130 above S_LAT
                // with LAT_INC 60 gives row 1 + floor(2.17) = 3.
                mm[j] = 1 + (int)Math.Floor((latED50 - sub_1[j].S_LAT) / sub_1[j].LAT_INC);
                num_sube[j] = 1 + (int)Math.Floor((lonED50 - sub_1[j].E_LONG) / sub_1[j].LONG_INC);
                // Requires the cell to lie strictly inside the grid, so that its north and west
                // neighbours exist. Among the subgrids that hold the point, the one with the
                // smallest LAT_INC wins. On ties, the first one is kept.
                if (mm[j] > 0 && num_sube[j] > 0 && mm[j] < RecI[j] && num_sube[j] < RecJ[j] && sub_1[j].LAT_INC < dmi)
                {
                    dmi = sub_1[j].LAT_INC;
                    mi = j;
                }
            }
            if (mi > -1)
            {
                // Nodes are numbered from 1, row by row. Example: RecJ 10, row 3 and column 4 give
                // nodes 24 and 25, then 34 and 35 one row north.
                nn[0] = RecJ[mi]*(mm[mi] - 1) + num_sube[mi];
                nn[1] = nn[0] + 1;
                nn[2] = nn[0] + RecJ[mi];
                nn[3] = nn[2] + 1;
                for (i = 0; i <= 3; i++)
                {
                    // Each node sits at c + (n - 1) * 16, so node 24 is 368 bytes into the block.
                    br.BaseStream.Seek((c[mi] + (nn[i] - 1)*16),System.IO.SeekOrigin.Begin);
                    //lee los nodos
                    nod[i] = (nodo) FileUtils.ReadStructure(br,typeof(nodo));
                }

                dsd = sub_1[mi].S_LAT + (mm[mi] - 1)*sub_1[mi].LAT_INC;
                dsl = sub_1[mi].E_LONG + (num_sube[mi] - 1)*sub_1[mi].LONG_INC;
                // ds and dl are the point's fractional position inside the cell, each in [0, 1).
                ds = (latED50 - dsd)/sub_1[mi].LAT_INC;
                dl = (lonED50 - dsl)/sub_1[mi].LONG_INC;
                //interpolo latitudes y longitudes
                n1 = nod[0].ilat;
                // Bilinear coefficients. Example: with dl 0.5 and ds 0, the shift is the midpoint
                // of nodes 0 and 1. With both at 0, it is node 0's value.
                n2 = nod[1].ilat - nod[0].ilat;
                n3 = nod[2].ilat - nod[0].ilat;
                n4 = nod[0].ilat + nod[3].ilat - nod[1].ilat - nod[2].ilat;
                lat = (n1 + (n2*dl) + (n3*ds) + (n4*dl*ds));
                latETRS89 = (latED50 + lat);
                n1 = nod[0].ilon;
                n2 = nod[1].ilon - nod[0].ilon;
                n3 = nod[2].ilon - nod[0].ilon;
                n4 = nod[0].ilon + nod[3].ilon - nod[1].ilon - nod[2].ilon;
                lon = (n1 + (n2*dl) + (n3*ds) + (n4*dl*ds));
                lonETRS89 = (lonED50 + lon);
                br.Close();
            }
            else
            {
                // The public wrappers catch this and fall back to the UTM path.
                throw new System.Exception("Coordenada fuera del Grid (" + lonED50.ToString() + "'', " + latED50.ToString() + "'')");
            }
            // Turns the west-positive working value back into east-positive output.
            lonETRS89 = -lonETRS89; //CAMBIO DE SIGNO SOLO EN ESTE PROGRAMA

        }

        /// <summary>
        /// Conversión de coordenadas ED50 a ETRS89
        /// </summary>
        static public void ED50ToETRS89(double lonED50, double latED50, ref double lonETRS89, ref double latETRS89)
        {
            //método original: Devuelve un Exception("Coordenada fuera del Grid (" || cuando toca coste (en España peninsular ciertas zonas del Mediterráneo) Siendo solución por conversión interna
            
            try
            {
                // Both outputs are written only on success. On any exception the fallback below
                // overwrites them.
                ED50ToETRS89_Internal(lonED50, latED50, ref lonETRS89, ref latETRS89);
            }
            catch (Exception)
            {
                double x1, y1;

                int husoUTM = 0;

                // The zone starts at 0, so it is computed from the ED50 longitude and then reused
                // for the ETRS89 unprojection. This keeps both steps on the same central meridian.
                GeodesicalToUTM(  lonED50/3600.0,   latED50/3600.0,  eDatum.ED50, out  x1, out  y1, ref husoUTM);

                double[] v1 =cConversionCoordenadas.ed2wgs(x1, y1);
                UTMToGeodesical( v1[0],  v1[1],  husoUTM, eDatum.ETRS89, out  lonETRS89, out  latETRS89);
                
                // The geographic conversions work in degrees, but this interface uses arc-seconds.
                lonETRS89 = lonETRS89 * 3600.0;
                latETRS89 = latETRS89 * 3600.0;  
                   
                

            }


        }

        /// <summary>
        /// Conversión de coordenadas ETRS89 a ED50
        /// </summary>
        static public void ETRS89ToED50(double lonETRS89, double latETRS89, ref double lonED50, ref double latED50)
        {
            //método original: Devuelve un Exception("Coordenada fuera del Grid (" || cuando toque coste (en España peninsular ciertas zonas del Mediterráneo) Siendo solución por conversión interna
            try
            {
                double lonDif = 0, latDif = 0, lonED50Aux = 0, latED50Aux = 0;

                double i = 0;

                double lonED50Actual = lonETRS89;
                double lonED50Inicial = lonETRS89;

                double latED50Actual = latETRS89;
                double latED50Inicial = latETRS89;
                
                // The loop always runs 15 passes unless it breaks early, and each pass reopens and
                // scans the grid resource. Any throw abandons the loop and goes to the UTM
                // fallback.
                for (i = 0; i < 15; i++)
                {
                    ED50ToETRS89_Internal(lonED50Actual, latED50Actual, ref lonED50Aux, ref latED50Aux);
                    if (latED50Aux != 0)
                    {
                        lonDif = lonED50Actual - lonED50Aux;
                        latDif = latED50Actual - latED50Aux;
                        if (i == 0)
                        {
                            lonED50Actual = lonED50Inicial + latDif;
                            latED50Actual = latED50Inicial + lonDif;
                        }
                        else
                        {
                            // Moves the estimate by the residual, the forward image minus the
                            // target, so a correct estimate stays unchanged.
                            lonED50Actual = lonED50Actual - (lonED50Aux - lonED50Inicial);
                            latED50Actual = latED50Actual - (latED50Aux - latED50Inicial);
                        }
                    }
                    else
                    {
                        // A forward result with latitude exactly 0 ends the loop and returns 0 for
                        // both values.
                        latED50Actual = 0;
                        lonED50Actual = 0;
                        break;
                    }

                }
                latED50 = latED50Actual;
                lonED50 = lonED50Actual;
            }
            catch
            {
                //coste
                double x2, y2;

                int huso2 = 0;

                // Mirror of the ED50ToETRS89 fallback: project on the ETRS89 ellipsoid with a
                // computed zone, apply wgs2ed, then unproject on ED50 in the same zone.
                GeodesicalToUTM(lonETRS89 / 3600.0, latETRS89 / 3600.0, eDatum.ETRS89, out x2, out y2, ref huso2);

                double[] v2 = cConversionCoordenadas.wgs2ed(x2, y2);

                UTMToGeodesical(v2[0], v2[1], huso2, eDatum.ED50, out lonED50, out latED50);

                // Converts the degrees from UTMToGeodesical back to arc-seconds.
                lonED50 = lonED50 * 3600.0;
                latED50 = latED50 * 3600.0; 
                   

            }


        }

        #endregion



    }
}
