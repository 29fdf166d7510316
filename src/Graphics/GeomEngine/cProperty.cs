using System;
using System.Collections;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Atributo con nombre, tipo y valor. Los nombres se buscan sin distinguir mayúsculas.
	/// </summary>
	[Serializable]
	public class cProperty
	{
		public string Name;
		public ePropertyTypes Type;
		public object Value;

		public cProperty()
		{
			Name = string.Empty;
		}

		/// <summary>Copia; los valores que son arrays se copian también.</summary>
		public cProperty(cProperty o)
		{
			Name = o.Name;
			Type = o.Type;
			Value = (o.Value is Array) ? ((Array)o.Value).Clone() : o.Value;
		}

		public cProperty(string sName, ePropertyTypes eType, object oValue)
		{
			Name = sName;
			Type = eType;
			Value = oValue;
		}

		/// <summary>El valor, o la cadena vacía si es null.</summary>
		public object SafeValue
		{
			get { return Value ?? string.Empty; }
		}

		/// <summary>Índice de la propiedad con ese nombre, o -1.</summary>
		public static int IndexOfProperty(string sName, cProperty[] pProperties)
		{
			return pProperties != null ? IndexOfProperty(sName, (IList)pProperties) : -1;
		}

		public static int IndexOfProperty(string sName, ArrayList pProperties)
		{
			return pProperties != null ? IndexOfProperty(sName, (IList)pProperties) : -1;
		}

		/// <summary>La propiedad con ese nombre, o null.</summary>
		public static cProperty GetProperty(string sName, cProperty[] pProperties)
		{
			int i = IndexOfProperty(sName, pProperties);
			return i != -1 ? pProperties[i] : null;
		}

		public static cProperty GetProperty(string sName, ArrayList pProperties)
		{
			int i = IndexOfProperty(sName, pProperties);
			return i != -1 ? (cProperty)pProperties[i] : null;
		}

		private static int IndexOfProperty(string sName, IList pProperties)
		{
			for (int i = 0; i < pProperties.Count; i++)
			{
				cProperty oProperty = pProperties[i] as cProperty;
				if (oProperty != null && string.Compare(oProperty.Name, sName, StringComparison.OrdinalIgnoreCase) == 0)
					return i;
			}
			return -1;
		}
	}
}
