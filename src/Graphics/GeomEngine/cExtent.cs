using System;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Caja envolvente. Vacía ("dummy") tiene los mínimos en +infinito y los máximos en -infinito, así que el
	/// primer Add la sustituye. Los seis valores son campos porque se pasan por referencia.
	/// </summary>
	[Serializable]
	public class cExtent : IGorgObject
	{
		public double xLow;
		public double yLow;
		public double xHigh;
		public double yHigh;
		public double zLow;
		public double zHigh;

		/// <summary>Caja con los seis valores a cero.</summary>
		public cExtent()
		{
		}

		/// <summary>Con bDummy, una caja vacía en XY (Dummy); si no, a cero.</summary>
		public cExtent(bool bDummy)
		{
			if (bDummy)
				Dummy();
		}

		/// <summary>Con bDummy, una caja vacía en XY, y también en Z si b3D.</summary>
		public cExtent(bool bDummy, bool b3D)
		{
			if (bDummy && b3D)
				Dummy3D();
			else if (bDummy)
				Dummy();
		}

		public cExtent(cExtent o)
		{
			Copy(o);
		}

		public cExtent(double xLow, double yLow, double xHigh, double yHigh, double zLow, double zHigh)
		{
			this.xLow = xLow;
			this.yLow = yLow;
			this.xHigh = xHigh;
			this.yHigh = yHigh;
			this.zLow = zLow;
			this.zHigh = zHigh;
		}

		/// <summary>Una caja vacía nueva en cada llamada.</summary>
		public static cExtent Empty
		{
			get { return new cExtent(true); }
		}

		/// <summary>Vacía la caja en XY; Z queda a cero.</summary>
		public void Dummy()
		{
			xLow = yLow = double.PositiveInfinity;
			xHigh = yHigh = double.NegativeInfinity;
			zLow = zHigh = 0;
		}

		/// <summary>Vacía la caja en XY y en Z.</summary>
		public void Dummy3D()
		{
			Dummy();
			zLow = double.PositiveInfinity;
			zHigh = double.NegativeInfinity;
		}

		/// <summary>Verdadero mientras no se ha añadido nada.</summary>
		public bool IsDummy()
		{
			return xLow > xHigh || yLow > yHigh;
		}

		/// <summary>Verdadero si hay rango de Z y no es el plano cero.</summary>
		public bool Is3D()
		{
			return zLow <= zHigh && (zLow != 0 || zHigh != 0);
		}

		/// <summary>Unión con otra caja (una caja vacía no cambia nada).</summary>
		public void Add(cExtent o)
		{
			xLow = Math.Min(xLow, o.xLow);
			yLow = Math.Min(yLow, o.yLow);
			zLow = Math.Min(zLow, o.zLow);
			xHigh = Math.Max(xHigh, o.xHigh);
			yHigh = Math.Max(yHigh, o.yHigh);
			zHigh = Math.Max(zHigh, o.zHigh);
		}

		public void Add(tPoint3D p)
		{
			Add(p.x, p.y, p.z);
		}

		public void Add(double x, double y, double z)
		{
			xLow = Math.Min(xLow, x);
			yLow = Math.Min(yLow, y);
			zLow = Math.Min(zLow, z);
			xHigh = Math.Max(xHigh, x);
			yHigh = Math.Max(yHigh, y);
			zHigh = Math.Max(zHigh, z);
		}

		/// <summary>Sobrescribe con otra caja.</summary>
		public void Copy(cExtent o)
		{
			xLow = o.xLow; yLow = o.yLow; zLow = o.zLow;
			xHigh = o.xHigh; yHigh = o.yHigh; zHigh = o.zHigh;
		}

		/// <summary>Sobrescribe con la caja degenerada de un punto.</summary>
		public void Copy(tPoint3D p)
		{
			xLow = xHigh = p.x;
			yLow = yHigh = p.y;
			zLow = zHigh = p.z;
		}

		public cExtent Clone()
		{
			return new cExtent(this);
		}

		/// <summary>Verdadero si las cajas se tocan o solapan en XY.</summary>
		public bool Overlaps2D(cExtent o)
		{
			return xLow <= o.xHigh && o.xLow <= xHigh && yLow <= o.yHigh && o.yLow <= yHigh;
		}

		/// <summary>Predicado espacial de la caja (como rectángulo) contra el elemento.</summary>
		public bool CheckSpatial(eSearchingModes eMode, cElement oElement)
		{
			return !IsDummy() && ToElement().CheckSpatial(eMode, oElement);
		}

		/// <summary>
		/// El rectángulo como polígono cerrado de cinco puntos, en sentido horario, a la cota zLow (0 si la caja es 2D).
		/// </summary>
		public cElement ToElement()
		{
			double z = Is3D() ? zLow : 0;
			cElement oElement = new cElement();
			oElement.Type = eGeometryTypes.Polygon;
			oElement.Geometry.Add(new tPoint3D[] {
				new tPoint3D(xLow, yLow, z), new tPoint3D(xLow, yHigh, z), new tPoint3D(xHigh, yHigh, z),
				new tPoint3D(xHigh, yLow, z), new tPoint3D(xLow, yLow, z) }, true);
			oElement.pExtent = Clone();
			return oElement;
		}

		/// <summary>Desplaza la caja.</summary>
		public void Translate(tPoint3D oOffset)
		{
			xLow += oOffset.x; xHigh += oOffset.x;
			yLow += oOffset.y; yHigh += oOffset.y;
			zLow += oOffset.z; zHigh += oOffset.z;
		}

		/// <summary>
		/// Ensancha dSize (dSize/2 a cada lado) los ejes de tamaño nulo, para que un punto tenga una caja con
		/// área; una caja vacía pasa a ser la de tamaño dSize centrada en el origen. Con b2D, Z no se toca.
		/// </summary>
		public void VerifyNoNull(double dSize, bool b2D)
		{
			if (IsDummy())
			{
				xLow = yLow = 0;
				xHigh = yHigh = 0;
			}
			double d = 0.5 * dSize;
			if (xLow == xHigh) { xLow -= d; xHigh += d; }
			if (yLow == yHigh) { yLow -= d; yHigh += d; }
			if (!b2D && zLow == zHigh) { zLow -= d; zHigh += d; }
		}

		/// <summary>Resta el origen del mundo; una caja vacía no cambia.</summary>
		public void ApplyGorgTransform(int eInputSRS, int eOutputSRS, tPoint3D oOrgWorld)
		{
			if (!IsDummy())
				Translate(new tPoint3D(-oOrgWorld.x, -oOrgWorld.y, -oOrgWorld.z));
		}

		/// <summary>Suma el origen del mundo; una caja vacía no cambia.</summary>
		public void ResetGorgTransform(int eInputSRS, int eOutputSRS, tPoint3D oOrgWorld)
		{
			if (!IsDummy())
				Translate(oOrgWorld);
		}

		/// <summary>
		/// "xLow yLow zLow xHigh yHigh zHigh" separados por un espacio y con punto decimal, el texto que lee
		/// cExtentTypeConverter.
		/// </summary>
		public override string ToString()
		{
			return string.Format(ClassHelper.EngCultureInfo, "{0:R} {1:R} {2:R} {3:R} {4:R} {5:R}", xLow, yLow, zLow, xHigh, yHigh, zHigh);
		}
	}
}
