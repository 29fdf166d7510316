/*
 * Describes one field of a property schema (name, type, width and decimals, plus alias, visibility
 * state, enum choices and default value) and offers static helpers that map between CLR types and
 * ePropertyTypes, turn raw or text values into typed property values, and convert between
 * cFieldDef and cProperty. The binary form covers only Name, Type, Width, Decimals and IsGeoDB:
 * the internal BinaryReader constructor and Serialize(BinaryWriter) read and write them in the
 * same order, so the two must change together. The XPathNavigator overload of Serialize fills all
 * fields from XML attributes and child EnumValues/Value nodes.
 */
using System;
using System.IO;
using System.Xml.XPath;
using System.Collections;
using System.ComponentModel;
using System.Runtime.Serialization.Formatters;

namespace LORVETEC.Graphics.GeomEngine
{
	[Serializable]
	public class cFieldDef
	{
		/// <summary>
		/// Flag values combine bitwise, so a stored State of 3 means Visible and ReadOnly together.
		/// </summary>
		[Flags()] [Serializable] public enum eFieldStates : int
		{
			None = 0,
			Visible = 1,
			ReadOnly = 2
		}
		public string Name;
		public ePropertyTypes Type;
		public int Width;
		public int Decimals;
		public bool IsGeoDB;
		public string AliasName;
		public eFieldStates State = eFieldStates.Visible;
		/// <summary>
		/// Keys are enum values already converted to the field's Type, and values are their display
		/// names; the XML reader sets this only when at least one Value node was found.
		/// </summary>
		public Hashtable AvailableEnumValues;
		public object DefaultValue;

		public cFieldDef()
		{
			this.Name = string.Empty;
			this.Type = ePropertyTypes.PTNone;
		}
		/// <summary>
		/// Name must be non-null because string.Copy rejects null; DefaultValue is assigned by
		/// reference, while the enum table is cloned shallowly so adding or removing entries does
		/// not affect the source.
		/// </summary>
		public cFieldDef(cFieldDef oField)
		{
			this.Name = string.Copy(oField.Name);
			this.Type = oField.Type;
			this.Width = oField.Width;
			this.Decimals = oField.Decimals;
			this.IsGeoDB = oField.IsGeoDB;
			this.AliasName = oField.AliasName;
			this.State = oField.State;
			this.DefaultValue = oField.DefaultValue;
			this.AvailableEnumValues = (oField.AvailableEnumValues != null) ? (Hashtable)oField.AvailableEnumValues.Clone() : null;
		}
		/// <summary>
		/// Reads the five binary fields in the order Serialize(BinaryWriter) writes them;
		/// AliasName, DefaultValue and AvailableEnumValues stay unset and State stays Visible.
		/// </summary>
		internal cFieldDef (BinaryReader oFreader)
		{
			this.Name = oFreader.ReadString();
			this.Type = (ePropertyTypes)oFreader.ReadInt32();
			this.Width = oFreader.ReadInt32();
			this.Decimals = oFreader.ReadInt32();
			this.IsGeoDB = oFreader.ReadBoolean();
		}
		public cFieldDef(string sName, ePropertyTypes eType)
		{
			this.Name = sName;
			this.Type = eType;
			// Width and decimals follow the type: PTString gives 32/0, PTDouble gives 20/5, and
			// every other type, e.g. PTLong, gives 11/0.
			this.Width = (eType == ePropertyTypes.PTString) ? 32 : ((eType == ePropertyTypes.PTDouble) ? 20 : 11);
			this.Decimals = (eType == ePropertyTypes.PTDouble) ? 5 : 0;
		}
		public cFieldDef(string sName, ePropertyTypes eType, int iWidth)
		{
			this.Name = sName;
			this.Type = eType;
			this.Width = iWidth;
			this.Decimals = (eType == ePropertyTypes.PTDouble) ? 5 : 0;
		}
		public cFieldDef(string sName, ePropertyTypes eType, int iWidth, int iDecimals)
		{
			this.Name = sName;
			this.Type = eType;
			this.Width = iWidth;
			this.Decimals = iDecimals;
		}

