using System;
using System.Collections;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Lista de elementos (admite huecos null en las posiciones liberadas).
	/// </summary>
	[Serializable]
	public class cElements : ArrayList
	{
		public cElements()
		{
		}

		public cElements(int iCapacity)
			: base(iCapacity)
		{
		}

		/// <summary>Con los elementos de la colección; new cElements(new cElement[n]) da n posiciones null.</summary>
		public cElements(ICollection c)
			: base(c)
		{
		}

		public cElements(cElement o)
		{
			base.Add(o);
		}

		public new cElement this[int i]
		{
			get { return (cElement)base[i]; }
			set { base[i] = value; }
		}

		public int Add(cElement o)
		{
			return base.Add(o);
		}

		public void AddRange(cElements o)
		{
			base.AddRange(o);
		}

		/// <summary>Los elementos que cumplen el predicado espacial contra la geometría dada.</summary>
		public cElements CheckSpatial(cElement oSrc, eSearchingModes eMode)
		{
			cElements oResult = new cElements();
			foreach (cElement oElement in this)
				if (oElement != null && oSrc.CheckSpatial(eMode, oElement))
					oResult.Add(oElement);
			return oResult;
		}

		public cElements CheckSpatial(cExtent oSrc, eSearchingModes eMode)
		{
			return CheckSpatial(oSrc.ToElement(), eMode);
		}

		public cElements CheckSpatial(cEllipse oSrc, eSearchingModes eMode)
		{
			cElements oResult = new cElements();
			foreach (cElement oElement in this)
				if (oElement != null && oSrc.CheckSpatial(eMode, oElement))
					oResult.Add(oElement);
			return oResult;
		}

		/// <summary>Los elementos del tipo dado.</summary>
		public cElements GetElements(eGeometryTypes e)
		{
			cElements oResult = new cElements();
			foreach (cElement oElement in this)
				if (oElement != null && oElement.Type == e)
					oResult.Add(oElement);
			return oResult;
		}
	}
}
