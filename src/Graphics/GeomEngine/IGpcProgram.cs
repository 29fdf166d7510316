/*
 * Base class for geoprocessing programs run by a cGeoProcessorCtrl. InitObject binds a program to
 * its controller and node, builds the parameter array from GetParametersDef, and then lets
 * InitializeParameters fill it. MyProcess records the buffering and copy flags and passes control
 * to the subclass's DoProcess. DoProcess can use DoBruteProcess to send each valid element of
 * every input file through GetValidatedElement and CheckBruteElement into the shared OutputBuffer
 * group, which MyFinalize disposes afterwards. Parameters are found by case-insensitive name and
 * saved as a GpcParameters XML element: simple values as attributes, the others as serialized
 * child elements.
 */
namespace LORVETEC.Graphics.GeomEngine
{
	using System;
	using System.IO;
	using System.Xml;
	using System.Windows.Forms;

	using LORVETEC.Data;
	using LORVETEC.Catalog.GeoModel;

	using LORVETEC.Graphics.GeomEngine.GeoProcessor;
	using LORVETEC.Graphics.GeomEngine.GpcPrograms;

	public abstract class IGpcProgram : IPropertyPageFactory, System.IDisposable
	{
		/// <summary>
		/// Set by InitObject; GetValidatedElement dereferences it, so elements can only be
		/// validated after InitObject.
		/// </summary>
		internal cGeoProcessorCtrl m_oGpcContext;
		internal IGeoProcessorNode m_oGpcNode;
		/// <summary>
		/// Both flags are set by MyProcess before DoProcess runs, and GetValidatedElement and the
		/// first OutputBuffer access read them.
		/// </summary>
		private bool m_bMakeCopy;
		private bool m_bBufferToFile;

		/// <summary>
		/// Created on first access to OutputBuffer and released by MyFinalize, so each run starts
		/// with a fresh group.
		/// </summary>
		private cGpcOutputBufferGroup m_oOutputBuffers;

		/// <summary>
		/// One entry per field of GetParametersDef, in the same order, built by InitObject.
		/// </summary>
		protected cProperty[] m_pParameters;

		public IGpcProgram()
		{
			// Adds a probing folder named after the program's own assembly, so a program in
			// MyProg.dll resolves its dependencies from "GpcPrograms/MyProg".
			string sAsmName =System.Reflection.Assembly.GetAssembly(GetType()).Location;
			System.ApplicationHelper.AppendPrivatePath(new string[] { "GpcPrograms/"+Path.GetFileNameWithoutExtension(sAsmName)} );
		}

		~IGpcProgram()
		{
			// Dispose only drops the context and parameter references.
			Dispose();
		}

		#region Definiciones Abstractas
		public abstract string GetCategoryName();
		public abstract string GetTitle();

		public abstract cFieldsDef GetParametersDef();
		public abstract void InitializeParameters();
		public abstract cGpcResult[] DoProcess(cGpcResult[] pGpcResults, cEcfConfiguration oEcfContext, cGpcProgressDlg oProgressDlg);
		#endregion

		#region Definiciones Virtuales

		public virtual void Dispose()
		{
			m_oGpcContext = null;
			m_pParameters = null;
		}

		public virtual cGpcResult[] DoProcess(cGpcResult[] pGpcResults)
		{
			// Runs with no catalogue context and no progress dialog.
			return DoProcess(pGpcResults, null, null);
		}

		public virtual void OnFinalize()
		{
		}

		#endregion

		#region MiMetodos Internos
		internal cGpcResult[] MyProcess(cGpcResult[] pGpcResults, bool bBufferToFile, bool bMakeCopy, cEcfConfiguration oEcfContext, cGpcProgressDlg oProgressDlg)
		{
			m_bBufferToFile = bBufferToFile;
			m_bMakeCopy = bMakeCopy;
			return DoProcess(pGpcResults, oEcfContext, oProgressDlg);
		}

		internal void MyFinalize()
		{
			// Disposing and clearing the group makes the next OutputBuffer access build a new one
			// with the flags of the next run.
			if (m_oOutputBuffers != null)
			{
				m_oOutputBuffers.Dispose();
				m_oOutputBuffers = null;
			}
			OnFinalize();
		}

		#endregion