		/// <summary>
		/// cProperty[] is tested before Array because it is also an Array; each element is followed
		/// by the separator, including the last, so int[]{1,2} with ";" yields "1;2;", and null
		/// yields an empty string.
		/// </summary>
		public static string ToStringValue (object oValue, string sArraySeparator)
		{
			if (oValue is cProperty[])
			{
				string sValue = string.Empty;
				cProperty[] oPropertyArrayValue = (cProperty[])oValue;
				for (int iIndex=0, iCount=oPropertyArrayValue.GetLength(0); iIndex<iCount; iIndex++)
				{
					sValue += oPropertyArrayValue[iIndex].Name+": "+oPropertyArrayValue[iIndex].Value.ToString().Trim()+sArraySeparator;
				}
				return sValue;
			}
			else
				if (oValue is Array)
				{
					string sValue = string.Empty;
					Array oArrayValue = (Array)oValue;
					for (int iIndex=0, iCount=oArrayValue.GetLength(0); iIndex<iCount; iIndex++)
					{
						sValue += oArrayValue.GetValue(iIndex).ToString().Trim()+sArraySeparator;
					}
					return sValue;
				}
				else
					if (oValue != null)
						return oValue.ToString().Trim();
					else
						return string.Empty;
		}
		public static string ToStringValue (object oValue)
		{
			return ToStringValue(oValue, Environment.NewLine);
		}
		/// <summary>
		/// oValue is a string, so the call binds to the string overload, which also parses the
		/// array types.
		/// </summary>
		public static object ToPropertyValue(Type eObjectType, string oValue)
		{
			return ToPropertyValue(GetBasicType(eObjectType), oValue);
		}
		/// <summary>
		/// Converts only the four scalar types; array and any other type values are returned
		/// unchanged.
		/// </summary>
		public static object ToPropertyValue(ePropertyTypes eType, object oValue)
		{
			switch (eType)
			{
				case ePropertyTypes.PTLong:
					return ClassHelper.ToInt32(oValue);
				case ePropertyTypes.PTDouble:
					return ClassHelper.ToDouble(oValue);
				case ePropertyTypes.PTString:
					return oValue.ToString();
				case ePropertyTypes.PTBoolean :
					return Convert.ToBoolean(oValue);
			}
			return oValue;
		}
		public static object ToPropertyValue(ePropertyTypes eType, string oValue)
		{
			switch (eType)
			{
				case ePropertyTypes.PTLong:
					return ClassHelper.ToInt32(oValue);
				case ePropertyTypes.PTDouble:
					return ClassHelper.ToDouble(oValue);
				case ePropertyTypes.PTString:
					return oValue;
				case ePropertyTypes.PTBoolean :
					return System.Convert.ToBoolean(oValue);
				case ePropertyTypes.PTLongA:
				{
					ArrayList oValues = new ArrayList();
					// Splitting on both space and semicolon leaves empty pieces for runs like "1;
					// 2", which are skipped, giving int[]{1,2}.
					string[] oSValues = oValue.Split(new char[] {' ', ';'});
					for (int iIndex=0, iCount=oSValues.GetLength(0); iIndex<iCount; iIndex++)
					{
						if (oSValues[iIndex].Length > 0)
							oValues.Add(ClassHelper.ToInt32(oSValues[iIndex]));
					}
					return (int[])oValues.ToArray(typeof(int));
				}
				case ePropertyTypes.PTDoubleA:
				{
					ArrayList oValues = new ArrayList();
					string[] oSValues = oValue.Split(new char[] {' ', ';'});
					for (int iIndex=0, iCount=oSValues.GetLength(0); iIndex<iCount; iIndex++)
					{
						if (oSValues[iIndex].Length > 0)
							oValues.Add(ClassHelper.ToDouble(oSValues[iIndex]));
					}
					return (double[])oValues.ToArray(typeof(double));
				}
				case ePropertyTypes.PTStringA:
				{
					ArrayList oValues = new ArrayList();
					// Strings split on semicolons only, so inner spaces survive: "a b;c" gives {"a
					// b","c"}.
					string[] oSValues = oValue.Split(new char[] {';'});
					for (int iIndex=0, iCount=oSValues.GetLength(0); iIndex<iCount; iIndex++)
					{
						if (oSValues[iIndex].Length > 0)
							oValues.Add(oSValues[iIndex]);
					}
					return (string[])oValues.ToArray(typeof(string));
				}
			}
			// Types without a case, including PTNone and geometry, get the original string back.
			return oValue;
		}
		
