// STAND-IN: the SOAP feature server (featureServer: SOAP 1.1 document/literal, namespace http://www.selrevel.es/)
// that cWebFileIO reads through, which cannot be had here. It listens on 127.0.0.1 at the port given (any path),
// opens the source given with cGisFile and serves it as one feature, named by the third argument or else by the
// source's file name without extension. Every operation the client proxy declares is answered from that source at
// each request: the wire names and types come from the proxy's own attributes, and the elements are converted by
// cWebFeatureProvider. A feature name it does not serve, and any other failure, get a SOAP fault.
// AvailableFeatures answers the names served, each as ANSI text ended by a NUL; Search (a whole query) takes
// "SELECT ... FROM <entidad> [WHERE <condición>]".
//     mono FeatureServer.exe <puerto> <origen> [<entidad>]
// It writes one line when it is listening, and ends when its standard input is closed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using LORVETEC.Graphics.GeomEngine;
using Web = LORVETEC.Graphics.GeomEngine.es.selrevel.seldavo;

namespace FeatureServer
{
	/// <summary>Servidor de entidades de sustitución: sirve un origen abierto con cGisFile por SOAP.</summary>
	internal static class Program
	{
		private const string m_sSoapNs = "http://schemas.xmlsoap.org/soap/envelope/";

		/// <summary>One operation of the proxy: its request element name and the serializers of its request and response.</summary>
		private class cOperation
		{
			public string sName;
			public XmlSerializer oRequest;
			public XmlSerializer oResponse;
		}

		private static cGisFile m_oFile;
		private static string m_sFeatureName;
		/// <summary>The operations by SOAPAction.</summary>
		private static readonly Dictionary<string, cOperation> m_mOperations = new Dictionary<string, cOperation>();

		private static int Main(string[] pArgs)
		{
			int iPort;
			if (pArgs.Length < 2 || !int.TryParse(pArgs[0], out iPort))
			{
				Console.Error.WriteLine("Uso: FeatureServer <puerto> <origen> [<entidad>]");
				return 2;
			}
			m_oFile = new cGisFile();
			try
			{
				if (!m_oFile.Open(pArgs[1], true, false))
					throw new Exception("origen no abierto");
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("No se pudo abrir {0}: {1}", pArgs[1], e.Message);
				return 1;
			}
			m_sFeatureName = pArgs.Length > 2 ? pArgs[2] : Path.GetFileNameWithoutExtension(pArgs[1]);
			ImportOperations();

			HttpListener oListener = new HttpListener();
			oListener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", iPort));
			oListener.Start();
			Console.WriteLine("Sirviendo {0} como {1} en http://127.0.0.1:{2}/", pArgs[1], m_sFeatureName, iPort);
			Console.Out.Flush();
			new Thread(() => { while (Console.In.ReadLine() != null) { } Environment.Exit(0); }) { IsBackground = true }.Start();
			while (true)
				Answer(oListener.GetContext());
		}

		/// <summary>
		/// Builds the request and response serializers of every [SoapDocumentMethod] of the proxy, as its
		/// client side does: wrapped literal members, the in parameters in the request and the return
		/// value ("&lt;request&gt;Result" unless an attribute names it) and out parameters in the response.
		/// </summary>
		private static void ImportOperations()
		{
			XmlReflectionImporter oImporter = new XmlReflectionImporter();
			oImporter.IncludeTypes(typeof(Web.featureServer));
			foreach (MethodInfo oMethod in typeof(Web.featureServer).GetMethods())
			{
				SoapDocumentMethodAttribute oSoap = (SoapDocumentMethodAttribute)Attribute.GetCustomAttribute(oMethod, typeof(SoapDocumentMethodAttribute));
				if (oSoap == null) continue;
				string sRequest = string.IsNullOrEmpty(oSoap.RequestElementName) ? oMethod.Name : oSoap.RequestElementName;
				string sResponse = string.IsNullOrEmpty(oSoap.ResponseElementName) ? sRequest + "Response" : oSoap.ResponseElementName;
				List<XmlReflectionMember> pIn = new List<XmlReflectionMember>(), pOut = new List<XmlReflectionMember>();
				if (oMethod.ReturnType != typeof(void))
					pOut.Add(Member(sRequest + "Result", oMethod.ReturnType, oMethod.ReturnTypeCustomAttributes));
				foreach (ParameterInfo oParameter in oMethod.GetParameters())
				{
					if (oParameter.IsOut) pOut.Add(Member(oParameter.Name, oParameter.ParameterType.GetElementType(), oParameter));
					else pIn.Add(Member(oParameter.Name, oParameter.ParameterType, oParameter));
				}
				XmlSerializer[] pSerializers = XmlSerializer.FromMappings(new XmlMapping[] {
					oImporter.ImportMembersMapping(sRequest, oSoap.RequestNamespace, pIn.ToArray(), true),
					oImporter.ImportMembersMapping(sResponse, oSoap.ResponseNamespace, pOut.ToArray(), true) });
				m_mOperations[oSoap.Action] = new cOperation { sName = sRequest, oRequest = pSerializers[0], oResponse = pSerializers[1] };
			}
		}

