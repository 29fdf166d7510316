using System;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Objeto con coordenadas que se pasan al sistema local del origen del mundo ("gorg") y se devuelven de él.
	/// </summary>
	public interface IGorgObject
	{
		/// <summary>
		/// Pasa las coordenadas al sistema local: les resta el origen oOrgWorld. Los sistemas de referencia
		/// de entrada y salida se reciben sin reproyectar.
		/// </summary>
		void ApplyGorgTransform(int eInputSRS, int eOutputSRS, tPoint3D oOrgWorld);

		/// <summary>
		/// Inversa de ApplyGorgTransform con los mismos argumentos: suma el origen oOrgWorld.
		/// </summary>
		void ResetGorgTransform(int eInputSRS, int eOutputSRS, tPoint3D oOrgWorld);
	}
}