		#region Metodos propios
		protected void ReportMessage(string sMessage)
		{
			// With no controller the message is dropped.
			if (m_oGpcContext != null)
				m_oGpcContext.ReportMessage(this, sMessage);
		}

		/// <summary>
		/// Builds one line from every non-geometric property: reals use three decimals, arrays
		/// become ";"-separated lists, and null becomes "NULL". Each value is left-aligned in 10
		/// characters, so a real 3.14159 named Width gives " Width=3.142     ".
		/// </summary>
		protected static string ReportFromElement(cElement oElement)
		{
			string str="";
			string val;

			foreach (cProperty oProperty in oElement.pProperties)
			{
				if (!cFieldDef.IsGeometricType(oProperty.Type))
				{
					val = "";
					if (oProperty.Value != null)
					{
						switch (oProperty.Type)
						{
							case ePropertyTypes.NT_REAL:
								val = string.Format("{0:##0.000}", oProperty.Value);
								break;

							case ePropertyTypes.NT_INTEGERS:
								foreach (int i in (int[])oProperty.Value)
									val += i.ToString() + ";";
								break;
							
							case ePropertyTypes.NT_REALS:
								foreach (double d in (double[])oProperty.Value)
									val += string.Format("{0:##0.000}", d) + ";";
								break;
							
							case ePropertyTypes.NT_STRINGS:
								foreach (string s in (string[])oProperty.Value)
									val += s + ";";
								break;

							default:
								val = oProperty.Value.ToString();
								break;
						}
					}
					else val="NULL";
					str += string.Format(" {0}={1,-10:G}",oProperty.Name, val);
				}
			}
			return str;
		}

		/// <summary>
		/// By default the brute result uses the source file as its template; override to supply a
		/// different output file.
		/// </summary>
		protected virtual cGisFile CheckTemplateFile(cGisFile oOwnerFile, object[] pParameters)
		{
			return oOwnerFile;
		}

		/// <summary>
		/// Programs that call DoBruteProcess must override this to return true for elements to
		/// keep; the base always throws a localized prompt.
		/// </summary>
		protected virtual bool CheckBruteElement(cElement oElement, cGisFile oOwnerFile, object[] pParameters)
		{
			if (!ResourceHelper.IsInitiated())
				ResourceHelper.InitResourceHelper("LORVETEC.Graphics.GeomEngine");
			throw new Exception(ResourceHelper.GetString("GeoProcessing.PromptBruteElement"));
		}

		/// <summary>
		/// Filters every element of every input into per-source output buffers and returns the
		/// dispatched group. With bEqualResultsCount, each buffer is presized to the source's
		/// element count.
		/// </summary>
		protected cGpcResult[] DoBruteProcess(cGpcResult[] pGpcResults, cEcfConfiguration oEcfContext, cGpcProgressDlg oProgressDlg, object[] pParameters, bool bEqualResultsCount)
		{
			if (!ResourceHelper.IsInitiated())
				ResourceHelper.InitResourceHelper("LORVETEC.Graphics.GeomEngine");

			// A null or empty input array is rejected before any buffer is created.
			if (pGpcResults == null || pGpcResults.GetLength(0) <= 0)
				throw new Exception(ResourceHelper.GetString("GeoProcessing.InvalidInput"));

			cGpcOutputBuffer oOutputBuffer = null;
			try
			{
				if (oProgressDlg!=null)
				{
					oProgressDlg.Message = ResourceHelper.GetString("GeoProcessing.PromptWorking");
					oProgressDlg.PercentDone = 0;
				}

				for (int i=0, iCount=pGpcResults.GetLength(0); i<iCount; i++)
				{
					cGpcResult oSourceResult = pGpcResults[i];
					cGpcResult oBrutResult;

					cFeatureCursor oFeatureCursor=oSourceResult.GisFile.FeatureCursor;
					cElement oElement;

					int j;
					int iElements = oFeatureCursor.NumElements;
					oBrutResult = new cGpcResult(CheckTemplateFile(oSourceResult.GisFile, pParameters), oSourceResult);
					oOutputBuffer = OutputBuffer.CreateInstance(oSourceResult, oBrutResult, bEqualResultsCount ? iElements:0);

					for (j=0; j<iElements; j++)
					{
						// Deleted or pointless elements come back null and are neither checked nor
						// counted for progress.
						oElement = GetValidatedElement(oFeatureCursor, j);
						if (oElement != null)
						{
							if (CheckBruteElement(oElement, oSourceResult.GisFile, pParameters))
								oOutputBuffer.Add(oElement);
							if (oProgressDlg != null)
							{
								// Progress is updated every 1000 elements, or on every element
								// when the file has at most 100; for 50 elements, j=25 shows 50 %.
								if (j%1000 == 0 || iElements <= 100)
								{
									oProgressDlg.PercentDone = (int)(j*100.0/iElements);
									oProgressDlg.Message = ResourceHelper.GetString("GeoProcessing.PromptWorking")+" "+oProgressDlg.PercentDone.ToString()+" %";
								}
							}
						}
					}
					// Each finished source appends its table name and element count under the
					// running message.
					if (oProgressDlg != null)
						oProgressDlg.Message += Environment.NewLine + 
							string.Format(ResourceHelper.GetString("GeoProcessing.PromptFinished"), 
							oSourceResult.GisFile.Recordset.GetTableName(), iElements);
				}
			}
			finally
			{
				// Runs even when CheckBruteElement throws, so the dialog always ends at the final
				// message and 100 %.
				if (oProgressDlg!=null)
				{
					oProgressDlg.Message = ResourceHelper.GetString("GeoProcessing.PromptFinalFinished");
					oProgressDlg.PercentDone = 100;
					oProgressDlg = null;
				}
			}
			// Dispatch turns everything the buffers collected over all sources into the results.
			return OutputBuffer.Dispatch();
		}

