/*
 * Shows an array of cProperty as read-only text in a property grid. ConvertTo copies the array,
 * sorts the copy by property name with a nested comparer, and writes one "Name: value" line for
 * each property, with values formatted by cFieldDef.ToStringValue. ConvertFrom does no parsing of
 * its own and hands every input to the base converter. An empty array gives an empty string.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Drawing;



using LORVETEC.Data;

namespace LORVETEC.Graphics.GeomEngine
{
    [Serializable]
    internal class cPropertyArrTypeConverter : ExpandableObjectConverter
    {
        /// <summary>
        /// Each new converter calls InitResourceHelper with this namespace before any conversion
        /// runs.
        /// </summary>
        public cPropertyArrTypeConverter() : base ()
        {
            ResourceHelper.InitResourceHelper("LORVETEC.Graphics.GeomEngine");
        }

        #region CTOR

		#endregion // CTOR

		#region PRIVATES

		#endregion // PRIVATES

        #region PUBLICS

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return false;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Any target type counts as supported here, but ConvertTo itself only builds text for
            // a cProperty array.
            if (destinationType == typeof(object))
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
            if (destinationType == typeof(string) && value is cProperty[])
            {
                    cProperty[] aProps = (cProperty[])value;

                    int iLen = aProps.GetLength(0);
                    // An empty array returns at once, so the copy and sort below never run on zero
                    // items.
                    if ( iLen == 0 )
                        return string.Empty;
                    
                    // The copy is sorted instead of the passed array, since Array.Sort works in
                    // place and would reorder the caller's properties.
                    cProperty[] aSort = new cProperty[aProps.GetLength(0)];

                    for (int i = 0; i < iLen; i++)
                        aSort[i] = aProps[i];

                    // With names "Width", "Color" and "Height", the lines come out as Color,
                    // Height, Width.
                    Array.Sort(aSort, new _cComparerFdByName());

                    string strProps = string.Empty;

                    // Every line, the last included, ends with Environment.NewLine, so two
                    // properties give "A: 1" and "B: 2" each followed by a line break.
                    for (int i = 0; i < iLen; i++)
                        strProps = strProps + aSort[i].Name + ": " + cFieldDef.ToStringValue(aSort[i].Value) + Environment.NewLine; 
                    
                    return strProps;
            }
            else
                return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            // Input is passed unchanged to the base converter.
            return base.ConvertFrom(context, culture, value);
            
        }

		#endregion // PUBLICS
        
        #region PRIVATES

        #endregion // PRIVATES

        #region _cComparerFdByName

        private class _cComparerFdByName : IComparer
        {
            /// <summary>
            /// Both arguments are cast to cProperty, so the comparer works only on arrays of that
            /// type.
            /// </summary>
            public int Compare(object oObject_1, object oObject_2)
            {
                cProperty o1 = (cProperty)oObject_1;
                cProperty o2 = (cProperty)oObject_2;

                // Order follows the string CompareTo of the two names.
                return o1.Name.CompareTo(o2.Name);
            }
        }

        #endregion // _cComparerFdByName
    }
}
