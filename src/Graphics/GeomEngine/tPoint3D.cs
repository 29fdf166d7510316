using System;
using System.Runtime.InteropServices;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Punto 3D: tres doubles seguidos (x, y, z) y nada más, porque los arrays de puntos se fijan en memoria y se
	/// pasan tal cual a las librerías nativas.
	/// </summary>
	[Serializable]
	[StructLayout(LayoutKind.Sequential)]
	public struct tPoint3D : IGorgObject
	{
		/// <summary>Transforma un objeto con coordenadas y lo devuelve (los tipos por referencia cambian en su sitio).</summary>
		public delegate IGorgObject ApplyTransformEventHandler(IGorgObject oObject);

		/// <summary>Función de usuario que resuelve una llamada por nombre dentro de una expresión.</summary>
		public delegate object ApplyFunctionEventHandler(string sName, object[] pArgs);

		/// <summary>Tolerancia por coordenada de CmpDp3dTol.</summary>
		private const double m_dTolerance = 1e-6;

		/// <summary>Valor de las tres coordenadas de un punto ficticio (sin posición).</summary>
		private const double m_dDummy = double.MaxValue;

		/// <summary>El origen (0, 0, 0).</summary>
		public static readonly tPoint3D Empty = new tPoint3D(0, 0, 0);

		public double x;
		public double y;
		public double z;

		/// <summary>
		/// Con bDummy, un punto ficticio "sin posición" (IsDummy); si no, el origen.
		/// </summary>
		public tPoint3D(bool bDummy)
		{
			x = y = z = bDummy ? m_dDummy : 0;
		}

		public tPoint3D(double x, double y)
		{
			this.x = x;
			this.y = y;
			this.z = 0;
		}

		public tPoint3D(double x, double y, double z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		/// <summary>
		/// Lee el texto "x, y, z" de ToParsedString (punto decimal); z puede faltar.
		/// </summary>
		public tPoint3D(string sParsed)
		{
			string[] pValues = (sParsed ?? string.Empty).Split(',');
			x = ClassHelper.ToDouble(pValues[0]);
			y = pValues.Length > 1 ? ClassHelper.ToDouble(pValues[1]) : 0;
			z = pValues.Length > 2 ? ClassHelper.ToDouble(pValues[2]) : 0;
		}

		/// <summary>
		/// Un tPoint3D se copia; cualquier otro valor se lee como el texto de ToParsedString; null da el origen.
		/// </summary>
		public tPoint3D(object oParsed)
		{
			this = (oParsed is tPoint3D) ? (tPoint3D)oParsed : new tPoint3D(oParsed != null ? oParsed.ToString() : "0, 0, 0");
		}

		/// <summary>Comparación exacta; CmpDp3dTol es la tolerante.</summary>
		public static bool operator ==(tPoint3D a, tPoint3D b)
		{
			return a.x == b.x && a.y == b.y && a.z == b.z;
		}

		public static bool operator !=(tPoint3D a, tPoint3D b)
		{
			return !(a == b);
		}

		public override bool Equals(object o)
		{
			return (o is tPoint3D) && this == (tPoint3D)o;
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (y.GetHashCode() * 31) ^ (z.GetHashCode() * 961);
		}

		/// <summary>Texto "x y z" que lee c3DPointTypeConverter.</summary>
		public override string ToString()
		{
			return string.Format(ClassHelper.EngCultureInfo, "{0:R} {1:R} {2:R}", x, y, z);
		}

		/// <summary>Texto "x, y, z" (punto decimal) que leen los constructores (string) y (object).</summary>
		public string ToParsedString()
		{
			return string.Format(ClassHelper.EngCultureInfo, "{0:R}, {1:R}, {2:R}", x, y, z);
		}

		/// <summary>Copia de un array de puntos; null da null.</summary>
		public static tPoint3D[] Clone(tPoint3D[] p)
		{
			return p != null ? (tPoint3D[])p.Clone() : null;
		}

		/// <summary>Igualdad con una tolerancia por coordenada.</summary>
		public static bool CmpDp3dTol(tPoint3D a, tPoint3D b)
		{
			return Math.Abs(a.x - b.x) <= m_dTolerance && Math.Abs(a.y - b.y) <= m_dTolerance && Math.Abs(a.z - b.z) <= m_dTolerance;
		}

		public bool CmpDp3dTol(tPoint3D b)
		{
			return CmpDp3dTol(this, b);
		}

		/// <summary>Ángulo en radianes llevado a [0, 2pi).</summary>
		public static double GetNormalizedAngle(double a)
		{
			a %= 2 * Math.PI;
			return a < 0 ? a + 2 * Math.PI : a;
		}

		/// <summary>Verdadero si el triángulo (a, b, c) gira en sentido antihorario en XY.</summary>
		public static bool IsCCW(tPoint3D a, tPoint3D b, tPoint3D c)
		{
			return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x) > 0;
		}

		/// <summary>Verdadero para un punto creado con tPoint3D(true).</summary>
		public bool IsDummy()
		{
			return x == m_dDummy && y == m_dDummy && z == m_dDummy;
		}

		/// <summary>Verdadero para el origen (Empty).</summary>
		public bool IsEmpty()
		{
			return x == 0 && y == 0 && z == 0;
		}

		/// <summary>Un elemento puntual en esta posición.</summary>
		public cElement ToElement()
		{
			cElement oElement = new cElement();
			oElement.Type = eGeometryTypes.Point;
			oElement.Geometry.Add(new tPoint3D[] { this }, true);
			return oElement;
		}

		/// <summary>Suma el desplazamiento en su sitio (también sobre un elemento de un array).</summary>
		public void Translate(tPoint3D oOffset)
		{
			x += oOffset.x;
			y += oOffset.y;
			z += oOffset.z;
		}

		/// <summary>Resta el origen del mundo; un punto ficticio no cambia.</summary>
		public void ApplyGorgTransform(int eInputSRS, int eOutputSRS, tPoint3D oOrgWorld)
		{
			if (!IsDummy())
				Translate(new tPoint3D(-oOrgWorld.x, -oOrgWorld.y, -oOrgWorld.z));
		}

		/// <summary>Suma el origen del mundo; un punto ficticio no cambia.</summary>
		public void ResetGorgTransform(int eInputSRS, int eOutputSRS, tPoint3D oOrgWorld)
		{
			if (!IsDummy())
				Translate(oOrgWorld);
		}
	}
}
