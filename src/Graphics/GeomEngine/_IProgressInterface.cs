using System;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>Receptor del avance del triangulador (GpcHelper.Triangulate).</summary>
	public interface _IProgressInterface
	{
		/// <summary>Se han tratado iItemDone de iItemCount elementos; la última llamada lleva los dos iguales.</summary>
		void PercentDone(int iItemDone, int iItemCount);
	}
}
