/*
 * Converts between text and a cExtent, the low and high x, y, z bounds of a box, for property
 * editing. ConvertFrom splits the text on single spaces and needs exactly six items, ordered as
 * the three low values and then the three high values. ConvertTo returns the extent's own
 * ToString. The class mirrors the three-value point converter but expects six items.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Web;
using System.Drawing;



using LORVETEC.Data;

namespace LORVETEC.Graphics.GeomEngine
{
    internal class cExtentTypeConverter : ExpandableObjectConverter
    {
        #region CTOR

		#endregion // CTOR

		#region PRIVATES

		#endregion // PRIVATES

        #region PUBLICS

        /// <summary>
        /// False keeps the extent from expanding into its six bounds; it is edited as one line of
        /// text.
        /// </summary>
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return false;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(cExtent))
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
            // Text output is produced only for a cExtent value; other values or targets go to the
            // base converter.
            if (destinationType == typeof(string) && value is cExtent)
            {
                cExtent oExt = (cExtent)value;
                return oExt.ToString();
            }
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
                    // Splitting on single spaces means doubled, leading or trailing spaces add
                    // empty items and change the count checked next.
                    string[] aVals = ((string)value).Split(new char[] { ' ' });

                    // For example "0 0 0 10 5 2" passes, while "0 0 0 10 5" with five items fails.
                    if (aVals.GetLength(0) != 6)
                        throw new Exception(ResourceHelper.GetString("Fields.InvalidParseItems"));

                    cExtent oExt = new cExtent();

                    // The first three items fill the low corner in x, y, z order.
                    oExt.xLow = ClassHelper.ToDouble(aVals[0]);
                    oExt.yLow = ClassHelper.ToDouble(aVals[1]);
                    oExt.zLow = ClassHelper.ToDouble(aVals[2]);
                    // Items four to six fill the high corner; nothing here checks that they are at
                    // least the low values.
                    oExt.xHigh = ClassHelper.ToDouble(aVals[3]);
                    oExt.yHigh = ClassHelper.ToDouble(aVals[4]);
                    oExt.zHigh = ClassHelper.ToDouble(aVals[5]);

                    oRet = oExt;
                }
                catch (Exception e)
                {
                   // The count error and any failed number read both reach the caller as an
                   // ArgumentException with only the original message.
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
