using System;
using System.Collections;
using System.IO;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Definición de una tabla: la lista ordenada de sus campos. Los nombres se buscan sin distinguir mayúsculas.
	/// </summary>
	[Serializable]
	public class cFieldsDef : IEnumerable
	{
		private ArrayList m_pFields = new ArrayList();

		public cFieldsDef()
		{
		}

		/// <summary>Copia: cada campo es un cFieldDef nuevo.</summary>
		public cFieldsDef(cFieldsDef o)
		{
			foreach (cFieldDef oField in o)
				m_pFields.Add(new cFieldDef(oField));
		}

		/// <summary>Un campo por propiedad, con el tamaño por defecto de su tipo.</summary>
		public cFieldsDef(cProperty[] p)
		{
			if (p != null)
				foreach (cProperty oProperty in p)
					m_pFields.Add(cFieldDef.ToFieldDef(oProperty));
		}

		public cFieldsDef(params cFieldDef[] p)
		{
			if (p != null)
				m_pFields.AddRange(p);
		}

		/// <summary>Lee la forma binaria de ToBytes.</summary>
		public cFieldsDef(byte[] pSerialized)
		{
			using (BinaryReader oReader = new BinaryReader(new MemoryStream(pSerialized)))
			{
				for (int i = 0, n = oReader.ReadInt32(); i < n; i++)
					m_pFields.Add(new cFieldDef(oReader));
			}
		}

		/// <summary>
		/// Forma binaria: el número de campos (Int32) seguido de la forma binaria de cada cFieldDef.
		/// </summary>
		public byte[] ToBytes()
		{
			MemoryStream oStream = new MemoryStream();
			using (BinaryWriter oWriter = new BinaryWriter(oStream))
			{
				oWriter.Write(m_pFields.Count);
				foreach (cFieldDef oField in m_pFields)
					oField.Serialize(oWriter);
			}
			return oStream.ToArray();
		}

		public IEnumerator GetEnumerator()
		{
			return m_pFields.GetEnumerator();
		}

		public int Count
		{
			get { return m_pFields.Count; }
		}

		public cFieldDef this[int i]
		{
			get { return (cFieldDef)m_pFields[i]; }
			set { m_pFields[i] = value; }
		}

		/// <summary>El campo con ese nombre, o null.</summary>
		public cFieldDef this[string s]
		{
			get { int i = IndexOf(s); return i != -1 ? this[i] : null; }
		}

		public int Add(cFieldDef o)
		{
			return m_pFields.Add(o);
		}

		public void AddRange(cFieldsDef o)
		{
			m_pFields.AddRange(o.m_pFields);
		}

		public void Insert(int index, cFieldDef o)
		{
			m_pFields.Insert(index, o);
		}

		public void Clear()
		{
			m_pFields.Clear();
		}

		public void Remove(cFieldDef o)
		{
			m_pFields.Remove(o);
		}

		/// <summary>Quita el campo con ese nombre, si está.</summary>
		public void Remove(string s)
		{
			int i = IndexOf(s);
			if (i != -1)
				m_pFields.RemoveAt(i);
		}

		/// <summary>Índice del campo con ese nombre, o -1 (igual que IndexOf).</summary>
		public int Index(string s)
		{
			return IndexOf(s);
		}

		/// <summary>Índice del campo con ese nombre, o -1.</summary>
		public int IndexOf(string s)
		{
			for (int i = 0; i < m_pFields.Count; i++)
				if (string.Compare(this[i].Name, s, StringComparison.OrdinalIgnoreCase) == 0)
					return i;
			return -1;
		}

		public string[] GetFieldNames()
		{
			string[] pNames = new string[m_pFields.Count];
			for (int i = 0; i < pNames.Length; i++)
				pNames[i] = this[i].Name;
			return pNames;
		}

		/// <summary>Una propiedad nueva por campo, con su valor por defecto.</summary>
		public cProperty[] ToProperties()
		{
			return ToProperties(null);
		}

		/// <summary>
		/// Una propiedad nueva por campo; el valor sale de la propiedad del mismo nombre de pSource si la hay,
		/// y si no, del valor por defecto del campo.
		/// </summary>
		public cProperty[] ToProperties(cProperty[] pSource)
		{
			cProperty[] pProperties = new cProperty[m_pFields.Count];
			for (int i = 0; i < pProperties.Length; i++)
			{
				cProperty oSource = cProperty.GetProperty(this[i].Name, pSource);
				pProperties[i] = oSource != null ? new cProperty(this[i].Name, this[i].Type, oSource.Value) : cFieldDef.ToPropertyDef(this[i]);
			}
			return pProperties;
		}
	}
}
