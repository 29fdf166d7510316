using System;
using System.Drawing;
using System.Xml;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Unión del diagrama: va del conector derecho de un nodo (LeftLink, su extremo izquierdo) al
	/// izquierdo de otro (RightLink, su extremo derecho). Sus extremos los ponen los nodos al rehacer
	/// sus uniones, por posición (UpdateLinks) o por id (UpdateLinksByID).
	/// </summary>
	public class cGpcLink : IGeoProcessorNode
	{
		public IGeoProcessorNode LeftLink;
		public IGeoProcessorNode RightLink;

		private Point m_oLeftPoint;
		private Point m_oRightPoint;

		internal cGpcLink(cGeoProcessorCtrl oGpcContext) : base(oGpcContext)
		{
			Type = eGeoProcessorTypes.Link;
		}

		/// <summary>Unión nueva entre dos puntos, que se ajustan a la rejilla.</summary>
		internal cGpcLink(cGeoProcessorCtrl oGpcContext, Point ptLeft, Point ptRight) : this(oGpcContext)
		{
			SetPoints(ptLeft, ptRight);
		}

		internal cGpcLink(IGeoProcessorNode oGpcNode) : base(oGpcNode)
		{
		}

		/// <summary>Extremo de origen, en el conector derecho de LeftLink.</summary>
		public Point LeftPoint
		{
			get { return m_oLeftPoint; }
		}

		/// <summary>Extremo de destino, en el conector izquierdo de RightLink.</summary>
		public Point RightPoint
		{
			get { return m_oRightPoint; }
		}

		/// <summary>Coloca los extremos, ajustados a la rejilla; ClientRectangle pasa a ser su caja.</summary>
		public void SetPoints(Point ptLeft, Point ptRight)
		{
			m_oLeftPoint = m_oGpcContext.FixToGrid(ptLeft.X, ptLeft.Y);
			m_oRightPoint = m_oGpcContext.FixToGrid(ptRight.X, ptRight.Y);
			ClientRectangle = Rectangle.FromLTRB(Math.Min(m_oLeftPoint.X, m_oRightPoint.X), Math.Min(m_oLeftPoint.Y, m_oRightPoint.Y),
			                                     Math.Max(m_oLeftPoint.X, m_oRightPoint.X), Math.Max(m_oLeftPoint.Y, m_oRightPoint.Y));
		}

		/// <summary>Cerca de la línea: a no más del radio de un conector.</summary>
		public override bool Crosses(Point pt)
		{
			double dx = m_oRightPoint.X - m_oLeftPoint.X, dy = m_oRightPoint.Y - m_oLeftPoint.Y;
			double dLen2 = dx * dx + dy * dy;
			double t = (dLen2 == 0 ? 0 : Math.Max(0, Math.Min(1, ((pt.X - m_oLeftPoint.X) * dx + (pt.Y - m_oLeftPoint.Y) * dy) / dLen2)));
			double ex = m_oLeftPoint.X + t * dx - pt.X, ey = m_oLeftPoint.Y + t * dy - pt.Y;
			return (ex * ex + ey * ey <= (ki_HotRadius + 1) * (ki_HotRadius + 1));
		}

		internal override Point[] GetHotPoints()
		{
			return new Point[] { m_oLeftPoint, m_oRightPoint };
		}

		/// <summary>Una flecha hacia el destino: azul si une dos nodos, roja si le falta un extremo.</summary>
		internal override void Render(System.Drawing.Graphics g)
		{
			Color oColor = (IsValid() ? Color.DarkBlue : Color.Red);
			using (Pen oPen = new Pen(oColor, 2f))
				g.DrawLine(oPen, m_oLeftPoint, m_oRightPoint);

			double dx = m_oRightPoint.X - m_oLeftPoint.X, dy = m_oRightPoint.Y - m_oLeftPoint.Y;
			double dLen = Math.Sqrt(dx * dx + dy * dy);
			if (dLen > 0)
			{
				dx *= 8 / dLen;
				dy *= 8 / dLen;
				PointF pt = m_oRightPoint;
				using (Brush oBrush = new SolidBrush(oColor))
					g.FillPolygon(oBrush, new PointF[] { pt,
						new PointF((float)(pt.X - dx - dy / 2), (float)(pt.Y - dy + dx / 2)),
						new PointF((float)(pt.X - dx + dy / 2), (float)(pt.Y - dy - dx / 2)) });
			}
			base.Render(g);
		}

		/// <summary>Copia también los extremos; los nodos unidos se comparten.</summary>
		public override void Copy(IGeoProcessorNode oGpcNode)
		{
			base.Copy(oGpcNode);
			cGpcLink oLink = oGpcNode as cGpcLink;
			if (oLink != null)
			{
				m_oLeftPoint = oLink.m_oLeftPoint;
				m_oRightPoint = oLink.m_oRightPoint;
				LeftLink = oLink.LeftLink;
				RightLink = oLink.RightLink;
			}
		}

		/// <summary>Añade los extremos como "x;y"; los nodos unidos los guardan ellos.</summary>
		public override void Serialize(XmlTextWriter oXwriter, bool bCloseHdrElement)
		{
			base.Serialize(oXwriter, false);
			oXwriter.WriteAttributeString("From", m_oLeftPoint.X.ToString() + ";" + m_oLeftPoint.Y.ToString());
			oXwriter.WriteAttributeString("To", m_oRightPoint.X.ToString() + ";" + m_oRightPoint.Y.ToString());
			if (bCloseHdrElement)
				oXwriter.WriteEndElement();
		}

		public override void Serialize(XmlTextReader oXreader)
		{
			base.Serialize(oXreader);
			m_oLeftPoint = ReadPoint(oXreader.GetAttribute("From"));
			m_oRightPoint = ReadPoint(oXreader.GetAttribute("To"));
		}

		private static Point ReadPoint(string sPoint)
		{
			string[] p = (sPoint ?? string.Empty).Split(';');
			return (p.Length == 2 ? new Point(p[0].ToInt32(), p[1].ToInt32()) : Point.Empty);
		}

		public override bool Validate(out string pErrMessage)
		{
			pErrMessage = string.Empty;
			if (LeftLink == null)
				pErrMessage += LORVETEC.Data.ResourceHelper.GetString("GeoProcessor.PromptNullLeftLK") + Environment.NewLine;
			if (RightLink == null)
				pErrMessage += LORVETEC.Data.ResourceHelper.GetString("GeoProcessor.PromptNullRightLK") + Environment.NewLine;
			return (pErrMessage.Length == 0);
		}

		internal override bool IsValid()
		{
			return (LeftLink != null && RightLink != null);
		}

		internal override bool IsLinkedTo(IGeoProcessorNode oGpcNode)
		{
			return (this == oGpcNode || (RightLink != null && RightLink.IsLinkedTo(oGpcNode)));
		}

		/// <summary>
		/// Suelta sus extremos y pide a los nodos con un conector en ellos que rehagan sus uniones, lo
		/// que vuelve a unirla a ellos.
		/// </summary>
		internal override void UpdateLinks()
		{
			LeftLink = null;
			RightLink = null;
			foreach (IGeoProcessorNode oNode in m_oGpcContext.m_oProcessorNodes.ToArray())
			{
				if (oNode is cGpcLink)
					continue;
				foreach (Point pt in oNode.GetHotPoints())
				{
					if (pt == m_oLeftPoint || pt == m_oRightPoint)
					{
						oNode.UpdateLinks();
						break;
					}
				}
			}
		}

		/// <summary>Nada que hacer: los nodos unidos la vuelven a unir en su UpdateLinksByID.</summary>
		internal override void UpdateLinksByID()
		{
		}

		public override IPropertyPage[] GetPropertyPages()
		{
			return (new IPropertyPage[0]);
		}
	}
}
