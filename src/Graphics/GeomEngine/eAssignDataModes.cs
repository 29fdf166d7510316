using System;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Modo de asignación de datos al clonar: compartir las referencias o copiar los datos.
	/// </summary>
	[Serializable]
	public enum eAssignDataModes
	{
		/// <summary>El clon comparte los datos del original.</summary>
		AssignReferences = 0,
		ObjectReference = AssignReferences,

		/// <summary>El clon lleva su propia copia de los datos.</summary>
		assignCOPY = 1,
		Clone = assignCOPY, COPY_REFS_DATA = assignCOPY, CopyReferences = assignCOPY
	}
}
