using System;
using System.Drawing;
using System.Windows.Forms;

namespace LORVETEC.Controls
{
	/// <summary>
	/// Panel flotante que se pone delante de sus hermanos al mostrarse y mientras el ratón está
	/// sobre él, y entonces crece hasta TopmostSize. Pasar del panel a uno de sus controles no
	/// cuenta como salir: MouseLeave solo se produce cuando el ratón sale del área del panel.
	/// </summary>
	public class TopmostPanel : Panel
	{
		private Size m_oTopmostSize = Size.Empty;

		/// <summary>El tamaño normal mientras el panel está crecido; vacío si no lo está.</summary>
		private Size m_oNormalSize = Size.Empty;

		/// <summary>
		/// El tamaño del panel mientras el ratón está sobre él; con ancho o alto 0 no crece.
		/// </summary>
		public Size TopmostSize
		{
			get { return m_oTopmostSize; }
			set { m_oTopmostSize = value; }
		}

		protected override void OnVisibleChanged(EventArgs e)
		{
			if (this.Visible) this.BringToFront();
			base.OnVisibleChanged(e);
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			this.BringToFront();
			if (m_oNormalSize.IsEmpty && m_oTopmostSize.Width > 0 && m_oTopmostSize.Height > 0)
			{
				m_oNormalSize = this.Size;
				this.Size = m_oTopmostSize;
			}
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			// Al entrar en un control hijo el ratón sigue sobre el panel.
			if (this.Visible && this.ClientRectangle.Contains(this.PointToClient(Control.MousePosition)))
				return;
			if (!m_oNormalSize.IsEmpty)
			{
				this.Size = m_oNormalSize;
				m_oNormalSize = Size.Empty;
			}
			base.OnMouseLeave(e);
		}

		protected override void OnControlAdded(ControlEventArgs e)
		{
			e.Control.MouseLeave += new EventHandler(OnChildMouseLeave);
			base.OnControlAdded(e);
		}

		protected override void OnControlRemoved(ControlEventArgs e)
		{
			e.Control.MouseLeave -= new EventHandler(OnChildMouseLeave);
			base.OnControlRemoved(e);
		}

		/// <summary>Desde un hijo en el borde el ratón puede salir del panel sin volver a él.</summary>
		private void OnChildMouseLeave(object sender, EventArgs e)
		{
			this.OnMouseLeave(e);
		}
	}
}
