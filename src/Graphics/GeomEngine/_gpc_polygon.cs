using System;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Elemento de entrada del triangulador de restricciones (GpcHelper.Triangulate), hecho por cElement.ToGpcElement:
	/// sus puntos, repartidos en partes, y lo que son esas partes.
	/// </summary>
	public struct _gpc_polygon
	{
		/// <summary>Valores de type: puntos sueltos, líneas de ruptura abiertas o anillos cerrados.</summary>
		public const int POINTS = 0, BREAKLINES = 1, RINGS = 2;

		/// <summary>POINTS, BREAKLINES o RINGS.</summary>
		public int type;
		public int num_vertices;
		public _gpc_vertex[] vertex;
		public int num_contours;
		/// <summary>Índice final (exclusivo) de cada parte en vertex, como cParts.pIxParts.</summary>
		public int[] contour;
		/// <summary>Grupo de líneas de ruptura del elemento (breakcodes de la malla); -1 si no es de ninguno.</summary>
		public int key;
	}
}