		public static cProperty ToPropertyDef(string sFieldName, object oValue)
		{
			// The type comes from the runtime value, so null gives PTNone and arrays or unknown
			// objects fall through to the last line unconverted.
			ePropertyTypes eType = GetBasicType(oValue);
			switch (eType)
			{
				case ePropertyTypes.PTLong:
					return new cProperty(sFieldName, eType, ClassHelper.ToInt32(oValue));
				case ePropertyTypes.PTDouble:
					return new cProperty(sFieldName, eType, ClassHelper.ToDouble(oValue));
				case ePropertyTypes.PTString:
					return new cProperty(sFieldName, eType, oValue.ToString());
				case ePropertyTypes.PTBoolean:
					return new cProperty(sFieldName, eType, Convert.ToBoolean(oValue));
			}
			return new cProperty(sFieldName, eType, oValue);
		}
		public static cProperty ToPropertyDef(cFieldDef oFtField, object oValue)
		{
			// Unlike the overload above, the field's declared Type decides the conversion, so the
			// value is coerced to match the field.
			switch (oFtField.Type)
			{
				case ePropertyTypes.PTLong:
					return new cProperty(oFtField.Name, oFtField.Type, ClassHelper.ToInt32(oValue));
				case ePropertyTypes.PTDouble:
					return new cProperty(oFtField.Name, oFtField.Type, ClassHelper.ToDouble(oValue));
				case ePropertyTypes.PTString:
					return new cProperty(oFtField.Name, oFtField.Type, oValue.ToString());
				case ePropertyTypes.PTBoolean:
					return new cProperty(oFtField.Name, oFtField.Type, Convert.ToBoolean(oValue));
			}
			return new cProperty(oFtField.Name, oFtField.Type, oValue);
		}
		public static cProperty ToPropertyDef(cFieldDef oFtField)
		{
			// The property takes DefaultValue as stored, which stays null unless set directly or
			// read from XML.
			return new cProperty(oFtField.Name, oFtField.Type, oFtField.DefaultValue);
		}
		public static cFieldDef ToFieldDef(cProperty oFtField)
		{
			// Picks storage sizes by type: geometry and extent 0/0, boolean 4, long and long
			// arrays 11, double and double arrays 20 with 6 decimals, everything else, strings
			// included, 255.
			switch (oFtField.Type)
			{
				case ePropertyTypes.PTGeometry:
				case ePropertyTypes.PTExtent:
					return new cFieldDef(oFtField.Name, oFtField.Type, 0, 0);
				case ePropertyTypes.PTBoolean:
					return new cFieldDef(oFtField.Name, oFtField.Type, 4, 0);
				case ePropertyTypes.PTLong:
				case ePropertyTypes.PTLongA:
					return new cFieldDef(oFtField.Name, oFtField.Type, 11, 0);
				case ePropertyTypes.PTDouble:
				case ePropertyTypes.PTDoubleA:
					return new cFieldDef(oFtField.Name, oFtField.Type, 20, 6);
				default:
					return new cFieldDef(oFtField.Name, oFtField.Type, 255, 0);
			}
		}

		public bool IsNormalType()
		{
			return IsNormalType(Type);
		}
		public static bool IsNormalType(ePropertyTypes eType)
		{
			return (eType == ePropertyTypes.PTBoolean || 
					eType == ePropertyTypes.PTLong || 
					eType == ePropertyTypes.PTDouble || 
					eType == ePropertyTypes.PTString);
		}
		public bool IsArrayType()
		{
			return IsArrayType(Type);
		}
		public static bool IsArrayType(ePropertyTypes eType)
		{
			return (eType == ePropertyTypes.PTLongA || 
					eType == ePropertyTypes.PTDoubleA || 
					eType == ePropertyTypes.PTStringA);
		}
		public bool IsGeometricType()
		{
			return IsGeometricType(Type);
		}
		public static bool IsGeometricType(ePropertyTypes eType)
		{
			return (eType == ePropertyTypes.PTExtent || 
					eType == ePropertyTypes.PTGeometry);
		}
		public bool IsNumericType()
		{
			return IsNumericType(Type);
		}
		/// <summary>
		/// Array types count as numeric too, so a PTLongA field is both numeric and array.
		/// </summary>
		public static bool IsNumericType(ePropertyTypes eType)
		{
			return (eType == ePropertyTypes.PTLong || 
					eType == ePropertyTypes.PTDouble || 
					eType == ePropertyTypes.PTLongA ||
					eType == ePropertyTypes.PTDoubleA);
		}
		public bool IsStringType()
		{
			return IsStringType(Type);
		}
		public static bool IsStringType(ePropertyTypes eType)
		{
			return (eType == ePropertyTypes.PTString || 
					eType == ePropertyTypes.PTStringA);
		}

