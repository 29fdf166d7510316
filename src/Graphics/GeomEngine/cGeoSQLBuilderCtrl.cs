using System;
using System.Collections;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Constructor de la condición WHERE de una consulta sobre una tabla GIS: lista los campos de la
	/// tabla (y los de la tabla enlazada), los operadores y los valores distintos del campo elegido;
	/// doble clic en un campo o un valor, o un clic en un operador, lo escribe en la condición en
	/// la posición del cursor.
	/// </summary>
	public class cGeoSQLBuilderCtrl : UserControl
	{
		private Label lblFields;
		private ListBox lstFields;
		private Label lblValues;
		private ListBox lstValues;
		private Button cmdValues;
		private Label lblWhere;
		private TextBox txtWhere;
		private Button cmdClear;

		private IGisRecordset m_oRecordset;
		private cRelGeoDBInfo m_oGeoLkInfo;
		/// <summary>Los campos listados (los de la tabla y los enlazados), para saber su tipo.</summary>
		private cFieldsDef m_oFieldsDef = new cFieldsDef();

		public cGeoSQLBuilderCtrl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Lista los campos del recordset (más los de la tabla enlazada de oGeoLkInfo, si se da) y
		/// pone la condición inicial.
		/// </summary>
		public void Initialize(IGisRecordset oRecordset, string sSQLWhere, cRelGeoDBInfo oGeoLkInfo)
		{
			m_oRecordset = oRecordset;
			m_oGeoLkInfo = oGeoLkInfo;
			m_oFieldsDef = new cFieldsDef();
			if (oRecordset != null && oRecordset.GetTableDef() != null)
				m_oFieldsDef.AddRange(oRecordset.GetTableDef());
			if (oGeoLkInfo != null && oGeoLkInfo.GetTableDef() != null)
				m_oFieldsDef.AddRange(oGeoLkInfo.GetTableDef());
			lstFields.Items.Clear();
			lstValues.Items.Clear();
			foreach (cFieldDef oField in m_oFieldsDef)
				if (oField.IsNormalType() || string.Compare(oField.Name, "shape", true) == 0)
					lstFields.Items.Add(oField.Name);
			txtWhere.Text = sSQLWhere ?? string.Empty;
		}

		/// <summary>La condición escrita, sin espacios en los extremos.</summary>
		public string GetSQLWhere()
		{
			return txtWhere.Text.Trim();
		}

		/// <summary>El nombre del campo tal como va en el SQL: entre corchetes si no es un identificador simple.</summary>
		internal static string ToSQLField(string sName)
		{
			return Regex.IsMatch(sName, "^[A-Za-z_][A-Za-z0-9_]*$") ? sName : "[" + sName.Replace("]", "]]") + "]";
		}

		/// <summary>
		/// El valor como literal SQL: los números con punto decimal, los lógicos como 1 o 0, null
		/// como NULL y el resto como texto entre comillas simples (dobladas las de dentro).
		/// </summary>
		internal static string ToSQLValue(object oValue)
		{
			if (oValue == null || oValue is DBNull) return "NULL";
			if (oValue is bool) return (bool)oValue ? "1" : "0";
			if (oValue is int || oValue is long || oValue is short || oValue is byte || oValue is uint ||
				oValue is ulong || oValue is double || oValue is float || oValue is decimal)
				return Convert.ToString(oValue, ClassHelper.EngCultureInfo);
			return "'" + oValue.ToString().Replace("'", "''") + "'";
		}

		/// <summary>Escribe el texto en la posición del cursor, separado por espacios.</summary>
		private void InsertText(string sText)
		{
			string sWhere = txtWhere.Text;
			int iStart = Math.Min(txtWhere.SelectionStart, sWhere.Length);
			string sBefore = sWhere.Substring(0, iStart);
			string sAfter = sWhere.Substring(Math.Min(sWhere.Length, iStart + txtWhere.SelectionLength));
			if (sBefore.Length > 0 && !sBefore.EndsWith(" ") && !sBefore.EndsWith("(") && sText != ")")
				sText = " " + sText;
			if (sAfter.Length == 0 || !sAfter.StartsWith(" "))
				sText += " ";
			txtWhere.Text = sBefore + sText + sAfter;
			txtWhere.SelectionStart = sBefore.Length + sText.Length;
			txtWhere.SelectionLength = 0;
			txtWhere.Focus();
		}

		private void OnFieldDoubleClick(object sender, EventArgs e)
		{
			if (lstFields.SelectedItem != null) InsertText(ToSQLField((string)lstFields.SelectedItem));
		}

		private void OnFieldSelected(object sender, EventArgs e)
		{
			lstValues.Items.Clear();
		}

		/// <summary>Lista los valores distintos del campo elegido, ya como literales SQL.</summary>
		private void OnValuesClick(object sender, EventArgs e)
		{
			string sField = (string)lstFields.SelectedItem;
			lstValues.Items.Clear();
			if (sField == null || m_oRecordset == null) return;
			Cursor oCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				ArrayList pValues = m_oRecordset.GetDistinctFieldValues(sField, m_oGeoLkInfo);
				foreach (object oValue in pValues ?? new ArrayList())
					lstValues.Items.Add(ToSQLValue(oValue));
			}
			catch (Exception oError)
			{
				MessageBox.Show(oError.Message, LORVETEC.Data.ResourceHelper.GetString("Application.Title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			finally
			{
				Cursor.Current = oCursor;
			}
		}

		private void OnValueDoubleClick(object sender, EventArgs e)
		{
			if (lstValues.SelectedItem != null) InsertText((string)lstValues.SelectedItem);
		}

		private void OnOperatorClick(object sender, EventArgs e)
		{
			InsertText(((Button)sender).Text);
		}

		private void OnClearClick(object sender, EventArgs e)
		{
			txtWhere.Clear();
		}

		private void InitializeComponent()
		{
			lblFields = new Label();
			lstFields = new ListBox();
			lblValues = new Label();
			lstValues = new ListBox();
			cmdValues = new Button();
			lblWhere = new Label();
			txtWhere = new TextBox();
			cmdClear = new Button();
			this.SuspendLayout();
			lblFields.Text = "Campos:";
			lblFields.Location = new Point(8, 8);
			lblFields.Size = new Size(150, 18);
			lstFields.Name = "lstFields";
			lstFields.Location = new Point(8, 28);
			lstFields.Size = new Size(150, 120);
			lstFields.IntegralHeight = false;
			lstFields.TabIndex = 0;
			lstFields.DoubleClick += new EventHandler(OnFieldDoubleClick);
			lstFields.SelectedIndexChanged += new EventHandler(OnFieldSelected);
			this.Controls.Add(lblFields);
			this.Controls.Add(lstFields);
			string[] pOperators = new string[] { "=", "<>", "LIKE", "<", ">", "NOT", "<=", ">=", "AND", "(", ")", "OR" };
			for (int i = 0; i < pOperators.Length; i++)
			{
				Button cmdOperator = new Button();
				cmdOperator.Name = "cmdOperator" + i.ToString();
				cmdOperator.Text = pOperators[i];
				cmdOperator.Location = new Point(166 + 40 * (i % 3), 28 + 26 * (i / 3));
				cmdOperator.Size = new Size(38, 24);
				cmdOperator.TabIndex = 1 + i;
				cmdOperator.Click += new EventHandler(OnOperatorClick);
				this.Controls.Add(cmdOperator);
			}
			lblValues.Text = "Valores:";
			lblValues.Location = new Point(292, 8);
			lblValues.Size = new Size(120, 18);
			lstValues.Name = "lstValues";
			lstValues.Location = new Point(292, 28);
			lstValues.Size = new Size(120, 92);
			lstValues.IntegralHeight = false;
			lstValues.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			lstValues.TabIndex = 20;
			lstValues.DoubleClick += new EventHandler(OnValueDoubleClick);
			cmdValues.Name = "cmdValues";
			cmdValues.Text = "Valores únicos";
			cmdValues.Location = new Point(292, 124);
			cmdValues.Size = new Size(120, 24);
			cmdValues.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			cmdValues.TabIndex = 21;
			cmdValues.Click += new EventHandler(OnValuesClick);
			lblWhere.Text = "Condición (WHERE):";
			lblWhere.Location = new Point(8, 160);
			lblWhere.Size = new Size(200, 18);
			cmdClear.Name = "cmdClear";
			cmdClear.Text = "Borrar";
			cmdClear.Location = new Point(332, 154);
			cmdClear.Size = new Size(80, 24);
			cmdClear.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			cmdClear.TabIndex = 23;
			cmdClear.Click += new EventHandler(OnClearClick);
			txtWhere.Name = "txtWhere";
			txtWhere.Multiline = true;
			txtWhere.ScrollBars = ScrollBars.Vertical;
			txtWhere.Location = new Point(8, 182);
			txtWhere.Size = new Size(404, 110);
			txtWhere.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			txtWhere.TabIndex = 22;
			this.Controls.Add(lblValues);
			this.Controls.Add(lstValues);
			this.Controls.Add(cmdValues);
			this.Controls.Add(lblWhere);
			this.Controls.Add(cmdClear);
			this.Controls.Add(txtWhere);
			this.Name = "cGeoSQLBuilderCtrl";
			this.Size = new Size(420, 300);
			this.ResumeLayout(false);
		}
	}
}
