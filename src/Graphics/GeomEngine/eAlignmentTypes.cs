using System;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Justificación de los textos, con los códigos de justificación de DGN.
	/// </summary>
	[Serializable]
	public enum eAlignmentTypes
	{
		LT = 0,
		LC = 1,
		LB = 2,
		CT = 6,
		CC = 7,
		CB = 8,
		BT = 12,
		BC = 13,
		BL = 14
	}
}