		protected cGpcResult[] DoBruteProcess(cGpcResult[] pGpcResults, cEcfConfiguration oEcfContext, cGpcProgressDlg oProgressDlg, object[] pParameters)
		{
			return DoBruteProcess(pGpcResults, oEcfContext, oProgressDlg, pParameters, false);
		}

		public cGeoProcessorCtrl GpcContext
		{
			get { return m_oGpcContext; }
		}
		public IGeoProcessorNode GpcNode
		{
			get { return m_oGpcNode; }
		}
		
		internal void InitObject(cGeoProcessorCtrl oGpcContext, IGeoProcessorNode oGpcNode)
		{
			// The context and node must be set before GetParametersDef and InitializeParameters,
			// which may read them.
			m_oGpcContext = oGpcContext;
			m_oGpcNode = oGpcNode;

			cFieldsDef oDef = GetParametersDef();
			m_pParameters = new cProperty[oDef.Count];
			for (int i = 0, iCount = oDef.Count; i < iCount; i++)
				m_pParameters[i] = cFieldDef.ToPropertyDef(oDef[i]);

			// Called after the array exists, so subclasses can assign default values into
			// m_pParameters.
			InitializeParameters();
		}

		/// <summary>
		/// Sets the first parameter whose name matches case-insensitively; returns false when none
		/// matches or there are no parameters.
		/// </summary>
		private bool ReplaceParameter(string sParamName, object oProperty)
		{
			if (m_pParameters != null)
			{
				foreach (cProperty oParam in m_pParameters)
				{
					if (string.Compare(oParam.Name, sParamName, true) == 0)
					{
						oParam.Value = oProperty;
						return true;
					}
				}
			}
			return false;
		}

		public virtual cProperty GetParameter(string sParamName)
		{
			if (m_pParameters != null)
			{
				foreach (cProperty oParam in m_pParameters)
				{
					if (string.Compare(oParam.Name, sParamName, true) == 0)
						return oParam;
				}
			}
			return null;
		}

		public virtual cProperty GetParameter(int index)
		{
			// Returns null when no parameters exist or the index is past the end.
			if (m_pParameters == null || index >= m_pParameters.GetLength(0))
				return null;
			return m_pParameters[index];
		}

