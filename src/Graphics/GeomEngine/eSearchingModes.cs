using System;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Predicado espacial de las búsquedas. El valor viaja como entero al servidor de entidades.
	/// </summary>
	[Serializable]
	public enum eSearchingModes
	{
		/// <summary>Los elementos que tocan o se cruzan con la geometría de búsqueda.</summary>
		INTERSECTS = 1
	}
}
