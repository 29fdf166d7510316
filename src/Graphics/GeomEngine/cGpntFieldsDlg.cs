using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using LORVETEC.Data;
using LORVETEC.Forms;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Diálogo que elige las columnas de una tabla de puntos: la clave y las coordenadas X, Y y,
	/// si la hay, Z. Se propone de entrada la columna de cada nombre (x, y, z; la clave, la primera
	/// de otro nombre); sin ella, X e Y quedan por elegir y Z sin columna.
	/// </summary>
	public class cGpntFieldsDlg : Form
	{
		/// <summary>Texto de "sin columna" de la Z.</summary>
		private const string ks_sNoField = "(ninguna)";

		private ComboBox[] m_pCboFields;
		private Button cmdAccept;
		private Button cmdCancel;

		/// <summary>Con las columnas de una definición de tabla conocida.</summary>
		public cGpntFieldsDlg(cFieldsDef oTableDef)
		{
			InitializeComponent();
			FillFields(oTableDef != null ? oTableDef.GetFieldNames() : new string[0]);
		}

		/// <summary>
		/// Con las columnas que tiene la tabla sFeatureClass en la base de datos de la cadena de
		/// conexión.
		/// </summary>
		public cGpntFieldsDlg(string sConnection, string sFeatureClass)
		{
			InitializeComponent();
			IDbConnection oConnection = AdoHelper.OpenConnection(sConnection);
			IDataReader oReader = null;
			try
			{
				oReader = AdoHelper.GetSchemaTable(oConnection, sFeatureClass);
				string[] pNames = new string[oReader.FieldCount];
				for (int i = 0; i < pNames.Length; i++)
					pNames[i] = oReader.GetName(i);
				FillFields(pNames);
			}
			finally
			{
				AdoHelper.DisposeConnection(oConnection, oReader);
			}
			this.Text += " '" + sFeatureClass + "'";
		}

		public string SelectedKeyField() { return SelectedField(0); }
		public string SelectedFieldX() { return SelectedField(1); }
		public string SelectedFieldY() { return SelectedField(2); }

		/// <summary>La columna Z, o vacío si no se eligió ninguna.</summary>
		public string SelectedFieldZ() { return SelectedField(3); }

		private string SelectedField(int index)
		{
			object oItem = m_pCboFields[index].SelectedItem;
			return (oItem == null || (string)oItem == ks_sNoField) ? string.Empty : (string)oItem;
		}

		private void FillFields(string[] pNames)
		{
			string[] pDefaults = new string[] { null, "x", "y", "z" };
			for (int i = 0; i < 4; i++)
			{
				ComboBox cboField = m_pCboFields[i];
				if (i == 3) cboField.Items.Add(ks_sNoField);
				foreach (string sName in pNames)
					if (string.Compare(sName, "shape", true) != 0) cboField.Items.Add(sName);
				int iDefault = -1;
				for (int j = 0; j < cboField.Items.Count && iDefault < 0; j++)
				{
					string sName = (string)cboField.Items[j];
					if (pDefaults[i] != null ? string.Compare(sName, pDefaults[i], true) == 0
						: (sName != ks_sNoField && Array.IndexOf(pDefaults, sName.ToLowerInvariant()) < 0))
						iDefault = j;
				}
				cboField.SelectedIndex = (iDefault < 0 && i == 3) ? 0 : iDefault;
			}
			OnFieldChanged(null, EventArgs.Empty);
		}

		/// <summary>Aceptar pide clave, X e Y.</summary>
		private void OnFieldChanged(object sender, EventArgs e)
		{
			cmdAccept.Enabled = SelectedField(0).Length > 0 && SelectedField(1).Length > 0 && SelectedField(2).Length > 0;
		}

		private void InitializeComponent()
		{
			m_pCboFields = new ComboBox[4];
			this.SuspendLayout();
			string[] pCaptions = new string[] { "Clave:", "X:", "Y:", "Z:" };
			string[] pNames = new string[] { "cboKeyField", "cboFieldX", "cboFieldY", "cboFieldZ" };
			for (int i = 0; i < 4; i++)
			{
				Label lblField = new Label();
				lblField.Text = pCaptions[i];
				lblField.Location = new Point(8, 11 + 28 * i);
				lblField.Size = new Size(56, 20);
				ComboBox cboField = new ComboBox();
				cboField.Name = pNames[i];
				cboField.DropDownStyle = ComboBoxStyle.DropDownList;
				cboField.Location = new Point(68, 8 + 28 * i);
				cboField.Size = new Size(204, 21);
				cboField.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				cboField.TabIndex = i;
				cboField.SelectedIndexChanged += new EventHandler(OnFieldChanged);
				m_pCboFields[i] = cboField;
				this.Controls.Add(lblField);
				this.Controls.Add(cboField);
			}
			this.ClientSize = new Size(280, 160);
			InputTextDlg.SetDialogStyle(this, out cmdAccept, out cmdCancel);
			this.Name = "cGpntFieldsDlg";
			this.Text = "Columnas de los puntos";
			this.ResumeLayout(false);
		}
	}
}
