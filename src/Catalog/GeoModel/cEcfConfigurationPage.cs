/*
 * A property page that edits one cEcfConfiguration: its list of source files, how errors are
 * serialized and to which directory, the point size, the maximum error count and the colour
 * palette file. Initialize copies the object's values into the controls through the private
 * properties. From then on the dialogs and handlers change only the controls. IsDirty compares the
 * controls against the object, and UpdateData writes them back only when something differs,
 * calling Open with the joined source names before setting the other fields. The source list
 * always round-trips to the object as one ";"-joined string.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;

namespace LORVETEC.Catalog.GeoModel
{
	/// <summary>
	/// Summary description for cEcfConfigurationPage.
	/// </summary>
	internal class cEcfConfigurationPage : LORVETEC.Graphics.GeomEngine.IPropertyPage
	{
		/// <summary>
		/// Container that owns the tooltip and the image list, so both are released when Dispose
		/// runs with disposing true.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button cmdSelectEcfFileName;
		private System.Windows.Forms.Label lblSourceName;
		private System.Windows.Forms.Button cmdRemoveEcfFileName;
		private System.Windows.Forms.ImageList oImageList;
		private System.Windows.Forms.ListBox lstEcfFileNames;
		private System.Windows.Forms.GroupBox frmFrameERR;
		private System.Windows.Forms.Label lblCaption1;
		private System.Windows.Forms.Label lblCaption0;
		private System.Windows.Forms.ListBox lstSerializingModes;
		private System.Windows.Forms.Button cmdSelectSerDirectory;
		private System.Windows.Forms.TextBox txtSerDirectory;
		private System.Windows.Forms.Label lblCaption2;
		private System.Windows.Forms.TextBox txtPointFigureSize;
		private System.Windows.Forms.Label lblCaption3;
		private System.Windows.Forms.TextBox txtColorPalette;
		private System.Windows.Forms.Button cmdSelectColorPalette;
		private System.Windows.Forms.Label lblCaption4;
		private System.Windows.Forms.TextBox txtMaxErrorsCount;
		private System.Windows.Forms.ToolTip oToolTip;

		/// <summary>
		/// The configuration this page edits, fixed by the constructor. When it is null,
		/// Initialize, IsDirty and UpdateData all return without touching anything.
		/// </summary>
		protected cEcfConfiguration m_oRefObject = null;

		/// <summary>
		/// The resource helper is initialized first, before the mode captions below are looked up
		/// through it.
		/// </summary>
		public cEcfConfigurationPage(cEcfConfiguration oRefObject)
		{
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			Data.ResourceHelper.InitResourceHelper("LORVETEC.Graphics.GeomEngine");
			// The list boxes exist only after InitializeComponent, so the mode items are added
			// afterwards.
			InitializeComponent();
			// The order of these three items defines the indices used by SelectedSerializingMode.
			lstSerializingModes.Items.Add(Data.ResourceHelper.GetString("EcfConfiguration.SerializingModeMemory"));
			lstSerializingModes.Items.Add(Data.ResourceHelper.GetString("EcfConfiguration.SerializingModeOneToOne"));
			lstSerializingModes.Items.Add(Data.ResourceHelper.GetString("EcfConfiguration.SerializingModeAllToOne"));

			// Only the reference is kept here. The controls get no values from it until Initialize
			// is called.
			m_oRefObject = oRefObject;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Owned components are released only on an explicit dispose, not when called from the
			// finalizer path.
			if( disposing )
			{
				if (components != null)
					components.Dispose();
			}
			// The base class is disposed in both cases.
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(cEcfConfigurationPage));
			this.oToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.cmdSelectEcfFileName = new System.Windows.Forms.Button();
			this.lblSourceName = new System.Windows.Forms.Label();
			this.lstEcfFileNames = new System.Windows.Forms.ListBox();
			this.cmdRemoveEcfFileName = new System.Windows.Forms.Button();
			this.oImageList = new System.Windows.Forms.ImageList(this.components);
			this.frmFrameERR = new System.Windows.Forms.GroupBox();
			this.txtMaxErrorsCount = new System.Windows.Forms.TextBox();
			this.lblCaption4 = new System.Windows.Forms.Label();
			this.txtPointFigureSize = new System.Windows.Forms.TextBox();
			this.lblCaption2 = new System.Windows.Forms.Label();
			this.lstSerializingModes = new System.Windows.Forms.ListBox();
			this.lblCaption0 = new System.Windows.Forms.Label();
			this.cmdSelectSerDirectory = new System.Windows.Forms.Button();
			this.txtSerDirectory = new System.Windows.Forms.TextBox();
			this.lblCaption1 = new System.Windows.Forms.Label();
			this.lblCaption3 = new System.Windows.Forms.Label();
			this.cmdSelectColorPalette = new System.Windows.Forms.Button();
			this.txtColorPalette = new System.Windows.Forms.TextBox();
			this.frmFrameERR.SuspendLayout();
			this.SuspendLayout();
			// 
			// cmdSelectEcfFileName
			// 
			this.cmdSelectEcfFileName.AccessibleDescription = resources.GetString("cmdSelectEcfFileName.AccessibleDescription");
			this.cmdSelectEcfFileName.AccessibleName = resources.GetString("cmdSelectEcfFileName.AccessibleName");
			this.cmdSelectEcfFileName.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("cmdSelectEcfFileName.Anchor")));
			this.cmdSelectEcfFileName.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("cmdSelectEcfFileName.BackgroundImage")));
			this.cmdSelectEcfFileName.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("cmdSelectEcfFileName.Dock")));
			this.cmdSelectEcfFileName.Enabled = ((bool)(resources.GetObject("cmdSelectEcfFileName.Enabled")));
			this.cmdSelectEcfFileName.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("cmdSelectEcfFileName.FlatStyle")));
			this.cmdSelectEcfFileName.Font = ((System.Drawing.Font)(resources.GetObject("cmdSelectEcfFileName.Font")));
			this.cmdSelectEcfFileName.Image = ((System.Drawing.Image)(resources.GetObject("cmdSelectEcfFileName.Image")));
			this.cmdSelectEcfFileName.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cmdSelectEcfFileName.ImageAlign")));
			this.cmdSelectEcfFileName.ImageIndex = ((int)(resources.GetObject("cmdSelectEcfFileName.ImageIndex")));
			this.cmdSelectEcfFileName.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("cmdSelectEcfFileName.ImeMode")));
			this.cmdSelectEcfFileName.Location = ((System.Drawing.Point)(resources.GetObject("cmdSelectEcfFileName.Location")));
			this.cmdSelectEcfFileName.Name = "cmdSelectEcfFileName";
			this.cmdSelectEcfFileName.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("cmdSelectEcfFileName.RightToLeft")));
			this.cmdSelectEcfFileName.Size = ((System.Drawing.Size)(resources.GetObject("cmdSelectEcfFileName.Size")));
			this.cmdSelectEcfFileName.TabIndex = ((int)(resources.GetObject("cmdSelectEcfFileName.TabIndex")));
			this.cmdSelectEcfFileName.Text = resources.GetString("cmdSelectEcfFileName.Text");
			this.cmdSelectEcfFileName.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cmdSelectEcfFileName.TextAlign")));
			this.oToolTip.SetToolTip(this.cmdSelectEcfFileName, resources.GetString("cmdSelectEcfFileName.ToolTip"));
			this.cmdSelectEcfFileName.Visible = ((bool)(resources.GetObject("cmdSelectEcfFileName.Visible")));
			this.cmdSelectEcfFileName.Click += new System.EventHandler(this.cmdSelectEcfFileName_Click);
			// 
			// lblSourceName
			// 
			this.lblSourceName.AccessibleDescription = resources.GetString("lblSourceName.AccessibleDescription");
			this.lblSourceName.AccessibleName = resources.GetString("lblSourceName.AccessibleName");
			this.lblSourceName.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("lblSourceName.Anchor")));
			this.lblSourceName.AutoSize = ((bool)(resources.GetObject("lblSourceName.AutoSize")));
			this.lblSourceName.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("lblSourceName.Dock")));
			this.lblSourceName.Enabled = ((bool)(resources.GetObject("lblSourceName.Enabled")));
			this.lblSourceName.Font = ((System.Drawing.Font)(resources.GetObject("lblSourceName.Font")));
			this.lblSourceName.Image = ((System.Drawing.Image)(resources.GetObject("lblSourceName.Image")));
			this.lblSourceName.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblSourceName.ImageAlign")));
			this.lblSourceName.ImageIndex = ((int)(resources.GetObject("lblSourceName.ImageIndex")));
			this.lblSourceName.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("lblSourceName.ImeMode")));
			this.lblSourceName.Location = ((System.Drawing.Point)(resources.GetObject("lblSourceName.Location")));
			this.lblSourceName.Name = "lblSourceName";
			this.lblSourceName.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("lblSourceName.RightToLeft")));
			this.lblSourceName.Size = ((System.Drawing.Size)(resources.GetObject("lblSourceName.Size")));
			this.lblSourceName.TabIndex = ((int)(resources.GetObject("lblSourceName.TabIndex")));
			this.lblSourceName.Text = resources.GetString("lblSourceName.Text");
			this.lblSourceName.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblSourceName.TextAlign")));
			this.oToolTip.SetToolTip(this.lblSourceName, resources.GetString("lblSourceName.ToolTip"));
			this.lblSourceName.Visible = ((bool)(resources.GetObject("lblSourceName.Visible")));
			// 
			// lstEcfFileNames
			// 
			this.lstEcfFileNames.AccessibleDescription = resources.GetString("lstEcfFileNames.AccessibleDescription");
			this.lstEcfFileNames.AccessibleName = resources.GetString("lstEcfFileNames.AccessibleName");
			this.lstEcfFileNames.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("lstEcfFileNames.Anchor")));
			this.lstEcfFileNames.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("lstEcfFileNames.BackgroundImage")));
			this.lstEcfFileNames.ColumnWidth = ((int)(resources.GetObject("lstEcfFileNames.ColumnWidth")));
			this.lstEcfFileNames.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("lstEcfFileNames.Dock")));
			this.lstEcfFileNames.Enabled = ((bool)(resources.GetObject("lstEcfFileNames.Enabled")));
			this.lstEcfFileNames.Font = ((System.Drawing.Font)(resources.GetObject("lstEcfFileNames.Font")));
			this.lstEcfFileNames.HorizontalExtent = ((int)(resources.GetObject("lstEcfFileNames.HorizontalExtent")));
			this.lstEcfFileNames.HorizontalScrollbar = ((bool)(resources.GetObject("lstEcfFileNames.HorizontalScrollbar")));
			this.lstEcfFileNames.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("lstEcfFileNames.ImeMode")));
			this.lstEcfFileNames.IntegralHeight = ((bool)(resources.GetObject("lstEcfFileNames.IntegralHeight")));
			this.lstEcfFileNames.ItemHeight = ((int)(resources.GetObject("lstEcfFileNames.ItemHeight")));
			this.lstEcfFileNames.Location = ((System.Drawing.Point)(resources.GetObject("lstEcfFileNames.Location")));
			this.lstEcfFileNames.Name = "lstEcfFileNames";
			this.lstEcfFileNames.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("lstEcfFileNames.RightToLeft")));
			this.lstEcfFileNames.ScrollAlwaysVisible = ((bool)(resources.GetObject("lstEcfFileNames.ScrollAlwaysVisible")));
			this.lstEcfFileNames.Size = ((System.Drawing.Size)(resources.GetObject("lstEcfFileNames.Size")));
			this.lstEcfFileNames.TabIndex = ((int)(resources.GetObject("lstEcfFileNames.TabIndex")));
			this.oToolTip.SetToolTip(this.lstEcfFileNames, resources.GetString("lstEcfFileNames.ToolTip"));
			this.lstEcfFileNames.Visible = ((bool)(resources.GetObject("lstEcfFileNames.Visible")));
			this.lstEcfFileNames.SelectedIndexChanged += new System.EventHandler(this.lstEcfFileNames_SelectedIndexChanged);
			// 
			// cmdRemoveEcfFileName
			// 
			this.cmdRemoveEcfFileName.AccessibleDescription = resources.GetString("cmdRemoveEcfFileName.AccessibleDescription");
			this.cmdRemoveEcfFileName.AccessibleName = resources.GetString("cmdRemoveEcfFileName.AccessibleName");
			this.cmdRemoveEcfFileName.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("cmdRemoveEcfFileName.Anchor")));
			this.cmdRemoveEcfFileName.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("cmdRemoveEcfFileName.BackgroundImage")));
			this.cmdRemoveEcfFileName.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("cmdRemoveEcfFileName.Dock")));
			this.cmdRemoveEcfFileName.Enabled = ((bool)(resources.GetObject("cmdRemoveEcfFileName.Enabled")));
			this.cmdRemoveEcfFileName.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("cmdRemoveEcfFileName.FlatStyle")));
			this.cmdRemoveEcfFileName.Font = ((System.Drawing.Font)(resources.GetObject("cmdRemoveEcfFileName.Font")));
			this.cmdRemoveEcfFileName.Image = ((System.Drawing.Image)(resources.GetObject("cmdRemoveEcfFileName.Image")));
			this.cmdRemoveEcfFileName.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cmdRemoveEcfFileName.ImageAlign")));
			this.cmdRemoveEcfFileName.ImageIndex = ((int)(resources.GetObject("cmdRemoveEcfFileName.ImageIndex")));
			this.cmdRemoveEcfFileName.ImageList = this.oImageList;
			this.cmdRemoveEcfFileName.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("cmdRemoveEcfFileName.ImeMode")));
			this.cmdRemoveEcfFileName.Location = ((System.Drawing.Point)(resources.GetObject("cmdRemoveEcfFileName.Location")));
			this.cmdRemoveEcfFileName.Name = "cmdRemoveEcfFileName";
			this.cmdRemoveEcfFileName.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("cmdRemoveEcfFileName.RightToLeft")));
			this.cmdRemoveEcfFileName.Size = ((System.Drawing.Size)(resources.GetObject("cmdRemoveEcfFileName.Size")));
			this.cmdRemoveEcfFileName.TabIndex = ((int)(resources.GetObject("cmdRemoveEcfFileName.TabIndex")));
			this.cmdRemoveEcfFileName.Text = resources.GetString("cmdRemoveEcfFileName.Text");
			this.cmdRemoveEcfFileName.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cmdRemoveEcfFileName.TextAlign")));
			this.oToolTip.SetToolTip(this.cmdRemoveEcfFileName, resources.GetString("cmdRemoveEcfFileName.ToolTip"));
			this.cmdRemoveEcfFileName.Visible = ((bool)(resources.GetObject("cmdRemoveEcfFileName.Visible")));
			this.cmdRemoveEcfFileName.Click += new System.EventHandler(this.cmdRemoveEcfFileName_Click);
			// 
			// oImageList
			// 
			this.oImageList.ImageSize = ((System.Drawing.Size)(resources.GetObject("oImageList.ImageSize")));
			this.oImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("oImageList.ImageStream")));
			this.oImageList.TransparentColor = System.Drawing.Color.Silver;
			// 
			// frmFrameERR
			// 
			this.frmFrameERR.AccessibleDescription = resources.GetString("frmFrameERR.AccessibleDescription");
			this.frmFrameERR.AccessibleName = resources.GetString("frmFrameERR.AccessibleName");
			this.frmFrameERR.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("frmFrameERR.Anchor")));
			this.frmFrameERR.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("frmFrameERR.BackgroundImage")));
			this.frmFrameERR.Controls.Add(this.txtMaxErrorsCount);
			this.frmFrameERR.Controls.Add(this.lblCaption4);
			this.frmFrameERR.Controls.Add(this.txtPointFigureSize);
			this.frmFrameERR.Controls.Add(this.lblCaption2);
			this.frmFrameERR.Controls.Add(this.lstSerializingModes);
			this.frmFrameERR.Controls.Add(this.lblCaption0);
			this.frmFrameERR.Controls.Add(this.cmdSelectSerDirectory);
			this.frmFrameERR.Controls.Add(this.txtSerDirectory);
			this.frmFrameERR.Controls.Add(this.lblCaption1);
			this.frmFrameERR.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("frmFrameERR.Dock")));
			this.frmFrameERR.Enabled = ((bool)(resources.GetObject("frmFrameERR.Enabled")));
			this.frmFrameERR.Font = ((System.Drawing.Font)(resources.GetObject("frmFrameERR.Font")));
			this.frmFrameERR.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("frmFrameERR.ImeMode")));
			this.frmFrameERR.Location = ((System.Drawing.Point)(resources.GetObject("frmFrameERR.Location")));
			this.frmFrameERR.Name = "frmFrameERR";
			this.frmFrameERR.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("frmFrameERR.RightToLeft")));
			this.frmFrameERR.Size = ((System.Drawing.Size)(resources.GetObject("frmFrameERR.Size")));
			this.frmFrameERR.TabIndex = ((int)(resources.GetObject("frmFrameERR.TabIndex")));
			this.frmFrameERR.TabStop = false;
			this.frmFrameERR.Text = resources.GetString("frmFrameERR.Text");
			this.oToolTip.SetToolTip(this.frmFrameERR, resources.GetString("frmFrameERR.ToolTip"));
			this.frmFrameERR.Visible = ((bool)(resources.GetObject("frmFrameERR.Visible")));
			// 
			// txtMaxErrorsCount
			// 
			this.txtMaxErrorsCount.AccessibleDescription = resources.GetString("txtMaxErrorsCount.AccessibleDescription");
			this.txtMaxErrorsCount.AccessibleName = resources.GetString("txtMaxErrorsCount.AccessibleName");
			this.txtMaxErrorsCount.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("txtMaxErrorsCount.Anchor")));
			this.txtMaxErrorsCount.AutoSize = ((bool)(resources.GetObject("txtMaxErrorsCount.AutoSize")));
			this.txtMaxErrorsCount.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("txtMaxErrorsCount.BackgroundImage")));
			this.txtMaxErrorsCount.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("txtMaxErrorsCount.Dock")));
			this.txtMaxErrorsCount.Enabled = ((bool)(resources.GetObject("txtMaxErrorsCount.Enabled")));
			this.txtMaxErrorsCount.Font = ((System.Drawing.Font)(resources.GetObject("txtMaxErrorsCount.Font")));
			this.txtMaxErrorsCount.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("txtMaxErrorsCount.ImeMode")));
			this.txtMaxErrorsCount.Location = ((System.Drawing.Point)(resources.GetObject("txtMaxErrorsCount.Location")));
			this.txtMaxErrorsCount.MaxLength = ((int)(resources.GetObject("txtMaxErrorsCount.MaxLength")));
			this.txtMaxErrorsCount.Multiline = ((bool)(resources.GetObject("txtMaxErrorsCount.Multiline")));
			this.txtMaxErrorsCount.Name = "txtMaxErrorsCount";
			this.txtMaxErrorsCount.PasswordChar = ((char)(resources.GetObject("txtMaxErrorsCount.PasswordChar")));
			this.txtMaxErrorsCount.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("txtMaxErrorsCount.RightToLeft")));
			this.txtMaxErrorsCount.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("txtMaxErrorsCount.ScrollBars")));
			this.txtMaxErrorsCount.Size = ((System.Drawing.Size)(resources.GetObject("txtMaxErrorsCount.Size")));
			this.txtMaxErrorsCount.TabIndex = ((int)(resources.GetObject("txtMaxErrorsCount.TabIndex")));
			this.txtMaxErrorsCount.Text = resources.GetString("txtMaxErrorsCount.Text");
			this.txtMaxErrorsCount.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("txtMaxErrorsCount.TextAlign")));
			this.oToolTip.SetToolTip(this.txtMaxErrorsCount, resources.GetString("txtMaxErrorsCount.ToolTip"));
			this.txtMaxErrorsCount.Visible = ((bool)(resources.GetObject("txtMaxErrorsCount.Visible")));
			this.txtMaxErrorsCount.WordWrap = ((bool)(resources.GetObject("txtMaxErrorsCount.WordWrap")));
			// 
			// lblCaption4
			// 
			this.lblCaption4.AccessibleDescription = resources.GetString("lblCaption4.AccessibleDescription");
			this.lblCaption4.AccessibleName = resources.GetString("lblCaption4.AccessibleName");
			this.lblCaption4.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("lblCaption4.Anchor")));
			this.lblCaption4.AutoSize = ((bool)(resources.GetObject("lblCaption4.AutoSize")));
			this.lblCaption4.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("lblCaption4.Dock")));
			this.lblCaption4.Enabled = ((bool)(resources.GetObject("lblCaption4.Enabled")));
			this.lblCaption4.Font = ((System.Drawing.Font)(resources.GetObject("lblCaption4.Font")));
			this.lblCaption4.Image = ((System.Drawing.Image)(resources.GetObject("lblCaption4.Image")));
			this.lblCaption4.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblCaption4.ImageAlign")));
			this.lblCaption4.ImageIndex = ((int)(resources.GetObject("lblCaption4.ImageIndex")));
			this.lblCaption4.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("lblCaption4.ImeMode")));
			this.lblCaption4.Location = ((System.Drawing.Point)(resources.GetObject("lblCaption4.Location")));
			this.lblCaption4.Name = "lblCaption4";
			this.lblCaption4.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("lblCaption4.RightToLeft")));
			this.lblCaption4.Size = ((System.Drawing.Size)(resources.GetObject("lblCaption4.Size")));
			this.lblCaption4.TabIndex = ((int)(resources.GetObject("lblCaption4.TabIndex")));
			this.lblCaption4.Text = resources.GetString("lblCaption4.Text");
			this.lblCaption4.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblCaption4.TextAlign")));
			this.oToolTip.SetToolTip(this.lblCaption4, resources.GetString("lblCaption4.ToolTip"));
			this.lblCaption4.Visible = ((bool)(resources.GetObject("lblCaption4.Visible")));
			// 
			// txtPointFigureSize
			// 
			this.txtPointFigureSize.AccessibleDescription = resources.GetString("txtPointFigureSize.AccessibleDescription");
			this.txtPointFigureSize.AccessibleName = resources.GetString("txtPointFigureSize.AccessibleName");
			this.txtPointFigureSize.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("txtPointFigureSize.Anchor")));
			this.txtPointFigureSize.AutoSize = ((bool)(resources.GetObject("txtPointFigureSize.AutoSize")));
			this.txtPointFigureSize.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("txtPointFigureSize.BackgroundImage")));
			this.txtPointFigureSize.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("txtPointFigureSize.Dock")));
			this.txtPointFigureSize.Enabled = ((bool)(resources.GetObject("txtPointFigureSize.Enabled")));
			this.txtPointFigureSize.Font = ((System.Drawing.Font)(resources.GetObject("txtPointFigureSize.Font")));
			this.txtPointFigureSize.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("txtPointFigureSize.ImeMode")));
			this.txtPointFigureSize.Location = ((System.Drawing.Point)(resources.GetObject("txtPointFigureSize.Location")));
			this.txtPointFigureSize.MaxLength = ((int)(resources.GetObject("txtPointFigureSize.MaxLength")));
			this.txtPointFigureSize.Multiline = ((bool)(resources.GetObject("txtPointFigureSize.Multiline")));
			this.txtPointFigureSize.Name = "txtPointFigureSize";
			this.txtPointFigureSize.PasswordChar = ((char)(resources.GetObject("txtPointFigureSize.PasswordChar")));
			this.txtPointFigureSize.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("txtPointFigureSize.RightToLeft")));
			this.txtPointFigureSize.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("txtPointFigureSize.ScrollBars")));
			this.txtPointFigureSize.Size = ((System.Drawing.Size)(resources.GetObject("txtPointFigureSize.Size")));
			this.txtPointFigureSize.TabIndex = ((int)(resources.GetObject("txtPointFigureSize.TabIndex")));
			this.txtPointFigureSize.Text = resources.GetString("txtPointFigureSize.Text");
			this.txtPointFigureSize.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("txtPointFigureSize.TextAlign")));
			this.oToolTip.SetToolTip(this.txtPointFigureSize, resources.GetString("txtPointFigureSize.ToolTip"));
			this.txtPointFigureSize.Visible = ((bool)(resources.GetObject("txtPointFigureSize.Visible")));
			this.txtPointFigureSize.WordWrap = ((bool)(resources.GetObject("txtPointFigureSize.WordWrap")));
			// 
			// lblCaption2
			// 
			this.lblCaption2.AccessibleDescription = resources.GetString("lblCaption2.AccessibleDescription");
			this.lblCaption2.AccessibleName = resources.GetString("lblCaption2.AccessibleName");
			this.lblCaption2.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("lblCaption2.Anchor")));
			this.lblCaption2.AutoSize = ((bool)(resources.GetObject("lblCaption2.AutoSize")));
			this.lblCaption2.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("lblCaption2.Dock")));
			this.lblCaption2.Enabled = ((bool)(resources.GetObject("lblCaption2.Enabled")));
			this.lblCaption2.Font = ((System.Drawing.Font)(resources.GetObject("lblCaption2.Font")));
			this.lblCaption2.Image = ((System.Drawing.Image)(resources.GetObject("lblCaption2.Image")));
			this.lblCaption2.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblCaption2.ImageAlign")));
			this.lblCaption2.ImageIndex = ((int)(resources.GetObject("lblCaption2.ImageIndex")));
			this.lblCaption2.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("lblCaption2.ImeMode")));
			this.lblCaption2.Location = ((System.Drawing.Point)(resources.GetObject("lblCaption2.Location")));
			this.lblCaption2.Name = "lblCaption2";
			this.lblCaption2.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("lblCaption2.RightToLeft")));
			this.lblCaption2.Size = ((System.Drawing.Size)(resources.GetObject("lblCaption2.Size")));
			this.lblCaption2.TabIndex = ((int)(resources.GetObject("lblCaption2.TabIndex")));
			this.lblCaption2.Text = resources.GetString("lblCaption2.Text");
			this.lblCaption2.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblCaption2.TextAlign")));
			this.oToolTip.SetToolTip(this.lblCaption2, resources.GetString("lblCaption2.ToolTip"));
			this.lblCaption2.Visible = ((bool)(resources.GetObject("lblCaption2.Visible")));
			// 
			// lstSerializingModes
			// 
			this.lstSerializingModes.AccessibleDescription = resources.GetString("lstSerializingModes.AccessibleDescription");
			this.lstSerializingModes.AccessibleName = resources.GetString("lstSerializingModes.AccessibleName");
			this.lstSerializingModes.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("lstSerializingModes.Anchor")));
			this.lstSerializingModes.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("lstSerializingModes.BackgroundImage")));
			this.lstSerializingModes.ColumnWidth = ((int)(resources.GetObject("lstSerializingModes.ColumnWidth")));
			this.lstSerializingModes.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("lstSerializingModes.Dock")));
			this.lstSerializingModes.Enabled = ((bool)(resources.GetObject("lstSerializingModes.Enabled")));
			this.lstSerializingModes.Font = ((System.Drawing.Font)(resources.GetObject("lstSerializingModes.Font")));
			this.lstSerializingModes.HorizontalExtent = ((int)(resources.GetObject("lstSerializingModes.HorizontalExtent")));
			this.lstSerializingModes.HorizontalScrollbar = ((bool)(resources.GetObject("lstSerializingModes.HorizontalScrollbar")));
			this.lstSerializingModes.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("lstSerializingModes.ImeMode")));
			this.lstSerializingModes.IntegralHeight = ((bool)(resources.GetObject("lstSerializingModes.IntegralHeight")));
			this.lstSerializingModes.ItemHeight = ((int)(resources.GetObject("lstSerializingModes.ItemHeight")));
			this.lstSerializingModes.Location = ((System.Drawing.Point)(resources.GetObject("lstSerializingModes.Location")));
			this.lstSerializingModes.Name = "lstSerializingModes";
			this.lstSerializingModes.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("lstSerializingModes.RightToLeft")));
			this.lstSerializingModes.ScrollAlwaysVisible = ((bool)(resources.GetObject("lstSerializingModes.ScrollAlwaysVisible")));
			this.lstSerializingModes.Size = ((System.Drawing.Size)(resources.GetObject("lstSerializingModes.Size")));
			this.lstSerializingModes.TabIndex = ((int)(resources.GetObject("lstSerializingModes.TabIndex")));
			this.oToolTip.SetToolTip(this.lstSerializingModes, resources.GetString("lstSerializingModes.ToolTip"));
			this.lstSerializingModes.Visible = ((bool)(resources.GetObject("lstSerializingModes.Visible")));
			this.lstSerializingModes.SelectedIndexChanged += new System.EventHandler(this.lstSerializingModes_SelectedIndexChanged);
			// 
			// lblCaption0
			// 
			this.lblCaption0.AccessibleDescription = resources.GetString("lblCaption0.AccessibleDescription");
			this.lblCaption0.AccessibleName = resources.GetString("lblCaption0.AccessibleName");
			this.lblCaption0.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("lblCaption0.Anchor")));
			this.lblCaption0.AutoSize = ((bool)(resources.GetObject("lblCaption0.AutoSize")));
			this.lblCaption0.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("lblCaption0.Dock")));
			this.lblCaption0.Enabled = ((bool)(resources.GetObject("lblCaption0.Enabled")));
			this.lblCaption0.Font = ((System.Drawing.Font)(resources.GetObject("lblCaption0.Font")));
			this.lblCaption0.Image = ((System.Drawing.Image)(resources.GetObject("lblCaption0.Image")));
			this.lblCaption0.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblCaption0.ImageAlign")));
			this.lblCaption0.ImageIndex = ((int)(resources.GetObject("lblCaption0.ImageIndex")));
			this.lblCaption0.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("lblCaption0.ImeMode")));
			this.lblCaption0.Location = ((System.Drawing.Point)(resources.GetObject("lblCaption0.Location")));
			this.lblCaption0.Name = "lblCaption0";
			this.lblCaption0.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("lblCaption0.RightToLeft")));
			this.lblCaption0.Size = ((System.Drawing.Size)(resources.GetObject("lblCaption0.Size")));
			this.lblCaption0.TabIndex = ((int)(resources.GetObject("lblCaption0.TabIndex")));
			this.lblCaption0.Text = resources.GetString("lblCaption0.Text");
			this.lblCaption0.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblCaption0.TextAlign")));
			this.oToolTip.SetToolTip(this.lblCaption0, resources.GetString("lblCaption0.ToolTip"));
			this.lblCaption0.Visible = ((bool)(resources.GetObject("lblCaption0.Visible")));
			// 
			// cmdSelectSerDirectory
			// 
			this.cmdSelectSerDirectory.AccessibleDescription = resources.GetString("cmdSelectSerDirectory.AccessibleDescription");
			this.cmdSelectSerDirectory.AccessibleName = resources.GetString("cmdSelectSerDirectory.AccessibleName");
			this.cmdSelectSerDirectory.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("cmdSelectSerDirectory.Anchor")));
			this.cmdSelectSerDirectory.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("cmdSelectSerDirectory.BackgroundImage")));
			this.cmdSelectSerDirectory.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("cmdSelectSerDirectory.Dock")));
			this.cmdSelectSerDirectory.Enabled = ((bool)(resources.GetObject("cmdSelectSerDirectory.Enabled")));
			this.cmdSelectSerDirectory.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("cmdSelectSerDirectory.FlatStyle")));
			this.cmdSelectSerDirectory.Font = ((System.Drawing.Font)(resources.GetObject("cmdSelectSerDirectory.Font")));
			this.cmdSelectSerDirectory.Image = ((System.Drawing.Image)(resources.GetObject("cmdSelectSerDirectory.Image")));
			this.cmdSelectSerDirectory.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cmdSelectSerDirectory.ImageAlign")));
			this.cmdSelectSerDirectory.ImageIndex = ((int)(resources.GetObject("cmdSelectSerDirectory.ImageIndex")));
			this.cmdSelectSerDirectory.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("cmdSelectSerDirectory.ImeMode")));
			this.cmdSelectSerDirectory.Location = ((System.Drawing.Point)(resources.GetObject("cmdSelectSerDirectory.Location")));
			this.cmdSelectSerDirectory.Name = "cmdSelectSerDirectory";
			this.cmdSelectSerDirectory.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("cmdSelectSerDirectory.RightToLeft")));
			this.cmdSelectSerDirectory.Size = ((System.Drawing.Size)(resources.GetObject("cmdSelectSerDirectory.Size")));
			this.cmdSelectSerDirectory.TabIndex = ((int)(resources.GetObject("cmdSelectSerDirectory.TabIndex")));
			this.cmdSelectSerDirectory.Text = resources.GetString("cmdSelectSerDirectory.Text");
			this.cmdSelectSerDirectory.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cmdSelectSerDirectory.TextAlign")));
			this.oToolTip.SetToolTip(this.cmdSelectSerDirectory, resources.GetString("cmdSelectSerDirectory.ToolTip"));
			this.cmdSelectSerDirectory.Visible = ((bool)(resources.GetObject("cmdSelectSerDirectory.Visible")));
			this.cmdSelectSerDirectory.Click += new System.EventHandler(this.cmdSelectSerDirectory_Click);
			// 
			// txtSerDirectory
			// 
			this.txtSerDirectory.AccessibleDescription = resources.GetString("txtSerDirectory.AccessibleDescription");
			this.txtSerDirectory.AccessibleName = resources.GetString("txtSerDirectory.AccessibleName");
			this.txtSerDirectory.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("txtSerDirectory.Anchor")));
			this.txtSerDirectory.AutoSize = ((bool)(resources.GetObject("txtSerDirectory.AutoSize")));
			this.txtSerDirectory.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("txtSerDirectory.BackgroundImage")));
			this.txtSerDirectory.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("txtSerDirectory.Dock")));
			this.txtSerDirectory.Enabled = ((bool)(resources.GetObject("txtSerDirectory.Enabled")));
			this.txtSerDirectory.Font = ((System.Drawing.Font)(resources.GetObject("txtSerDirectory.Font")));
			this.txtSerDirectory.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("txtSerDirectory.ImeMode")));
			this.txtSerDirectory.Location = ((System.Drawing.Point)(resources.GetObject("txtSerDirectory.Location")));
			this.txtSerDirectory.MaxLength = ((int)(resources.GetObject("txtSerDirectory.MaxLength")));
			this.txtSerDirectory.Multiline = ((bool)(resources.GetObject("txtSerDirectory.Multiline")));
			this.txtSerDirectory.Name = "txtSerDirectory";
			this.txtSerDirectory.PasswordChar = ((char)(resources.GetObject("txtSerDirectory.PasswordChar")));
			this.txtSerDirectory.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("txtSerDirectory.RightToLeft")));
			this.txtSerDirectory.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("txtSerDirectory.ScrollBars")));
			this.txtSerDirectory.Size = ((System.Drawing.Size)(resources.GetObject("txtSerDirectory.Size")));
			this.txtSerDirectory.TabIndex = ((int)(resources.GetObject("txtSerDirectory.TabIndex")));
			this.txtSerDirectory.Text = resources.GetString("txtSerDirectory.Text");
			this.txtSerDirectory.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("txtSerDirectory.TextAlign")));
			this.oToolTip.SetToolTip(this.txtSerDirectory, resources.GetString("txtSerDirectory.ToolTip"));
			this.txtSerDirectory.Visible = ((bool)(resources.GetObject("txtSerDirectory.Visible")));
			this.txtSerDirectory.WordWrap = ((bool)(resources.GetObject("txtSerDirectory.WordWrap")));
			// 
			// lblCaption1
			// 
			this.lblCaption1.AccessibleDescription = resources.GetString("lblCaption1.AccessibleDescription");
			this.lblCaption1.AccessibleName = resources.GetString("lblCaption1.AccessibleName");
			this.lblCaption1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("lblCaption1.Anchor")));
			this.lblCaption1.AutoSize = ((bool)(resources.GetObject("lblCaption1.AutoSize")));
			this.lblCaption1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("lblCaption1.Dock")));
			this.lblCaption1.Enabled = ((bool)(resources.GetObject("lblCaption1.Enabled")));
			this.lblCaption1.Font = ((System.Drawing.Font)(resources.GetObject("lblCaption1.Font")));
			this.lblCaption1.Image = ((System.Drawing.Image)(resources.GetObject("lblCaption1.Image")));
			this.lblCaption1.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblCaption1.ImageAlign")));
			this.lblCaption1.ImageIndex = ((int)(resources.GetObject("lblCaption1.ImageIndex")));
			this.lblCaption1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("lblCaption1.ImeMode")));
			this.lblCaption1.Location = ((System.Drawing.Point)(resources.GetObject("lblCaption1.Location")));
			this.lblCaption1.Name = "lblCaption1";
			this.lblCaption1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("lblCaption1.RightToLeft")));
			this.lblCaption1.Size = ((System.Drawing.Size)(resources.GetObject("lblCaption1.Size")));
			this.lblCaption1.TabIndex = ((int)(resources.GetObject("lblCaption1.TabIndex")));
			this.lblCaption1.Text = resources.GetString("lblCaption1.Text");
			this.lblCaption1.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblCaption1.TextAlign")));
			this.oToolTip.SetToolTip(this.lblCaption1, resources.GetString("lblCaption1.ToolTip"));
			this.lblCaption1.Visible = ((bool)(resources.GetObject("lblCaption1.Visible")));
			// 
			// lblCaption3
			// 
			this.lblCaption3.AccessibleDescription = resources.GetString("lblCaption3.AccessibleDescription");
			this.lblCaption3.AccessibleName = resources.GetString("lblCaption3.AccessibleName");
			this.lblCaption3.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("lblCaption3.Anchor")));
			this.lblCaption3.AutoSize = ((bool)(resources.GetObject("lblCaption3.AutoSize")));
			this.lblCaption3.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("lblCaption3.Dock")));
			this.lblCaption3.Enabled = ((bool)(resources.GetObject("lblCaption3.Enabled")));
			this.lblCaption3.Font = ((System.Drawing.Font)(resources.GetObject("lblCaption3.Font")));
			this.lblCaption3.Image = ((System.Drawing.Image)(resources.GetObject("lblCaption3.Image")));
			this.lblCaption3.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblCaption3.ImageAlign")));
			this.lblCaption3.ImageIndex = ((int)(resources.GetObject("lblCaption3.ImageIndex")));
			this.lblCaption3.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("lblCaption3.ImeMode")));
			this.lblCaption3.Location = ((System.Drawing.Point)(resources.GetObject("lblCaption3.Location")));
			this.lblCaption3.Name = "lblCaption3";
			this.lblCaption3.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("lblCaption3.RightToLeft")));
			this.lblCaption3.Size = ((System.Drawing.Size)(resources.GetObject("lblCaption3.Size")));
			this.lblCaption3.TabIndex = ((int)(resources.GetObject("lblCaption3.TabIndex")));
			this.lblCaption3.Text = resources.GetString("lblCaption3.Text");
			this.lblCaption3.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblCaption3.TextAlign")));
			this.oToolTip.SetToolTip(this.lblCaption3, resources.GetString("lblCaption3.ToolTip"));
			this.lblCaption3.Visible = ((bool)(resources.GetObject("lblCaption3.Visible")));
			// 
			// cmdSelectColorPalette
			// 
			this.cmdSelectColorPalette.AccessibleDescription = resources.GetString("cmdSelectColorPalette.AccessibleDescription");
			this.cmdSelectColorPalette.AccessibleName = resources.GetString("cmdSelectColorPalette.AccessibleName");
			this.cmdSelectColorPalette.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("cmdSelectColorPalette.Anchor")));
			this.cmdSelectColorPalette.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("cmdSelectColorPalette.BackgroundImage")));
			this.cmdSelectColorPalette.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("cmdSelectColorPalette.Dock")));
			this.cmdSelectColorPalette.Enabled = ((bool)(resources.GetObject("cmdSelectColorPalette.Enabled")));
			this.cmdSelectColorPalette.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("cmdSelectColorPalette.FlatStyle")));
			this.cmdSelectColorPalette.Font = ((System.Drawing.Font)(resources.GetObject("cmdSelectColorPalette.Font")));
			this.cmdSelectColorPalette.Image = ((System.Drawing.Image)(resources.GetObject("cmdSelectColorPalette.Image")));
			this.cmdSelectColorPalette.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cmdSelectColorPalette.ImageAlign")));
			this.cmdSelectColorPalette.ImageIndex = ((int)(resources.GetObject("cmdSelectColorPalette.ImageIndex")));
			this.cmdSelectColorPalette.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("cmdSelectColorPalette.ImeMode")));
			this.cmdSelectColorPalette.Location = ((System.Drawing.Point)(resources.GetObject("cmdSelectColorPalette.Location")));
			this.cmdSelectColorPalette.Name = "cmdSelectColorPalette";
			this.cmdSelectColorPalette.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("cmdSelectColorPalette.RightToLeft")));
			this.cmdSelectColorPalette.Size = ((System.Drawing.Size)(resources.GetObject("cmdSelectColorPalette.Size")));
			this.cmdSelectColorPalette.TabIndex = ((int)(resources.GetObject("cmdSelectColorPalette.TabIndex")));
			this.cmdSelectColorPalette.Text = resources.GetString("cmdSelectColorPalette.Text");
			this.cmdSelectColorPalette.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cmdSelectColorPalette.TextAlign")));
			this.oToolTip.SetToolTip(this.cmdSelectColorPalette, resources.GetString("cmdSelectColorPalette.ToolTip"));
			this.cmdSelectColorPalette.Visible = ((bool)(resources.GetObject("cmdSelectColorPalette.Visible")));
			this.cmdSelectColorPalette.Click += new System.EventHandler(this.cmdSelectColorPalette_Click);
			// 
			// txtColorPalette
			// 
			this.txtColorPalette.AccessibleDescription = resources.GetString("txtColorPalette.AccessibleDescription");
			this.txtColorPalette.AccessibleName = resources.GetString("txtColorPalette.AccessibleName");
			this.txtColorPalette.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("txtColorPalette.Anchor")));
			this.txtColorPalette.AutoSize = ((bool)(resources.GetObject("txtColorPalette.AutoSize")));
			this.txtColorPalette.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("txtColorPalette.BackgroundImage")));
			this.txtColorPalette.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("txtColorPalette.Dock")));
			this.txtColorPalette.Enabled = ((bool)(resources.GetObject("txtColorPalette.Enabled")));
			this.txtColorPalette.Font = ((System.Drawing.Font)(resources.GetObject("txtColorPalette.Font")));
			this.txtColorPalette.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("txtColorPalette.ImeMode")));
			this.txtColorPalette.Location = ((System.Drawing.Point)(resources.GetObject("txtColorPalette.Location")));
			this.txtColorPalette.MaxLength = ((int)(resources.GetObject("txtColorPalette.MaxLength")));
			this.txtColorPalette.Multiline = ((bool)(resources.GetObject("txtColorPalette.Multiline")));
			this.txtColorPalette.Name = "txtColorPalette";
			this.txtColorPalette.PasswordChar = ((char)(resources.GetObject("txtColorPalette.PasswordChar")));
			this.txtColorPalette.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("txtColorPalette.RightToLeft")));
			this.txtColorPalette.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("txtColorPalette.ScrollBars")));
			this.txtColorPalette.Size = ((System.Drawing.Size)(resources.GetObject("txtColorPalette.Size")));
			this.txtColorPalette.TabIndex = ((int)(resources.GetObject("txtColorPalette.TabIndex")));
			this.txtColorPalette.Text = resources.GetString("txtColorPalette.Text");
			this.txtColorPalette.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("txtColorPalette.TextAlign")));
			this.oToolTip.SetToolTip(this.txtColorPalette, resources.GetString("txtColorPalette.ToolTip"));
			this.txtColorPalette.Visible = ((bool)(resources.GetObject("txtColorPalette.Visible")));
			this.txtColorPalette.WordWrap = ((bool)(resources.GetObject("txtColorPalette.WordWrap")));
			// 
			// cEcfConfigurationPage
			// 
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			this.BackColor = System.Drawing.SystemColors.Control;
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			this.Controls.Add(this.cmdSelectColorPalette);
			this.Controls.Add(this.txtColorPalette);
			this.Controls.Add(this.lblCaption3);
			this.Controls.Add(this.frmFrameERR);
			this.Controls.Add(this.cmdRemoveEcfFileName);
			this.Controls.Add(this.lstEcfFileNames);
			this.Controls.Add(this.cmdSelectEcfFileName);
			this.Controls.Add(this.lblSourceName);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			this.Name = "cEcfConfigurationPage";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
			this.oToolTip.SetToolTip(this, resources.GetString("$this.ToolTip"));
			this.frmFrameERR.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Lets the user pick one existing file and appends it to the source list. Duplicates are
		/// not checked: picking the same file twice adds a second entry, which later joins as
		/// "a.ecf;a.ecf".
		/// </summary>
		private void cmdSelectEcfFileName_Click(object sender, System.EventArgs e)
		{
			try
			{
				// ask user for file name...
				OpenFileDialog oFileDialog = new OpenFileDialog();

				// Browsing starts in the process current directory, not the folder of the selected
				// entry.
				oFileDialog.InitialDirectory = System.Environment.CurrentDirectory;

				oFileDialog.Title = Data.ResourceHelper.GetString("EcfConfiguration.FilterTitle");
				oFileDialog.Filter = Data.ResourceHelper.GetString("EcfConfiguration.FilterExtensions");
				oFileDialog.FilterIndex = 0;
				// Restoring the directory keeps the process current directory unchanged after the
				// dialog, since InitialDirectory reads it.
				oFileDialog.RestoreDirectory = true;
				oFileDialog.ShowReadOnly = false;
				oFileDialog.ReadOnlyChecked = true;
				// The dialog opens on the entry currently selected in the list.
				oFileDialog.FileName = lstEcfFileNames.Text;

				// A cancelled dialog leaves the list unchanged and only returns focus to it.
				if (oFileDialog.ShowDialog() != DialogResult.OK)
				{
					lstEcfFileNames.Focus();
					return;
				}

				// verifies that selected file name do exists....
				if (!File.Exists(oFileDialog.FileName))
				{
					// A name that is not on disk only produces a warning, and nothing is added.
					MessageBox.Show(Data.ResourceHelper.GetString("Documents.InvalidObject"), Data.ResourceHelper.GetString("Application.Title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				else
				{
					// inserts input file into the list...
					int nFileNameIndex = lstEcfFileNames.Items.Add(oFileDialog.FileName);
					// Selecting the new entry raises SelectedIndexChanged, which enables the
					// remove button.
					lstEcfFileNames.SelectedIndex = nFileNameIndex;
				}
			}
			catch(Exception oError)
			{
				// Any exception from the dialog or the lookups is shown as a warning, and the
				// focus restore below still runs.
				MessageBox.Show(oError.Message, Data.ResourceHelper.GetString("Application.Title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			// restores focus...
			lstEcfFileNames.Focus();
		}

		/// <summary>
		/// Removes the selected entry and does nothing when there is no selection. For example,
		/// with three entries and index 2 removed, the count becomes 2 and Min(2, 1) selects index
		/// 1.
		/// </summary>
		private void cmdRemoveEcfFileName_Click(object sender, System.EventArgs e)
		{
			int nFileNameIndex = lstEcfFileNames.SelectedIndex;
			if (nFileNameIndex != -1)
			{
				lstEcfFileNames.Items.RemoveAt(nFileNameIndex);

				// Keeps the selection at the same position, or moves it to the new last item. Once
				// the list is empty this sets -1, which disables the remove button.
				nFileNameIndex = Math.Min(nFileNameIndex, lstEcfFileNames.Items.Count - 1);
				lstEcfFileNames.SelectedIndex = nFileNameIndex;
			}
		}

		/// <summary>
		/// The remove button is enabled exactly when an entry is selected. Every SelectedIndex
		/// assignment in this class reaches this handler.
		/// </summary>
		private void lstEcfFileNames_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			cmdRemoveEcfFileName.Enabled = (lstEcfFileNames.SelectedIndex != -1);
		}

		/// <summary>
		/// Wired in InitializeComponent, so it also runs when SelectedSerializingMode's setter
		/// changes the selection during Initialize.
		/// </summary>
		private void lstSerializingModes_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Any change of mode enables the directory controls, whichever mode is chosen.
			lblCaption1.Enabled = txtSerDirectory.Enabled = cmdSelectSerDirectory.Enabled = true;
		}

		/// <summary>
		/// Lets the user choose the serializing directory by browsing. A cancelled dialog leaves
		/// the typed text as it was.
		/// </summary>
		private void cmdSelectSerDirectory_Click(object sender, System.EventArgs e)
		{
			try
			{
				FolderBrowserDialog oFolderBrowserDialog = new FolderBrowserDialog();
				oFolderBrowserDialog.Description = Data.ResourceHelper.GetString("EcfConfiguration.PromptSerializingDirectory");
				// With no directory typed, browsing starts in the current directory.
				oFolderBrowserDialog.SelectedPath = (txtSerDirectory.Text.Length > 0 ? txtSerDirectory.Text : System.Environment.CurrentDirectory);

				if (oFolderBrowserDialog.ShowDialog() == DialogResult.OK)
				{
					// The chosen path goes through FileHelper.NormalizeDirectory before it is
					// shown. This text box is what IsDirty compares and UpdateData stores.
					txtSerDirectory.Text = FileHelper.NormalizeDirectory(oFolderBrowserDialog.SelectedPath);
				}
			}
			catch (Exception oError)
			{
				MessageBox.Show(oError.Message, Data.ResourceHelper.GetString("Application.Title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			// restores focus...
			txtSerDirectory.Focus();
		}

		/// <summary>
		/// Works like the source-file picker, but it replaces the text box content instead of
		/// appending to a list.
		/// </summary>
		private void cmdSelectColorPalette_Click(object sender, System.EventArgs e)
		{
			try
			{
				// ask user for file name...
				OpenFileDialog oFileDialog = new OpenFileDialog();

				oFileDialog.InitialDirectory = System.Environment.CurrentDirectory;

				oFileDialog.Title = Data.ResourceHelper.GetString("EcfColorPalette.FilterTitle");
				oFileDialog.Filter = Data.ResourceHelper.GetString("EcfColorPalette.FilterExtensions");
				oFileDialog.FilterIndex = 0;
				oFileDialog.RestoreDirectory = true;
				oFileDialog.ShowReadOnly = false;
				oFileDialog.ReadOnlyChecked = true;
				// The dialog opens on the palette path currently typed.
				oFileDialog.FileName = txtColorPalette.Text;

				if (oFileDialog.ShowDialog() != DialogResult.OK)
				{
					txtColorPalette.Focus();
					return;
				}

				// verifies that selected file name exists....
				if (!File.Exists(oFileDialog.FileName))
				{
					MessageBox.Show(Data.ResourceHelper.GetString("Documents.InvalidObject"), Data.ResourceHelper.GetString("Application.Title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
				else
				{
					// inserts input file into the textbox...
					txtColorPalette.Text = oFileDialog.FileName;
				}
			}
			catch(Exception oError)
			{
				MessageBox.Show(oError.Message, Data.ResourceHelper.GetString("Application.Title"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			// restores focus...
			txtColorPalette.Focus();
		}

		#region Private properties
		/// <summary>
		/// Converts between the point-size text box and a float, with the text parsed by
		/// ClassHelper.ToSingle. For example, a stored 3 is shown as "3" and reads back as 3.
		/// </summary>
		private float SelectedPointFigureSize
		{
			// Values below 1 are raised to 1 both ways, so "0.5" or 0 reads back as 1.
			get{return Math.Max(1.0F, ClassHelper.ToSingle(txtPointFigureSize.Text));}

			set{txtPointFigureSize.Text = Math.Max(1.0F, value).ToString();}
		}
		/// <summary>
		/// Maps the three list positions to eSerializingModes and back. For the three listed modes,
		/// the getter and setter are inverses.
		/// </summary>
		private cEcfConfiguration.cErrorsHandler.eSerializingModes SelectedSerializingMode
		{
			get
			{
				int nIndex = lstSerializingModes.SelectedIndex;
				// Indices follow the order of items added in the constructor. Any other index,
				// including -1 with nothing selected, reads as AllToOne.
				switch(nIndex)
				{
					case 0:
						return cEcfConfiguration.cErrorsHandler.eSerializingModes.SkipSaving;
					case 1:
						return cEcfConfiguration.cErrorsHandler.eSerializingModes.OneToOne;
					default:
						return cEcfConfiguration.cErrorsHandler.eSerializingModes.AllToOne;
				}
			}
			// Assigning a different SelectedIndex raises the list's SelectedIndexChanged, which
			// enables the directory caption, text box and button.
			set
			{
				// An unlisted mode leaves the current selection as it is.
				switch(value)
				{
					case cEcfConfiguration.cErrorsHandler.eSerializingModes.SkipSaving:
						lstSerializingModes.SelectedIndex = 0;
						break;
					case cEcfConfiguration.cErrorsHandler.eSerializingModes.OneToOne:
						lstSerializingModes.SelectedIndex = 1;
						break;
					case cEcfConfiguration.cErrorsHandler.eSerializingModes.AllToOne:
						lstSerializingModes.SelectedIndex = 2;
						break;
					default:
						break;
				}
			}
		}
		/// <summary>
		/// The joined form is what Initialize loads from SourceName, what IsDirty compares and what
		/// UpdateData passes to Open.
		/// </summary>
		private string SelectedSourceNames
		{
			get
			{
				// concatenates the file names separated by ";"...
				string strSelectedSourceNames = string.Empty;
				foreach(object strSelectedSourceName in lstEcfFileNames.Items)
				{
					// Joins the items with ";", e.g. "a.ecf" and "b.ecf" give "a.ecf;b.ecf"; an
					// empty list gives an empty string.
					strSelectedSourceNames += (strSelectedSourceNames.Length > 0 ? ";" + strSelectedSourceName.ToString() : strSelectedSourceName.ToString());
				}
				return strSelectedSourceNames;
			}
			// Splits a ";"-joined string into list items. For example, "a.ecf;b.ecf" gives two
			// items, and "a.ecf;" gives "a.ecf" and an empty item.
			set
			{
				// clears out current list...
				lstEcfFileNames.Items.Clear();
				// A null or empty value leaves the list cleared, with nothing to select.
				if (value == null || value.Length <= 0)
					return;

				// Every ";" starts a new item, so "a;;b" or a trailing ";" also adds empty
				// entries.
				if (value.IndexOf(';') != -1)
				{
					string[] strSourceNames = value.Split(';');
					foreach(string strSourceName in strSourceNames)
					{
						lstEcfFileNames.Items.Add(strSourceName);
					}
				}
				else
				{
					lstEcfFileNames.Items.Add(value);
				}
				// Selecting the first item enables the remove button through SelectedIndexChanged.
				if (lstEcfFileNames.Items.Count > 0)
					lstEcfFileNames.SelectedIndex = 0;
			}
		}
		#endregion

		#region IPropertyPage members
		/// <summary>
		/// Title of the page, taken from resources.
		/// </summary>
		public override string GetTitle()
		{
			return Data.ResourceHelper.GetString("EcfHandler.PromptTitle");
		}
		/// <summary>
		/// Reports whether any control holds a value different from the object. With no object it
		/// reports false, so UpdateData writes nothing.
		/// </summary>
		public override bool IsDirty()
		{
			if (m_oRefObject == null) return false;
			// Source names and palette path compare case-insensitively, the rest exactly. Point
			// size is compared after clamping, so a stored size below 1 always reports dirty.
			return (m_oRefObject.ErrorsHandler.SerializingMode != SelectedSerializingMode || 
				m_oRefObject.ErrorsHandler.PointFigureSize != SelectedPointFigureSize || 
				m_oRefObject.ErrorsHandler.SerializingDirectory != txtSerDirectory.Text || 
				m_oRefObject.ErrorsHandler.MaxErrorsCount != ClassHelper.ToInt32(txtMaxErrorsCount.Text) || 
				string.Compare(m_oRefObject.ColorPaletteFile, txtColorPalette.Text, true) != 0 || 
				string.Compare(m_oRefObject.SourceName, SelectedSourceNames, true) != 0);
		}
		/// <summary>
		/// Copies the object's current values into the controls. Setting the mode here goes through
		/// SelectedSerializingMode, so its selection handler can enable the directory controls.
		/// </summary>
		public override void Initialize()
		{
			// Without a target object the controls keep their designer defaults.
			if (m_oRefObject == null)
				return;

			// loads UI...
			SelectedSourceNames = m_oRefObject.SourceName;
			SelectedSerializingMode = m_oRefObject.ErrorsHandler.SerializingMode;
			SelectedPointFigureSize = m_oRefObject.ErrorsHandler.PointFigureSize;
			txtSerDirectory.Text = m_oRefObject.ErrorsHandler.SerializingDirectory;
			// The count is shown as text and parsed back by ClassHelper.ToInt32 in IsDirty and
			// UpdateData.
			txtMaxErrorsCount.Text = m_oRefObject.ErrorsHandler.MaxErrorsCount.ToString();
			txtColorPalette.Text = m_oRefObject.ColorPaletteFile;
		}
		/// <summary>
		/// Writes the controls back to the object, but only when IsDirty finds a difference.
		/// </summary>
		public override void UpdateData()
		{
			// Nothing reaches the target object unless some field differs from it.
			if (m_oRefObject == null)
				return;

			// commit changes...
			if (IsDirty())
			{
				// Open runs first with the joined names. An exception from it or from any later
				// setter jumps to the catch, so the fields after the failing step keep their old
				// values and the message is shown as an error.
				try
				{
					// saves object properties...
					m_oRefObject.Open(SelectedSourceNames);
					m_oRefObject.ErrorsHandler.SerializingMode = SelectedSerializingMode;
					m_oRefObject.ErrorsHandler.SerializingDirectory = txtSerDirectory.Text;
					m_oRefObject.ErrorsHandler.PointFigureSize = SelectedPointFigureSize;
					m_oRefObject.ErrorsHandler.MaxErrorsCount = ClassHelper.ToInt32(txtMaxErrorsCount.Text);
					m_oRefObject.ColorPaletteFile = txtColorPalette.Text;
				}
				catch(Exception oError)
				{
					MessageBox.Show(oError.Message, Data.ResourceHelper.GetString("Application.Title"), MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}
		/// <summary>
		/// Edits touch only the controls until UpdateData, so cancelling has nothing to undo.
		/// </summary>
		public override void CancelData()
		{
		}
		/// <summary>
		/// Returns true only for the same instance the page was built with.
		/// </summary>
		public override bool HandleObject(object oRefObject)
		{
			// Matches by reference, not by value.
			return ((object)m_oRefObject == oRefObject);
		}
		#endregion
	}
}
