/*
 * Converts between text and a tPoint3D for property editing. ConvertFrom splits the text on single
 * spaces, requires exactly three items and reads them as x, y and z. ConvertTo turns a tPoint3D
 * into text through its own ToString.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Web;
using System.Drawing;



using LORVETEC.Data;

namespace LORVETEC.Graphics.GeomEngine
{
    [Serializable]
    internal class c3DPointTypeConverter : ExpandableObjectConverter
    {
        #region CTOR

		#endregion // CTOR

		#region PRIVATES

		#endregion // PRIVATES

        #region PUBLICS

        /// <summary>
        /// Returning false offers no child properties, so the point is edited only as one text
        /// value even though the base class is expandable.
        /// </summary>
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return false;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(tPoint3D))
                return true;
            else
                return base.CanConvertTo(context, destinationType);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;
            else
                return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // Only the pair of a tPoint3D value and a string target is handled here; every other
            // pair goes to the base converter.
            if (destinationType == typeof(string) && value is tPoint3D )
                return ((tPoint3D)value).ToString();
            else
                return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            object oRet;

            if (value is string)
            {
                try
                {
                    // Each single space separates items, so "1 2 3" gives three items, while "1  2
                    // 3" or a trailing space gives four and is rejected below.
                    string[] aVals = ((string)value).Split(new char[] { ' ' });

                    if (aVals.GetLength(0) != 3)
                        throw new Exception(ResourceHelper.GetString("Fields.InvalidParseItems"));

                    tPoint3D vPt = new tPoint3D();

                    // The items map by position: the first is x, the second y, the third z.
                    vPt.x = ClassHelper.ToDouble(aVals[0]);
                    vPt.y = ClassHelper.ToDouble(aVals[1]);
                    vPt.z = ClassHelper.ToDouble(aVals[2]);

                    oRet = vPt;
                }
                catch (Exception e)
                {
                   // Any failure in the block, including the wrong item count or a failed number
                   // read, reaches the caller as an ArgumentException that carries only the
                   // original message.
                   throw new ArgumentException (e.Message);   
                }
            }
            else
                return base.ConvertFrom(context, culture, value);

            return oRet;
        }

		#endregion // PUBLICS
        
        #region PRIVATES

		#endregion // PRIVATES
    }
}
