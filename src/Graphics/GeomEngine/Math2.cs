using System;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Utilidades numéricas de la geometría.
	/// </summary>
	public static class Math2
	{
		/// <summary>180/pi: de radianes a grados.</summary>
		public const double _180overPI = 57.29577951308232;

		/// <summary>
		/// Redondea a iDecimals decimales (al entero más alejado de cero en el punto medio). Con iDecimals
		/// negativo redondea a múltiplos de 10^-iDecimals: Round(1234, -2) da 1200.
		/// </summary>
		public static double Round(double d, int iDecimals)
		{
			if (iDecimals >= 0)
				return Math.Round(d, Math.Min(iDecimals, 15), MidpointRounding.AwayFromZero);
			double dFactor = Math.Pow(10, -iDecimals);
			return Math.Round(d / dFactor, MidpointRounding.AwayFromZero) * dFactor;
		}

		/// <summary>
		/// De grados a radianes.
		/// </summary>
		public static double ToRadians(double d)
		{
			return d / _180overPI;
		}
	}
}
