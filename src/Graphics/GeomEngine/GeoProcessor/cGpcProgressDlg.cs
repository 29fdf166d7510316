using System;
using System.Drawing;
using System.Windows.Forms;
using LORVETEC.Data;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Ventana no modal del avance de un proceso largo: un mensaje y una barra de porcentaje. El
	/// proceso la muestra con Show, la actualiza desde su bucle y la libera al terminar; el usuario
	/// no la puede cerrar.
	/// </summary>
	public class cGpcProgressDlg : Form
	{
		/// <summary>
		/// Aviso de avance: iIndex elementos hechos de iCount (se lanza como (++index, count)).
		/// </summary>
		public delegate void PercentDoneEventHandler(int iIndex, int iCount);

		private Label lblMessage;
		private ProgressBar prgPercent;
		private bool m_bRefreshOnChange;

		/// <summary>
		/// bTopMost la deja delante de las demás ventanas; bRefreshOnChange la repinta en cada cambio
		/// de Message o PercentDone, para los procesos que ocupan el hilo de la interfaz sin atender
		/// sus mensajes.
		/// </summary>
		public cGpcProgressDlg(bool bTopMost, bool bRefreshOnChange)
		{
			InitializeComponent();
			this.TopMost = bTopMost;
			m_bRefreshOnChange = bRefreshOnChange;
		}

		/// <summary>El texto del avance (puede tener varias líneas).</summary>
		public string Message
		{
			get { return lblMessage.Text; }
			set
			{
				lblMessage.Text = value ?? string.Empty;
				RefreshOnChange(lblMessage);
			}
		}

		/// <summary>El porcentaje hecho, de 0 a 100 (fuera de ese rango se ajusta a él).</summary>
		public int PercentDone
		{
			get { return prgPercent.Value; }
			set
			{
				prgPercent.Value = Math.Max(0, Math.Min(100, value));
				RefreshOnChange(prgPercent);
			}
		}

		private void RefreshOnChange(Control oControl)
		{
			if (m_bRefreshOnChange && oControl.IsHandleCreated && this.Visible)
				oControl.Refresh();
		}

		private void InitializeComponent()
		{
			lblMessage = new Label();
			prgPercent = new ProgressBar();
			this.SuspendLayout();
			lblMessage.Name = "lblMessage";
			lblMessage.Location = new Point(8, 8);
			lblMessage.Size = new Size(344, 56);
			lblMessage.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			prgPercent.Name = "prgPercent";
			prgPercent.Minimum = 0;
			prgPercent.Maximum = 100;
			prgPercent.Location = new Point(8, 72);
			prgPercent.Size = new Size(344, 20);
			prgPercent.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			// El estilo y el título van antes del tamaño: sin botones de control, Mono solo cuenta la
			// barra de título si ya hay título, y si no encogería después el área de cliente.
			this.ControlBox = false;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Text = ResourceHelper.GetString("Application.Title");
			this.ClientSize = new Size(360, 100);
			this.Controls.Add(lblMessage);
			this.Controls.Add(prgPercent);
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Name = "cGpcProgressDlg";
			this.ResumeLayout(false);
		}
	}
}
