namespace LORVETEC.Utils.Coordinates
{
	/// <summary>
	/// Datum geodésico de unas coordenadas. Cualquier datum distinto de ED50 usa el elipsoide de ETRS89.
	/// </summary>
	public enum eDatum
	{
		ED50 = 0,
		ETRS89 = 1
	}
}
