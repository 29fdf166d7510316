/*
 * Runs a modal dialog where the user picks an output format, a geometry kind, attribute fields and
 * format-specific parameters for a new data source, then chooses where it goes: a file, a folder
 * or a database connection. The constructors call InitializeData, which fills the type lookup
 * table and the parameters grid, loads the seed's fields into m_oTableDef and sets SourceType.
 * Setting SourceType calls UpdateInterface, which rebuilds the field list and refills the
 * attributes grid. Later format changes first read the grid back through DatasetToTableDef so
 * typed fields carry over. After ShowDialog returns OK, callers read OutputSourceName,
 * OutputRecordsetDef and OutputUserParameters, which are built from the controls and from the two
 * tables in oDataSet.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Collections;
using System.IO;
using System.Globalization;
using System.Windows.Forms;
using System.Diagnostics;
using LORVETEC.Controls.WinFormsUI;
using LORVETEC.Data;
using LORVETEC.Forms;

namespace LORVETEC.Graphics.GeomEngine
{
	internal class cGisFileFactoryDlg : System.Windows.Forms.Form
	{
		#region Members
		private System.Windows.Forms.PictureBox pctPictureBox;
		private System.Windows.Forms.Button cmdCancel;
		private System.Windows.Forms.Button cmdAccept;
		private System.Windows.Forms.ToolTip oToolTip;
		private System.Windows.Forms.TabControl frmFrame;
		private System.Windows.Forms.TabPage tabFormats;
		private System.Windows.Forms.TabPage tabTableDef;
		private System.Windows.Forms.TabPage tabGeometryDef;
		private System.Windows.Forms.ImageList oImageList;
		private System.Windows.Forms.Label lblCaption0;
		private System.Windows.Forms.CheckBox chkGeometry3D;
		private System.Windows.Forms.ListBox lstGeometryTypes;
		private System.Windows.Forms.ListView lstFormats;
		private System.Windows.Forms.DataGrid oDataGrid;
		private LORVETEC.Graphics.GeomEngine.Dataset oDataSet;
		private System.Windows.Forms.TabPage tabUserParameters;
		private System.Windows.Forms.Label lblCaption1;
		private System.Windows.Forms.DataGridTableStyle dataGridTableStyle1;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn1;
		private LORVETEC.Controls.WinFormsUI.DataGridComboBoxColumn dataGridComboBoxColumn1;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn2;
		private System.Windows.Forms.DataGrid oDataParameters;
		private System.Windows.Forms.DataGridTableStyle dataGridTableStyle2;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn3;
		private System.Windows.Forms.DataGridTextBoxColumn dataGridTextBoxColumn4;
		private System.Windows.Forms.ContextMenu oDataContextMenu;
		private System.Windows.Forms.MenuItem mnSeedFile;
		private System.Windows.Forms.MenuItem mnCellFile;
		private System.Windows.Forms.MenuItem mnUtxtView;
		private System.Windows.Forms.MenuItem mnOrigin;
		private System.Windows.Forms.MenuItem mnPrecision;
		private LORVETEC.Controls.TopmostPanel oTopmostPanel;
		private System.Windows.Forms.Label lblUstationFile;
		private System.Windows.Forms.TextBox txtUstationFile;
		private System.Windows.Forms.Button cmdSelectCellFile;
		private System.Windows.Forms.TextBox txtCellFile;
		private System.Windows.Forms.Label lblCellFile;
		private System.Windows.Forms.MenuItem mnSeparator0;
		private System.Windows.Forms.MenuItem mnSkipCMPXA;
		private System.Windows.Forms.MenuItem mnSkipXYZID;
		private System.Windows.Forms.Label lblWarningDGN;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Field list last built by UpdateInterface or read back from the grid. It includes the
		/// fixed fields such as shape, Feature and mslink, which UpdateInterface filters out again
		/// on the next rebuild.
		/// </summary>
		private LORVETEC.Graphics.GeomEngine.cFieldsDef m_oTableDef = null;
		/// <summary>
		/// Lookup rows for the attribute grid's Type combo column. Its Type values are ints, so the
		/// cFieldDef Type cells hold ints as well.
		/// </summary>
		private System.Data.DataTable m_oDataTable = null;
		/// <summary>
		/// Stays empty unless a non-empty seed name is given. ShowDialog uses it for the default
		/// table name, the start folder and the preserve-feature marker.
		/// </summary>
		private string m_sSeedSourceName = string.Empty;
		/// <summary>
		/// Set to false by the first SelectedIndexChanged event, so only later events rebuild the
		/// fields from the grid.
		/// </summary>
		private bool m_bFirstSelection = true;
		/// <summary>
		/// Reset to empty by each ShowDialog call and filled only on an accepted path.
		/// </summary>
		private string m_sOutputSourceName = string.Empty;
		#endregion

		#region Constructors

		public cGisFileFactoryDlg()
		{
			// This must run before InitializeData, which reads its labels through
			// ResourceHelper.GetString.
			ResourceHelper.InitResourceHelper(this.GetType().Namespace);
			//
			// Windows Form Designer support
			//
			InitializeComponent();

            // With no seed, the format defaults to the spatial database and no fields are carried
            // over.
            InitializeData(null, null, null);
		}

		/// <summary>
		/// Builds the dialog from a seed source. The seed name chooses the starting format, the
		/// seed recordset supplies the fields and geometry kind, and each entry in oUserParameters
		/// becomes a row in the parameters grid.
		/// </summary>
		public cGisFileFactoryDlg(string sSeedSourceName, IGisRecordset oSeedRecordsetDef, Hashtable oUserParameters, bool bHideRecordsetUI)
		{
			ResourceHelper.InitResourceHelper(this.GetType().Namespace);
			//
			// Windows Form Designer support
			//
			InitializeComponent();

			// The tabs are removed only after InitializeData, so the initial format selection has
			// already updated their controls.
			InitializeData(sSeedSourceName, oSeedRecordsetDef, oUserParameters);

			if (bHideRecordsetUI)
			{
				// Without the geometry and attribute tabs only the formats and parameters tabs
				// remain; index 0 returns to the formats tab.
				frmFrame.TabPages.Remove(tabGeometryDef);
				frmFrame.TabPages.Remove(tabTableDef);
				frmFrame.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(cGisFileFactoryDlg));
			System.Windows.Forms.ListViewItem listViewItem0 = new System.Windows.Forms.ListViewItem("Archivo SHAPE", 0);
			System.Windows.Forms.ListViewItem listViewItem1 = new System.Windows.Forms.ListViewItem("Archivo DGN Microstation", 1);
			System.Windows.Forms.ListViewItem listViewItemDgn8 = new System.Windows.Forms.ListViewItem("Archivo DGN Microstation", 8);
			System.Windows.Forms.ListViewItem listViewItem9 = new System.Windows.Forms.ListViewItem("Archivo DXF Autodesk", 9);
			System.Windows.Forms.ListViewItem listViewItem10 = new System.Windows.Forms.ListViewItem("Archivo DWG Autodesk", 10);
			System.Windows.Forms.ListViewItem listViewItem2 = new System.Windows.Forms.ListViewItem("Base de datos Puntos XY", 2);
			System.Windows.Forms.ListViewItem listViewItem3 = new System.Windows.Forms.ListViewItem("Personal Database", 3);
			System.Windows.Forms.ListViewItem listViewItem4 = new System.Windows.Forms.ListViewItem("Feature ArcSDE", 4);
			System.Windows.Forms.ListViewItem listViewItem5 = new System.Windows.Forms.ListViewItem("Archivo MDTop DIGI", 5);
			System.Windows.Forms.ListViewItem listViewItem6 = new System.Windows.Forms.ListViewItem("Archivo BIN DIGI", 6);
			System.Windows.Forms.ListViewItem listViewItem7 = new System.Windows.Forms.ListViewItem("Archivo XYZ de Puntos", 7);
			System.Windows.Forms.ListViewItem listViewItem13 = new System.Windows.Forms.ListViewItem("Archivo FICC de D.G.C.", 11);
			System.Windows.Forms.ListViewItem listViewItem14 = new System.Windows.Forms.ListViewItem("Archivo KML de Google", 12);
            this.pctPictureBox = new System.Windows.Forms.PictureBox();
            this.cmdCancel = new System.Windows.Forms.Button();
            this.cmdAccept = new System.Windows.Forms.Button();
            this.oToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.oImageList = new System.Windows.Forms.ImageList(this.components);
            this.lstFormats = new System.Windows.Forms.ListView();
            this.lblWarningDGN = new System.Windows.Forms.Label();
            this.oTopmostPanel = new LORVETEC.Controls.TopmostPanel();
            this.cmdSelectCellFile = new System.Windows.Forms.Button();
            this.txtCellFile = new System.Windows.Forms.TextBox();
            this.lblCellFile = new System.Windows.Forms.Label();
            this.txtUstationFile = new System.Windows.Forms.TextBox();
            this.lblUstationFile = new System.Windows.Forms.Label();
            this.frmFrame = new System.Windows.Forms.TabControl();
            this.tabFormats = new System.Windows.Forms.TabPage();
            this.tabGeometryDef = new System.Windows.Forms.TabPage();
            this.lblCaption0 = new System.Windows.Forms.Label();
            this.chkGeometry3D = new System.Windows.Forms.CheckBox();
            this.lstGeometryTypes = new System.Windows.Forms.ListBox();
            this.tabUserParameters = new System.Windows.Forms.TabPage();
            this.lblCaption1 = new System.Windows.Forms.Label();
            this.oDataParameters = new System.Windows.Forms.DataGrid();
            this.oDataSet = new LORVETEC.Graphics.GeomEngine.Dataset();
            this.dataGridTableStyle2 = new System.Windows.Forms.DataGridTableStyle();
            this.dataGridTextBoxColumn3 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.dataGridTextBoxColumn4 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.oDataContextMenu = new System.Windows.Forms.ContextMenu();
            this.mnSeedFile = new System.Windows.Forms.MenuItem();
            this.mnCellFile = new System.Windows.Forms.MenuItem();
            this.mnUtxtView = new System.Windows.Forms.MenuItem();
            this.mnOrigin = new System.Windows.Forms.MenuItem();
            this.mnPrecision = new System.Windows.Forms.MenuItem();
            this.mnSeparator0 = new System.Windows.Forms.MenuItem();
            this.mnSkipCMPXA = new System.Windows.Forms.MenuItem();
            this.mnSkipXYZID = new System.Windows.Forms.MenuItem();
            this.tabTableDef = new System.Windows.Forms.TabPage();
            this.oDataGrid = new System.Windows.Forms.DataGrid();
            this.dataGridTableStyle1 = new System.Windows.Forms.DataGridTableStyle();
            this.dataGridTextBoxColumn1 = new System.Windows.Forms.DataGridTextBoxColumn();
            this.dataGridComboBoxColumn1 = new LORVETEC.Controls.WinFormsUI.DataGridComboBoxColumn();
            this.dataGridTextBoxColumn2 = new System.Windows.Forms.DataGridTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.oDataGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.oDataSet)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.oDataParameters)).BeginInit();
            this.frmFrame.SuspendLayout();
            this.tabFormats.SuspendLayout();
            this.tabGeometryDef.SuspendLayout();
            this.tabUserParameters.SuspendLayout();
            this.oTopmostPanel.SuspendLayout();
            this.tabTableDef.SuspendLayout();
            this.SuspendLayout();
            // 
            // pctPictureBox
            // 
            this.pctPictureBox.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right;
            this.pctPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("pctPictureBox.Image")));
            this.pctPictureBox.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.pctPictureBox.Location = new System.Drawing.Point(0, 0);
            this.pctPictureBox.Name = "pctPictureBox";
            this.pctPictureBox.Size = new System.Drawing.Size(320, 31);
            this.pctPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.pctPictureBox.TabIndex = 4;
            this.pctPictureBox.TabStop = false;
            // 
            // cmdCancel
            // 
            this.cmdCancel.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.cmdCancel.Location = new System.Drawing.Point(190, 390);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(96, 32);
            this.cmdCancel.TabIndex = 6;
            this.cmdCancel.Text = "&Cancelar";
            // 
            // cmdAccept
            // 
            this.cmdAccept.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
            this.cmdAccept.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.cmdAccept.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.cmdAccept.Location = new System.Drawing.Point(32, 390);
            this.cmdAccept.Name = "cmdAccept";
            this.cmdAccept.Size = new System.Drawing.Size(96, 32);
            this.cmdAccept.TabIndex = 5;
            this.cmdAccept.Text = "&Aceptar";
            // 
            // oImageList
            // 
            this.oImageList.ImageSize = new System.Drawing.Size(32, 32);
            this.oImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("oImageList.ImageStream")));
            this.oImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // lstFormats
            // 
            this.lstFormats.Cursor = System.Windows.Forms.Cursors.Hand;
            this.lstFormats.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstFormats.HideSelection = false;
            listViewItem0.Tag = eSourceTypes.ShapeFile;
            listViewItem1.Tag = eSourceTypes.DgnsFile;
            listViewItemDgn8.Tag = eSourceTypes.DgnsFile;
            listViewItem9.Tag = eSourceTypes.DxfsFile;
            listViewItem10.Tag = eSourceTypes.DwgsFile;
            listViewItem2.Tag = eSourceTypes.GpntFile;
            listViewItem3.Tag = eSourceTypes.GmdbFile;
            listViewItem4.Tag = eSourceTypes.DbmsFile;
            listViewItem5.Tag = eSourceTypes.MdtsFile;
            listViewItem6.Tag = eSourceTypes.DigiFile;
            listViewItem7.Tag = eSourceTypes.PxyzFile;
            listViewItem13.Tag = eSourceTypes.FiccFile;
            listViewItem14.Tag = eSourceTypes.KmlsFile;
            this.lstFormats.Items.AddRange(new System.Windows.Forms.ListViewItem[] {
            listViewItem0,
            listViewItem1,
            listViewItemDgn8,
            listViewItem9,
            listViewItem10,
            listViewItem2,
            listViewItem3,
            listViewItem4,
            listViewItem5,
            listViewItem6,
            listViewItem7,
            listViewItem13,
            listViewItem14});
            this.lstFormats.LargeImageList = this.oImageList;
            this.lstFormats.Location = new System.Drawing.Point(0, 0);
            this.lstFormats.MultiSelect = false;
            this.lstFormats.Name = "lstFormats";
            this.lstFormats.Size = new System.Drawing.Size(304, 318);
            this.lstFormats.TabIndex = 0;
            this.oToolTip.SetToolTip(this.lstFormats, "Formatos disponibles");
            this.lstFormats.DoubleClick += new System.EventHandler(this.lstFormats_DoubleClick);
            this.lstFormats.SelectedIndexChanged += new System.EventHandler(this.lstFormats_SelectedIndexChanged);
            // 
            // lblWarningDGN
            // 
            this.lblWarningDGN.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right)));
            this.lblWarningDGN.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblWarningDGN.ForeColor = System.Drawing.Color.Firebrick;
            this.lblWarningDGN.Location = new System.Drawing.Point(0, 256);
            this.lblWarningDGN.Name = "lblWarningDGN";
            this.lblWarningDGN.Size = new System.Drawing.Size(304, 58);
            this.lblWarningDGN.TabIndex = 14;
            this.lblWarningDGN.Text = "Es recomendable tener instalado en el PC la aplicación Microstation v95/J para qu" +
                "e sea correctamente establecido el formato en los atributos de los elementos de" +
                " tipo CELL y TEXT.";
            this.lblWarningDGN.Visible = false;
            // 
            // oTopmostPanel
            // 
            this.oTopmostPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.oTopmostPanel.Controls.Add(this.cmdSelectCellFile);
            this.oTopmostPanel.Controls.Add(this.txtCellFile);
            this.oTopmostPanel.Controls.Add(this.lblCellFile);
            this.oTopmostPanel.Controls.Add(this.txtUstationFile);
            this.oTopmostPanel.Controls.Add(this.lblUstationFile);
            this.oTopmostPanel.Location = new System.Drawing.Point(24, 136);
            this.oTopmostPanel.Name = "oTopmostPanel";
            this.oTopmostPanel.Size = new System.Drawing.Size(364, 96);
            this.oTopmostPanel.TabIndex = 13;
            this.oTopmostPanel.TopmostSize = new System.Drawing.Size(0, 0);
            this.oTopmostPanel.Visible = false;
            this.oTopmostPanel.MouseEnter += new System.EventHandler(this.oTopmostPanel_OnMouseEnter);
            this.oTopmostPanel.MouseLeave += new System.EventHandler(this.oTopmostPanel_OnMouseLeave);
            // 
            // cmdSelectCellFile
            // 
            this.cmdSelectCellFile.Anchor = (System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
            this.cmdSelectCellFile.Image = ((System.Drawing.Image)(resources.GetObject("cmdSelectCellFile.Image")));
            this.cmdSelectCellFile.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.cmdSelectCellFile.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.cmdSelectCellFile.Location = new System.Drawing.Point(334, 16);
            this.cmdSelectCellFile.Name = "cmdSelectCellFile";
            this.cmdSelectCellFile.Size = new System.Drawing.Size(24, 24);
            this.cmdSelectCellFile.TabIndex = 1;
            this.oToolTip.SetToolTip(this.cmdSelectCellFile, "Seleccionar fichero semilla de CELLs ...");
            this.cmdSelectCellFile.Click += new System.EventHandler(this.cmdSelectCellFile_Click);
            // 
            // txtCellFile
            // 
            this.txtCellFile.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right));
            this.txtCellFile.Location = new System.Drawing.Point(4, 18);
            this.txtCellFile.Name = "txtCellFile";
            this.txtCellFile.Size = new System.Drawing.Size(328, 20);
            this.txtCellFile.TabIndex = 0;
            this.txtCellFile.Text = "";
            this.oToolTip.SetToolTip(this.txtCellFile, "Nombre del Fichero semilla de CELLs a utilizar en la exportación");
            // 
            // lblCellFile
            // 
            this.lblCellFile.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblCellFile.Location = new System.Drawing.Point(4, 2);
            this.lblCellFile.Name = "lblCellFile";
            this.lblCellFile.Size = new System.Drawing.Size(188, 16);
            this.lblCellFile.TabIndex = 11;
            this.lblCellFile.Text = "Fichero semilla de CELLs:";
            // 
            // txtUstationFile
            // 
            this.txtUstationFile.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right));
            this.txtUstationFile.Enabled = false;
            this.txtUstationFile.Location = new System.Drawing.Point(4, 64);
            this.txtUstationFile.Name = "txtUstationFile";
            this.txtUstationFile.Size = new System.Drawing.Size(352, 20);
            this.txtUstationFile.TabIndex = 3;
            this.txtUstationFile.TabStop = false;
            this.txtUstationFile.Text = "";
            this.oToolTip.SetToolTip(this.txtUstationFile, "Nombre del fichero programa Microstation 95/J");
            // 
            // lblUstationFile
            // 
            this.lblUstationFile.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblUstationFile.Location = new System.Drawing.Point(4, 48);
            this.lblUstationFile.Name = "lblUstationFile";
            this.lblUstationFile.Size = new System.Drawing.Size(220, 16);
            this.lblUstationFile.TabIndex = 8;
            this.lblUstationFile.Text = "Localización programa Microstation95/J:";
            // 
            // frmFrame
            // 
            this.frmFrame.Anchor = (System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right);
            this.frmFrame.Controls.Add(this.tabFormats);
            this.frmFrame.Controls.Add(this.tabGeometryDef);
            this.frmFrame.Controls.Add(this.tabUserParameters);
            this.frmFrame.Controls.Add(this.tabTableDef);
            this.frmFrame.ItemSize = new System.Drawing.Size(110, 18);
            this.frmFrame.Location = new System.Drawing.Point(4, 36);
            this.frmFrame.Name = "frmFrame";
            this.frmFrame.SelectedIndex = 0;
            this.frmFrame.Size = new System.Drawing.Size(312, 344);
            this.frmFrame.TabIndex = 0;
            // 
            // tabFormats
            // 
            this.tabFormats.Controls.Add(this.lstFormats);
            this.tabFormats.Location = new System.Drawing.Point(4, 22);
            this.tabFormats.Name = "tabFormats";
            this.tabFormats.Size = new System.Drawing.Size(304, 318);
            this.tabFormats.TabIndex = 0;
            this.tabFormats.Text = "Formatos disponibles";
            // 
            // tabGeometryDef
            // 
            this.tabGeometryDef.Controls.Add(this.chkGeometry3D);
            this.tabGeometryDef.Controls.Add(this.lstGeometryTypes);
            this.tabGeometryDef.Controls.Add(this.lblCaption0);
            this.tabGeometryDef.Location = new System.Drawing.Point(4, 22);
            this.tabGeometryDef.Name = "tabGeometryDef";
            this.tabGeometryDef.Size = new System.Drawing.Size(304, 318);
            this.tabGeometryDef.TabIndex = 2;
            this.tabGeometryDef.Text = "Datos gráficos";
            // 
            // lblCaption0
            // 
            this.lblCaption0.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.lblCaption0.Location = new System.Drawing.Point(4, 36);
            this.lblCaption0.Name = "lblCaption0";
            this.lblCaption0.Size = new System.Drawing.Size(232, 16);
            this.lblCaption0.TabIndex = 0;
            this.lblCaption0.Text = "Tipo de geometría a almacenar:";
            // 
            // chkGeometry3D
            // 
            this.chkGeometry3D.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.chkGeometry3D.Location = new System.Drawing.Point(6, 10);
            this.chkGeometry3D.Name = "chkGeometry3D";
            this.chkGeometry3D.Size = new System.Drawing.Size(274, 16);
            this.chkGeometry3D.TabIndex = 2;
            this.chkGeometry3D.Text = "El objeto debe salvaguardar geometrías 3D.";
            this.oToolTip.SetToolTip(this.chkGeometry3D, "Indica que los elementos almacenan coordenada Z");
            // 
            // lstGeometryTypes
            // 
            this.lstGeometryTypes.Anchor = (System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right));
            this.lstGeometryTypes.Items.AddRange(new object[] {
            "Puntos",
            "Lineas",
            "Recintos"});
            this.lstGeometryTypes.Location = new System.Drawing.Point(5, 56);
            this.lstGeometryTypes.Name = "lstGeometryTypes";
            this.lstGeometryTypes.Size = new System.Drawing.Size(293, 251);
            this.lstGeometryTypes.TabIndex = 1;
            this.oToolTip.SetToolTip(this.lstGeometryTypes, "Tipo de geometría que va existir en el objeto que será creado");
            // 
            // tabUserParameters
            // 
            this.tabUserParameters.Controls.Add(this.lblWarningDGN);
            this.tabUserParameters.Controls.Add(this.oTopmostPanel);
            this.tabUserParameters.Controls.Add(this.oDataParameters);
            this.tabUserParameters.Controls.Add(this.lblCaption1);
            this.tabUserParameters.Location = new System.Drawing.Point(4, 22);
            this.tabUserParameters.Name = "tabUserParameters";
            this.tabUserParameters.Size = new System.Drawing.Size(304, 318);
            this.tabUserParameters.TabIndex = 3;
            this.tabUserParameters.Text = "Usuario";
            // 
            // lblCaption1
            // 
            this.lblCaption1.Location = new System.Drawing.Point(2, 8);
            this.lblCaption1.Name = "lblCaption1";
            this.lblCaption1.Size = new System.Drawing.Size(288, 16);
            this.lblCaption1.TabIndex = 0;
            this.lblCaption1.Text = "Parámetros semilla específicos del formato:";
            // 
            // oDataParameters
            // 
            this.oDataParameters.Anchor = (System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                | System.Windows.Forms.AnchorStyles.Left) 
                | System.Windows.Forms.AnchorStyles.Right));
            this.oDataParameters.ContextMenu = this.oDataContextMenu;
            this.oDataParameters.DataMember = "cParameterDef";
            this.oDataParameters.DataSource = this.oDataSet;
            this.oDataParameters.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.oDataParameters.Location = new System.Drawing.Point(0, 24);
            this.oDataParameters.Name = "oDataParameters";
            this.oDataParameters.Size = new System.Drawing.Size(304, 224);
            this.oDataParameters.TabIndex = 1;
            this.oDataParameters.TableStyles.AddRange(new System.Windows.Forms.DataGridTableStyle[] {
            this.dataGridTableStyle2});
            this.oToolTip.SetToolTip(this.oDataParameters, "Lista de parámetros semilla específicos del formato:\r\n" +
                " SeedFile: C:/.../MySeedFile.dgn\r\n" +
                " CellFile: C:/.../MyCellFile.cel;C:/.../ustation/ustation.exe\r\n" +
                " TextsForUsview: true/false\r\n" +
                " Origin: 0.0,0.0,0.0\r\n" +
                " Precision: 1000.0\r\n" +
                " IgnoreCMPX: 1\r\n" +
                " IgnoreXYZID: 1\r\n" +
                " ...");
            this.oDataParameters.DoubleClick += new System.EventHandler(this.oDataParameters_DoubleClick);
            // 
            // oDataSet
            // 
            this.oDataSet.DataSetName = "Dataset";
            this.oDataSet.Locale = new System.Globalization.CultureInfo("en-US");
            // 
            // dataGridTableStyle2
            // 
            this.dataGridTableStyle2.DataGrid = this.oDataParameters;
            this.dataGridTableStyle2.GridColumnStyles.AddRange(new System.Windows.Forms.DataGridColumnStyle[] {
            this.dataGridTextBoxColumn3,
            this.dataGridTextBoxColumn4});
            this.dataGridTableStyle2.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.dataGridTableStyle2.MappingName = "cParameterDef";
            // 
            // dataGridTextBoxColumn3
            // 
            this.dataGridTextBoxColumn3.Format = "";
            this.dataGridTextBoxColumn3.FormatInfo = null;
            this.dataGridTextBoxColumn3.HeaderText = "Nombre";
            this.dataGridTextBoxColumn3.MappingName = "Name";
            this.dataGridTextBoxColumn3.NullText = "";
            this.dataGridTextBoxColumn3.Width = 75;
            // 
            // dataGridTextBoxColumn4
            // 
            this.dataGridTextBoxColumn4.Format = "";
            this.dataGridTextBoxColumn4.FormatInfo = null;
            this.dataGridTextBoxColumn4.HeaderText = "Valor";
            this.dataGridTextBoxColumn4.MappingName = "Value";
            this.dataGridTextBoxColumn4.NullText = "";
            this.dataGridTextBoxColumn4.Width = 172;
            // 
            // oDataContextMenu
            // 
            this.oDataContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnSeedFile,
            this.mnCellFile,
            this.mnUtxtView,
            this.mnOrigin,
            this.mnPrecision,
            this.mnSeparator0,
            this.mnSkipCMPXA,
            this.mnSkipXYZID});
            // 
            // mnSeedFile
            // 
            this.mnSeedFile.Index = 0;
            this.mnSeedFile.Text = "Archivo semilla";
            this.mnSeedFile.Click += new System.EventHandler(this.mnSeedFile_Click);
            // 
            // mnCellFile
            // 
            this.mnCellFile.Index = 1;
            this.mnCellFile.Text = "Archivo semilla de cells para DGNv95/J";
            this.mnCellFile.Click += new System.EventHandler(this.mnCellFile_Click);
            // 
            // mnUtxtView
            // 
            this.mnUtxtView.Index = 2;
            this.mnUtxtView.Text = "Generar los textos para ser visualizados correctamente en Microstation DGNv95/J";
            this.mnUtxtView.Click += new System.EventHandler(this.mnUtxtView_Click);
            // 
            // mnOrigin
            // 
            this.mnOrigin.Index = 3;
            this.mnOrigin.Text = "Origen ficticio para archivo semilla";
            this.mnOrigin.Click += new System.EventHandler(this.mnOrigin_Click);
            // 
            // mnPrecision
            // 
            this.mnPrecision.Index = 4;
            this.mnPrecision.Text = "Precisión de coordenadas para archivo semilla";
            this.mnPrecision.Click += new System.EventHandler(this.mnPrecision_Click);
            // 
            // mnSeparator0
            // 
            this.mnSeparator0.Index = 5;
            this.mnSeparator0.Text = "-";
            // 
            // mnSkipCMPXA
            // 
            this.mnSkipCMPXA.Index = 6;
            this.mnSkipCMPXA.Text = "Al grabar a formato SHAPE no incluir los atributos complejos";
            this.mnSkipCMPXA.Click += new System.EventHandler(this.mnSkipCMPXA_Click);
            // 
            // mnSkipXYZID
            // 
            this.mnSkipXYZID.Index = 7;
            this.mnSkipXYZID.Text = "Al grabar a formato XYZ no incluir los identificadores";
            this.mnSkipXYZID.Click += new System.EventHandler(this.mnSkipXYZID_Click);
            // 
            // tabTableDef
            // 
            this.tabTableDef.Controls.Add(this.oDataGrid);
            this.tabTableDef.Location = new System.Drawing.Point(4, 22);
            this.tabTableDef.Name = "tabTableDef";
            this.tabTableDef.Size = new System.Drawing.Size(304, 318);
            this.tabTableDef.TabIndex = 1;
            this.tabTableDef.Text = "Atributos";
            // 
            // oDataGrid
            // 
            this.oDataGrid.DataMember = "cFieldDef";
            this.oDataGrid.DataSource = this.oDataSet;
            this.oDataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.oDataGrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.oDataGrid.Location = new System.Drawing.Point(0, 0);
            this.oDataGrid.Name = "oDataGrid";
            this.oDataGrid.Size = new System.Drawing.Size(304, 318);
            this.oDataGrid.TabIndex = 0;
            this.oDataGrid.TableStyles.AddRange(new System.Windows.Forms.DataGridTableStyle[] {
            this.dataGridTableStyle1});
            this.oToolTip.SetToolTip(this.oDataGrid, "Lista de atributos alfanuméricos a asociar a las entidades gráficas");
            // 
            // dataGridTableStyle1
            // 
            this.dataGridTableStyle1.DataGrid = this.oDataGrid;
            this.dataGridTableStyle1.GridColumnStyles.AddRange(new System.Windows.Forms.DataGridColumnStyle[] {
            this.dataGridTextBoxColumn1,
            this.dataGridComboBoxColumn1,
            this.dataGridTextBoxColumn2});
            this.dataGridTableStyle1.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.dataGridTableStyle1.MappingName = "cFieldDef";
            // 
            // dataGridTextBoxColumn1
            // 
            this.dataGridTextBoxColumn1.Format = "";
            this.dataGridTextBoxColumn1.FormatInfo = null;
            this.dataGridTextBoxColumn1.HeaderText = "Nombre";
            this.dataGridTextBoxColumn1.MappingName = "Name";
            this.dataGridTextBoxColumn1.NullText = "";
            this.dataGridTextBoxColumn1.Width = 90;
            // 
            // dataGridComboBoxColumn1
            // 
            this.dataGridComboBoxColumn1.DisplayMember = "Description";
            this.dataGridComboBoxColumn1.HeaderText = "Tipo";
            this.dataGridComboBoxColumn1.MappingName = "Type";
            this.dataGridComboBoxColumn1.NullText = "0";
            this.dataGridComboBoxColumn1.ValueMember = "Type";
            this.dataGridComboBoxColumn1.Width = 75;
            // 
            // dataGridTextBoxColumn2
            // 
            this.dataGridTextBoxColumn2.Format = "";
            this.dataGridTextBoxColumn2.FormatInfo = null;
            this.dataGridTextBoxColumn2.HeaderText = "Tamaño";
            this.dataGridTextBoxColumn2.MappingName = "Width";
            this.dataGridTextBoxColumn2.NullText = "0";
            this.dataGridTextBoxColumn2.Width = 75;
            // 
            // cGisFileFactoryDlg
            // 
            this.AcceptButton = this.cmdAccept;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(320, 429);
            this.Controls.Add(this.frmFrame);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdAccept);
            this.Controls.Add(this.pctPictureBox);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "cGisFileFactoryDlg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = " Crear nuevo objeto CAD/GIS...";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.oDataGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.oDataSet)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.oDataParameters)).EndInit();
            this.frmFrame.ResumeLayout(false);
            this.tabFormats.ResumeLayout(false);
            this.tabGeometryDef.ResumeLayout(false);
            this.tabUserParameters.ResumeLayout(false);
            this.oTopmostPanel.ResumeLayout(false);
            this.tabTableDef.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion

		#region Handlers

		/// <summary>
		/// Shows the same menu that a right-click on the grid opens, so parameters can be added by
		/// either gesture.
		/// </summary>
		private void oDataParameters_DoubleClick(object sender, System.EventArgs e)
		{
			// A double-click opens the same parameter menu at the pointer.
			oDataContextMenu.Show(oDataParameters, oDataParameters.PointToClient(Control.MousePosition));
		}

		private void lstFormats_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// m_oDataTable is created in InitializeData before SourceType is set, so this holds
			// for every selection event.
			Debug.Assert(m_oDataTable!=null);

			// The first selection event is skipped because the SourceType setter already calls
			// UpdateInterface after selecting an item. Later events rebuild the fields for the
			// newly chosen format.
			if (m_bFirstSelection)
			{
				m_bFirstSelection = false; 
			}
			else
			{
				// A change that only clears the selection leaves the collection empty, and the
				// fields are then left as they were.
				ListView.SelectedListViewItemCollection oSelected = lstFormats.SelectedItems;
				if (oSelected!=null && oSelected.Count>0)
				{
                    // Grid edits are read back first, so the attribute fields the user typed carry
                    // over to the new format.
                    m_oTableDef = DatasetToTableDef();

					// Title labels
					UpdateInterface(oSelected, (eSourceTypes) oSelected[0].Tag);
				}			
			}

			// Menu options
			bool bCanEdit = false;
			// The menu state is worked out for every event, including the skipped first one, so
			// the initial DGN selection also gets the menu.
			ListView.SelectedListViewItemCollection oItems = lstFormats.SelectedItems;
			if (oItems!=null)
				foreach (ListViewItem oItem in oItems)
				{
					// The parameter context menu is offered only while a DGN item is selected.
					// Both DGN items carry the DgnsFile tag.
					if ((eSourceTypes) oItem.Tag == eSourceTypes.DgnsFile)
					{
						bCanEdit = true;
						break;
					}
				}

			// With a null menu a right-click on a non-DGN item shows nothing.
			lstFormats.ContextMenu = (bCanEdit ? oDataContextMenu : null);
		}

		/// <summary>
		/// Lets a double-click on a format act as Accept. The DialogResult set on cmdAccept closes
		/// the dialog with OK.
		/// </summary>
		private void lstFormats_DoubleClick(object sender, System.EventArgs e)
		{
			ListView.SelectedListViewItemCollection oSelected = lstFormats.SelectedItems;
			if (oSelected!=null && oSelected.Count>0)
			{
				// Accepts only when a format is selected.
				cmdAccept.PerformClick();
			}
		}
		#endregion

		#region Internal Properties
		/// <summary>
		/// Works out the shape type to create in three steps: the list index gives the base kind,
		/// the selected format may override it, and the 3D box promotes the result to its Z
		/// variant.
		/// </summary>
		private eShapeFileType GeometryType
		{
			get
			{
				// SelectedIndex is -1 when nothing is picked, which yields NullShape unless the
				// format forces a kind.
				int iIndex = lstGeometryTypes.SelectedIndex;
				eShapeFileType nRes = eShapeFileType.NullShape;

				if (iIndex==0)
				{
					nRes = eShapeFileType.Point;
				}
				else if (iIndex==1)
				{
					nRes = eShapeFileType.Line;
				}
				else if (iIndex==2)
				{
					nRes = eShapeFileType.Polygon;
				}
				else if (iIndex==3)
				{
					nRes = eShapeFileType.MultiPatch;
				}

				// The format overrides the list choice. Point databases are always Point, MdtsFile
				// is always PolygonZ, PxyzFile is always PointZ, and the drawing formats are
				// MultiPatch.
				eSourceTypes nSourceType = this.SourceType;
				// For example, ShapeFile with "Lineas" selected and 3D checked has no case here,
				// so it stays Line and then becomes LineZ below.
				switch(nSourceType)
				{
					case eSourceTypes.GpntFile: nRes = eShapeFileType.Point;
						break;
					case eSourceTypes.MdtsFile: nRes = eShapeFileType.PolygonZ;
						break;
					case eSourceTypes.PxyzFile: nRes = eShapeFileType.PointZ;
						break;
					case eSourceTypes.DigiFile: 
					case eSourceTypes.DgnsFile: 
					case eSourceTypes.DxfsFile: 
                    case eSourceTypes.DvssFile: 
					case eSourceTypes.DwgsFile:
					case eSourceTypes.FiccFile:
					case eSourceTypes.KmlsFile:
						nRes = eShapeFileType.MultiPatch;
						break;
				}

				// The 3D checkbox promotes the base kind to its Z variant; for example, Line
				// becomes LineZ.
				if (this.chkGeometry3D.Checked)
				{
					if (IGisRecordset.IsPointType(nRes))
					{
						nRes = eShapeFileType.PointZ;
					}
					else if (IGisRecordset.IsLineType(nRes))
					{
						nRes = eShapeFileType.LineZ;
					}
					else if (IGisRecordset.IsPolygonType(nRes))
					{
						nRes = eShapeFileType.PolygonZ;
					}
				}
				return nRes;
			}
			set
			{
				// The 3D box follows the value, so a PointZ seed checks it and a plain Point seed
				// clears it.
				this.chkGeometry3D.Checked = IGisRecordset.Is3D(value);
				// The kind list is editable only for single geometry types. A value that matches
				// no kind leaves the current selection unchanged.
				this.lstGeometryTypes.Enabled = IGisRecordset.IsSingleType(value);

				if (IGisRecordset.IsPointType(value))
				{
					this.lstGeometryTypes.SelectedIndex = 0;
				}
				else if (IGisRecordset.IsLineType(value))
				{
					this.lstGeometryTypes.SelectedIndex = 1;
				}
				else if (IGisRecordset.IsPolygonType(value))
				{
					this.lstGeometryTypes.SelectedIndex = 2;
				}
			}
		}

		/// <summary>
		/// Reports the Tag of the first selected format item, which is always an eSourceTypes value
		/// set in InitializeComponent.
		/// </summary>
		private eSourceTypes SourceType
		{
			get
			{
				ListView.SelectedListViewItemCollection oSelected = lstFormats.SelectedItems;
				if (oSelected==null || oSelected.Count<=0)
				{
					// Unknown is the value that makes UpdateInterface disable Accept.
					return eSourceTypes.Unknown;
				}
				return (eSourceTypes) oSelected[0].Tag;
			}
			set
			{
				// Setting the current value does nothing. DvssFile has no item in the list, and
				// the DwgsFile item may have been removed, so setting either one clears the
				// selection without calling UpdateInterface.
				if (this.SourceType != value)
				{
					lstFormats.SelectedItems.Clear();
					foreach (ListViewItem oItem in lstFormats.Items)
					{
						if (oItem.Tag!=null && (eSourceTypes) oItem.Tag == value)
						{
							oItem.Selected = true;
							// UpdateInterface is called here directly, so the attribute grid is
							// filled even if no selection event follows.
							this.UpdateInterface(lstFormats.SelectedItems, value);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// True when the seed name carries the preserve-feature marker. ShowDialog then asks for an
		/// output folder instead of a file and passes the flag to the connection dialogs.
		/// </summary>
		internal bool IsPreservedFeature
		{
			get 
			{
				// The marker is matched anywhere in the seed name, ignoring case.
				return (m_sSeedSourceName!=null && m_sSeedSourceName.ToUpper().IndexOf("$PRESERVE_FEATURE$")!=-1);
			}
		}
		#endregion

		#region Internal Methods

		/// <summary>
		/// Crea una definicion de un elemento a partir de su definicion de tabla e indicando si este
		/// va a guardar geometria 3D o no.
		/// </summary>
		internal static cElement CreateElementDef(cFieldsDef oTableDef, bool bMustBe3D)
		{
			// Creamos la geometria
			cFieldDef oTableField;
			// Used by OutputRecordsetDef to build sample elements. The same square serves as a
			// point, line or polygon sample, and the caller sets Type afterwards.
			cElement oElementDef = new cElement();

			// The sample shape is a closed 100 by 100 square. It has five points, and the last
			// point repeats the first at (0,0).
			oElementDef.Geometry.NumPoints = 5;
			oElementDef.Geometry.pPoints = new tPoint3D[oElementDef.Geometry.NumPoints];
			oElementDef.Geometry.pPoints[0].x =
				oElementDef.Geometry.pPoints[4].x = 0; 
			oElementDef.Geometry.pPoints[0].y =
				oElementDef.Geometry.pPoints[4].y = 0; 
			oElementDef.Geometry.pPoints[1].x = 100; 
			oElementDef.Geometry.pPoints[1].y = 0; 
			oElementDef.Geometry.pPoints[2].x = 100; 
			oElementDef.Geometry.pPoints[2].y = 100; 
			oElementDef.Geometry.pPoints[3].x = 0; 
			oElementDef.Geometry.pPoints[3].y = 100; 
			if (bMustBe3D)
			{
				// In 3D every point gets z = 100, so the ring stays closed.
				for (int i = 0; i < oElementDef.Geometry.NumPoints; i++)
					oElementDef.Geometry.pPoints[i].z = 100;
			}

			// Creamos el parrafo
			if (oTableDef != null)
			{
				// Properties follow the order of oTableDef, with each cFieldDef converted by
				// cFieldDef.ToPropertyDef.
				ArrayList oPropertyDefs = new ArrayList(oTableDef.Count);
				for (int ifld=0, iNumFlds=oTableDef.Count; ifld<iNumFlds; ifld++)
				{
					oTableField = oTableDef[ifld];
					// Only normal-type fields become properties. Without a table definition the
					// element gets a single integer "feature" property.
					if (oTableField.IsNormalType())
					{
						oPropertyDefs.Add(cFieldDef.ToPropertyDef(oTableField));
					}	
				}

				// A table definition with no normal-type fields gives an empty property array
				// rather than the single "feature" property.
				oElementDef.pProperties = (cProperty[])oPropertyDefs.ToArray(typeof(cProperty));
			}
			else
			{
				// The property starts with the new element's idFeature as its value.
				oElementDef.pProperties = new cProperty[1] { new cProperty("feature", ePropertyTypes.Integer, oElementDef.idFeature) };
			}

			return oElementDef;
		}

		/// <summary>
		/// Writes the normal-type fields of oTableDef into the cFieldDef table that the attributes
		/// grid shows. UpdateInterface calls it after every rebuild.
		/// </summary>
		private void FillDatasetFromTableDef(cFieldsDef oTableDef)
		{
			Dataset.cFieldDefDataTable oFieldDefTable = oDataSet.cFieldDef;
			// Rows are cleared first so the grid mirrors oTableDef exactly. The value order Name,
			// Type, Width must match the columns of the cFieldDef table.
			oFieldDefTable.Rows.Clear();

			// tableDef
			cFieldDef oTableField;
			for (int ifld=0, iNumFlds=oTableDef.Count; ifld<iNumFlds; ifld++)
			{
				oTableField = oTableDef[ifld];
				if (oTableField.IsNormalType())
				{
					// The type is stored as an int to match the int Type column of m_oDataTable,
					// which the combo uses as its ValueMember.
					oFieldDefTable.Rows.Add(				
						new object[] { 
							oTableField.Name,
							(int) oTableField.Type,
							oTableField.Width});
				}
			}
	
			return;
		}

		/// <summary>
		/// Crea una definicion de tabla a partir de su definicion en memoria (Dataset)
		/// </summary>
		private cFieldsDef DatasetToTableDef()
		{
			// Reads the attributes grid back into a field list. OutputRecordsetDef, the DGN point
			// connection and every format change call it, so it always reflects the latest grid
			// edits.
			cFieldsDef oTableDef = new cFieldsDef();

			// Update tableDef
			if (oDataSet!=null)
			{
				Dataset.cFieldDefDataTable oFieldDefTable = oDataSet.cFieldDef;
				for (int irow=0, iNumRows=oFieldDefTable.Rows.Count; irow<iNumRows; irow++)
				{
					object[] aRecItems = oFieldDefTable.Rows[irow].ItemArray;
					// Rows with a null item or an empty name are skipped, and a width of zero or
					// less becomes 32.
					if (aRecItems!=null && aRecItems.GetLength(0)==3 && 
						aRecItems[0]!=null && aRecItems[1]!=null && aRecItems[2]!=null)
					{						
						string sFieldname = aRecItems[0].ToString();
						// The width cell can hold any value the grid accepted, so it is converted
						// rather than cast.
						int iWidth = ClassHelper.ToInt32(aRecItems[2]);
						if (sFieldname.Length>0)
						{
							// The Type cell holds the int written by FillDatasetFromTableDef or
							// picked in the combo, and is unboxed here as ePropertyTypes. For
							// example, a row ("Name", Text, 0) becomes a Text field named Name
							// with width 32.
							oTableDef.Add(new cFieldDef(sFieldname, (ePropertyTypes) aRecItems[1], (iWidth<=0 ? 32 : iWidth)));
						}
					}
				}
			}

			// Inserting graphical parameters: Feature
			oTableDef.Insert(0, new cFieldDef("shape", ePropertyTypes.Geometry));

			// The geometry field "shape" always sits at index 0, ahead of the user fields.
			return oTableDef;
		}

		/// <summary>
		/// Actualiza el GUI en funcion de la seleccion actual
		/// </summary>
		private void UpdateInterface(ListView.SelectedListViewItemCollection oSelected, eSourceTypes eSourceType)
		{
			// Rebuilds the field list for a format. The fixed fields come first in the order
			// shape, Feature, mslink, followed by the user fields carried over from m_oTableDef.
			cFieldsDef oTableDef = new cFieldsDef();
			oTableDef.Add(new cFieldDef("shape", ePropertyTypes.Geometry));
			oTableDef.Add(new cFieldDef("Feature", ePropertyTypes.Integer));
			
			// Microstation link
			oTableDef.Add(new cFieldDef("mslink", ePropertyTypes.Integer));

			cFieldDef oFieldDef = null;
			// For example, with m_oTableDef holding shape, Feature, mslink and Name, switching to
			// GmdbFile gives shape, ObjectID, Feature, mslink and Name.
			if (m_oTableDef!=null)
			{
				// m_oTableDef also holds the fixed fields added by a previous call. ObjectID,
				// Feature and mslink are therefore skipped by name, ignoring case, so they are not
				// duplicated. Action is kept only for DvssFile.
				for (int ifld=0, iNumFlds=m_oTableDef.Count; ifld<iNumFlds; ifld++)
				{
					oFieldDef = m_oTableDef[ifld];
					if (oFieldDef.IsNormalType() && 
						string.Compare(oFieldDef.Name, "ObjectID", true)!=0 &&
						string.Compare(oFieldDef.Name, "Feature", true)!=0 &&
						string.Compare(oFieldDef.Name, "mslink", true)!=0 )
					{
						if (eSourceType == eSourceTypes.DvssFile || 
							string.Compare(oFieldDef.Name, "Action", true)!=0 )
						{
							oTableDef.Add(new cFieldDef(oFieldDef));
						}
					}
				}
			}
	
			// Filtering it
			lstGeometryTypes.Enabled = true;
			// The list is re-enabled before the switch, so only the formats listed below lock it.
			// ShapeFile has no case and keeps the list editable. No case clears the 3D box, so it
			// keeps the state the previous format left.
			eSourceTypes eSelectedSourceType = eSourceType;
			switch(eSelectedSourceType)
			{
				// Point databases always store points, so the list is fixed on "Puntos".
				case eSourceTypes.GpntFile: 
					lstGeometryTypes.SelectedIndex = 0;
					lstGeometryTypes.Enabled = false;
					break;
				case eSourceTypes.DbmsFile: 
				case eSourceTypes.GmdbFile: 
					// Database formats get ObjectID right after shape, giving shape, ObjectID,
					// Feature, mslink, then the user fields.
					oTableDef.Insert(1, new cFieldDef("ObjectID", ePropertyTypes.Integer));
					break;
                // Action goes at the end of the list, after the carried-over fields. The loop
                // above kept any earlier Action field only for this format.
                case eSourceTypes.DvssFile:
                    oTableDef.Add(new cFieldDef("Action", ePropertyTypes.Integer));
                    lstGeometryTypes.Enabled = false;
                    break;
				// Index 2 with 3D checked matches the PolygonZ that the GeometryType getter forces
				// for this format.
				case eSourceTypes.MdtsFile:
					chkGeometry3D.Checked = true;
					lstGeometryTypes.SelectedIndex = 2;
					lstGeometryTypes.Enabled = false;
					break;
				case eSourceTypes.DigiFile:
				case eSourceTypes.FiccFile:
				case eSourceTypes.KmlsFile:
					chkGeometry3D.Checked = true;
					lstGeometryTypes.Enabled = false;
					break;
				case eSourceTypes.PxyzFile:
					chkGeometry3D.Checked = true;
					lstGeometryTypes.SelectedIndex = 0;
					lstGeometryTypes.Enabled = false;
					break;
				// These drawing formats lock the list but keep the 3D box as it was. GeometryType
				// reports MultiPatch for them.
				case eSourceTypes.DgnsFile: 
				case eSourceTypes.DxfsFile: 
				case eSourceTypes.DwgsFile:
					lstGeometryTypes.Enabled = false;
					break;
			}

			// Warning DGN
			if (oSelected!=null && oSelected.Count>0 && oSelected[0].ImageIndex == 1)
			{
				// Only the item with image 1 shows the warning. The other DGN item, image 8,
				// shares the DgnsFile tag but shows no warning.
				lblWarningDGN.Visible = true;
			}
			else
			{
				lblWarningDGN.Visible = false;
			}

			// Saving it
			m_oTableDef = oTableDef;

			// Updating UI
			FillDatasetFromTableDef(oTableDef);

			// oTableDef always holds at least three fields here, so only an Unknown source type
			// disables Accept.
			this.cmdAccept.Enabled = (eSelectedSourceType != eSourceTypes.Unknown && oTableDef.Count>0);
		}

		/// <summary>
		/// Prepares all dialog state, in an order that matters: first the format list, then the
		/// type lookup, the parameter rows, the seed's fields, the format selection (which fills
		/// the attributes grid) and finally the geometry kind.
		/// </summary>
		private void InitializeData(string sSeedSourceName, IGisRecordset oSeedRecordsetDef, Hashtable oUserParameters)
		{
			// The false argument is passed as is to the component check. When the check fails, DWG
			// is no longer offered as a format.
			if (!cDwgFileIO.CheckComponentHandler(false))
			{
				// The DWG item is removed when its component check fails. The break ends the loop
				// at once because the collection being enumerated has changed.
				foreach (ListViewItem oItem in lstFormats.Items)
				{
					if ((eSourceTypes) oItem.Tag == eSourceTypes.DwgsFile)
					{
						lstFormats.Items.Remove(oItem);
						break;
					}
				}
			}

			// Properties table data
			m_oDataTable = new System.Data.DataTable("PropertyTpes");
			// This is the lookup table for the Type column's combo box, whose ValueMember is Type
			// and DisplayMember is Description.
			m_oDataTable.Columns.Add(new System.Data.DataColumn("Type", typeof(int)));
			m_oDataTable.Columns.Add(new System.Data.DataColumn("Description", typeof(string)));
			m_oDataTable.Rows.Add(new object[] { (int)ePropertyTypes.Integer, ResourceHelper.GetString("PropertyTypes.IntegerLabel") });
			m_oDataTable.Rows.Add(new object[] { (int)ePropertyTypes.Double, ResourceHelper.GetString("PropertyTypes.DoubleLabel") });
			m_oDataTable.Rows.Add(new object[] { (int)ePropertyTypes.Text, ResourceHelper.GetString("PropertyTypes.StringLabel") });
			// The combo column maps the int Type cells to the localized labels in this table.
			dataGridComboBoxColumn1.DataSource = m_oDataTable;

			// Parameters
			Dataset.cParameterDefDataTable oParameterDefTable = oDataSet.cParameterDef;
			// A null or empty hashtable leaves the parameters grid empty.
			if (oUserParameters!=null)
			{
				if (oUserParameters.Count > 0)
				{
					IDictionaryEnumerator oEnumerator = oUserParameters.GetEnumerator();
					while( oEnumerator.MoveNext() )
					{
						// Rows follow the hashtable's enumeration order, which is not the order in
						// which the entries were added.
						oParameterDefTable.Rows.Add(				
							new object[] { 
								oEnumerator.Key.ToString(),
								oEnumerator.Value.ToString()});
					}
				}
			}

			// Data source
			if (sSeedSourceName!=null && sSeedSourceName.Length>0)
			{
				m_sSeedSourceName = sSeedSourceName;
			}
			// A seed whose source type cannot be recognised also gives Unknown here and falls back
			// to DbmsFile below.
			eSourceTypes eSourceType = ((sSeedSourceName!=null && sSeedSourceName.Length>0) ? IGisRecordset.TypeOfSource(sSeedSourceName) : eSourceTypes.Unknown);
			// The seed's fields are taken before the format is selected, because selecting it
			// fills the attributes grid from m_oTableDef.
			m_oTableDef = (oSeedRecordsetDef!=null ? new cFieldsDef(oSeedRecordsetDef.GetTableDef()) : null);
			// Without a recognisable seed the dialog starts on the spatial database format.
			this.SourceType = (eSourceType!=eSourceTypes.Unknown ? eSourceType : eSourceTypes.DbmsFile);
			// "Puntos" is picked after the format has been applied, so it replaces any index
			// UpdateInterface chose; for MdtsFile, 2 becomes 0. The GeometryType getter still
			// forces the kind for such formats, and a seed then resets the list through the
			// setter.
			this.lstGeometryTypes.SelectedIndex = 0;

			// Initial RecordsetDef
			if (oSeedRecordsetDef!=null)
			{
				// Geometry Tab.
				this.GeometryType = oSeedRecordsetDef.GetShapeType();
			}

			// Extra Option Tip
			oToolTip.SetToolTip(lblCaption1, oToolTip.GetToolTip(oDataParameters));
			// The tab and its caption show the same parameter tip as the grid.
			oToolTip.SetToolTip(tabUserParameters, oToolTip.GetToolTip(oDataParameters));
		
			// Other initialization...
			oTopmostPanel.Hide();
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Muestra el dialogo y realiza la carga interna si se ha indicado un id. y no se ha cancelado el dialogo
		/// </summary>
		public new virtual DialogResult ShowDialog(System.Windows.Forms.IWin32Window owner)
		{
			// Initial data
			m_sOutputSourceName = string.Empty;

			// Showing dialog
			DialogResult eResult = (owner!= null ? base.ShowDialog(owner) : base.ShowDialog());
			// OutputSourceName was cleared before showing, so every path below that returns Cancel
			// leaves it empty.
			if (eResult == DialogResult.OK) 
			{
				// For file formats this receives a file dialog filter string. The database formats
				// leave it empty and get their output name from a connection dialog instead.
				string sTmpDescription = string.Empty;

				// Checking table name
				string sTableName = (m_sSeedSourceName!=null ? IGisRecordset.ExtractTableName(m_sSeedSourceName) : null);

				// Typing
				eSourceTypes eSourceType = SourceType;
				// A source type with no case here leaves both the description and OutputSourceName
				// empty, and OK is still returned.
				switch(eSourceType)
				{
					// Each file format maps to a filter resource. ShowDialog uses it both as the
					// save-dialog filter and, in preserve mode, to derive the output extension.
					case eSourceTypes.ShapeFile: 
						sTmpDescription = ResourceHelper.GetString("Documents.FileFilterExtension_SHP");
						break;
					case eSourceTypes.MdtsFile: 
						sTmpDescription = ResourceHelper.GetString("Documents.FileFilterExtension_MDT");
						break;
					case eSourceTypes.DigiFile: 
						sTmpDescription = ResourceHelper.GetString("Documents.FileFilterExtension_BIN");
						break;
                    case eSourceTypes.DvssFile: 
					    sTmpDescription = ResourceHelper.GetString("Documents.FileFilterExtension_DVS");
						break;
					case eSourceTypes.DxfsFile: 
						sTmpDescription = ResourceHelper.GetString("Documents.FileFilterExtension_DXF");
						break;
					case eSourceTypes.DwgsFile: 
						sTmpDescription = ResourceHelper.GetString("Documents.FileFilterExtension_DWG");
						break;
					case eSourceTypes.DgnsFile: 
						sTmpDescription = ResourceHelper.GetString("Documents.FileFilterExtension_DGN");
						break;
					case eSourceTypes.PxyzFile: 
						sTmpDescription = ResourceHelper.GetString("Documents.FileFilterExtension_XYZ");
						break;
					case eSourceTypes.FiccFile: 
						sTmpDescription = ResourceHelper.GetString("Documents.FileFilterExtension_FIC");
						break;
					case eSourceTypes.KmlsFile: 
						sTmpDescription = ResourceHelper.GetString("Documents.FileFilterExtension_KML");
						break;
					case eSourceTypes.GpntFile: 
						// The point-database connection name is built from the current attribute
						// fields, so the grid is read back here.
						cDbmsConnectionDlg oGpntConnectionDlg = new cDbmsConnectionDlg(eSourceType, false, sTableName);
						oGpntConnectionDlg.PreserveFeature = this.IsPreservedFeature;
						// Cancelling the connection dialog turns the whole result into Cancel,
						// even though the user accepted this dialog.
						if (oGpntConnectionDlg.ShowDialog() != DialogResult.OK) return DialogResult.Cancel;
						m_sOutputSourceName = oGpntConnectionDlg.GetPntFeatureConnectionName(this.DatasetToTableDef());
						break;
					case eSourceTypes.DbmsFile: 
					case eSourceTypes.GmdbFile: 
						// The table name taken from the seed is offered as the default in the
						// connection dialog. It is null only when the seed name is null.
						cDbmsConnectionDlg oConnectionDlg = new cDbmsConnectionDlg(eSourceType, false, sTableName);
						oConnectionDlg.PreserveFeature = this.IsPreservedFeature;
						if (oConnectionDlg.ShowDialog() != DialogResult.OK) return DialogResult.Cancel;
						m_sOutputSourceName = oConnectionDlg.GetFeatureConnectionName();
						break;
				}

				// Open Directory
				if (sTmpDescription.Length>0)
				{
					// This defaults to the current folder unless the seed is a file source.
					string sOpenDir = Environment.CurrentDirectory;
					// The seed's folder is used only when the seed is a file source. A database
					// seed keeps the current folder.
					if (m_sSeedSourceName!=null && m_sSeedSourceName.Length>0 && 
						IGisRecordset.IsKindOfSourceFile(m_sSeedSourceName) )
					{
						sOpenDir = Path.GetDirectoryName(m_sSeedSourceName);
					}

					if (this.IsPreservedFeature)
					{
						// Showing new directory output dialog
						FolderBrowserDialog oFolderDlg = new FolderBrowserDialog();
						oFolderDlg.Description = ResourceHelper.GetString("Documents.FolderTitle"); 
						oFolderDlg.ShowNewFolderButton = true;
						// The folder dialog starts at the seed's folder.
						oFolderDlg.SelectedPath = Path.GetDirectoryName(m_sSeedSourceName);
						if (oFolderDlg.ShowDialog()!=DialogResult.OK || 
							oFolderDlg.SelectedPath == null || oFolderDlg.SelectedPath.Length<=0 )
						{
							return DialogResult.Cancel;
						}

						// Creating the output name
						sTmpDescription = sTmpDescription.Substring(sTmpDescription.LastIndexOf('|')+2);
						// The substring keeps the text after the last '|' minus its first
						// character. For a filter ending in "|*.shp" this gives ".shp", which is
						// appended after the marker in the chosen folder.
						m_sOutputSourceName = FileHelper.NormalizeDirectory(oFolderDlg.SelectedPath) +
							"$PRESERVE_FEATURE$" +
							sTmpDescription;
					}
					else
					{
						// Showing new file output dialog
						SaveFileDialog oFileDlg = new SaveFileDialog();
						// The save dialog offers the seed's table name in the seed's folder, with
						// the filter entry chosen by FileHelper.GetFilterIndex from that name and
						// the filter.
						oFileDlg.InitialDirectory = sOpenDir;
						oFileDlg.Title = ResourceHelper.GetString("Documents.FilterTitleOut");
						oFileDlg.FileName = IGisRecordset.ExtractTableName(m_sSeedSourceName);
						oFileDlg.Filter = sTmpDescription;
						oFileDlg.FilterIndex = FileHelper.GetFilterIndex(oFileDlg.FileName, sTmpDescription);
						oFileDlg.OverwritePrompt = true;
						if (oFileDlg.ShowDialog()!=DialogResult.OK || 
							oFileDlg.FileName == null || oFileDlg.FileName.Length<=0 )
						{
							return DialogResult.Cancel;
						}
						m_sOutputSourceName = oFileDlg.FileName;
					}
				}
			}
			// This is OK or Cancel from the main dialog; every sub-dialog that was cancelled has
			// already returned Cancel above.
			return eResult;
		}
		
		/// <summary>
		/// Muestra el dialogo y realiza la carga interna si se ha indicado un id. y no se ha cancelado el dialogo
		/// </summary>
		public new virtual DialogResult ShowDialog()
		{
			// A null owner makes the overload call the parameterless base ShowDialog.
			return ShowDialog(null);
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// Nombre del origen de datos de salida seleccionado
		/// </summary>
		public string OutputSourceName
		{
			// Empty after Cancel, and also after OK for a format that has no case in ShowDialog.
			get
			{
				return m_sOutputSourceName;
			}
		}

		/// <summary>
		/// Definicion del recordset de salida segun la geometria y atributos indicados
		/// </summary>
		public IGisRecordset OutputRecordsetDef
		{
			get
			{
				// Built fresh from the controls on every read, so it reflects the format, geometry
				// kind, 3D box and grid as they stand when read.
				eShapeFileType nGeometryType = this.GeometryType;
				// The field list starts with the shape geometry field, followed by the user fields
				// in grid order.
				cFieldsDef oTableDef = DatasetToTableDef();
				bool bMustBe3D = chkGeometry3D.Checked;
				cElements oElements = new cElements();
				cElement oElementDef = CreateElementDef(oTableDef, bMustBe3D);

				// Point, line and polygon types give one sample element. Any other type gives a
				// polygon sample ahead of the line sample.
				if (IGisRecordset.IsPointType(nGeometryType))
				{
					oElementDef.Type = eGeometryTypes.Point;
				}
				else if (IGisRecordset.IsLineType(nGeometryType))
				{
					oElementDef.Type = eGeometryTypes.Line;
				}
				else if (IGisRecordset.IsPolygonType(nGeometryType))
				{
					oElementDef.Type = eGeometryTypes.Polygon;
				}
				else
				{
					// For example, the drawing formats report MultiPatch, which gives two
					// elements: a polygon square followed by a line square, both with the same
					// fields.
					oElementDef.Type = eGeometryTypes.Polygon;
					oElements.Add(oElementDef);
					oElementDef = CreateElementDef(oTableDef, bMustBe3D);
					oElementDef.Type = eGeometryTypes.Line;
				}
				oElements.Add(oElementDef);

				// The recordset wraps the sample elements together with the same field list that
				// was used to build their properties.
				return new IMemRecordset(oElements, false, oTableDef);
			}
		}

		/// <summary>
		/// Parametros de usuario especificos del formato
		/// </summary>
		public Hashtable OutputUserParameters
		{
			get
			{
				// Builds a name to value table from the parameters grid. Rows come from the
				// constructor, from the menu items and from the cell-file panel.
				Hashtable oParameters = new Hashtable();
				Dataset.cParameterDefDataTable oParameterDefTable = oDataSet.cParameterDef;
				// Pending grid edits are committed before the rows are read.
				oParameterDefTable.AcceptChanges();

				for (int irow=0, iNumRows=oParameterDefTable.Rows.Count; irow<iNumRows; irow++)
				{
					object[] aRecItems = oParameterDefTable.Rows[irow].ItemArray;
					if (aRecItems!=null && aRecItems.GetLength(0)==2 && 
						aRecItems[0]!=null && aRecItems[1]!=null)
					{
						string sName = aRecItems[0].ToString();
						string sValue = aRecItems[1].ToString();
						// Empty names or values are skipped, and for a repeated name the first row
						// wins. Choosing a menu option again adds a row but does not replace the
						// earlier one.
						if (sName.Length>0 && sValue.Length>0 && !oParameters.ContainsKey(sName))
						{
							oParameters.Add(sName, sValue);
						}
					}
				}

				// DGN v8
				ListView.SelectedListViewItemCollection oSelected = lstFormats.SelectedItems;
				// Image index 8 identifies the second DGN item, since both DGN items carry the
				// same DgnsFile tag.
				if (oSelected!=null && oSelected.Count>0 && oSelected[0].ImageIndex == 8)
				{
					// This value is stored as the integer 1, unlike the string values taken from
					// the grid.
					oParameters.Add("dgnv8", 1);
				}

				// Callers get null rather than an empty table when no parameter was given.
				if (oParameters.Count<=0)
				{
					return null;
				}
				return oParameters;
			}
		}

		/// <summary>
		/// Runs from the floating panel. It first asks for the program path if that is still
		/// unknown, then for the cell file, and adds both paths to the parameters grid.
		/// </summary>
		private void cmdSelectCellFile_Click(object sender, System.EventArgs e)
		{
			string sDefaultDir = Environment.CurrentDirectory;
			// The folder of the previous cell file is used as the starting folder only if that
			// file still exists.
			if (File.Exists(txtCellFile.Text))
			{
				sDefaultDir = Path.GetDirectoryName(txtCellFile.Text);
			}
				
			// One dialog object serves both prompts, and its settings are overwritten before the
			// second prompt.
			OpenFileDialog oFileDlg = new OpenFileDialog();

			// Checks UstationFile
			if (txtUstationFile.Text.Length <= 0)
			{
				// The program path is asked for only while its box is empty. Cancelling it hides
				// the panel without touching the cell file.
				oFileDlg.InitialDirectory = sDefaultDir;
				oFileDlg.Title = ResourceHelper.GetString("FileFactory.FilterExeTitle");
				oFileDlg.Filter = ResourceHelper.GetString("FileFactory.FilterExeExtensions");
				oFileDlg.FilterIndex = 0;
				oFileDlg.FileName = "ustation.exe";
				oFileDlg.CheckFileExists = true;
				// CheckFileExists already makes the dialog reject missing files; File.Exists
				// repeats the check on the returned name.
				if (oFileDlg.ShowDialog()!=DialogResult.OK || !File.Exists(oFileDlg.FileName) )
				{
					oTopmostPanel.Hide();
					return;
				}
				txtUstationFile.Text = oFileDlg.FileName;
			}

			// Sets CellFile
			oFileDlg.InitialDirectory = sDefaultDir;
			oFileDlg.Title = ResourceHelper.GetString("FileFactory.FilterCllTitle");
			oFileDlg.Filter = ResourceHelper.GetString("FileFactory.FilterCllExtensions");
			oFileDlg.FilterIndex = 0;
			oFileDlg.FileName = txtCellFile.Text;
			oFileDlg.CheckFileExists = true;
			// Cancelling here still hides the panel below, but it keeps any program path that was
			// just picked.
			if (oFileDlg.ShowDialog()==DialogResult.OK && File.Exists(oFileDlg.FileName) )
			{
				txtCellFile.Text = oFileDlg.FileName;

				// One by one
				if (txtCellFile.Text.Length>0 && txtUstationFile.Text.Length>0)
				{
					// Updating the parameters table
					Dataset.cParameterDefDataTable oParameterDefTable = oDataSet.cParameterDef;
					// Both rows are added together, and only when both paths are set.
					System.Data.DataRowCollection oRows = oParameterDefTable.Rows;

					oRows.Add(new object[] { "CellFile", txtCellFile.Text });
					oRows.Add(new object[] { "UstationFile", txtUstationFile.Text });
				}
			}

			// Hide it
			oTopmostPanel.Hide();
		}

		/// <summary>
		/// Adds an IgnoreCMPX row with the value "1". The tooltip lists this same name and value
		/// form.
		/// </summary>
		private void mnSkipCMPXA_Click(object sender, System.EventArgs e)
		{
			// Updating the parameters table
			Dataset.cParameterDefDataTable oParameterDefTable = oDataSet.cParameterDef;
			oParameterDefTable.Rows.Add(
				new object[] { 
					"IgnoreCMPX",
					"1"});
		}

		/// <summary>
		/// Adds an IgnoreXYZID row with the value "1", in the same form as IgnoreCMPX.
		/// </summary>
		private void mnSkipXYZID_Click(object sender, System.EventArgs e)
		{
			// Updating the parameters table
			Dataset.cParameterDefDataTable oParameterDefTable = oDataSet.cParameterDef;
			oParameterDefTable.Rows.Add(
				new object[] { 
					"IgnoreXYZID",
					"1"});
		}

		/// <summary>
		/// Prompts with "1000.0" as the default answer. An empty or null answer adds no row.
		/// </summary>
		private void mnPrecision_Click(object sender, System.EventArgs e)
		{
			// Asking for the precision
			string sPrecision = InputTextDlg.InputText(ResourceHelper.GetString("Fields.PromptPrecision"), 
				ResourceHelper.GetString("Application.Title"), "1000.0");
			if (sPrecision!=null && sPrecision.Length>0)
			{
				// Updating the parameters table
				Dataset.cParameterDefDataTable oParameterDefTable = oDataSet.cParameterDef;
				// The value goes through a double and back to text with
				// ClassHelper.EngCultureInfo, so the stored number does not follow the user's
				// culture.
				oParameterDefTable.Rows.Add(
					new object[] { 
						"Precision",
						Convert.ToString(ClassHelper.ToDouble(sPrecision), ClassHelper.EngCultureInfo)});
			}
		}

		/// <summary>
		/// Asks for a point and stores its ToParsedString text as Origin. The tooltip shows the
		/// expected form as three comma-separated numbers.
		/// </summary>
		private void mnOrigin_Click(object sender, System.EventArgs e)
		{
			// Getting the origin
			tPoint3D oOrigin = tPoint3D.Empty;
			// tPoint3D.Empty is passed by ref as the starting point, and the entered point comes
			// back in oOrigin.
			if (PointDlg.InputPoint(string.Empty, true, ref oOrigin) == DialogResult.OK)
			{
				// Updating the parameters table
				Dataset.cParameterDefDataTable oParameterDefTable = oDataSet.cParameterDef;
				oParameterDefTable.Rows.Add(
					new object[] { 
						"Origin",
						oOrigin.ToParsedString()});
			}
		}

		/// <summary>
		/// Adds the chosen seed file path as the SeedFile parameter. The dialog starts in the
		/// current folder.
		/// </summary>
		private void mnSeedFile_Click(object sender, System.EventArgs e)
		{
			// Filtering input files...
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.InitialDirectory = Environment.CurrentDirectory;
			dlg.Title = ResourceHelper.GetString("Documents.FilterTitle");
			dlg.Filter = ResourceHelper.GetString("Documents.FilterExtensions");
			// The dummy .dgn name only selects the DGN entry in the filter list.
			dlg.FilterIndex = FileHelper.GetFilterIndex("C:/tt.dgn", dlg.Filter);
			dlg.CheckFileExists = true;
			if (dlg.ShowDialog() == DialogResult.OK && File.Exists(dlg.FileName)) 
			{
				// Updating the parameters table
				Dataset.cParameterDefDataTable oParameterDefTable = oDataSet.cParameterDef;
				oParameterDefTable.Rows.Add(				
					new object[] { 
						"SeedFile",
						dlg.FileName});
			}
		}

		/// <summary>
		/// Does not add parameters itself. It pre-fills the program path when it can be located and
		/// then shows the floating panel, whose button adds the CellFile and UstationFile rows.
		/// </summary>
		private void mnCellFile_Click(object sender, System.EventArgs e)
		{
			// Localize ustation.exe
			string sUstationFile = cDgnFileIO.LocateUstationFile(string.Empty);
			// If the program cannot be located, the text box keeps its earlier value, and an empty
			// box makes the panel's button ask for the program first.
			if (File.Exists(sUstationFile))
			{
				txtUstationFile.Text = sUstationFile;
			}
			
			// Showing topmost panel
			Point ptMouse = Control.MousePosition;
			// The panel's top-left is placed 10 px left of and 30 px above the pointer, so the
			// pointer starts inside the 364x96 panel. MouseLeave hides the panel as soon as the
			// pointer leaves it.
			ptMouse.Offset(-10, -30);
			// The screen point is converted to the coordinates of the parameters tab, which holds
			// the panel.
			oTopmostPanel.Location = this.tabUserParameters.PointToClient(ptMouse);
			oTopmostPanel.Visible = true;
		}

		private void mnUtxtView_Click(object sender, System.EventArgs e)
		{
			// Updating the parameters table
			Dataset.cParameterDefDataTable oParameterDefTable = oDataSet.cParameterDef;
			oParameterDefTable.Rows.Add(
				new object[] { 
					"TextsForUsview",
					"true"});
		}

		private void oTopmostPanel_OnMouseEnter(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Hiding on leave makes the panel vanish as soon as the pointer leaves it, even in the
		/// middle of editing the cell-file path.
		/// </summary>
		private void oTopmostPanel_OnMouseLeave(object sender, System.EventArgs e)
		{
			oTopmostPanel.Visible = false;
		}
		#endregion
	}
}