		private static XmlReflectionMember Member(string sName, Type oType, ICustomAttributeProvider oAttributes)
		{
			return new XmlReflectionMember { MemberName = sName, MemberType = oType, XmlAttributes = new XmlAttributes(oAttributes) };
		}

		/// <summary>Answers one request: its operation by the SOAPAction header, the response or a fault.</summary>
		private static void Answer(HttpListenerContext oContext)
		{
			byte[] pAnswer;
			try
			{
				cOperation oOperation;
				string sAction = (oContext.Request.Headers["SOAPAction"] ?? string.Empty).Trim('"');
				if (!m_mOperations.TryGetValue(sAction, out oOperation))
					throw new Exception(string.Format("Operación desconocida: {0}", sAction));
				object[] pOut = Execute(oOperation.sName, ReadRequest(oContext.Request.InputStream, oOperation.oRequest));
				pAnswer = Envelope(w => oOperation.oResponse.Serialize(w, pOut));
				oContext.Response.StatusCode = 200;
			}
			catch (Exception e)
			{
				pAnswer = Envelope(w =>
				{
					w.WriteStartElement("soap", "Fault", m_sSoapNs);
					w.WriteElementString("faultcode", "soap:Server");
					w.WriteElementString("faultstring", e.Message);
					w.WriteEndElement();
				});
				oContext.Response.StatusCode = 500;
			}
			oContext.Response.ContentType = "text/xml; charset=utf-8";
			oContext.Response.ContentLength64 = pAnswer.Length;
			oContext.Response.OutputStream.Write(pAnswer, 0, pAnswer.Length);
			oContext.Response.Close();
		}

		/// <summary>The members of the request's body element.</summary>
		private static object[] ReadRequest(Stream oStream, XmlSerializer oSerializer)
		{
			XmlReader oReader = XmlReader.Create(oStream);
			while (oReader.Read())
			{
				if (oReader.NodeType == XmlNodeType.Element && oReader.LocalName == "Body" && oReader.NamespaceURI == m_sSoapNs)
				{
					oReader.ReadStartElement();
					oReader.MoveToContent();
					return (object[])oSerializer.Deserialize(oReader);
				}
			}
			throw new Exception("Petición SOAP sin cuerpo");
		}

