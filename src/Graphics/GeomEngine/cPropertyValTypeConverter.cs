/*
 * Formats a single property value as text for a property grid and parses the edited text back.
 * ConvertTo picks a format from the value's basic type as cFieldDef.GetBasicType reports it;
 * numbers use the given culture, and arrays are written with a ';' after every element. Doubles
 * honour the Decimals of a field definition, which GetFieldDef takes from FieldDef when it has
 * been set, and otherwise looks up by Property's name in the table definition reached through the
 * grid's cElementPropertyTabComponent. ConvertFrom hands the text and the grid property's type to
 * cFieldDef.ToPropertyValue and reports any failure as an ArgumentException.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Drawing;



using LORVETEC.Data;

namespace LORVETEC.Graphics.GeomEngine
{
    [Serializable]
    internal class cPropertyValTypeConverter : ExpandableObjectConverter
    {
        public cPropertyValTypeConverter() : base ()
        {
            ResourceHelper.InitResourceHelper("LORVETEC.Graphics.GeomEngine");
        }

        #region CTOR

		#endregion // CTOR

		#region PRIVATES

        /// <summary>
        /// Its Name is the key for the table definition lookup in GetFieldDef; it is read only when
        /// m_oFieldDef is null.
        /// </summary>
        private cProperty m_oProperty;
        /// <summary>
        /// Once set, GetFieldDef returns it without looking at the context at all.
        /// </summary>
        private cFieldDef m_oFieldDef;

        #endregion // PRIVATES

        #region INTERNALS

        /// <summary>
        /// Write-only; must be set before a conversion for the name lookup in GetFieldDef to run.
        /// </summary>
        internal cProperty Property
        {
            set
            {
                m_oProperty = value;
            }
        }

        /// <summary>
        /// Write-only; setting it overrides any definition found through the context.
        /// </summary>
        internal cFieldDef FieldDef
        {
            set
            {
                m_oFieldDef = value;
            }
        }

		#endregion // INTERNALS
        
        #region PUBLICS

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return false;
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Any target type counts as supported, although ConvertTo builds text only for a
            // non-null value with a string target.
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
            if (destinationType == typeof(string) && value != null)
            {
                // The basic type alone chooses the branch; a type that matches no case below ends
                // in the default branch.
                ePropertyTypes eValueType = cFieldDef.GetBasicType(value);

                switch (eValueType)
                {
                    // Numbers are shown in the grid's culture without group separators: ConvertFrom
                    // reads them back through cFieldDef.ToPropertyValue, which takes no separators.
                    case ePropertyTypes.ptLong:
                    {
                        return string.Format(culture, "{0:0}", value);
                    }
                    case ePropertyTypes.ptDouble:
                    {
                        // May be null. In that case the value falls back to the "F" format below.
                        cFieldDef fldDef = GetFieldDef(context);

                        // Decimals acts as the upper limit on shown digits. With Decimals = 2 the
                        // mask is "{0:0.##}", so 1234.5 shows as "1234.5" and 1234 shows as
                        // "1234", because trailing zeros are dropped.
                        if (fldDef != null && fldDef.Decimals > 0)
                        {
                            string strMask = "{0:0." + new string('#', fldDef.Decimals) + "}";
                            return String.Format(culture, strMask, value);
                        }
                        
                        // Reached when there is no field definition or Decimals is 0 or less. "F"
                        // uses the number format's default count of decimals.
                        return String.Format(culture, "{0:F}", value);
                    }
                    case ePropertyTypes.ptBool:
                    {
                        // Boolean.ToString gives "True" or "False" and does not depend on the
                        // culture.
                        return ((Boolean)value).ToString();
                    }
                    // Array.
                    case ePropertyTypes.m_ptLongArr:
                    {
                        // Each element gets a trailing ';', so {1, 2, 3} becomes "1;2;3;" and an
                        // empty array gives an empty string.
                        int[] aVal = (int[])value;
                        int iLen = aVal.GetLength(0);
                        string strRet = string.Empty;
                        for(int i=0; i < iLen; i++)
                            strRet = strRet + string.Format(culture, "{0:0};", aVal[i]);

                        return strRet;
                    }
                    case ePropertyTypes.m_ptDoubleArr:
                    {
                        double[] aVal = (double[])value;
                        int iLen = aVal.GetLength(0);
                        // The same lookup as the single double case, done once so every element
                        // shares one mask.
                        cFieldDef fldDef = GetFieldDef(context);

                        string strRet = string.Empty;
                        if (fldDef != null && fldDef.Decimals > 0)
                        {
                            // With Decimals = 3 the mask is "{0:0.###};", so {0.5, 2} becomes
                            // "0.5;2;".
                            string strMask = "{0:0." + new string('#', fldDef.Decimals) + "};";
                            for (int i = 0; i < iLen; i++)
                                strRet = strRet + string.Format(culture, strMask, aVal[i]);
                        }
                        else
                        {
                            // Without a usable definition each element uses "F", the default
                            // decimal count, followed by ';'.
                            for (int i = 0; i < iLen; i++)
                                strRet = strRet + string.Format(culture, "{0:F};", aVal[i]);
                        }

                        return strRet; 
                    }                              
                    case ePropertyTypes.m_ptStringArr:
                    {
                        // Elements are written unchanged and without the culture; a null element
                        // gives just ";".
                        string[] aVal = (string[])value;
                        int iLen = aVal.GetLength(0);
                        string strRet = string.Empty;
                        for (int i = 0; i < iLen; i++)
                            strRet = strRet + string.Format("{0};", aVal[i]);

                        return strRet;
                    }
                    default:
                        // Strings and every type with no case above are shown through their own
                        // ToString.
                        return value.ToString();
                }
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
                    // The target type comes from the grid's property descriptor, not from the
                    // field definition; a null context also fails inside the try and so surfaces
                    // as an ArgumentException.
                    oRet = cFieldDef.ToPropertyValue(context.PropertyDescriptor.PropertyType, (string)value);
                }
                catch(Exception e)
                {
                   // Only the original message is carried over to the ArgumentException.
                   throw new ArgumentException (e.Message);   
                }
            }
            else
                return base.ConvertFrom(context, culture, value);

            return oRet;
        }

		#endregion // PUBLICS
        
        #region PRIVATES

        private cFieldDef GetFieldDef(System.ComponentModel.ITypeDescriptorContext context)
        {
            // A directly assigned definition takes precedence over the context lookup.
            if (m_oFieldDef != null)
                return m_oFieldDef;

            // The lookup needs a context whose instance is a cElementPropertyTabComponent and a
            // Property set through the setter; missing either gives null, and callers then use the
            // "F" format.
            if (context != null && context.Instance != null && m_oProperty != null && context.Instance is cElementPropertyTabComponent)
            {
                cElementPropertyTabComponent pslxDataSheet = (cElementPropertyTabComponent)context.Instance;
               
                // Each link from the grid component to the recordset and its owner file is checked
                // for null before GetTableDef is called.
                if (pslxDataSheet != null && pslxDataSheet.Recordset != null && pslxDataSheet.Recordset.OwnerFile != null)
                {
                    // The table definition of the file that owns the recordset holds the field
                    // definitions, keyed by name.
                    cFieldsDef oFieldsDef = pslxDataSheet.Recordset.OwnerFile.GetTableDef();
                    
                    if (oFieldsDef == null)
                        return null;

                    // The property's name selects its field definition through the indexer of that
                    // table definition.
                    return oFieldsDef[m_oProperty.Name];
                }
            }

            // Null here makes the double branches fall back to the "F" format.
            return null;
        }

		#endregion // PRIVATES
    }
}
