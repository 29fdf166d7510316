/*
 * Holds an SDE spatial reference (its false origin, per-axis coordinate scale and a system code)
 * and a srid-keyed table of such references that cSdeLayer consults, building a default reference
 * when a srid is absent.
 */
using System;
using System.Collections;
using System.Data;

namespace LORVETEC.Graphics.GeomEngine
{
    //----------------------------------------
    //			CLASS cSdeSpatialReference
    //----------------------------------------
    internal class cSdeSpatialReference
    {
        //	Public members:
        public int id_sr;
        public tPoint3D OrgOffset;
        public tPoint3D OrgScale;
        public int SystemSRS;

        //---------------------------------------------------
        //			        public  member function
        //---------------------------------------------------
        public cSdeSpatialReference(int id)
        {
            // Default reference: zero offset, unit scale and system code 0, used for srids not
            // found in the table.
            id_sr = id;
            OrgOffset = tPoint3D.Empty;
            OrgScale = new tPoint3D(1, 1, 1);
            SystemSRS = 0;
        }

        /// <summary>
        /// Reads srid, falsex, falsey, falsez, xyunits (shared by x and y) and zunits from the
        /// current row.
        /// </summary>
        public cSdeSpatialReference(IDataReader oFreader)
        {
            id_sr = Convert.ToInt32(oFreader.GetValue(oFreader.GetOrdinal("srid")));
            OrgOffset.x = Convert.ToDouble(oFreader.GetValue(oFreader.GetOrdinal("falsex")));
            OrgOffset.y = Convert.ToDouble(oFreader.GetValue(oFreader.GetOrdinal("falsey")));
            OrgOffset.z = Convert.ToDouble(oFreader.GetValue(oFreader.GetOrdinal("falsez")));
            OrgScale.x = OrgScale.y = Convert.ToDouble(oFreader.GetValue(oFreader.GetOrdinal("xyunits")));
            OrgScale.z = Convert.ToDouble(oFreader.GetValue(oFreader.GetOrdinal("zunits")));

            SystemSRS = 0;
            object pV = oFreader.GetValue(oFreader.GetOrdinal("srtext"));
            // Only non-empty text other than UNKNOWN (any case) that contains a comma is parsed.
            // Substring(8, p - 9) skips the first eight characters and the one just before the
            // first comma; for example, with the comma at index 20 it takes indexes 8 to 18.
            if (pV != null && pV is string && ((string)pV).Length > 0)
            {
                string sText = pV.ToString();
                if (sText.ToUpper() != "UNKNOWN")
                {
                    int p = sText.IndexOf(',');
                    if (p != -1)
                    {
                        SystemSRS = SystemConverter.GetSystemCodeByNameID(sText.Substring(8, p - 9));
                    }
                }
            }

            // Zero scales become 1, so a missing unit never gives a zero factor.
            if (OrgScale.x == 0)
                OrgScale.x = 1;
            if (OrgScale.y == 0)
                OrgScale.y = 1;
            if (OrgScale.z == 0)
                OrgScale.z = 1;
        }
    }

    //----------------------------------------
    //			CLASS cSdeSpatialReferences
    //----------------------------------------
    internal class cSdeSpatialReferences : Hashtable
    {
        //---------------------------------------------------
        //			        public  member function
        //---------------------------------------------------
        public cSdeSpatialReferences()
        {
        }

        public cSdeSpatialReferences(int capacity)
            : base(capacity)
        {
        }

        /// <summary>
        /// The Hashtable base returns null for a missing key, and the cast passes that null through
        /// to callers, which then build a default reference.
        /// </summary>
        public cSdeSpatialReference this[int srid]
        {
            get
            {
                return (cSdeSpatialReference)base[srid];
            }
            set
            {
                base[srid] = value;
            }
        }

    }
}
