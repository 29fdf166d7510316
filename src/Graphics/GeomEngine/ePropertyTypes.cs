using System;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Tipos de los valores de las propiedades (campos) de los elementos. Cada concepto tiene un valor;
	/// los demás nombres que usan los distintos lectores son alias del mismo valor.
	/// Los valores de los conceptos que comparte el servicio web siguen su numeración.
	/// </summary>
	[Serializable]
	public enum ePropertyTypes
	{
		Unknown = 0x00,
		Null = Unknown, PTNone = Unknown, gisUnknown = Unknown, utUnknown = Unknown,

		Integer = 0x01,
		integer = Integer, Long = Integer, eLong = Integer, PTLong = Integer, gisLong = Integer, ptInt = Integer,
		ptInteger = Integer, ptINTEGER = Integer, ptLong = Integer, PropertyTypeInt32 = Integer, NT_INTEGER = Integer,
		utInteger = Integer,

		Double = 0x02,
		Real = Double, Float = Double, DoublePrecision = Double, PTDouble = Double, gisDouble = Double, ptDouble = Double,
		ptDOUBLE = Double, PropertyTypeDouble = Double, NT_REAL = Double, utDouble = Double,

		String = 0x03,
		Text = String, Caracteres = String, eText = String, PTString = String, gisString = String, ptString = String,
		ptText = String, PropertyTypeText = String, NT_STRING = String, utString = String,

		Boolean = 0x04,
		PTBoolean = Boolean, ptBool = Boolean, PropertyTypeBoolean = Boolean, NT_BOOLEAN = Boolean, utBoolean = Boolean,

		/// <summary>int[]</summary>
		IntegerP = 0x05,
		IArray = IntegerP, integer_array = IntegerP, PTLongA = IntegerP, ptIntArray = IntegerP, m_ptLongArr = IntegerP,
		NT_INTEGERS = IntegerP, utIntegerP = IntegerP,

		/// <summary>double[]</summary>
		DoubleP = 0x06,
		PTDoubleA = DoubleP, ptDoubleArray = DoubleP, m_ptDoubleArr = DoubleP, NT_REALS = DoubleP, utDoubleP = DoubleP,

		/// <summary>string[]</summary>
		StringP = 0x07,
		PTStringA = StringP, ptStringArray = StringP, m_ptStringArr = StringP, NT_STRINGS = StringP, utStringP = StringP,

		Geometry = 0x08,
		geometry = Geometry, PTGeometry = Geometry, Shape = Geometry, utGeometry = Geometry,

		Extent = 0x09,
		PTExtent = Extent, utExtent = Extent,

		/// <summary>cProperty[]</summary>
		PropertyP = 0x0A,
		PTProperty = PropertyP, ObjectArray = PropertyP,

		/// <summary>Entero sin signo (identificadores de 64 bits).</summary>
		UInteger = 0x0B,
		PropertyTypeUInt64 = UInteger,

		/// <summary>Bloque binario (byte[]).</summary>
		Binary = 0x0C,
		ptBinary = Binary, OBJECT_BINARY = Binary,

		/// <summary>Campo de sistema "shape": el código del tipo de geometría, que no se guarda como columna.</summary>
		System = 0x0D,
		Point = System, ShapeIndex = System, eShape = System, gisSHAPE = System, ptEXTRA = System
	}
}
