/*
 * Output modes, numbered from zero: OneToOne 0, AllToOne 1, AllToEcf 2.
 */
using System;
using System.Data.SqlClient ;

namespace LORVETEC.Graphics.Utilities
{
	[System.Serializable]
	internal enum eOutputTypes
	{
		OneToOne = 0,
		AllToOne,
		AllToEcf
	}
}
