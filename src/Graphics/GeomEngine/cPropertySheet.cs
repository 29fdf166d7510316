using System;
using System.Drawing;
using System.Windows.Forms;
using LORVETEC.Data;
using LORVETEC.Forms;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Hoja de propiedades modal: una pestaña por página (IPropertyPage) con Aceptar y Cancelar.
	/// </summary>
	public class cPropertySheet : Form
	{
		private TabControl tabPages;
		private Button cmdAccept;
		private Button cmdCancel;

		private cPropertySheet(IPropertyPage[] pPages, string sTitle)
		{
			InitializeComponent();
			this.Text = (sTitle != null && sTitle.Length > 0) ? sTitle : ResourceHelper.GetString("Application.Title");
			Size oPagesSize = new Size(320, 200);
			foreach (IPropertyPage oPage in pPages)
			{
				TabPage oTab = new TabPage(oPage.GetTitle());
				oPagesSize = new Size(Math.Max(oPagesSize.Width, oPage.Width), Math.Max(oPagesSize.Height, oPage.Height));
				oPage.Dock = DockStyle.Fill;
				oTab.Controls.Add(oPage);
				tabPages.TabPages.Add(oTab);
			}
			// Las pestañas toman el tamaño de la página mayor, más su cabecera y bordes.
			this.ClientSize = new Size(oPagesSize.Width + 16, oPagesSize.Height + 80);
		}

		/// <summary>
		/// Muestra las páginas en una hoja modal con el título dado (vacío: el de la aplicación).
		/// Antes de mostrarlas llama a Initialize de cada página; al aceptar, a UpdateData de cada una
		/// y, al cancelar, a CancelData. Las páginas siguen vivas después, para volver a mostrarlas.
		/// </summary>
		public static void ShowDialog(IPropertyPage[] pPages, string sTitle, out DialogResult eResult)
		{
			if (pPages == null) pPages = new IPropertyPage[0];
			foreach (IPropertyPage oPage in pPages)
				oPage.Initialize();
			cPropertySheet oSheet = new cPropertySheet(pPages, sTitle);
			try
			{
				eResult = oSheet.ShowDialog();
			}
			finally
			{
				// Las páginas se sacan de la hoja antes de liberarla, que liberaría también sus hijos.
				foreach (TabPage oTab in oSheet.tabPages.TabPages)
					oTab.Controls.Clear();
				oSheet.Dispose();
			}
			foreach (IPropertyPage oPage in pPages)
			{
				if (eResult == DialogResult.OK)
					oPage.UpdateData();
				else
					oPage.CancelData();
			}
		}

		private void InitializeComponent()
		{
			tabPages = new TabControl();
			this.SuspendLayout();
			tabPages.Name = "tabPages";
			tabPages.Location = new Point(8, 8);
			tabPages.Size = new Size(304, 152);
			tabPages.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			tabPages.TabIndex = 0;
			this.ClientSize = new Size(320, 200);
			this.Controls.Add(tabPages);
			InputTextDlg.SetDialogStyle(this, out cmdAccept, out cmdCancel);
			this.Name = "cPropertySheet";
			this.ResumeLayout(false);
		}
	}
}
