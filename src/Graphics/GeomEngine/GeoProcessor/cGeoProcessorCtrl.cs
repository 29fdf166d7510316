using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using LORVETEC.Catalog.GeoModel;
using LORVETEC.Graphics.GeomEngine.GeoProcessor;
using LORVETEC.Graphics.GeomEngine.GpcPrograms;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Diagrama de geoproceso: guarda sus nodos (m_oProcessorNodes, con el panel de la configuración ECF
	/// siempre el primero), los ajusta a la rejilla, los dibuja y los guarda y lee en XML. Mientras se
	/// ejecuta, m_oExecutingPrms guarda los resultados de cada nodo de salida (cGpcOutputData) por si un
	/// programa los pide como parámetro, y ReportMessage recoge los mensajes de los programas.
	/// </summary>
	public class cGeoProcessorCtrl : UserControl
	{
		public delegate void ReportMessageEventHandler(IGpcProgram oSender, string sMessage);

		/// <summary>Cada mensaje de un programa, según llega.</summary>
		public event ReportMessageEventHandler OnReportMessage;

		private const string ks_sXmlElement = "GeoProcessor";

		public cGpcNodes m_oProcessorNodes = new cGpcNodes();
		/// <summary>cGpcOutputData -> cGpcResult[] de la ejecución en curso.</summary>
		public Hashtable m_oExecutingPrms = new Hashtable();
		/// <summary>Los mensajes recibidos, "Programa: mensaje".</summary>
		public StringCollection Messages = new StringCollection();

		private cEcfConfiguration m_oEcfContext;
		private int m_iGridSize = 10;
		private int m_iLastNodeId;

		// Lo que dura una ejecución (DoProcess): los modos de los buffers, el avance y los programas que
		// esperan a que un nodo de salida que toman como parámetro tenga sus resultados.
		private bool m_bBufferToFile;
		private bool m_bMakeCopy;
		private cGpcProgressDlg m_oProgressDlg;
		private ArrayList m_oWaitingPrograms = new ArrayList();
		/// <summary>Si los programas guardan aún los buffers de la última ejecución.</summary>
		private bool m_bProgramsToFinalize;

		public cGeoProcessorCtrl()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
			BackColor = Color.White;
			m_oProcessorNodes.Add(new cGpcCatalog(this));
		}

		/// <summary>La configuración ECF del diagrama; su panel sólo se ve mientras está abierta.</summary>
		public cEcfConfiguration EcfContext
		{
			get { return m_oEcfContext; }
			set
			{
				m_oEcfContext = value;
				Invalidate();
			}
		}

		/// <summary>Lado de la celda de la rejilla, en píxeles (al menos 1).</summary>
		public int GridSize
		{
			get { return m_iGridSize; }
			set
			{
				m_iGridSize = Math.Max(1, value);
				Invalidate();
			}
		}

		/// <summary>El nudo de la rejilla más cercano; a medio camino, el más alejado del origen.</summary>
		public Point FixToGrid(int x, int y)
		{
			return new Point((int)Math.Round((double)x / m_iGridSize, MidpointRounding.AwayFromZero) * m_iGridSize,
			                 (int)Math.Round((double)y / m_iGridSize, MidpointRounding.AwayFromZero) * m_iGridSize);
		}

		public Point[] FixToGrid(Point[] p)
		{
			Point[] pFixed = new Point[p.Length];
			for (int i = 0; i < p.Length; i++)
				pFixed[i] = FixToGrid(p[i].X, p[i].Y);
			return pFixed;
		}

		/// <summary>Guarda el mensaje de un programa (o del propio diagrama, sin programa) y lo avisa.</summary>
		public void ReportMessage(IGpcProgram oSender, string sMessage)
		{
			Messages.Add(oSender == null ? sMessage : oSender.GetTitle() + ": " + sMessage);
			if (OnReportMessage != null)
				OnReportMessage(oSender, sMessage);
		}

		/// <summary>El siguiente id libre para un nodo nuevo.</summary>
		internal int NewNodeId()
		{
			return ++m_iLastNodeId;
		}

		/// <summary>Aparta un id leído del XML para que ningún nodo nuevo lo repita.</summary>
		internal void ReserveNodeId(int id)
		{
			m_iLastNodeId = Math.Max(m_iLastNodeId, id);
		}

		/// <summary>Escribe el diagrama: la rejilla y cada nodo salvo el panel de la configuración.</summary>
		public void Serialize(XmlTextWriter oXwriter)
		{
			oXwriter.WriteStartElement(ks_sXmlElement);
			oXwriter.WriteAttributeString("GridSize", m_iGridSize.ToString());
			foreach (IGeoProcessorNode oNode in m_oProcessorNodes)
			{
				if (!(oNode is cGpcCatalog))
					oNode.Serialize(oXwriter, true);
			}
			oXwriter.WriteEndElement();
		}

		/// <summary>
		/// Sustituye los nodos por los del diagrama que viene en el lector y rehace sus uniones por id.
		/// Los nodos de tipos desconocidos se pasan por alto.
		/// </summary>
		public void Serialize(XmlTextReader oXreader)
		{
			FinalizePrograms();
			for (int i = m_oProcessorNodes.Count - 1; i >= 0; i--)
			{
				IGeoProcessorNode oNode = (IGeoProcessorNode)m_oProcessorNodes[i];
				if (!(oNode is cGpcCatalog))
				{
					oNode.Dispose();
					m_oProcessorNodes.RemoveAt(i);
				}
			}
			m_oExecutingPrms.Clear();

			while (oXreader.Read())
			{
				if (oXreader.NodeType == XmlNodeType.EndElement && oXreader.Name == ks_sXmlElement)
					break;
				if (oXreader.NodeType != XmlNodeType.Element)
					continue;
				if (oXreader.Name == ks_sXmlElement)
				{
					GridSize = oXreader.GetAttribute("GridSize").ToInt32();
					if (oXreader.IsEmptyElement)
						break;
				}
				else if (oXreader.Name == IGeoProcessorNode.ks_sXmlElement)
				{
					IGeoProcessorNode oNode = CreateNode(oXreader.GetAttribute("Type"));
					if (oNode != null)
					{
						oNode.Serialize(oXreader);
						m_oProcessorNodes.Add(oNode);
					}
				}
			}

			foreach (IGeoProcessorNode oNode in m_oProcessorNodes)
				oNode.UpdateLinksByID();
			Invalidate();
		}

		/// <summary>
		/// Ejecuta el diagrama sobre los resultados de entrada: cada programa al que no llega ninguna unión
		/// los toma, y los resultados siguen las uniones por las bifurcaciones (una rama por filtro) y los
		/// agrupadores (cuando les han llegado todas sus entradas) hasta los nodos de salida. Un programa
		/// que toma como parámetro un nodo de salida espera a que éste tenga sus resultados. Devuelve
		/// m_oExecutingPrms, los resultados de cada nodo de salida, que valen hasta que el diagrama se
		/// ejecuta de nuevo, lee otro o se libera: entonces los programas liberan sus buffers (MyFinalize).
		/// Un diagrama que no es válido se rechaza con los mensajes de Validate de sus nodos.
		/// </summary>
		public Hashtable DoProcess(cGpcResult[] pGpcResults, bool bBufferToFile, bool bMakeCopy, cGpcProgressDlg oProgressDlg)
		{
			string sErrors = string.Empty, sMessage;
			foreach (IGeoProcessorNode oNode in m_oProcessorNodes)
			{
				if (!oNode.Validate(out sMessage))
					sErrors += sMessage;
			}
			if (sErrors.Length > 0)
				throw new Exception(sErrors);

			m_bBufferToFile = bBufferToFile;
			m_bMakeCopy = bMakeCopy;
			m_oProgressDlg = oProgressDlg;
			FinalizePrograms();
			m_oExecutingPrms.Clear();
			m_oWaitingPrograms.Clear();
			IGeoProcessorNode[] pNodes = (IGeoProcessorNode[])m_oProcessorNodes.ToArray(typeof(IGeoProcessorNode));
			foreach (IGeoProcessorNode oNode in pNodes)
				oNode.NotifyInitiatingProcess();
			m_bProgramsToFinalize = true;
			try
			{
				foreach (IGeoProcessorNode oNode in pNodes)
				{
					cGpcProgramNode oProgramNode = oNode as cGpcProgramNode;
					if (oProgramNode != null && oProgramNode.LeftLink == null)
						Forward(oProgramNode, pGpcResults);
				}
				if (oProgressDlg != null)
				{
					oProgressDlg.Message = LORVETEC.Data.ResourceHelper.GetString("GeoProcessing.PromptFinalFinished");
					oProgressDlg.PercentDone = 100;
				}
			}
			finally
			{
				foreach (IGeoProcessorNode oNode in pNodes)
					oNode.NotifyFinalizingProcess();
				m_oWaitingPrograms.Clear();
				m_oProgressDlg = null;
			}
			return m_oExecutingPrms;
		}

		/// <summary>Los programas liberan los buffers de la última ejecución, y con ellos sus resultados.</summary>
		private void FinalizePrograms()
		{
			if (m_bProgramsToFinalize)
			{
				foreach (IGeoProcessorNode oNode in m_oProcessorNodes)
				{
					if (oNode is cGpcProgramNode)
						((cGpcProgramNode)oNode).Program.MyFinalize();
				}
			}
			m_bProgramsToFinalize = false;
		}

		/// <summary>Entrega los resultados al nodo, que los procesa y los pasa a los siguientes.</summary>
		private void Forward(IGeoProcessorNode oNode, cGpcResult[] pResults)
		{
			if (oNode is cGpcLink)
				Forward(((cGpcLink)oNode).RightLink, pResults);
			else if (oNode is cGpcProgramNode)
			{
				cGpcProgramNode oProgramNode = (cGpcProgramNode)oNode;
				if (!ParametersReady(oProgramNode.Program))
					m_oWaitingPrograms.Add(new object[] { oProgramNode, pResults });
				else
					Forward(oProgramNode.RightLink, oProgramNode.Program.MyProcess(pResults, m_bBufferToFile, m_bMakeCopy, m_oEcfContext, m_oProgressDlg));
			}
			else if (oNode is cGpcJunction)
			{
				cGpcJunction oJunction = (cGpcJunction)oNode;
				for (int i = 0; i < oJunction.RightLinks.Count; i++)
					Forward((cGpcLink)oJunction.RightLinks[i], oJunction.MyProcess(pResults, i, m_bBufferToFile, m_bMakeCopy, m_oProgressDlg));
			}
			else if (oNode is cGpcGroupper)
			{
				cGpcGroupper oGroupper = (cGpcGroupper)oNode;
				if (oGroupper.UnresolvedLeftLinks == int.MinValue)
				{
					oGroupper.UnresolvedLeftLinks = oGroupper.LeftLinks.Count;
					oGroupper.ResolvedBuffer.Clear();
				}
				oGroupper.ResolvedBuffer.AddRange(pResults);
				if (--oGroupper.UnresolvedLeftLinks == 0)
					Forward(oGroupper.RightLink, (cGpcResult[])oGroupper.ResolvedBuffer.ToArray(typeof(cGpcResult)));
			}
			else if (oNode is cGpcOutputData)
			{
				m_oExecutingPrms[oNode] = pResults;
				// Los que esperaban vuelven a probar; el que aún no puede vuelve a la lista.
				object[] pWaiting = m_oWaitingPrograms.ToArray();
				m_oWaitingPrograms.Clear();
				foreach (object[] oWaiting in pWaiting)
					Forward((IGeoProcessorNode)oWaiting[0], (cGpcResult[])oWaiting[1]);
			}
		}

		/// <summary>Si ya tienen resultados todos los nodos de salida que el programa toma como parámetro.</summary>
		private bool ParametersReady(IGpcProgram oProgram)
		{
			foreach (IGeoProcessorNode oNode in m_oProcessorNodes)
			{
				cGpcOutputData oOutput = oNode as cGpcOutputData;
				if (oOutput != null && oOutput.WorkAsParameter && oProgram.MyOutputDataWorkingAsParameter(oOutput) && !m_oExecutingPrms.ContainsKey(oOutput))
					return false;
			}
			return true;
		}

		private IGeoProcessorNode CreateNode(string sType)
		{
			IGeoProcessorNode.eGeoProcessorTypes eType;
			if (!Enum.TryParse(sType, out eType))
				return null;
			switch (eType)
			{
				case IGeoProcessorNode.eGeoProcessorTypes.Grouper:
					return new cGpcGroupper(this);
				case IGeoProcessorNode.eGeoProcessorTypes.Junction:
					return new cGpcJunction(this);
				case IGeoProcessorNode.eGeoProcessorTypes.Link:
					return new cGpcLink(this);
				case IGeoProcessorNode.eGeoProcessorTypes.Output:
					return new cGpcOutputData(this);
				case IGeoProcessorNode.eGeoProcessorTypes.Program:
					return new cGpcProgramNode(this);
			}
			return null;
		}

		/// <summary>Selecciona el nodo bajo el ratón (antes los nodos que las uniones), o ninguno.</summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			IGeoProcessorNode oHit = null;
			for (int iPass = 0; iPass < 2 && oHit == null; iPass++)
			{
				foreach (IGeoProcessorNode oNode in m_oProcessorNodes)
				{
					if ((oNode is cGpcLink) == (iPass == 1) && oNode.Crosses(e.Location))
						oHit = oNode;
				}
			}
			foreach (IGeoProcessorNode oNode in m_oProcessorNodes)
				oNode.Selected = (oNode == oHit);
			Invalidate();
		}

		/// <summary>Los puntos de la rejilla, las uniones y encima los nodos.</summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Rectangle rClip = e.ClipRectangle;
			if (m_iGridSize >= 5)
			{
				for (int x = rClip.Left - rClip.Left % m_iGridSize; x <= rClip.Right; x += m_iGridSize)
					for (int y = rClip.Top - rClip.Top % m_iGridSize; y <= rClip.Bottom; y += m_iGridSize)
						e.Graphics.FillRectangle(Brushes.LightGray, x, y, 1, 1);
			}
			foreach (IGeoProcessorNode oNode in m_oProcessorNodes)
			{
				if (oNode is cGpcLink)
					oNode.Render(e.Graphics);
			}
			foreach (IGeoProcessorNode oNode in m_oProcessorNodes)
			{
				if (!(oNode is cGpcLink))
					oNode.Render(e.Graphics);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				FinalizePrograms();
				foreach (IGeoProcessorNode oNode in m_oProcessorNodes)
					oNode.Dispose();
				m_oProcessorNodes.Clear();
			}
			base.Dispose(disposing);
		}
	}
}
