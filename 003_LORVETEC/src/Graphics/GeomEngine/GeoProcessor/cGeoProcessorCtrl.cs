using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using LORVETEC.Catalog.GeoModel;
using LORVETEC.Graphics.GeomEngine.GeoProcessor;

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
				foreach (IGeoProcessorNode oNode in m_oProcessorNodes)
					oNode.Dispose();
				m_oProcessorNodes.Clear();
			}
			base.Dispose(disposing);
		}
	}
}