		public cElement GetValidatedElement(cFeatureCursor oFeatureCursor, int index, bool bForceNonTransformed)
		{
			cElement oElement = oFeatureCursor.GetElement(index, true);
			// Elements with no points or marked as deleted are skipped by returning null.
			if (oElement.Geometry.NumPoints <= 0 || oElement.Geometry.pPoints == null ||
				(oElement.State & eGeometryStates.HasBeenDeleted) != 0)
				return null;

			// When asked, an element whose file uses transforms and whose geometry is cached gets
			// its transform reset before use.
			if (bForceNonTransformed && oFeatureCursor.m_oGisFile != null &&
				(oFeatureCursor.m_oGisFile.State & eGeometryStates.UsingTransforms) != 0 &&
				(oElement.State & eGeometryStates.InCacheGeometry) != 0)
					oFeatureCursor.m_oGisFile.ResetTransformToElement(oElement);

			cEcfConfiguration oEcfContext = m_oGpcContext.EcfContext;
			if (oEcfContext != null && m_bBufferToFile)
				oEcfContext.ErrorsHandler.ReassignsErrorsAsNormal(oElement, oFeatureCursor.m_oGisFile.SourceName, index);
			// In copy mode the caller gets a clone with its errors reassigned. The original is
			// released from the cursor only if it was not modified and the cursor is not a memory
			// session.
			if (m_bMakeCopy)
			{
				cElement oCopyElement = oElement.Clone();
				if (oEcfContext != null)
					oEcfContext.ErrorsHandler.ReassignsErrors(oCopyElement, oElement);

				if (!oElement.IsModified() && !oFeatureCursor.IsMemSession())
					oFeatureCursor.ReleaseElement(index);
				
				return oCopyElement;
			}
			return oElement;
		}
		public cElement GetValidatedElement(cFeatureCursor oFeatureCursor, int index)
		{
			return GetValidatedElement(oFeatureCursor, index, false);
		}
		public cElement GetValidatedElement(cGisFile oGisFile, int index, bool bForceNonTransformed)
		{
			return GetValidatedElement(oGisFile.FeatureCursor, index, bForceNonTransformed);
		}
		public cElement GetValidatedElement(cGisFile oGisFile, int index)
		{
			return GetValidatedElement(oGisFile.FeatureCursor, index, false);
		}

		public virtual void Serialize(XmlTextWriter oXwriter, bool bCloseHdrElement)
		{
			// With bCloseHdrElement false the element is left open, so the caller can append more
			// content before closing it.
			oXwriter.WriteStartElement("GpcParameters");

			if (m_pParameters != null)
			{
				// Attributes have to be written before any child node, so the simple values go in a
				// first pass and the complex ones in a second.
				for (int iPass = 0; iPass < 2; iPass++)
				{
					foreach (cProperty prp in m_pParameters)
					{
						// Null values and the parameter named EcfObject are never written; a
						// parameter goes only in the pass that matches its simplicity.
						if (prp.Value == null || string.Compare(prp.Name, "EcfObject", true) == 0 || IsSimpleParameter(prp) != (iPass == 0))
							continue;
						if (iPass == 0)
							oXwriter.WriteAttributeString(prp.Name, prp.Value.ToString());
						else
						{
							// A complex value is serialized to its own XML fragment and copied as
							// a child node.
							StringReader sr = new StringReader(XmlSerializer.Serialize(prp.Value, prp.Name));
							XmlTextReader xrd = new XmlTextReader(sr);
							oXwriter.WriteNode(xrd, false);
						}
					}
				}
			}

			if (bCloseHdrElement)
				oXwriter.WriteEndElement();
		}

