using System;
using System.Drawing;
using System.Xml;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Nodo de datos de salida: recoge por su conector izquierdo los resultados de la rama que le llega.
	/// Con WorkAsParameter, un programa puede pedirlos como parámetro por su id; mientras se ejecuta el
	/// diagrama están en cGeoProcessorCtrl.m_oExecutingPrms.
	/// </summary>
	public class cGpcOutputData : IGeoProcessorNode
	{
		public string Description = string.Empty;
		public bool WorkAsParameter;
		public cGpcLink LeftLink;

		/// <summary>Id de la unión leído del XML, hasta que UpdateLinksByID la resuelve.</summary>
		private int m_iLeftID = ki_NoLink;

		internal cGpcOutputData(cGeoProcessorCtrl oGpcContext) : base(oGpcContext)
		{
			Type = eGeoProcessorTypes.Output;
		}

		internal cGpcOutputData(cGeoProcessorCtrl oGpcContext, Rectangle oClientRect) : base(oGpcContext, oClientRect)
		{
			Type = eGeoProcessorTypes.Output;
		}

		internal cGpcOutputData(IGeoProcessorNode oGpcNode) : base(oGpcNode)
		{
		}

		private Point LeftHotPoint
		{
			get { return m_oGpcContext.FixToGrid(ClientRectangle.Left, ClientRectangle.Top + ClientRectangle.Height / 2); }
		}

		/// <summary>Un único conector, el izquierdo.</summary>
		internal override Point[] GetHotPoints()
		{
			return new Point[] { LeftHotPoint };
		}

		/// <summary>Un rectángulo verde (dorado si trabaja como parámetro) con su descripción.</summary>
		internal override void Render(System.Drawing.Graphics g)
		{
			Rectangle rect = ClientRectangle;
			g.FillRectangle((WorkAsParameter ? Brushes.Gold : Brushes.LightGreen), rect);
			using (Pen oPen = new Pen(Color.DarkBlue, 2f))
				g.DrawRectangle(oPen, rect);

			Point pt = LeftHotPoint;
			g.FillEllipse((LeftLink == null ? Brushes.Red : Brushes.Green), pt.X - ki_HotRadius, pt.Y - ki_HotRadius, 2 * ki_HotRadius, 2 * ki_HotRadius);
			g.DrawEllipse(Pens.Black, pt.X - ki_HotRadius, pt.Y - ki_HotRadius, 2 * ki_HotRadius, 2 * ki_HotRadius);

			g.DrawString(Description, m_oGpcContext.Font, Brushes.Black, rect, ms_oDrawFormat);
			base.Render(g);
		}

		public override void Copy(IGeoProcessorNode oGpcNode)
		{
			base.Copy(oGpcNode);
			cGpcOutputData oOutput = oGpcNode as cGpcOutputData;
			if (oOutput != null)
			{
				Description = oOutput.Description;
				WorkAsParameter = oOutput.WorkAsParameter;
				LeftLink = oOutput.LeftLink;
			}
		}

		public override void Serialize(XmlTextWriter oXwriter, bool bCloseHdrElement)
		{
			base.Serialize(oXwriter, false);
			oXwriter.WriteAttributeString("Description", Description);
			oXwriter.WriteAttributeString("WorkAsParameter", WorkAsParameter.ToString());
			oXwriter.WriteAttributeString("LeftLink", (LeftLink == null ? ki_NoLink : LeftLink.id).ToString());
			if (bCloseHdrElement)
				oXwriter.WriteEndElement();
		}

		/// <summary>Sólo guarda el id de la unión; UpdateLinksByID la resuelve después.</summary>
		public override void Serialize(XmlTextReader oXreader)
		{
			base.Serialize(oXreader);
			Description = oXreader.GetAttribute("Description") ?? string.Empty;
			WorkAsParameter = string.Compare(oXreader.GetAttribute("WorkAsParameter"), bool.TrueString, true) == 0;
			string sLeft = oXreader.GetAttribute("LeftLink");
			m_iLeftID = (sLeft == null ? ki_NoLink : sLeft.ToInt32());
		}

		public override bool Validate(out string pErrMessage)
		{
			pErrMessage = string.Empty;
			if (LeftLink == null)
				pErrMessage += LORVETEC.Data.ResourceHelper.GetString("GeoProcessor.PromptNullLeftLK") + Environment.NewLine;
			return (pErrMessage.Length == 0);
		}

		internal override bool IsValid()
		{
			return (LeftLink != null);
		}

		/// <summary>No tiene salidas: sólo se llega a sí mismo.</summary>
		internal override bool IsLinkedTo(IGeoProcessorNode oGpcNode)
		{
			return (this == oGpcNode);
		}

		/// <summary>Toma la primera unión que acaba en su conector.</summary>
		internal override void UpdateLinks()
		{
			cGpcLink[] pLinks = m_oGpcContext.m_oProcessorNodes.GetLinksAt(LeftHotPoint, false);
			LeftLink = (pLinks.Length > 0 ? pLinks[0] : null);
			if (LeftLink != null)
				LeftLink.RightLink = this;
		}

		internal override void UpdateLinksByID()
		{
			LeftLink = null;
			if (m_iLeftID != ki_NoLink)
			{
				LeftLink = m_oGpcContext.m_oProcessorNodes.GetLink(m_iLeftID);
				if (LeftLink != null)
					LeftLink.RightLink = this;
				m_iLeftID = ki_NoLink;
			}
		}

		public override IPropertyPage[] GetPropertyPages()
		{
			return (new IPropertyPage[0]);
		}
	}
}
