using System;
using System.Collections;
using System.Runtime.InteropServices;	
namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Converts coordinates between diferent cartographic systems.
	/// </summary>
	internal class SystemConverter
	{
		#region PRJLibAPI

		/// <summary>
		/// All entry points bind to the same native helper with ANSI strings and stdcall, so the
		/// signatures must match its exports exactly or the stack is corrupted.
		/// </summary>
		[DllImport("TcMgrInteropHelper.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
		private static extern int PRJAvailableSystemCount();

		[DllImport("TcMgrInteropHelper.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
		private static extern int PRJAvailableSystemInfo(int index, System.Text.StringBuilder pDescription);

		[DllImport("TcMgrInteropHelper.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
		private static extern int PRJAvailableSystemCode(string sSystemNameID);

		[DllImport("TcMgrInteropHelper.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
		private static extern int PRJTransformSystemType(int eSystemSRS);

		[DllImport("TcMgrInteropHelper.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
		private static extern int PRJTransformCoord(int eInputSRS, int eOutputSRS, ref double px,ref double py,ref double pz);

		/// <summary>
		/// The single ref double for each axis passes the address of the first element, so callers
		/// must supply arrays of at least iNumCoords values.
		/// </summary>
		[DllImport("TcMgrInteropHelper.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
		private static extern int PRJTransformArray(int eInputSRS, int eOutputSRS, int iNumCoords, ref double px, ref double py, ref double pz);

		/// <summary>
		/// pVertices must point to a pinned block of iNumVertices vertex structs whose layout the
		/// native side reads in place.
		/// </summary>
		[DllImport("TcMgrInteropHelper.dll", CharSet=CharSet.Ansi, CallingConvention=CallingConvention.StdCall)]
		private static extern int PRJTransformVrtxs(int eInputSRS, int eOutputSRS, int iNumVertices, System.IntPtr pVertices);

		#endregion
		
		/// <summary>
		/// Converts the (<paramref name="x">x</paramref>,<paramref name="y">y</paramref>) coordinates of the
		/// plane system to the (x,y,z) of the 3D spheric system.
		/// </summary>
		/// <remarks>
		/// The center of the spheric system is (0.5,1.0) in the converted spheric system.
		/// </remarks>
		public static tPoint3D ToSphericSystem(double x, double y)
		{
			// Maps x in [0,1] to azimuth 0..2π and y in [0,1] to polar angle π..0, so y=1 is the
			// pole at z=1. Example: (0.5,1.0) gives phi=π, theta=0, the point (0,0,1).
			double phi   = (System.Math.PI * 2.0) * x;
			double theta = System.Math.PI * (1.0 - y);
			return new tPoint3D(System.Math.Cos(phi) * System.Math.Sin(theta),
								System.Math.Sin(phi) * System.Math.Sin(theta),
								System.Math.Cos(theta));
		}		
		/// <summary>
		/// Converts the (x,y) coordinates of the <paramref name="pt">plane system</paramref> to the (x,y,z) of the 3D spheric system.
		/// </summary>
		/// <remarks>
		/// The center of the spheric system is (0.5,1.0) in the converted spheric system.
		/// </remarks>
		public static tPoint3D ToSphericSystem(tPoint3D pt)
		{
			return SystemConverter.ToSphericSystem(pt.x,pt.y);
		}

		/// <summary>
		/// Converts the (x,y,z) coordinates of the spheric system to the (x,y) of the plane system.
		/// </summary>
		public static tPoint3D ToPlaneSystem(double x, double y, double z)
		{
			// Atan2 returns -π..π; normalising keeps phi non-negative so the plane x stays in
			// [0,1] and round-trips with ToSphericSystem.
			double phi   = tPoint3D.GetNormalizedAngle(System.Math.Atan2(y, x)); //azimuth
			// Acos is only defined for z in [-1,1]; a non-unit vector can give NaN here.
			double theta = System.Math.Acos(z);
		
			return new tPoint3D(phi/(System.Math.PI*2.0),1.0-(theta/System.Math.PI),0);
		}
		/// <summary>
		/// Converts the (x,y,z) <paramref name="normal">coordinates of the spheric system</paramref> to the (x,y) of the plane system.
		/// </summary>
		public static tPoint3D ToPlaneSystem(tPoint3D normal)
		{
			return SystemConverter.ToPlaneSystem(normal.x,normal.y,normal.z);
		}

		/// <summary>
		/// Converts the (x,y,z) coordinates of the spheric system to the polar (phi,theta) system.
		/// </summary>
		public static tPoint3D ToPolarSystem(double x, double y, double z)
		{
			// Same angles as ToPlaneSystem but left in radians rather than scaled to [0,1].
			double phi   = tPoint3D.GetNormalizedAngle(System.Math.Atan2(y, x));
			double theta = System.Math.Acos(z);
		
			return new tPoint3D(phi,theta,0);
		}
		/// <summary>
		/// Converts the (x,y,z) <paramref name="normal">coordinates of the spheric system</paramref> to the polar (x,y) system.
		/// </summary>
		public static tPoint3D ToPolarSystem(tPoint3D normal)
		{
			return SystemConverter.ToPolarSystem(normal.x,normal.y,normal.z);
		}
		
		/// <summary>
		/// Fill the comboBox with available system descriptions for cartographic projection.
		/// </summary>
		public static void FillAvailableSystems(System.Windows.Forms.ComboBox oListBox, bool bFillUnknownSRS, int iSelectSRS)
		{
			// Items are cleared first so refilling does not duplicate entries; the previous
			// selection is lost.
			oListBox.Items.Clear();

			string[] pAllSRS = SystemConverter.AvailableSystems(bFillUnknownSRS);

			if (pAllSRS != null && (pAllSRS.GetLength(0) > 0))
			{
				int index;
				int iTotal = pAllSRS.GetLength(0);

				for (index = 0; index < iTotal; index++)
					oListBox.Items.Add(pAllSRS[index]);

				if (iSelectSRS != -1)
				{
					for (index = 0; index < iTotal; index++)
					{
						// Entries follow the "EPSG:nnnnn | text" format built by AvailableSystems,
						// so characters 5 to 9 are the five-digit code.
						if (iSelectSRS == Convert.ToInt32(pAllSRS[index].Substring(5, 5)))
						{
							oListBox.SelectedIndex = index;
							break;
						}
					}
				}

				// Falls back to the first entry when no code was requested or the requested code
				// is not listed.
				if (oListBox.SelectedIndex == -1)
				{
					oListBox.SelectedIndex = 0;
				}
			}
		}
		public static void FillAvailableSystems(System.Windows.Forms.ComboBox oListBox, bool bFillUnknownSRS)
		{
			SystemConverter.FillAvailableSystems(oListBox, bFillUnknownSRS, -1);
		}
		public static int GetSystemCodeByNameID(string sSystemNameID)
		{
			return PRJAvailableSystemCode(sSystemNameID);
		}
		/// <summary>
		/// Accepts either a bare number or an "EPSG:" prefix, compared case-insensitively; only the
		/// first five digits after the prefix are kept, e.g. "EPSG:326331" becomes 32633.
		/// </summary>
		public static int GetSystemCode(string sSystemName)
		{
			if (sSystemName.Length > 5 && string.Compare(sSystemName.Substring(0, 5), "EPSG:", true) == 0)
			{
				sSystemName = sSystemName.Substring(5);
				if (sSystemName.Length > 5)
					sSystemName = sSystemName.Substring(0, 5);
			}
			return System.ClassHelper.ToInt32(sSystemName);
		}
		public static void GetSystemData(string sSystemName, out int eSystemCode, out string sDescription)
		{
			// Offset 13 skips "EPSG:nnnnn | ", the fixed prefix written by AvailableSystems.
			sDescription = sSystemName.Substring(13);
			eSystemCode = Convert.ToInt32(sSystemName.Substring(5, 5));
		}
		public static void GetSystemData(string sSystemName, out int eSystemCode)
		{
			string sDescription;
			GetSystemData(sSystemName, out eSystemCode, out sDescription);
		}
		public static int GetSystemSelected(System.Windows.Forms.ComboBox oListBox)
		{
			// An empty text yields 0, the same code used for the unknown system entry.
			string sSystemName = oListBox.Text;

			if (sSystemName.Length <= 0)
				return 0;

			//EPSG:12345 |
			return Convert.ToInt32(sSystemName.Substring(5, 5));
		}

		public static string GetSystemText(int eSystemCode, string[] pSystemSRSs)
		{
			foreach (string SystemSRS in pSystemSRSs)
			{
				if (eSystemCode == Convert.ToInt32(SystemSRS.Substring(5, 5)))
					return SystemSRS;
			}
			// Returns an empty string when the code is not in the list.
			return string.Empty;
		}

		public static string GetSystemText(int eSystemCode)
		{
			return SystemConverter.GetSystemText(eSystemCode, SystemConverter.AvailableSystems(true));
		}

		public static Hashtable AvailableSystemsAsHashtable(bool bFillUnknownSRS)
		{
			Hashtable pAllSystems = new Hashtable();
			// The buffer is reused for every entry, so its text must be copied with ToString
			// before the next native call overwrites it.
			System.Text.StringBuilder pDescription = new System.Text.StringBuilder(255);

			if (bFillUnknownSRS)
				pAllSystems.Add(0, "????");
			
			// Later entries that repeat a code are dropped; the first description wins.
			for (int index = 0, total = PRJAvailableSystemCount(); index < total; index++)
			{
				int key = SystemConverter.PRJAvailableSystemInfo(index, pDescription);
				if (!pAllSystems.ContainsKey(key))
					pAllSystems.Add(key, pDescription.ToString());
			}

			return pAllSystems;
		}

		public static string[] AvailableSystems(bool bFillUnknownSRS)
		{
			ArrayList pAllSystems = new ArrayList();
			System.Text.StringBuilder pDescription = new System.Text.StringBuilder(255);

			if (bFillUnknownSRS)
				pAllSystems.Add("EPSG:00000 | ????");
			
			for (int index = 0, total = PRJAvailableSystemCount(); index < total; index++)
			{
				// Codes of 0 or below are skipped, so the only 0 entry is the unknown marker added
				// above.
				int code = SystemConverter.PRJAvailableSystemInfo(index, pDescription);
				if (code > 0)
					pAllSystems.Add(string.Format("EPSG:{0:00000} | {1}", code, pDescription.ToString()));
			}
			
			return (string[])pAllSystems.ToArray(typeof(string));
		}

		public static void TransformSRS(int eInputSRS, int eOutputSRS, ref double x, ref double y, ref double z)
		{
			//NOTE: does not call PRJTransformCoord when source is equal to destiny, or source is unknown
			if (eInputSRS != eOutputSRS && eInputSRS != 0 && eOutputSRS != 0)

				PRJTransformCoord(eInputSRS, eOutputSRS, ref x, ref y, ref z);
		}

		public static void TransformSRS(int eInputSRS, int eOutputSRS, ref double x, ref double y)
		{
			//NOTE: does not call PRJTransformCoord when source is equal to destiny, or source is unknown
			if (eInputSRS != eOutputSRS && eInputSRS != 0 && eOutputSRS != 0)
			{
				// The native call always needs a z value; this one is discarded.
				double z = 0.0;
				PRJTransformCoord(eInputSRS, eOutputSRS, ref x, ref y, ref z);
			}
		}

		public static void TransformSRS(int eInputSRS, int eOutputSRS, ref tPoint3D pt)
		{
			//NOTE: does not call PRJTransformCoord when source is equal to destiny, or source is unknown
			if (eInputSRS != eOutputSRS && eInputSRS != 0 && eOutputSRS != 0)
				PRJTransformCoord(eInputSRS, eOutputSRS, ref pt.x, ref pt.y, ref pt.z);
		}

		public static void TransformSRS(int eInputSRS, int eOutputSRS, tPoint3D[] pts)
		{
			//NOTE: does not call PRJTransformCoord when source is equal to destiny, or source is unknown
			if (eInputSRS != eOutputSRS && eInputSRS != 0 && eOutputSRS != 0 && pts != null)
			{
				// The array is pinned so the collector cannot move it while native code writes
				// through the raw pointer; the handle must be freed afterwards.
				GCHandle pintArray = GCHandle.Alloc(pts, System.Runtime.InteropServices.GCHandleType.Pinned);
				IntPtr ptrPinned = System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement((Array)pintArray.Target, 0);
				// The native side updates the points in place, so tPoint3D must be a value type
				// laid out as the native vertex expects.
				PRJTransformVrtxs(eInputSRS, eOutputSRS, pts.GetLength(0), ptrPinned);
				pintArray.Free();
			}
		}

		public static void TransformSRS(int eInputSRS, int eOutputSRS, cExtent oExtent)
		{
			//NOTE: does not call PRJTransformCoord when source is equal to destiny, or source is unknown
			if (eInputSRS != eOutputSRS && eInputSRS != 0 && eOutputSRS != 0)
			{
				// Only the two corners are transformed, so under a curved projection the result
				// may not enclose the transformed geometry.
				PRJTransformCoord(eInputSRS, eOutputSRS, ref oExtent.xLow,  ref oExtent.yLow,  ref oExtent.zLow);
				PRJTransformCoord(eInputSRS, eOutputSRS, ref oExtent.xHigh, ref oExtent.yHigh, ref oExtent.zHigh);
			}
		}

		public static void TransformSRS(int eInputSRS, int eOutputSRS, cElement oElement)
		{
			if (oElement.pExtent != null)
				SystemConverter.TransformSRS(eInputSRS, eOutputSRS, oElement.pExtent);

			if (oElement.pCentroid != null)
				SystemConverter.TransformSRS(eInputSRS, eOutputSRS, ref oElement.pCentroid[0]);

			if (oElement.Geometry.pPoints != null)
				SystemConverter.TransformSRS(eInputSRS, eOutputSRS, oElement.Geometry.pPoints);
		}

		public static int GetTransformSystemType(int eSystemSRS)
		{
			return PRJTransformSystemType(eSystemSRS);
		}


		/// <summary>
		/// Converts sexagecimal to decimal angles.
		/// </summary>
		public static double sex2dec(int degrees, int minutes, int seconds)
		{
			//METHOD: D3 = |D1| + m1/60 + s1/3600, if D1 >= 0 then D3 = |D3| else D3 = -|D3|
			double dec = Math.Abs(degrees) + ((double)minutes / 60.0) + ((double)seconds / 3600.0);

			return ((degrees >= 0) ? dec : -dec);
		}

		/// <summary>
		/// Converts decimal angles to sexagesimal.
		/// </summary>
		public static void dec2sex(double angle, out int degrees, out int minutes, out double seconds)
		{
			double tmpMinutes;
			double tmpDegrees = SystemConverter.Fix(angle);

			// Works on magnitudes so only degrees carry the sign, or below one degree the first
			// non-zero of minutes and seconds. Example: -12.5 gives -12 degrees, 30 minutes, 0 seconds.
			tmpMinutes = (Math.Abs(angle) - Math.Abs(tmpDegrees)) * 60.0;
			double tmpSeconds = (tmpMinutes - SystemConverter.Fix(tmpMinutes)) * 60.0;

			degrees = Convert.ToInt32(tmpDegrees);
			minutes = SystemConverter.Fix(tmpMinutes);
			seconds = tmpSeconds;
			if (degrees == 0 && angle < 0)
			{
				if (minutes != 0)
					minutes = -minutes;
				else
					seconds = -seconds;
			}
		}

		/// <summary>
		/// Truncates towards 0.
		/// </summary>
		public static int Fix(double number)
		{
			// Floor for positive values and Ceiling otherwise truncates toward zero, e.g. -2.7
			// gives -2.
			return ((System.Math.Sign(number) > 0) ? (int)System.Math.Floor(number) : (int)System.Math.Ceiling(number));
		}

		public static double rad2deg(double value)
		{
			return (value * (180.0 / System.Math.PI));
		}
		public static double deg2rad(double value)
		{
			return (value * (System.Math.PI / 180.0));
		}

		/// <summary>
		/// Converts decimal degrees to DMS. Bearing is W, E, N or S
		/// </summary>
		public static string deg2dms(double value, bool bIsLatitude)
		{
			int tmpDegree;
			int tmpMinutes;
			double minutes;
			double tmpSeconds;
			string dms,bearing;
			
			// The sign is moved into the bearing letter, so the rest works on a non-negative
			// value.
			if(bIsLatitude)
			{
				if(value >= (double)0.0) 
				{
					bearing="N";
				}
				else
				{
					bearing="S";
					value=-value;
				}
			}
			else
			{
				if(value >= (double)0.0) 
				{
					bearing="E";
				}
				else
				{
					bearing="W";
					value=-value;
				}
			}

			tmpDegree =(int) value;
			minutes = (value - tmpDegree)*60.0;
			tmpMinutes = (int)minutes;
			// Rounding to two decimals can produce 60.00, which the loops below carry into minutes
			// and degrees. Example: 10.9999999 gives 11 00 00E.
			tmpSeconds = System.Math.Round((minutes - tmpMinutes)*60, 2);
		
			while(tmpSeconds >= 60)
			{
				tmpSeconds = (int)(tmpSeconds - 60);
				tmpMinutes += 1;
			}
		
			while(tmpMinutes>= 60)
			{
				tmpMinutes-=60;
				tmpDegree += 1;
			}
		
			// The "00.##" format drops trailing zeros in the fraction, so seconds print as e.g.
			// "05" or "05.5".
			dms=tmpDegree.ToString() + ' ' + string.Format("{0:00}", tmpMinutes) + ' ' + string.Format("{0:00.##}", tmpSeconds);
				
			if(dms[dms.Length-1]=='.')
				dms=dms.Substring(dms.IndexOf('.')-1);
			
			return dms + bearing;
		}

	}

}
