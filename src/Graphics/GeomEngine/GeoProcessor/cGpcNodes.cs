using System;
using System.Collections;
using System.Drawing;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Los nodos de un diagrama de geoproceso (cGeoProcessorCtrl.m_oProcessorNodes), uniones incluidas.
	/// </summary>
	public class cGpcNodes : ArrayList
	{
		/// <summary>El nodo de ese id, o null.</summary>
		public IGeoProcessorNode GetNode(int id)
		{
			foreach (IGeoProcessorNode oNode in this)
			{
				if (oNode.id == id)
					return oNode;
			}
			return null;
		}

		/// <summary>La unión de ese id, o null si no hay tal nodo o no es una unión.</summary>
		public cGpcLink GetLink(int id)
		{
			return GetNode(id) as cGpcLink;
		}

		/// <summary>
		/// Las uniones con un extremo en el punto: con bRight el punto es el conector derecho de un nodo,
		/// así que son las que empiezan en él (su extremo izquierdo); si no, las que acaban en él.
		/// </summary>
		public cGpcLink[] GetLinksAt(Point pt, bool bRight)
		{
			ArrayList oLinks = new ArrayList();
			foreach (IGeoProcessorNode oNode in this)
			{
				cGpcLink oLink = oNode as cGpcLink;
				if (oLink != null && (bRight ? oLink.LeftPoint : oLink.RightPoint) == pt)
					oLinks.Add(oLink);
			}
			return (cGpcLink[])oLinks.ToArray(typeof(cGpcLink));
		}
	}
}
