using System;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Indicadores de estado de un elemento o de un archivo. Cada concepto es un bit; los demás nombres
	/// que usan los distintos lectores son alias del mismo bit.
	/// </summary>
	[Flags]
	[Serializable]
	public enum eGeometryStates
	{
		GEOMSTATE_NONE = 0,

		/// <summary>Elemento borrado.</summary>
		Deleted = 0x00000001,
		GEOMSTATE_DELETED = Deleted, gisDELETED = Deleted, HasBeenDeleted = Deleted, VirtualDeleted = Deleted,

		/// <summary>Geometría o propiedades modificadas.</summary>
		GEOMSTATE_MODIFIED = 0x00000002,
		Dirty = GEOMSTATE_MODIFIED,

		/// <summary>Elemento actualizado en memoria.</summary>
		GEOMSTATE_UPDATED = 0x00000004,

		/// <summary>Elemento nuevo, aún no escrito en el origen.</summary>
		GEOMSTATE_CREATED = 0x00000008,

		/// <summary>Cambios pendientes de volcar al origen: el cursor no puede liberar el elemento.</summary>
		GEOMSTATE_FLUSHABLE = 0x00000010,
		ccBound = GEOMSTATE_FLUSHABLE,

		/// <summary>La extensión del elemento cambió y el índice espacial debe actualizarse.</summary>
		GEOMSTATE_TREECHANGED = 0x00000020,

		/// <summary>Coordenadas transformadas para su presentación.</summary>
		GEOMSTATE_TRAFOS = 0x00000040,
		Transformed = GEOMSTATE_TRAFOS, UsingTransforms = GEOMSTATE_TRAFOS, InCacheGeometry = GEOMSTATE_TRAFOS,
		stateAPPLY_CAST = GEOMSTATE_TRAFOS, stateALLREADY_CAST = GEOMSTATE_TRAFOS,

		/// <summary>Texto.</summary>
		Text = 0x00000080,
		StateText = Text, GEOMSTATE_TEXT = Text, gisTEXT = Text, kIsText = Text, SymbologyAsText = Text, TextBased = Text,

		/// <summary>Celda o símbolo.</summary>
		Symbol = 0x00000100,
		GEOMSTATE_CELL = Symbol, kIsCell = Symbol, SymbologyAsCell = Symbol,

		/// <summary>Elipse o círculo.</summary>
		Ellipse = 0x00000200,
		GEOMSTATE_ELLIPSE = Ellipse, kIsEllipse = Ellipse, Circled = Ellipse,

		/// <summary>Arco.</summary>
		Arced = 0x00000400,
		kIsArc = Arced,

		/// <summary>Curva.</summary>
		Curve = 0x00000800,
		kIsCurve = Curve,

		/// <summary>B-spline.</summary>
		Spline = 0x00001000,

		/// <summary>Etiqueta de texto.</summary>
		Labeled = 0x00002000,
		gisLABEL = Labeled,

		/// <summary>Punto con representación propia.</summary>
		Pointed = 0x00004000,

		/// <summary>Corona (donut).</summary>
		Donuted = 0x00008000,

		/// <summary>Anillo cerrado.</summary>
		gisRING = 0x00010000,

		/// <summary>No se dibuja.</summary>
		StateNoDraw = 0x00020000,

		/// <summary>Coordenada Z significativa.</summary>
		DimensionZ = 0x00040000,
		ShapeAsPointZ = DimensionZ,

		/// <summary>Elemento de superficie.</summary>
		Area = 0x00080000,

		/// <summary>Elemento preparado.</summary>
		Prepared = 0x00100000,

		/// <summary>Elemento virtual.</summary>
		Virtual = 0x00200000,

		/// <summary>Elemento de atributos.</summary>
		Attributes = 0x00400000,

		/// <summary>Elemento de bandera (marca de error).</summary>
		IsFlagElement = 0x00800000,

		/// <summary>Origen temporal.</summary>
		IsTemporalSource = 0x01000000
	}
}