		public static ePropertyTypes GetBasicType(object oValue)
		{
			if (oValue == null)
				return ePropertyTypes.PTNone;
			else
				return GetBasicType(oValue.GetType());
		}
		/// <summary>
		/// short, int and long map to PTLong; decimal, float and double to PTDouble; their arrays
		/// map to the array types; any other type, e.g. byte or uint, gives PTNone.
		/// </summary>
		public static ePropertyTypes GetBasicType(Type eObjectType)
		{
			if (eObjectType == null)
				return ePropertyTypes.PTNone;
			else
				if (eObjectType == typeof(bool))
				return ePropertyTypes.PTBoolean;
			else
				if ((eObjectType == typeof(short))
					|| (eObjectType == typeof(int))
					|| (eObjectType == typeof(long)))
				return ePropertyTypes.PTLong;
			else
				if (eObjectType == typeof(decimal))
				return ePropertyTypes.PTDouble;
			else
				if ((eObjectType == typeof(float))
					|| (eObjectType == typeof(double)))
				return ePropertyTypes.PTDouble;
			else
				if (eObjectType == typeof(string))
				return ePropertyTypes.PTString;
			else
				if ((eObjectType == typeof(short[]))
					|| (eObjectType == typeof(int[]))
					|| (eObjectType == typeof(long[])))
				return ePropertyTypes.PTLongA;
			else
				if (eObjectType == typeof(decimal[]))
				return ePropertyTypes.PTDoubleA;
			else
				if ((eObjectType == typeof(float[]))
					|| (eObjectType == typeof(double[])))
				return ePropertyTypes.PTDoubleA;
			else
				if (eObjectType == typeof(string[]))
				return ePropertyTypes.PTStringA;
			else
				return ePropertyTypes.PTNone;
		}
		/// <summary>
		/// Returns one fixed CLR type per property type, so long passed through GetBasicType comes
		/// back here as int; unlisted types give object.
		/// </summary>
		public static Type GetObjectType(ePropertyTypes ePropertyType)
		{
			switch (ePropertyType)
			{
				case ePropertyTypes.PTBoolean :
					return typeof(bool);
				case ePropertyTypes.PTLong :
					return typeof(int);
				case ePropertyTypes.PTDouble :
					return typeof(double);
				case ePropertyTypes.PTString :
					return typeof(string);
				case ePropertyTypes.PTLongA :
					return typeof(int[]);
				case ePropertyTypes.PTDoubleA :
					return typeof(double[]);
				case ePropertyTypes.PTStringA :
					return typeof(string[]);
				case ePropertyTypes.PTProperty:
					return typeof(cProperty[]);
				case ePropertyTypes.PTGeometry:
					return typeof(cElement);
				case ePropertyTypes.PTExtent:
					return typeof(cExtent);
			}
			return typeof(object);
		}
		/// <summary>
		/// Write order must match the internal BinaryReader constructor exactly.
		/// </summary>
		internal void Serialize(System.IO.BinaryWriter oFwriter)
		{
			oFwriter.Write(this.Name);
			oFwriter.Write((int)this.Type);
			oFwriter.Write(this.Width);
			oFwriter.Write(this.Decimals);
			oFwriter.Write(this.IsGeoDB);
		}
		/// <summary>
		/// Despite its name this reads: it loads the instance from the navigator's current element,
		/// and optional attributes overwrite fields only when present and non-empty.
		/// </summary>
		public void Serialize (XPathNavigator oXreader)
		{
			this.Name = oXreader.GetAttribute("Name", string.Empty);
			// Type holds the numeric enum value and is set before DefaultValue and the enum
			// values, whose parsing depends on it.
			this.Type = (ePropertyTypes)Convert.ToInt32(oXreader.GetAttribute("Type", string.Empty));
			string sValue = oXreader.GetAttribute("AliasName", string.Empty);
			if ((sValue != null) && (sValue.Length > 0))
				this.AliasName = sValue;
			sValue = oXreader.GetAttribute("Width", string.Empty);
			if ((sValue != null) && (sValue.Length > 0))
				this.Width = Convert.ToInt32(sValue);
			sValue = oXreader.GetAttribute("Decimals", string.Empty);
			if ((sValue != null) && (sValue.Length > 0))
				this.Decimals = Convert.ToInt32(sValue);
			sValue = oXreader.GetAttribute("IsGeoDB", string.Empty);
			if ((sValue != null) && (sValue.Length > 0))
				this.IsGeoDB = Convert.ToBoolean(sValue);
			sValue = oXreader.GetAttribute("State", string.Empty);
			if ((sValue != null) && (sValue.Length > 0))
				this.State = (cFieldDef.eFieldStates)Convert.ToInt32(sValue);
			sValue = oXreader.GetAttribute("DefaultValue", string.Empty);
			if ((sValue != null) && (sValue.Length > 0))
				this.DefaultValue = cFieldDef.ToPropertyValue(this.Type, sValue);
			// Each Value node's Value attribute is converted by Type into a key and its Name
			// attribute becomes the label; Hashtable.Add throws if two nodes convert to the same
			// key, and finding no nodes leaves AvailableEnumValues as it was.
			XPathNodeIterator oXIterator = oXreader.Select("./EnumValues/Value");
			if (oXIterator != null)
			{
				Hashtable oHEnumValues = new Hashtable();
				while (oXIterator.MoveNext())
				{
					XPathNavigator oXEnumValue = oXIterator.Current;
					object sEnumValue = cFieldDef.ToPropertyValue(this.Type, oXEnumValue.GetAttribute("Value", string.Empty));
					oHEnumValues.Add(sEnumValue, oXEnumValue.GetAttribute("Name", string.Empty));
				}
				if (oHEnumValues.Count > 0)
					this.AvailableEnumValues = oHEnumValues;
			}
		}
	}
}
