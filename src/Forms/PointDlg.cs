using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using LORVETEC.Graphics.GeomEngine;

namespace LORVETEC.Forms
{
	/// <summary>
	/// Diálogo modal que edita las coordenadas de un punto (ver InputPoint).
	/// </summary>
	public class PointDlg : Form
	{
		private Label lblPrompt;
		private TextBox[] m_pTxtCoords;
		private Button cmdAccept;
		private Button cmdCancel;
		private bool m_bWithZ;

		private PointDlg(string sPrompt, bool bWithZ, tPoint3D oPoint)
		{
			m_bWithZ = bWithZ;
			InitializeComponent();
			lblPrompt.Text = (sPrompt != null && sPrompt.Length > 0) ? sPrompt : "Coordenadas del punto:";
			double[] pValues = new double[] { oPoint.x, oPoint.y, oPoint.z };
			for (int i = 0; i < 3; i++)
				m_pTxtCoords[i].Text = pValues[i].ToString("R", ClassHelper.EngCultureInfo);
			// Sin Z la caja no se ve y la z del punto se conserva.
			m_pTxtCoords[2].Visible = ((Label)m_pTxtCoords[2].Tag).Visible = bWithZ;
		}

		/// <summary>
		/// Pide las coordenadas del punto, con el mensaje dado (vacío: uno por defecto) y la Z solo
		/// si bWithZ. Con Aceptar escribe las coordenadas en oPoint; Aceptar solo se habilita cuando
		/// todas las cajas visibles tienen un número (punto o coma decimal).
		/// </summary>
		public static DialogResult InputPoint(string sPrompt, bool bWithZ, ref tPoint3D oPoint)
		{
			using (PointDlg oDialog = new PointDlg(sPrompt, bWithZ, oPoint))
			{
				DialogResult eResult = oDialog.ShowDialog();
				if (eResult == DialogResult.OK)
				{
					double d;
					if (TryParse(oDialog.m_pTxtCoords[0].Text, out d)) oPoint.x = d;
					if (TryParse(oDialog.m_pTxtCoords[1].Text, out d)) oPoint.y = d;
					if (bWithZ && TryParse(oDialog.m_pTxtCoords[2].Text, out d)) oPoint.z = d;
				}
				return eResult;
			}
		}

		/// <summary>Lee un número con punto decimal, o con coma si no lleva punto.</summary>
		private static bool TryParse(string s, out double d)
		{
			s = (s ?? string.Empty).Trim();
			if (s.IndexOf(',') >= 0 && s.IndexOf('.') < 0)
				s = s.Replace(',', '.');
			return double.TryParse(s, NumberStyles.Float, ClassHelper.EngCultureInfo, out d);
		}

		private void OnCoordChanged(object sender, EventArgs e)
		{
			double d;
			bool bValid = true;
			for (int i = 0; i < (m_bWithZ ? 3 : 2); i++)
				bValid &= TryParse(m_pTxtCoords[i].Text, out d);
			cmdAccept.Enabled = bValid;
		}

		private void InitializeComponent()
		{
			lblPrompt = new Label();
			m_pTxtCoords = new TextBox[3];
			this.SuspendLayout();
			lblPrompt.Location = new Point(8, 8);
			lblPrompt.Size = new Size(264, 20);
			lblPrompt.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.Controls.Add(lblPrompt);
			string[] pNames = new string[] { "X", "Y", "Z" };
			for (int i = 0; i < 3; i++)
			{
				Label lblCoord = new Label();
				lblCoord.Text = pNames[i] + ":";
				lblCoord.Location = new Point(8, 35 + 26 * i);
				lblCoord.Size = new Size(24, 20);
				TextBox txtCoord = new TextBox();
				txtCoord.Name = "txt" + pNames[i];
				txtCoord.Location = new Point(36, 32 + 26 * i);
				txtCoord.Size = new Size(236, 20);
				txtCoord.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				txtCoord.TabIndex = i;
				txtCoord.Tag = lblCoord;
				txtCoord.TextChanged += new EventHandler(OnCoordChanged);
				m_pTxtCoords[i] = txtCoord;
				this.Controls.Add(lblCoord);
				this.Controls.Add(txtCoord);
			}
			this.ClientSize = new Size(280, 150);
			InputTextDlg.SetDialogStyle(this, out cmdAccept, out cmdCancel);
			this.Name = "PointDlg";
			this.Text = "Punto";
			this.ResumeLayout(false);
		}
	}
}
