/*
 * Dialog that hosts cGeoSQLBuilderCtrl for editing a SQL where clause: the constructor builds the
 * controls, appends the caption to the title, and hands the recordset, initial clause and link
 * info to the control. GetSQLWhere reads the clause from the control; Accept and Cancel close with
 * OK or Cancel.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace LORVETEC.Graphics.GeomEngine
{
	public class cGeoSQLBuilderDlg : Form
	{
		private Button cmdAccept;
		private Button cmdCancel;
		private PictureBox pctPictureBox;
		private cGeoSQLBuilderCtrl oBuilderCtrl;
		private Container components = null;
		public cGeoSQLBuilderDlg(string sCaptionTitle, IGisRecordset oGisRecordset, string sSQLWhere, cRelGeoDBInfo oGeoLkInfo)
		{
			LORVETEC.Data.ResourceHelper.InitResourceHelper("LORVETEC.Graphics.GeomEngine");
			this.InitializeComponent();
			if ((sCaptionTitle != null) && (sCaptionTitle.Length > 0))
			{
				// A caption such as Roads makes the title end with " 'Roads'"; a null or empty
				// caption leaves the resource title unchanged.
				this.Text += string.Format(" '{0}'", sCaptionTitle);
			}
			this.oBuilderCtrl.Initialize(oGisRecordset, sSQLWhere, oGeoLkInfo);
		}
		public virtual string GetSQLWhere()
		{
			return this.oBuilderCtrl.GetSQLWhere();
		}
		protected override void Dispose(bool disposing)
		{
			if ((disposing) && (components != null))
				components.Dispose();

			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(cGeoSQLBuilderDlg));
			cmdAccept = new System.Windows.Forms.Button();
			cmdCancel = new System.Windows.Forms.Button();
			pctPictureBox = new System.Windows.Forms.PictureBox();
			oBuilderCtrl = new LORVETEC.Graphics.GeomEngine.cGeoSQLBuilderCtrl();
			this.SuspendLayout();
			// 
			// cmdAccept
			// 
			cmdAccept.AccessibleDescription = resources.GetString("cmdAccept.AccessibleDescription");
			cmdAccept.AccessibleName = resources.GetString("cmdAccept.AccessibleName");
			cmdAccept.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("cmdAccept.Anchor")));
			cmdAccept.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("cmdAccept.BackgroundImage")));
			cmdAccept.DialogResult = DialogResult.OK;
			cmdAccept.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("cmdAccept.Dock")));
			cmdAccept.Enabled = ((bool)(resources.GetObject("cmdAccept.Enabled")));
			cmdAccept.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("cmdAccept.FlatStyle")));
			cmdAccept.Font = ((System.Drawing.Font)(resources.GetObject("cmdAccept.Font")));
			cmdAccept.Image = ((System.Drawing.Image)(resources.GetObject("cmdAccept.Image")));
			cmdAccept.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cmdAccept.ImageAlign")));
			cmdAccept.ImageIndex = ((int)(resources.GetObject("cmdAccept.ImageIndex")));
			cmdAccept.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("cmdAccept.ImeMode")));
			cmdAccept.Location = ((System.Drawing.Point)(resources.GetObject("cmdAccept.Location")));
			cmdAccept.Name = "cmdAccept";
			cmdAccept.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("cmdAccept.RightToLeft")));
			cmdAccept.Size = ((System.Drawing.Size)(resources.GetObject("cmdAccept.Size")));
			cmdAccept.TabIndex = ((int)(resources.GetObject("cmdAccept.TabIndex")));
			cmdAccept.Text = resources.GetString("cmdAccept.Text");
			cmdAccept.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cmdAccept.TextAlign")));
			cmdAccept.Visible = ((bool)(resources.GetObject("cmdAccept.Visible")));
			// 
			// cmdCancel
			// 
			cmdCancel.AccessibleDescription = resources.GetString("cmdCancel.AccessibleDescription");
			cmdCancel.AccessibleName = resources.GetString("cmdCancel.AccessibleName");
			cmdCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("cmdCancel.Anchor")));
			cmdCancel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("cmdCancel.BackgroundImage")));
			cmdCancel.DialogResult = DialogResult.Cancel;
			cmdCancel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("cmdCancel.Dock")));
			cmdCancel.Enabled = ((bool)(resources.GetObject("cmdCancel.Enabled")));
			cmdCancel.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("cmdCancel.FlatStyle")));
			cmdCancel.Font = ((System.Drawing.Font)(resources.GetObject("cmdCancel.Font")));
			cmdCancel.Image = ((System.Drawing.Image)(resources.GetObject("cmdCancel.Image")));
			cmdCancel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cmdCancel.ImageAlign")));
			cmdCancel.ImageIndex = ((int)(resources.GetObject("cmdCancel.ImageIndex")));
			cmdCancel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("cmdCancel.ImeMode")));
			cmdCancel.Location = ((System.Drawing.Point)(resources.GetObject("cmdCancel.Location")));
			cmdCancel.Name = "cmdCancel";
			cmdCancel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("cmdCancel.RightToLeft")));
			cmdCancel.Size = ((System.Drawing.Size)(resources.GetObject("cmdCancel.Size")));
			cmdCancel.TabIndex = ((int)(resources.GetObject("cmdCancel.TabIndex")));
			cmdCancel.Text = resources.GetString("cmdCancel.Text");
			cmdCancel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cmdCancel.TextAlign")));
			cmdCancel.Visible = ((bool)(resources.GetObject("cmdCancel.Visible")));
			// 
			// pctPictureBox
			// 
			pctPictureBox.AccessibleDescription = resources.GetString("pctPictureBox.AccessibleDescription");
			pctPictureBox.AccessibleName = resources.GetString("pctPictureBox.AccessibleName");
			pctPictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("pctPictureBox.Anchor")));
			pctPictureBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pctPictureBox.BackgroundImage")));
			pctPictureBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("pctPictureBox.Dock")));
			pctPictureBox.Enabled = ((bool)(resources.GetObject("pctPictureBox.Enabled")));
			pctPictureBox.Font = ((System.Drawing.Font)(resources.GetObject("pctPictureBox.Font")));
			pctPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("pctPictureBox.Image")));
			pctPictureBox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("pctPictureBox.ImeMode")));
			pctPictureBox.Location = ((System.Drawing.Point)(resources.GetObject("pctPictureBox.Location")));
			pctPictureBox.Name = "pctPictureBox";
			pctPictureBox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("pctPictureBox.RightToLeft")));
			pctPictureBox.Size = ((System.Drawing.Size)(resources.GetObject("pctPictureBox.Size")));
			pctPictureBox.SizeMode = ((System.Windows.Forms.PictureBoxSizeMode)(resources.GetObject("pctPictureBox.SizeMode")));
			pctPictureBox.TabIndex = ((int)(resources.GetObject("pctPictureBox.TabIndex")));
			pctPictureBox.TabStop = false;
			pctPictureBox.Text = resources.GetString("pctPictureBox.Text");
			pctPictureBox.Visible = ((bool)(resources.GetObject("pctPictureBox.Visible")));
			// 
			// oBuilderCtrl
			// 
			oBuilderCtrl.AccessibleDescription = resources.GetString("oBuilderCtrl.AccessibleDescription");
			oBuilderCtrl.AccessibleName = resources.GetString("oBuilderCtrl.AccessibleName");
			oBuilderCtrl.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("oBuilderCtrl.Anchor")));
			oBuilderCtrl.AutoScroll = ((bool)(resources.GetObject("oBuilderCtrl.AutoScroll")));
			oBuilderCtrl.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("oBuilderCtrl.AutoScrollMargin")));
			oBuilderCtrl.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("oBuilderCtrl.AutoScrollMinSize")));
			oBuilderCtrl.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("oBuilderCtrl.BackgroundImage")));
			oBuilderCtrl.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("oBuilderCtrl.Dock")));
			oBuilderCtrl.Enabled = ((bool)(resources.GetObject("oBuilderCtrl.Enabled")));
			oBuilderCtrl.Font = ((System.Drawing.Font)(resources.GetObject("oBuilderCtrl.Font")));
			oBuilderCtrl.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("oBuilderCtrl.ImeMode")));
			oBuilderCtrl.Location = ((System.Drawing.Point)(resources.GetObject("oBuilderCtrl.Location")));
			oBuilderCtrl.Name = "oBuilderCtrl";
			oBuilderCtrl.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("oBuilderCtrl.RightToLeft")));
			oBuilderCtrl.Size = ((System.Drawing.Size)(resources.GetObject("oBuilderCtrl.Size")));
			oBuilderCtrl.TabIndex = ((int)(resources.GetObject("oBuilderCtrl.TabIndex")));
			oBuilderCtrl.Visible = ((bool)(resources.GetObject("oBuilderCtrl.Visible")));
			// 
			// cGeoSQLBuilderDlg
			// 
			this.AcceptButton = cmdAccept;
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.CancelButton = cmdCancel;
			this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
			this.Controls.Add(oBuilderCtrl);
			this.Controls.Add(pctPictureBox);
			this.Controls.Add(cmdCancel);
			this.Controls.Add(cmdAccept);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.MaximizeBox = false;
			this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
			this.MinimizeBox = false;
			this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
			this.Name = "cGeoSQLBuilderDlg";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.ShowInTaskbar = false;
			this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
			this.Text = resources.GetString("$this.Text");
			this.TopMost = true;
			this.ResumeLayout(false);
		}
		#endregion
	}
}
