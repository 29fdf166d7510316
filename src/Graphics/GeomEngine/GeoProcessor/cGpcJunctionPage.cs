using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using LORVETEC.Data;
using LORVETEC.Graphics.GeomEngine.GeoProcessor;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Página de propiedades de una bifurcación (cGpcJunction): su descripción y el filtro SQL de
	/// cada rama de salida (el filtro i va con el enlace derecho i). Los cambios llegan a la
	/// bifurcación solo con UpdateData.
	/// </summary>
	public class cGpcJunctionPage : IPropertyPage
	{
		private Label lblDescription;
		private TextBox txtDescription;
		private DataGridView grdFilters;
		private Button cmdRemain;
		private Button cmdCloner;
		private cGpcJunction m_oRefObject;

		public cGpcJunctionPage(cGpcJunction oRefObject)
		{
			InitializeComponent();
			m_oRefObject = oRefObject;
		}

		public override string GetTitle()
		{
			return "Bifurcación";
		}

		public override bool IsDirty()
		{
			if (m_oRefObject == null) return false;
			if (string.Compare(m_oRefObject.Description ?? string.Empty, txtDescription.Text) != 0) return true;
			ArrayList pFilters = ReadFilters();
			if (pFilters.Count != m_oRefObject.Filters.Count) return true;
			for (int i = 0; i < pFilters.Count; i++)
				if (string.Compare((string)pFilters[i], Convert.ToString(m_oRefObject.Filters[i])) != 0) return true;
			return false;
		}

		/// <summary>
		/// Una fila por rama, o por filtro si hay más filtros que ramas (esas filas, "sin rama", se
		/// pueden vaciar para quitarlos).
		/// </summary>
		public override void Initialize()
		{
			if (m_oRefObject == null) return;
			txtDescription.Text = m_oRefObject.Description ?? string.Empty;
			grdFilters.Rows.Clear();
			ArrayList pLinks = m_oRefObject.RightLinks ?? new ArrayList();
			for (int i = 0, n = Math.Max(pLinks.Count, m_oRefObject.Filters.Count); i < n; i++)
			{
				string sBranch = "(sin rama)";
				if (i < pLinks.Count)
				{
					IGeoProcessorNode oTarget = (pLinks[i] is cGpcLink) ? ((cGpcLink)pLinks[i]).RightLink : null;
					sBranch = (i + 1).ToString() + (oTarget != null ? string.Format(" -> {0} {1}", oTarget.Type, oTarget.id) : string.Empty);
				}
				string sFilter = i < m_oRefObject.Filters.Count ? Convert.ToString(m_oRefObject.Filters[i]) : string.Empty;
				grdFilters.Rows.Add(new object[] { sBranch, sFilter });
			}
		}

		/// <summary>
		/// Escribe la descripción y los filtros en la bifurcación (en su misma lista Filters).
		/// </summary>
		public override void UpdateData()
		{
			if (m_oRefObject == null) return;
			m_oRefObject.Description = txtDescription.Text;
			ArrayList pFilters = ReadFilters();
			m_oRefObject.Filters.Clear();
			m_oRefObject.Filters.AddRange(pFilters);
		}

		/// <summary>
		/// Nada que deshacer: los controles solo pasan a la bifurcación en UpdateData.
		/// </summary>
		public override void CancelData()
		{
		}

		public override bool HandleObject(object oRefObject)
		{
			return ((object)m_oRefObject == oRefObject);
		}

		/// <summary>
		/// Los filtros de las filas en orden, sin los vacíos del final (uno vacío en medio se queda
		/// para no mover los de detrás de rama).
		/// </summary>
		private ArrayList ReadFilters()
		{
			grdFilters.EndEdit();
			ArrayList pFilters = new ArrayList();
			foreach (DataGridViewRow oRow in grdFilters.Rows)
				pFilters.Add(Convert.ToString(oRow.Cells[1].Value).Trim());
			while (pFilters.Count > 0 && ((string)pFilters[pFilters.Count - 1]).Length == 0)
				pFilters.RemoveAt(pFilters.Count - 1);
			return pFilters;
		}

		/// <summary>Pone en la fila actual el filtro especial del botón ([RESTO] o [CLONAR]).</summary>
		private void OnSpecialFilter(object sender, EventArgs e)
		{
			DataGridViewRow oRow = grdFilters.CurrentRow;
			if (oRow == null) return;
			grdFilters.EndEdit();
			oRow.Cells[1].Value = ResourceHelper.GetString((string)((Button)sender).Tag);
		}

		private void InitializeComponent()
		{
			lblDescription = new Label();
			txtDescription = new TextBox();
			grdFilters = new DataGridView();
			cmdRemain = new Button();
			cmdCloner = new Button();
			((System.ComponentModel.ISupportInitialize)grdFilters).BeginInit();
			this.SuspendLayout();
			lblDescription.Text = "Descripción:";
			lblDescription.Location = new Point(8, 11);
			lblDescription.Size = new Size(80, 20);
			txtDescription.Name = "txtDescription";
			txtDescription.Location = new Point(92, 8);
			txtDescription.Size = new Size(260, 20);
			txtDescription.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			txtDescription.TabIndex = 0;
			grdFilters.Name = "grdFilters";
			grdFilters.AllowUserToAddRows = false;
			grdFilters.AllowUserToDeleteRows = false;
			grdFilters.RowHeadersVisible = false;
			grdFilters.Columns.Add("colBranch", "Rama");
			grdFilters.Columns.Add("colFilter", "Filtro SQL");
			grdFilters.Columns[0].ReadOnly = true;
			grdFilters.Columns[0].Width = 110;
			grdFilters.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			grdFilters.Location = new Point(8, 36);
			grdFilters.Size = new Size(344, 164);
			grdFilters.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			grdFilters.TabIndex = 1;
			cmdRemain.Name = "cmdRemain";
			cmdRemain.Text = "Resto";
			cmdRemain.Tag = "GeoProcessor.PromptRemainFilter";
			cmdCloner.Name = "cmdCloner";
			cmdCloner.Text = "Clonar";
			cmdCloner.Tag = "GeoProcessor.PromptRemainCloner";
			int x = 8;
			foreach (Button cmd in new Button[] { cmdRemain, cmdCloner })
			{
				cmd.Location = new Point(x, 208);
				cmd.Size = new Size(80, 24);
				cmd.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
				cmd.TabIndex = 2 + x / 88;
				cmd.Click += new EventHandler(OnSpecialFilter);
				x += 88;
			}
			this.Controls.Add(lblDescription);
			this.Controls.Add(txtDescription);
			this.Controls.Add(grdFilters);
			this.Controls.Add(cmdRemain);
			this.Controls.Add(cmdCloner);
			this.Name = "cGpcJunctionPage";
			this.Size = new Size(360, 240);
			((System.ComponentModel.ISupportInitialize)grdFilters).EndInit();
			this.ResumeLayout(false);
		}
	}
}
