using System;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Malla de entrada y salida del triangulador (GpcHelper.Triangulate). A la entrada: vértices y, con type 1,
	/// pares de índices que son tramos obligados. A la salida (type 2): vértices (los de entrada sin repetidos y los
	/// añadidos sobre las restricciones), triángulos en sentido antihorario, el contorno exterior y los códigos de
	/// ruptura.
	/// </summary>
	public class _gpc_trimesh
	{
		/// <summary>0 puntos sueltos, 1 tramos (pares de indexes), 2 triángulos (ternas de indexes).</summary>
		public int type;
		public int num_vertices;
		public _gpc_vertex[] vertex;
		public int num_indexes;
		public int[] indexes;
		/// <summary>Puntos del anillo exterior de la malla (cerrado, en sentido horario); 0 sin triángulos.</summary>
		public int num_vertices_boundary;
		public _gpc_vertex[] boundary;
		/// <summary>
		/// Uno por lado de triángulo, paralelo a indexes (el lado va de indexes[i] al siguiente vértice de su
		/// triángulo): la clave del tramo obligado sobre el que está, o -1.
		/// </summary>
		public int[] breakcodes;
	}
}
