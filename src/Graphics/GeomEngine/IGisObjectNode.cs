using System;
using System.Drawing;
using System.Xml.Serialization;
using LORVETEC.Graphics.GeomEngine;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Outcome of drawing a symbol: drawn, skipped because the object is off, or not handled by the
	/// object.
	/// </summary>
	[Serializable]
	public enum eRenderSymbolResults
	{
		Ok,
		Disabled,
		Unmanaged
	}

	/// <summary>
	/// <h1>Contract for unmanaged symbols.</h1>
	/// Implemented three methods for taking
	/// and establishing the state of "enabled" and a method for representing the 
	/// symbol.
	/// This must be implemented by all objects attached to the geometry engine collections
	/// if such items were appear in the symbol selection menu and the symbolic gallery.
	/// </summary>
	public interface IGisObjectNode
	{
		/// <summary>
		/// Indica si el objeto esta habilitado. Mientras no esta habilitado no sera 
		/// considerado para mostrarse.
		/// </summary>
		bool GetEnabled();

		/// <summary>
		/// Fija el estado de habilitacion del objeto
		/// </summary>
		/// <param name="bEnable"></param>
		void SetEnabled( bool bEnable );

		/// <summary>
		/// Define una forma de pintar un sombolo de identificacion del objeto
		/// </summary>
		/// <param name="g">			es el objeto grafico asociado al control en el que hay que pintar</param>
		/// <param name="x">			posicion x, como limite izquierdo del area que ocupara el simbolo</param>
		/// <param name="y">			posicion y, como limite superior del area que ocupara el simbolo</param>
		/// <param name="cx">			ancho del rectangulo en el que se va a pintar el simbolo</param>
		/// <param name="cy">			alto del rectangulo en el que se va a pintar el simbolo</param>
		/// <returns>Un codigo de error/aviso si el objeto no ha podido pintar el simbolo, o simplemente eOk 
		/// si lo ha conseguido</returns>
		eRenderSymbolResults RenderSymbol( System.Drawing.Graphics g, int x, int y, int cx, int cy );
	}
}
