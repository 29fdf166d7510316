using System;
using System.Reflection;
using System.Text;
using System.Xml;

namespace LORVETEC.Data
{
	/// <summary>
	/// Persistencia de objetos en XML, para los parámetros de los programas de geoproceso.
	/// Cada objeto se escribe como &lt;ObjectPersistency Name="nombre" Type="tipo"&gt; con el XML de
	/// System.Xml.Serialization.XmlSerializer dentro; el tipo permite reconstruirlo al leerlo.
	/// </summary>
	public static class XmlSerializer
	{
		/// <summary>
		/// Nombre del elemento raíz, el que busca IGpcProgram al leer los parámetros.
		/// </summary>
		private const string ks_sRootName = "ObjectPersistency";

		/// <summary>
		/// Escribe el objeto como XML (sin declaración, para incrustarlo en otro documento) bajo un
		/// elemento ObjectPersistency con el nombre dado y el tipo del objeto.
		/// </summary>
		public static string Serialize(object oObject, string sName)
		{
			StringBuilder oText = new StringBuilder();
			XmlWriterSettings oSettings = new XmlWriterSettings();
			oSettings.OmitXmlDeclaration = true;
			using (XmlWriter oWriter = XmlWriter.Create(oText, oSettings))
			{
				oWriter.WriteStartElement(ks_sRootName);
				oWriter.WriteAttributeString("Name", sName);
				if (oObject != null)
				{
					Type tType = oObject.GetType();
					oWriter.WriteAttributeString("Type", tType.AssemblyQualifiedName);
					System.Xml.Serialization.XmlSerializerNamespaces oNamespaces = new System.Xml.Serialization.XmlSerializerNamespaces();
					oNamespaces.Add(string.Empty, string.Empty);
					new System.Xml.Serialization.XmlSerializer(tType).Serialize(oWriter, oObject, oNamespaces);
				}
				oWriter.WriteEndElement();
			}
			return oText.ToString();
		}

		/// <summary>
		/// Reconstruye el objeto que escribió Serialize. Devuelve null si el XML no guarda ningún
		/// objeto; si el nombre no coincide con el guardado, lanza una excepción.
		/// </summary>
		public static object DeSerialize(string sXml, string sName)
		{
			XmlDocument oDocument = new XmlDocument();
			oDocument.LoadXml(sXml);
			XmlElement oRoot = oDocument.DocumentElement;
			if (oRoot.LocalName != ks_sRootName || (sName != null && string.Compare(oRoot.GetAttribute("Name"), sName, true) != 0))
				throw new FormatException(string.Format("El XML no guarda el objeto '{0}'.", sName));
			string sType = oRoot.GetAttribute("Type");
			XmlElement oValue = null;
			foreach (XmlNode oNode in oRoot.ChildNodes)
				if ((oValue = oNode as XmlElement) != null)
					break;
			if (sType.Length == 0 || oValue == null)
				return null;
			using (XmlReader oReader = new XmlNodeReader(oValue))
				return new System.Xml.Serialization.XmlSerializer(GetType(sType)).Deserialize(oReader);
		}

		/// <summary>
		/// Busca el tipo por su nombre completo con ensamblado y, si no se encuentra así (p. ej. un
		/// programa cargado desde su carpeta), entre los ensamblados ya cargados.
		/// </summary>
		private static Type GetType(string sType)
		{
			Type tType = Type.GetType(sType, false);
			if (tType != null)
				return tType;
			string sFullName = sType.Split(',')[0].Trim();
			foreach (Assembly oAssembly in AppDomain.CurrentDomain.GetAssemblies())
				if ((tType = oAssembly.GetType(sFullName, false)) != null)
					return tType;
			throw new TypeLoadException(string.Format("No se encuentra el tipo '{0}'.", sType));
		}
	}
}
