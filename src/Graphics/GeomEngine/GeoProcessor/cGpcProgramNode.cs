using System;
using System.Drawing;
using System.Reflection;
using System.Xml;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Nodo que guarda un programa de geoproceso (IGpcProgram): recibe los resultados por su conector
	/// izquierdo, o los de la entrada del diagrama si no le llega ninguna unión, y entrega los del
	/// programa por el derecho. El XML guarda la clase del programa (su ensamblado y su tipo, pues los
	/// programas son complementos del que llama) y sus GpcParameters.
	/// </summary>
	public class cGpcProgramNode : IGeoProcessorNode
	{
		public cGpcLink LeftLink;
		public cGpcLink RightLink;

		private IGpcProgram m_oProgram;
		/// <summary>Ids de las uniones leídos del XML, hasta que UpdateLinksByID las resuelve.</summary>
		private int m_iLeftID = ki_NoLink;
		private int m_iRightID = ki_NoLink;

		internal cGpcProgramNode(cGeoProcessorCtrl oGpcContext) : base(oGpcContext)
		{
			Type = eGeoProcessorTypes.Program;
		}

		/// <summary>El programa del nodo, ya iniciado con InitObject para este diagrama y este nodo.</summary>
		public IGpcProgram Program
		{
			get { return m_oProgram; }
		}

		private Point[] ConnectorPoints
		{
			get
			{
				Rectangle r = ClientRectangle;
				return new Point[] { m_oGpcContext.FixToGrid(r.Left, r.Top + r.Height / 2), m_oGpcContext.FixToGrid(r.Right, r.Top + r.Height / 2) };
			}
		}

		/// <summary>Los conectores izquierdo y derecho, a media altura.</summary>
		internal override Point[] GetHotPoints()
		{
			return ConnectorPoints;
		}

		/// <summary>Un rectángulo con el título del programa y sus dos conectores, rojos si están libres.</summary>
		internal override void Render(System.Drawing.Graphics g)
		{
			Rectangle rect = ClientRectangle;
			g.FillRectangle(Brushes.Khaki, rect);
			using (Pen oPen = new Pen(Color.DarkBlue, 2f))
				g.DrawRectangle(oPen, rect);

			Point[] pt = ConnectorPoints;
			object[] pLinks = { LeftLink, RightLink };
			for (int i = 0; i < 2; i++)
			{
				g.FillEllipse((pLinks[i] == null ? Brushes.Red : Brushes.Green), pt[i].X - ki_HotRadius, pt[i].Y - ki_HotRadius, 2 * ki_HotRadius, 2 * ki_HotRadius);
				g.DrawEllipse(Pens.Black, pt[i].X - ki_HotRadius, pt[i].Y - ki_HotRadius, 2 * ki_HotRadius, 2 * ki_HotRadius);
			}

			g.DrawString((m_oProgram == null ? "---" : m_oProgram.GetTitle()), m_oGpcContext.Font, Brushes.Black, rect, ms_oDrawFormat);
			base.Render(g);
		}

		/// <summary>Añade la clase del programa y las uniones, y dentro sus GpcParameters.</summary>
		public override void Serialize(XmlTextWriter oXwriter, bool bCloseHdrElement)
		{
			base.Serialize(oXwriter, false);
			oXwriter.WriteAttributeString("Assembly", m_oProgram.GetType().Assembly.Location);
			oXwriter.WriteAttributeString("Class", m_oProgram.GetType().FullName);
			oXwriter.WriteAttributeString("LeftLink", (LeftLink == null ? ki_NoLink : LeftLink.id).ToString());
			oXwriter.WriteAttributeString("RightLink", (RightLink == null ? ki_NoLink : RightLink.id).ToString());
			m_oProgram.Serialize(oXwriter, true);
			if (bCloseHdrElement)
				oXwriter.WriteEndElement();
		}

		/// <summary>
		/// Carga el programa de su ensamblado, lo inicia y lee sus parámetros; de las uniones sólo guarda
		/// los ids, que UpdateLinksByID resuelve después.
		/// </summary>
		public override void Serialize(XmlTextReader oXreader)
		{
			base.Serialize(oXreader);
			m_iLeftID = oXreader.GetAttribute("LeftLink").ToInt32();
			m_iRightID = oXreader.GetAttribute("RightLink").ToInt32();

			Assembly oAssembly = Assembly.LoadFile(oXreader.GetAttribute("Assembly"));
			m_oProgram = (IGpcProgram)Activator.CreateInstance(oAssembly.GetType(oXreader.GetAttribute("Class"), true));
			m_oProgram.InitObject(m_oGpcContext, this);
			m_oProgram.Serialize(oXreader);
		}

		/// <summary>Le basta la unión de salida: sin unión de entrada, toma la entrada del diagrama.</summary>
		public override bool Validate(out string pErrMessage)
		{
			pErrMessage = string.Empty;
			if (RightLink == null)
				pErrMessage += LORVETEC.Data.ResourceHelper.GetString("GeoProcessor.PromptNullRightLK") + Environment.NewLine;
			return (pErrMessage.Length == 0);
		}

		internal override bool IsValid()
		{
			return (RightLink != null);
		}

		internal override bool IsLinkedTo(IGeoProcessorNode oGpcNode)
		{
			return (this == oGpcNode || (RightLink != null && RightLink.IsLinkedTo(oGpcNode)));
		}

		/// <summary>Toma la primera unión que acaba en su conector izquierdo y la primera que sale del derecho.</summary>
		internal override void UpdateLinks()
		{
			Point[] pt = ConnectorPoints;
			cGpcLink[] pLefts = m_oGpcContext.m_oProcessorNodes.GetLinksAt(pt[0], false);
			cGpcLink[] pRights = m_oGpcContext.m_oProcessorNodes.GetLinksAt(pt[1], true);
			LeftLink = (pLefts.Length > 0 ? pLefts[0] : null);
			RightLink = (pRights.Length > 0 ? pRights[0] : null);
			if (LeftLink != null)
				LeftLink.RightLink = this;
			if (RightLink != null)
				RightLink.LeftLink = this;
		}

		internal override void UpdateLinksByID()
		{
			LeftLink = m_oGpcContext.m_oProcessorNodes.GetLink(m_iLeftID);
			RightLink = m_oGpcContext.m_oProcessorNodes.GetLink(m_iRightID);
			if (LeftLink != null)
				LeftLink.RightLink = this;
			if (RightLink != null)
				RightLink.LeftLink = this;
			m_iLeftID = m_iRightID = ki_NoLink;
		}

		/// <summary>Las páginas de su programa.</summary>
		public override IPropertyPage[] GetPropertyPages()
		{
			return m_oProgram.GetPropertyPages();
		}

		public override void Dispose()
		{
			if (m_oProgram != null)
				m_oProgram.Dispose();
			m_oProgram = null;
		}
	}
}
