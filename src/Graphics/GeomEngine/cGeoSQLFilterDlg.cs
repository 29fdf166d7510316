using System;
using System.Drawing;
using System.Windows.Forms;
using LORVETEC.Data;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Ventana no modal de búsqueda por atributos en un archivo GIS: el usuario escribe la condición
	/// WHERE (con cGeoSQLBuilderCtrl), Buscar la ejecuta con cGisFile.Search y entrega los elementos
	/// encontrados al manejador. cGisFile guarda una por feature; cerrarla solo la oculta, y el
	/// archivo la libera al cerrarse.
	/// </summary>
	public class cGeoSQLFilterDlg : Form
	{
		/// <summary>Recibe los elementos que encontró la búsqueda del diálogo.</summary>
		public delegate void SearchedElementsEventHandler(cGeoSQLFilterDlg oSender, cElements oElements);

		private cGeoSQLBuilderCtrl oBuilderCtrl;
		private Label lblStatus;
		private Button cmdSearch;
		private Button cmdClose;

		private cGisFile m_oFile;
		private int m_idFeature;
		private cRelGeoDBInfo m_oGeoLkInfo;
		private SearchedElementsEventHandler m_fnSearched;

		/// <summary>
		/// sTable es el nombre de la tabla (para el título); idFeature, la feature a la que se
		/// limitan los resultados (-9999: todas); oGeoLkInfo, el enlace con la tabla externa, cuyos
		/// campos también se ofrecen; fnSearched, quien recibe los resultados (puede ser null).
		/// </summary>
		public cGeoSQLFilterDlg(string sTable, cGisFile oFile, int idFeature, cRelGeoDBInfo oGeoLkInfo, SearchedElementsEventHandler fnSearched)
		{
			InitializeComponent();
			m_oFile = oFile;
			m_idFeature = idFeature;
			m_oGeoLkInfo = oGeoLkInfo;
			m_fnSearched = fnSearched;
			this.Text = string.Format("Búsqueda en '{0}'", sTable);
			if (idFeature != -9999) this.Text += string.Format(" (feature {0})", idFeature);
			oBuilderCtrl.Initialize(oFile.Recordset, string.Empty, oGeoLkInfo);
		}

		/// <summary>
		/// Cambia el enlace con la tabla externa (null: el del archivo) y vuelve a listar los campos,
		/// conservando la condición escrita.
		/// </summary>
		public void UpdateInterface(cRelGeoDBInfo oGeoLkInfo)
		{
			m_oGeoLkInfo = oGeoLkInfo ?? m_oFile.RelGeoDBInfo;
			oBuilderCtrl.Initialize(m_oFile.Recordset, oBuilderCtrl.GetSQLWhere(), m_oGeoLkInfo);
		}

		/// <summary>
		/// Busca con la condición escrita (vacía: todos los elementos) y devuelve los elementos
		/// encontrados de la feature del diálogo; también los entrega al manejador.
		/// </summary>
		internal cElements Search()
		{
			cElements oFound = m_oFile.Search(oBuilderCtrl.GetSQLWhere(), m_oGeoLkInfo) ?? new cElements();
			if (m_idFeature != -9999)
			{
				cElements oFeature = new cElements();
				foreach (cElement oElement in oFound)
					if (oElement != null && oElement.idFeature == m_idFeature) oFeature.Add(oElement);
				oFound = oFeature;
			}
			lblStatus.Text = string.Format("{0} elementos encontrados", oFound.Count);
			if (m_fnSearched != null) m_fnSearched(this, oFound);
			return oFound;
		}

		private void OnSearchClick(object sender, EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				Search();
			}
			catch (Exception oError)
			{
				lblStatus.Text = string.Empty;
				MessageBox.Show(this, oError.Message, ResourceHelper.GetString("Application.Title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		private void OnCloseClick(object sender, EventArgs e)
		{
			this.Hide();
		}

		/// <summary>El usuario la oculta en lugar de cerrarla, para volver a usarla.</summary>
		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing)
			{
				e.Cancel = true;
				this.Hide();
			}
			base.OnFormClosing(e);
		}

		private void InitializeComponent()
		{
			oBuilderCtrl = new cGeoSQLBuilderCtrl();
			lblStatus = new Label();
			cmdSearch = new Button();
			cmdClose = new Button();
			this.SuspendLayout();
			oBuilderCtrl.Name = "oBuilderCtrl";
			oBuilderCtrl.Location = new Point(0, 0);
			oBuilderCtrl.Size = new Size(420, 300);
			oBuilderCtrl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			oBuilderCtrl.TabIndex = 0;
			lblStatus.Name = "lblStatus";
			lblStatus.Location = new Point(8, 308);
			lblStatus.Size = new Size(228, 20);
			lblStatus.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			cmdSearch.Name = "cmdSearch";
			cmdSearch.Text = "Buscar";
			cmdSearch.Location = new Point(244, 304);
			cmdSearch.TabIndex = 1;
			cmdSearch.Click += new EventHandler(OnSearchClick);
			cmdClose.Name = "cmdClose";
			cmdClose.Text = "Cerrar";
			cmdClose.Location = new Point(332, 304);
			cmdClose.TabIndex = 2;
			cmdClose.Click += new EventHandler(OnCloseClick);
			foreach (Button cmd in new Button[] { cmdSearch, cmdClose })
			{
				cmd.Size = new Size(80, 24);
				cmd.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			}
			this.ClientSize = new Size(420, 336);
			this.Controls.Add(oBuilderCtrl);
			this.Controls.Add(lblStatus);
			this.Controls.Add(cmdSearch);
			this.Controls.Add(cmdClose);
			this.AcceptButton = cmdSearch;
			this.CancelButton = cmdClose;
			this.MinimumSize = new Size(436, 300);
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Name = "cGeoSQLFilterDlg";
			this.ResumeLayout(false);
		}
	}
}
