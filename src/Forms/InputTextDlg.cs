using System.Drawing;
using System.Windows.Forms;

namespace LORVETEC.Forms
{
	/// <summary>
	/// Diálogo modal que pide una línea de texto (ver InputText).
	/// </summary>
	public class InputTextDlg : Form
	{
		private Label lblPrompt;
		private TextBox txtValue;
		private Button cmdAccept;
		private Button cmdCancel;

		private InputTextDlg(string sPrompt, string sTitle, string sDefault)
		{
			InitializeComponent();
			this.Text = sTitle ?? string.Empty;
			lblPrompt.Text = sPrompt ?? string.Empty;
			txtValue.Text = sDefault ?? string.Empty;
			txtValue.SelectAll();
		}

		/// <summary>
		/// Pide un texto con el mensaje, el título y el valor inicial dados. Devuelve el texto
		/// escrito (vacío si se borró todo) o null si se cancela.
		/// </summary>
		public static string InputText(string sPrompt, string sTitle, string sDefault)
		{
			using (InputTextDlg oDialog = new InputTextDlg(sPrompt, sTitle, sDefault))
				return oDialog.ShowDialog() == DialogResult.OK ? oDialog.txtValue.Text : null;
		}

		private void InitializeComponent()
		{
			lblPrompt = new Label();
			txtValue = new TextBox();
			this.SuspendLayout();
			lblPrompt.Location = new Point(8, 8);
			lblPrompt.Size = new Size(344, 32);
			lblPrompt.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			txtValue.Name = "txtValue";
			txtValue.Location = new Point(8, 44);
			txtValue.Size = new Size(344, 20);
			txtValue.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			txtValue.TabIndex = 0;
			this.ClientSize = new Size(360, 106);
			this.Controls.Add(lblPrompt);
			this.Controls.Add(txtValue);
			SetDialogStyle(this, out cmdAccept, out cmdCancel);
			this.Name = "InputTextDlg";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Da a un diálogo de la librería su estilo (borde fijo, centrado, sin barra de tareas) y le
		/// añade abajo a la derecha los botones Aceptar y Cancelar como AcceptButton y CancelButton.
		/// </summary>
		internal static void SetDialogStyle(Form oForm, out Button cmdAccept, out Button cmdCancel)
		{
			cmdAccept = new Button();
			cmdCancel = new Button();
			Size oClient = oForm.ClientSize;
			cmdCancel.Name = "cmdCancel";
			cmdCancel.Text = "Cancelar";
			cmdCancel.DialogResult = DialogResult.Cancel;
			cmdCancel.Size = new Size(80, 24);
			cmdCancel.Location = new Point(oClient.Width - 88, oClient.Height - 32);
			cmdCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			cmdCancel.TabIndex = 101;
			cmdAccept.Name = "cmdAccept";
			cmdAccept.Text = "Aceptar";
			cmdAccept.DialogResult = DialogResult.OK;
			cmdAccept.Size = new Size(80, 24);
			cmdAccept.Location = new Point(oClient.Width - 176, oClient.Height - 32);
			cmdAccept.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			cmdAccept.TabIndex = 100;
			oForm.Controls.Add(cmdAccept);
			oForm.Controls.Add(cmdCancel);
			oForm.AcceptButton = cmdAccept;
			oForm.CancelButton = cmdCancel;
			oForm.FormBorderStyle = FormBorderStyle.FixedDialog;
			oForm.MaximizeBox = false;
			oForm.MinimizeBox = false;
			oForm.ShowInTaskbar = false;
			oForm.StartPosition = FormStartPosition.CenterScreen;
		}
	}
}