		/// <summary>
		/// Only string, real, integer and boolean parameters are written as attributes.
		/// </summary>
		private static bool IsSimpleParameter(cProperty prp)
		{
			switch (prp.Type)
			{
				case ePropertyTypes.NT_STRING:
				case ePropertyTypes.NT_REAL:
				case ePropertyTypes.NT_INTEGER:
				case ePropertyTypes.NT_BOOLEAN:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Reads what Serialize wrote, with the reader on the GpcParameters element or on the element
		/// that holds it. It stops at the first end element, and unknown attribute names are ignored.
		/// </summary>
		public virtual void Serialize(XmlTextReader oXreader)
		{
			ReadSimpleParameters(oXreader);
			// An empty element has no children to read, and reading on would leave it.
			if (oXreader.IsEmptyElement)
				return;
			oXreader.Read();
			while (!oXreader.EOF && oXreader.NodeType != XmlNodeType.EndElement)
			{
				if (oXreader.NodeType == XmlNodeType.Element && string.Compare(oXreader.LocalName, "ObjectPersistency", true) == 0)
				{
					// ReadOuterXml leaves the reader on the node after the value: no Read here.
					string sName = oXreader.GetAttribute("Name");
					ReplaceParameter(sName, XmlSerializer.DeSerialize(oXreader.ReadOuterXml(), sName));
					continue;
				}
				// Only acts if the node is a GpcParameters element, which covers a reader that
				// started on its container.
				ReadSimpleParameters(oXreader);
				oXreader.Read();
			}
		}

		/// <summary>The attributes of a GpcParameters element; the reader stays on the element.</summary>
		private void ReadSimpleParameters(XmlTextReader oXreader)
		{
			if (oXreader.NodeType != XmlNodeType.Element || string.Compare(oXreader.LocalName, "GpcParameters", true) != 0)
				return;
			while (oXreader.MoveToNextAttribute())
			{
				cProperty prp = GetParameter(oXreader.Name);
				if (prp != null)
					prp.Value = cFieldDef.ToPropertyValue(prp.Type, oXreader.Value);
			}
			oXreader.MoveToElement();
		}

		internal static void SerializeEmpty(XmlTextWriter oXwriter)
		{
			oXwriter.WriteStartElement("GpcParameters");
			oXwriter.WriteEndElement();
		}

		/// <summary>
		/// Skips nodes up to and including the first end element.
		/// </summary>
		internal static void SerializeEmpty(XmlTextReader oXreader)
		{
			while(oXreader.Read())
			if (oXreader.NodeType == XmlNodeType.EndElement)
				break;
		}

		public cGpcOutputBufferGroup OutputBuffer
		{
			get
			{
				if (m_oOutputBuffers == null)
					m_oOutputBuffers = new cGpcOutputBufferGroup(m_oGpcContext, m_bBufferToFile);
				return m_oOutputBuffers;
			}
		}

		public string[] ContextSourceNames
		{
			get 
			{
				// Lists the source names visible from this program's node in the controller.
				return IGeoProcessorNode.GetContextSourceNames(m_oGpcContext, true, null, this);
			}
		}

		public cEcfConfiguration EcfContext
		{
			// Returns null instead of failing when no controller is bound.
			get { return m_oGpcContext==null ? null:m_oGpcContext.EcfContext; }
		}

		protected cGpcResult[] GetResultFromOutputDataWorkingAsParameter(int idOutputDataNode)
		{
			// Only an output node can carry results used as a parameter; any other id gives null.
			IGeoProcessorNode oFinding = m_oGpcContext.m_oProcessorNodes.GetNode(idOutputDataNode);
			if (oFinding == null || oFinding.Type != IGeoProcessorNode.eGeoProcessorTypes.Output)
				return null;

			return GetResultFromOutputDataWorkingAsParameter(oFinding as cGpcOutputData);
		}

		protected cGpcResult[] GetResultFromOutputDataWorkingAsParameter(cGpcOutputData oGpcNode)
		{
			if (oGpcNode != null && oGpcNode.WorkAsParameter)
			{
				System.Collections.IDictionaryEnumerator enumerator = m_oGpcContext.m_oExecutingPrms.GetEnumerator();
				while(enumerator.MoveNext())
				{
					// Keys are compared by reference, so the exact node instance must be in the
					// executing table.
					if (enumerator.Key == oGpcNode)
						return (cGpcResult[])enumerator.Value;
				}
			}
			return null;
		}

		/// <summary>
		/// Defaults to false; the controller asks through MyOutputDataWorkingAsParameter.
		/// </summary>
		protected virtual bool OutputDataWorkingAsParameter(cGpcOutputData oGpcNode)
		{
			return false;
		}

		internal bool MyOutputDataWorkingAsParameter(cGpcOutputData oGpcNode)
		{
			return OutputDataWorkingAsParameter(oGpcNode);
		}
		#endregion

		#region CLASS Persistency
		/// <summary>
		/// Exposes the shared XmlSerializer, so program code can persist values the same way
		/// Serialize does.
		/// </summary>
		public sealed class Persistency
		{
			public static string Serialize(object oObject, string sObjectName)
			{
				return XmlSerializer.Serialize(oObject, sObjectName);
			}

			public static object DeSerialize(string xmlText, string sObjectName)
			{
				return XmlSerializer.DeSerialize(xmlText, sObjectName);
			}
		}
		#endregion

		#region Miembros de la interfaz IPropertyPageFactory

		public abstract IPropertyPage[] GetPropertyPages();
		#endregion
	}
}
