using System;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Modo de cálculo del centroide de un elemento.
	/// </summary>
	[Serializable]
	public enum eCentroidSearchingModes
	{
		/// <summary>Centro de gravedad, cerrando los anillos abiertos.</summary>
		ShapeCloseRings = 0,
		/// <summary>Esquina superior derecha de la extensión.</summary>
		prntUPPER_RIGHT = 1,
		/// <summary>Un punto interior del elemento, lo más centrado posible.</summary>
		optimal = 2
	}
}