		private static byte[] Envelope(Action<XmlWriter> fnBody)
		{
			MemoryStream oStream = new MemoryStream();
			using (XmlWriter oWriter = XmlWriter.Create(oStream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
			{
				oWriter.WriteStartDocument();
				oWriter.WriteStartElement("soap", "Envelope", m_sSoapNs);
				oWriter.WriteAttributeString("xmlns", "xsi", null, XmlSchema.InstanceNamespace);
				oWriter.WriteAttributeString("xmlns", "xsd", null, XmlSchema.Namespace);
				oWriter.WriteStartElement("soap", "Body", m_sSoapNs);
				fnBody(oWriter);
				oWriter.WriteEndDocument();
			}
			return oStream.ToArray();
		}

		/// <summary>Runs an operation on the source: the in parameters given, the return value and out parameters back.</summary>
		private static object[] Execute(string sOperation, object[] pIn)
		{
			switch (sOperation)
			{
				case "AvailableFeatures":
					byte[] pNames = new byte[m_sFeatureName.Length + 1];
					System.ClassHelper.CopyString(m_sFeatureName, pNames, 0);
					return new object[] { pNames };
				case "GetRecordsetDef":
					CheckFeature(pIn[0]);
					return new object[] { true, (int)m_oFile.Recordset.GetShapeType(), m_oFile.GetTableDef().ToBytes(),
						cWebFeatureProvider.ToWebExtent(m_oFile.Recordset.GetExtent()), m_oFile.FeatureCursor.NumElements };
				case "GetElement":
					CheckFeature(pIn[0]);
					return new object[] { cWebFeatureProvider.ToWebElement(Element((int)pIn[1])) };
				case "GetElements":
					CheckFeature(pIn[0]);
					int[] pIndexes = (int[])pIn[1] ?? new int[0];
					return new object[] { Array.ConvertAll(pIndexes, i => cWebFeatureProvider.ToWebElement(Element(i))) };
				case "Search":
					Match oQuery = Regex.Match((string)pIn[0] ?? string.Empty, @"^\s*select\s.+?\sfrom\s+\[?([^\s\]]+)\]?(?:\s+where\s+(.*?))?\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
					if (!oQuery.Success) throw new Exception(string.Format("Consulta SQL no reconocida: {0}", pIn[0]));
					CheckFeature(oQuery.Groups[1].Value);
					return new object[] { ToWebElements(m_oFile.Search(oQuery.Groups[2].Value)) };
				case "Search2":
					CheckFeature(pIn[0]);
					return new object[] { ToWebElements(m_oFile.Search(cWebFeatureProvider.ToElement((Web.cElement)pIn[1]), (eSearchingModes)(int)pIn[2], (string)pIn[3])) };
				case "Search3":
					// SearchRemote(string) sends no extent: the search is by the condition alone.
					CheckFeature(pIn[0]);
					cExtent oExtent = cWebFeatureProvider.ToExtent((Web.cExtent)pIn[1]);
					return new object[] { ToWebElements(oExtent == null ? m_oFile.Search((string)pIn[3]) : m_oFile.Search(oExtent, (eSearchingModes)(int)pIn[2], (string)pIn[3])) };
				case "SearchDistinct":
					CheckFeature(pIn[0]);
					return new object[] { ToArray(m_oFile.Recordset.GetDistinctFieldValues((string)pIn[1], (string)pIn[2], null)) };
				case "SearchDistinct2":
					CheckFeature(pIn[0]);
					return new object[] { ToArray(m_oFile.Recordset.GetDistinctFieldValues((string[])pIn[1], (string)pIn[2], null)) };
			}
			throw new Exception(string.Format("Operación no servida: {0}", sOperation));
		}

		private static void CheckFeature(object sFeatureName)
		{
			if (string.Compare(sFeatureName as string, m_sFeatureName, StringComparison.OrdinalIgnoreCase) != 0)
				throw new Exception(string.Format("La entidad {0} no se sirve en este servidor", sFeatureName));
		}

		/// <summary>The element at that index of the source, with its geometry and properties.</summary>
		private static cElement Element(int index)
		{
			if (index < 0 || index >= m_oFile.FeatureCursor.NumElements)
				throw new Exception(string.Format("No existe el elemento {0}", index));
			return m_oFile.FeatureCursor.GetElement(index, true);
		}

		private static Web.cElement[] ToWebElements(cElements oElements)
		{
			if (oElements == null) return null;
			Web.cElement[] pElements = new Web.cElement[oElements.Count];
			for (int i = 0; i < pElements.Length; i++)
				pElements[i] = cWebFeatureProvider.ToWebElement(oElements[i]);
			return pElements;
		}

		private static object[] ToArray(ArrayList pValues)
		{
			return pValues == null ? null : pValues.ToArray();
		}
	}
}
