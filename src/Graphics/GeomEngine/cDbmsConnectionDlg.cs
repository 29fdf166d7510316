/*
 * Shows a Windows Forms dialog where the user picks where feature classes are stored: an .mdb
 * database file, a point file, or a server given by host, database, user and password. On Accept
 * it lists the features found there. In open mode the user then picks one from a list; in create
 * mode the user types a new name, which must not clash with any listed feature, ignoring case. The
 * last entries and the chosen type live in static fields, so they outlive each dialog and are
 * shared by every instance. The getters read those statics, plus this instance's feature class and
 * canceled flag, and are meant to be called after ShowDialog returns.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;

using LORVETEC.Data;
using LORVETEC.Forms;

namespace LORVETEC.Graphics.GeomEngine
{
    /// <summary>
    /// Diálogo de selección de la conexión a la base de datos de features.
    /// </summary>
    public class cDbmsConnectionDlg : System.Windows.Forms.Form
    {
        /// <summary>
        /// Controls built by InitializeComponent, which loads their layout from resources; the
        /// handlers below read their text and switch their Enabled state as the selected type
        /// changes.
        /// </summary>
        private System.Windows.Forms.Button cmdCancel;
        private System.Windows.Forms.Button cmdAccept;
        private System.Windows.Forms.PictureBox pctPictureBox;
        private System.Windows.Forms.ToolTip oToolTip;
        private System.Windows.Forms.GroupBox frmFrame;
        private System.Windows.Forms.RadioButton optGmdbType;
        private System.Windows.Forms.RadioButton optDbmsType;
        private System.Windows.Forms.TextBox txtSdeHostName;
        private System.Windows.Forms.TextBox txtSdeDatabase;
        private System.Windows.Forms.TextBox txtSdePassword;
        private System.Windows.Forms.TextBox txtSdeUsername;
        private System.Windows.Forms.Label lblCaption0;
        private System.Windows.Forms.Label lblCaption1;
        private System.Windows.Forms.Label lblCaption2;
        private System.Windows.Forms.Label lblCaption3;
        /// <summary>
        /// The designer starts it checked; open mode checks it again on each show, and create mode
        /// clears and locks it.
        /// </summary>
        private System.Windows.Forms.CheckBox chkReadOnly;
        private System.Windows.Forms.Button cmdSelectGmdbFileName;
        private System.Windows.Forms.TextBox txtGmdbFileName;
        private System.Windows.Forms.RadioButton optGpntType;
        private System.Windows.Forms.Button cmdSelectGpntFileName;
        private System.Windows.Forms.TextBox txtGpntFileName;

        /// <summary>
        /// Variable del diseñador requerida.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// When true, Accept skips the feature list and the name prompt.
        /// </summary>
        public bool PreserveFeature = false;
        /// <summary>
        /// Unknown means open mode; any of the three real types means create mode for that type.
        /// Both the file-pick handlers and Accept branch on it.
        /// </summary>
        private eSourceTypes m_eCreateSource = eSourceTypes.Unknown;
        /// <summary>
        /// Passed as the feature class name to the connection builders. The create constructor can
        /// preset it, and Accept replaces it with the picked, typed or preserve name. A cancelled
        /// or blank create prompt sets it to empty.
        /// </summary>
        private string m_sFeatureClass = string.Empty;
        /// <summary>
        /// This default is not applied to the options until the property is assigned.
        /// </summary>
        private eSourceTypes m_eAvailableSourceTypes = eSourceTypes.GpntFile;

        /// <summary>
        /// One path shared by both file types. Accept and Cancel save into it only the box that
        /// matches the type at that moment, and the server type leaves it untouched.
        /// </summary>
        private static string ms_sMdbFileName = string.Empty;
        /// <summary>
        /// Remembered server entries: the host starts as the machine name, the database and user as
        /// "sde", and the password as empty. Both Accept and Cancel overwrite them from the boxes.
        /// </summary>
        private static string ms_sSdeHostName = System.Environment.MachineName;
        private static string ms_sSdeDatabase = "sde";
        private static string ms_sSdeUsername = "sde";
        private static string ms_sSdePassword = string.Empty;
        /// <summary>
        /// Index of the chosen source: 0 database file, 1 point file, 2 server. It is static, so it
        /// outlives the dialog and every instance's getters read the latest value. Opening another
        /// dialog changes what an earlier one returns.
        /// </summary>
        private static int ms_iDbmsIxTYPE = 0;
        /// <summary>
        /// Stays true until Accept finishes with a feature class chosen or named.
        /// </summary>
        private bool m_bCanceled = true;

        /// <summary>
        /// Create the dialog for opening or saving the file generically.
        /// </summary>
        public cDbmsConnectionDlg(bool bShowReadOnly)
        {
            //
            // Necesario para admitir el Diseñador de Windows Forms
            //
            ResourceHelper.InitResourceHelper("LORVETEC.Graphics.GeomEngine");
            // Must run before InitializeData, which writes to the controls created here.
            InitializeComponent();
            // Unknown means open mode: the user picks an existing feature class instead of naming
            // a new one.
            this.InitializeData(eSourceTypes.Unknown, null);
            // Only visibility is set here; InitializeData has already set the check box's Checked
            // and Enabled state for the mode.
            this.chkReadOnly.Visible = bShowReadOnly;
        }

        /// <summary>
        /// Create the dialog for creating a new mdb container for the feature class.
        /// </summary>
        public cDbmsConnectionDlg(eSourceTypes eCreateSourceType, bool bShowReadOnly, string sFeatureClass)
        {
            // Any other value, Unknown included, becomes GmdbFile, so this constructor always
            // opens in create mode.
            if (eCreateSourceType != eSourceTypes.GmdbFile &&
                eCreateSourceType != eSourceTypes.GpntFile &&
                eCreateSourceType != eSourceTypes.DbmsFile)
            {
                eCreateSourceType = eSourceTypes.GmdbFile;
            }

            //
            // Necesario para admitir el Diseñador de Windows Forms
            //
            ResourceHelper.InitResourceHelper("LORVETEC.Graphics.GeomEngine");
            InitializeComponent();
            // In create mode only the option for the target type ends up checked and enabled. In
            // open mode the remembered type is restored instead.
            this.InitializeData(eCreateSourceType, sFeatureClass);
            this.chkReadOnly.Visible = bShowReadOnly;
        }

        /// <summary>
        /// Create the dialog for creating a new mdb container for the feature class.
        /// </summary>
        public cDbmsConnectionDlg(eSourceTypes eCreateSourceType, bool bShowReadOnly)
            : this(eCreateSourceType, bShowReadOnly, null)
        { }

        /// <summary>
        /// Limpiar los recursos que se estén utilizando.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components holds the tooltip. It is disposed only on an explicit dispose, before the
            // base form releases its own controls.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Propiedades

        /// <summary>
        /// Example: assigning GmdbFile leaves only optGmdbType enabled. If optGpntType was checked,
        /// it stays checked but greyed out, and the static index still says point file.
        /// </summary>
        public eSourceTypes AvailableSourceTypes
        {
            set
            {
                this.m_eAvailableSourceTypes = value;
                // Only enables or disables the options; the checked option is left as it is.
                // Assigning after construction also overrides the enabling set up for create mode.
                // eSourceTypes is not a flags enum, so only the option of the given type is enabled.
                this.optDbmsType.Enabled = this.m_eAvailableSourceTypes == eSourceTypes.DbmsFile;
                this.optGmdbType.Enabled = this.m_eAvailableSourceTypes == eSourceTypes.GmdbFile;
                this.optGpntType.Enabled = this.m_eAvailableSourceTypes == eSourceTypes.GpntFile;
            }
            get { return this.m_eAvailableSourceTypes; }
        }

        #endregion
        #region EventHandlers

        /// <summary>
        /// Fires for the option that loses the check and for the one that gains it. Each call
        /// re-reads all three options, so the calls made during one switch settle on the option
        /// that ends up checked.
        /// </summary>
        private void optGmdbType_CheckedChanged(object sender, System.EventArgs e)
        {
            this.UpdateDatabaseType();
            // UpdateDatabaseType runs first so the enabling below follows the new index. All three
            // options share this handler; if none is checked the index keeps its previous value.
            this.txtGmdbFileName.Enabled = this.cmdSelectGmdbFileName.Enabled = ms_iDbmsIxTYPE == 0;
            // Example: with index 2 the four server boxes are enabled, and both file boxes and
            // their browse buttons are disabled.
            this.txtGpntFileName.Enabled = this.cmdSelectGpntFileName.Enabled = ms_iDbmsIxTYPE == 1;
            this.txtSdeHostName.Enabled  = this.txtSdeDatabase.Enabled = this.txtSdeUsername.Enabled = this.txtSdePassword.Enabled = ms_iDbmsIxTYPE == 2;
        }

        /// <summary>
        /// Forwards so every option runs the same index update and input enabling.
        /// </summary>
        private void optDbmsType_CheckedChanged(object sender, System.EventArgs e)
        {
            this.optGmdbType_CheckedChanged(sender, e);
        }
        /// <summary>
        /// Same forwarding as for the server option.
        /// </summary>
        private void optGpntType_CheckedChanged(object sender, System.EventArgs e)
        {
            this.optGmdbType_CheckedChanged(sender, e);
        }

        private void txtGmdbFileName_TextChanged(object sender, System.EventArgs e)
        {
            // Accept stays enabled while any of the three boxes has text, whichever type is
            // selected. In open mode the host box is filled from the remembered host name, which
            // starts as the machine name.
            this.cmdAccept.Enabled = (this.txtGmdbFileName.Text.Length > 0 ||
                                      this.txtGpntFileName.Text.Length > 0 ||
                                      this.txtSdeHostName.Text.Length > 0);
        }

        /// <summary>
        /// Forwards to the shared check. The database, user and password boxes have no TextChanged
        /// handler, so they never affect whether Accept is enabled.
        /// </summary>
        private void txtGpntFileName_TextChanged(object sender, System.EventArgs e)
        {
            this.txtGmdbFileName_TextChanged(sender, e);
        }
        private void txtSdeHostName_TextChanged(object sender, System.EventArgs e)
        {
            this.txtGmdbFileName_TextChanged(sender, e);
        }

        /// <summary>
        /// Open mode browses for an existing database with an open dialog seeded from the current
        /// box; create mode uses a save dialog, so the file need not exist yet. An invalid pick
        /// shows a warning and leaves the box unchanged.
        /// </summary>
        private void cmdSelectGmdbFileName_Click(object sender, System.EventArgs e)
        {
            if (this.m_eCreateSource == eSourceTypes.Unknown)
            {
                OpenFileDialog myDlg = new OpenFileDialog();
                myDlg.InitialDirectory = System.Environment.CurrentDirectory;
                myDlg.Title = ResourceHelper.GetString("Documents.FilterDBTitle");
                myDlg.Filter = ResourceHelper.GetString("Documents.FilterDBExtensions");
                myDlg.FilterIndex = 0;
                myDlg.RestoreDirectory = true;
                myDlg.ShowReadOnly = true;
                // Seeds the file dialog's read-only box from the form's check box so both start
                // the same.
                myDlg.ReadOnlyChecked = this.chkReadOnly.Checked;
                myDlg.FileName = this.txtGmdbFileName.Text;
                // Open mode accepts only an existing file with the .mdb extension, compared
                // ignoring case. The read-only choice made in the file dialog is carried back to
                // chkReadOnly.
                if (myDlg.ShowDialog() == DialogResult.OK)
                {
                    // Validate the selection
                    if (!File.Exists(myDlg.FileName) ||
                        String.Compare(Path.GetExtension(myDlg.FileName), ".mdb", true) != 0)
                    {
                        MessageBox.Show(ResourceHelper.GetString("Documents.InvalidObject"),
                            ResourceHelper.GetString("Application.Title"),
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        // Leaves both the box and the read-only choice as they were before
                        // browsing.
                        return;
                    }
                    // All right
                    this.chkReadOnly.Checked = myDlg.ReadOnlyChecked;
                    // Setting Text raises TextChanged, which re-enables Accept.
                    this.txtGmdbFileName.Text = myDlg.FileName;
                }
            }
            else
            {
                // Create mode checks only the extension, so a name for a file that does not yet
                // exist is accepted.
                SaveFileDialog myDlg = new SaveFileDialog();
                myDlg.InitialDirectory = System.Environment.CurrentDirectory;
                myDlg.Title = ResourceHelper.GetString("Documents.FilterDBTitle");
                myDlg.Filter = ResourceHelper.GetString("Documents.FilterDBExtensions");
                myDlg.FilterIndex = 0;
                myDlg.RestoreDirectory = true;
                // With no overwrite prompt, an existing .mdb can be chosen in create mode without
                // warning. Its features are then listed on Accept for the duplicate check.
                myDlg.OverwritePrompt = false;
                myDlg.ShowDialog();
                // FileName is never set before ShowDialog, so it stays empty when the user
                // cancels; the dialog result itself is not read.
                if (myDlg.FileName != null &&  // Not Cancel
                    myDlg.FileName.Length > 0)
                {
                    // Validate the selection
                    if (String.Compare(Path.GetExtension(myDlg.FileName), ".mdb", true) != 0)
                    {
                        // Example: "roads.MDB" passes because the extension compare ignores case,
                        // while "roads.txt" is rejected here.
                        MessageBox.Show(ResourceHelper.GetString("Documents.InvalidObject"),
                            ResourceHelper.GetString("Application.Title"),
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    // All right
                    this.txtGmdbFileName.Text = myDlg.FileName;
                }
            }
        }

        /// <summary>
        /// Same flow as the database browse, but it reads and writes the point-file box.
        /// </summary>
        private void cmdSelectGpntFileName_Click(object sender, System.EventArgs e)
        {
            if (this.m_eCreateSource == eSourceTypes.Unknown)
            {
                OpenFileDialog myDlg = new OpenFileDialog();
                myDlg.InitialDirectory = System.Environment.CurrentDirectory;
                myDlg.Title = ResourceHelper.GetString("Documents.FilterDBTitle");
                myDlg.Filter = ResourceHelper.GetString("Documents.FilterDBExtensions");
                myDlg.FilterIndex = 0;
                myDlg.RestoreDirectory = true;
                myDlg.ShowReadOnly = true;
                myDlg.ReadOnlyChecked = this.chkReadOnly.Checked;
                myDlg.FileName = this.txtGpntFileName.Text;
                // Point files are likewise accepted only as existing files with the .mdb
                // extension.
                if (myDlg.ShowDialog() == DialogResult.OK)
                {
                    // Validate the selection
                    if (!File.Exists(myDlg.FileName) ||
                        String.Compare(Path.GetExtension(myDlg.FileName), ".mdb", true) != 0)
                    {
                        MessageBox.Show(ResourceHelper.GetString("Documents.InvalidObject"),
                            ResourceHelper.GetString("Application.Title"),
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    // All right
                    this.chkReadOnly.Checked = myDlg.ReadOnlyChecked;
                    this.txtGpntFileName.Text = myDlg.FileName;
                }
            }
            else
            {
                SaveFileDialog myDlg = new SaveFileDialog();
                myDlg.InitialDirectory = System.Environment.CurrentDirectory;
                myDlg.Title = ResourceHelper.GetString("Documents.FilterDBTitle");
                myDlg.Filter = ResourceHelper.GetString("Documents.FilterDBExtensions");
                myDlg.FilterIndex = 0;
                myDlg.RestoreDirectory = true;
                // As in the database browse, an existing file can be picked without an overwrite
                // warning.
                myDlg.OverwritePrompt = false;
                myDlg.ShowDialog();
                if (myDlg.FileName != null &&  // Not Cancel
                    myDlg.FileName.Length > 0)
                {
                    // Validate the selection
                    if (String.Compare(Path.GetExtension(myDlg.FileName), ".mdb", true) != 0)
                    {
                        MessageBox.Show(ResourceHelper.GetString("Documents.InvalidObject"),
                            ResourceHelper.GetString("Application.Title"),
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    // All right
                    this.txtGpntFileName.Text = myDlg.FileName;
                }
            }
        }

        #endregion
        #region Métodos Privados

        /// <summary>
        /// Records the mode and any preset feature class, then fills the controls. Open mode
        /// restores the remembered entries and type; create mode checks and enables only the target
        /// type.
        /// </summary>
        private void InitializeData(eSourceTypes eCreateSourceType, string sFeatureClass)
        {
            this.m_eCreateSource = eCreateSourceType;
            // A null or empty name leaves the field as string.Empty, so create mode later offers
            // its default name.
            if (sFeatureClass != null && sFeatureClass.Length > 0)
            {
                this.m_sFeatureClass = sFeatureClass;
            }

            if (this.m_eCreateSource == eSourceTypes.Unknown)
            {   //
                // Elige el tipo de base de datos a utilizar
                //
                if (ms_iDbmsIxTYPE == 0)
                {
                    // Both file types share ms_sMdbFileName; for the server type it goes to the
                    // point file box.
                    this.txtGmdbFileName.Text = cDbmsConnectionDlg.ms_sMdbFileName;
                }
                else
                {
                    // With index 1 or 2 the shared name goes here. With index 2 this box is then
                    // disabled by the option handler.
                    this.txtGpntFileName.Text = cDbmsConnectionDlg.ms_sMdbFileName;
                }
                this.txtSdeHostName.Text = ms_sSdeHostName;
                this.txtSdeDatabase.Text = ms_sSdeDatabase;
                this.txtSdeUsername.Text = ms_sSdeUsername;
                this.txtSdePassword.Text = ms_sSdePassword;

                // With the index at 0 the designer has already checked optGmdbType, so none of
                // these assignments raises CheckedChanged. The inputs then keep the enabled state
                // loaded from resources.
                this.optGmdbType.Checked = ms_iDbmsIxTYPE == 0;
                // With index 1 or 2 this change fires the shared option handler. It writes back
                // the same index and enables the inputs for that type.
                this.optGpntType.Checked = ms_iDbmsIxTYPE == 1;
                this.optDbmsType.Checked = ms_iDbmsIxTYPE == 2;
                // Every open-mode show starts read-only, whatever was chosen last time.
                this.chkReadOnly.Checked = true;
                this.chkReadOnly.Enabled = true;
            }
            else
            {   //
                // Crea solo el tipo de base de datos a crear
                //
                this.optGmdbType.Checked  = this.optGmdbType.Enabled = (this.m_eCreateSource == eSourceTypes.GmdbFile);
                // Each chained assignment gives Enabled and Checked the same value. Example:
                // DbmsFile leaves only optDbmsType checked and enabled, and checking it fires the
                // handler that enables the server boxes.
                this.optGpntType.Checked  = this.optGpntType.Enabled = (this.m_eCreateSource == eSourceTypes.GpntFile);
                this.optDbmsType.Checked  = this.optDbmsType.Enabled = (this.m_eCreateSource == eSourceTypes.DbmsFile);
                // A file being created is written to, so read-only is cleared and locked.
                this.chkReadOnly.Checked  = false;
                // Locked so the user cannot turn read-only back on while creating.
                this.chkReadOnly.Enabled  = false;
                // Called explicitly because when the target is GmdbFile the option was already
                // checked and no CheckedChanged fires. Without it the static index could still
                // hold a type from an earlier dialog.
                this.UpdateDatabaseType();
            }
        }

        /// <summary>
        /// Reads only the statics and ignores the canceled flag. Because Cancel also saves the file
        /// box, this returns the last typed name even after a cancel.
        /// </summary>
        public string GetFeatureFileName()
        {
            // The server type has no file, so an empty string is returned.
            if (ms_iDbmsIxTYPE == 2)
            {
                return String.Empty;
            }
            return cDbmsConnectionDlg.ms_sMdbFileName;
        }

        /// <summary>
        /// Reads the live check box of this instance rather than a remembered value.
        /// </summary>
        public bool GetFeatureReadOnly()
        {
            return this.chkReadOnly.Checked;
        }

        /// <summary>
        /// Unlike the public overload, this one ignores the canceled flag and builds from whatever
        /// the static entries hold.
        /// </summary>
        internal string GetFeatureConnectionName(string sFeatureClass)
        {
            // sFeatureClass must not be null; an empty name gives an empty connection string.
            if (sFeatureClass.Length <= 0)
            {
                return String.Empty;
            }

            // Obtiene la connection string utilizando una ruta relativa
            if (ms_iDbmsIxTYPE == 0)
            {   // GMDB Type
                return cGmdbFileIO.GetFeatureConnectionName(
                    cDbmsConnectionDlg.ms_sMdbFileName, sFeatureClass);
            }
            if (ms_iDbmsIxTYPE == 1)
            {   // GPNT Type
                return cGpntFileIO.GetFeatureConnectionName(
                    cDbmsConnectionDlg.ms_sMdbFileName, sFeatureClass);
            }
            {   // DBMS Type
                // Any index other than 0 or 1 builds a server connection.
                return cDbmsFileIO.GetFeatureConnectionName
                    (ms_sSdeHostName, ms_sSdeDatabase, ms_sSdeUsername, ms_sSdePassword, sFeatureClass);
            }
        }

        /// <summary>
        /// Empty after Cancel or an unfinished Accept. Otherwise the stored feature class is used,
        /// which may be the preserve literal.
        /// </summary>
        public string GetFeatureConnectionName()
        {
            if (this.m_bCanceled)
            {
                return string.Empty;
            }
            return this.GetFeatureConnectionName(this.m_sFeatureClass);
        }

        /// <summary>
        /// Always builds a point-file connection from the remembered file name, whatever type is
        /// selected.
        /// </summary>
        internal string GetPntFeatureConnectionName(cFieldsDef oUseTableDef)
        {
            // Does not consult the canceled flag; the table definition is passed through to the
            // point-file builder.
            return cGpntFileIO.GetFeatureConnectionName(
                    cDbmsConnectionDlg.ms_sMdbFileName, this.m_sFeatureClass, oUseTableDef);
        }

        /// <summary>
        /// Tests the options in a fixed order, and the first checked one sets the index. Radio
        /// buttons in one group allow at most one to be checked.
        /// </summary>
        private void UpdateDatabaseType()
        {
            if (this.optGmdbType.Checked)
            {
                ms_iDbmsIxTYPE = 0;
            }
            else if (this.optGpntType.Checked)
            {
                ms_iDbmsIxTYPE = 1;
            }
            else if (this.optDbmsType.Checked)
            {
                ms_iDbmsIxTYPE = 2;
            }
        }


        /// <summary>
        /// Cancel has DialogResult Cancel, so the form closes after this handler saves the entries.
        /// </summary>
        private void cmdCancel_Click(object sender, System.EventArgs e)
        {
            //
            // Mantiene los nombres más recientes
            //
            if (ms_iDbmsIxTYPE == 0)
            {
                // Cancel also keeps the current entries, password included, so the next dialog
                // shows them.
                ms_sMdbFileName = this.txtGmdbFileName.Text;
            }
            else if (ms_iDbmsIxTYPE == 1)
            {
                ms_sMdbFileName = this.txtGpntFileName.Text;
            }
            // Clears any earlier accepted result if this same instance is shown again.
            m_bCanceled = true;
            ms_sSdeHostName = this.txtSdeHostName.Text;
            ms_sSdeDatabase = this.txtSdeDatabase.Text;
            ms_sSdeUsername = this.txtSdeUsername.Text;
            ms_sSdePassword = this.txtSdePassword.Text;
        }

        private void cmdAccept_Click(object sender, System.EventArgs e)
        {
            // Shown while features are listed; this can read a file or reach the server.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
            // Mantiene los nombres más recientes
                if (ms_iDbmsIxTYPE == 0)
                {
                    ms_sMdbFileName = this.txtGmdbFileName.Text;
                }
                else if (ms_iDbmsIxTYPE == 1)
                {
                    ms_sMdbFileName = this.txtGpntFileName.Text;
                }
                // Reset first so every early return and the catch path leave
                // GetFeatureConnectionName returning empty. cmdAccept has DialogResult OK, so the
                // form closes with OK even then; the empty string, not the dialog result, tells a
                // caller nothing was chosen.
                this.m_bCanceled = true;
                // The entries are saved before the features are listed, so the next dialog shows
                // them even when the listing throws.
                ms_sSdeHostName = this.txtSdeHostName.Text;
                ms_sSdeDatabase = this.txtSdeDatabase.Text;
                ms_sSdeUsername = this.txtSdeUsername.Text;
                ms_sSdePassword = this.txtSdePassword.Text;
                string [] asFeatures = null;   // No existe mdb aún
                if (ms_iDbmsIxTYPE == 0)
                {
                    // A path that does not exist leaves the list null, which is how create mode
                    // names a feature in a new file.
                    if (File.Exists(this.txtGmdbFileName.Text))
                    {
                        asFeatures = cGmdbFileIO.AvailableFeatures(this.txtGmdbFileName.Text);
                    }
                }
                else if (ms_iDbmsIxTYPE == 1)
                {
                    if (File.Exists(this.txtGpntFileName.Text))
                    {
                        // The point-file path is listed with the same database-file reader.
                        asFeatures = cGmdbFileIO.AvailableFeatures(this.txtGpntFileName.Text);
                    }
                }
                else if (ms_iDbmsIxTYPE == 2)
                {
                    // The server is queried without a prior check. If this throws, the catch shows
                    // the message and the canceled flag set above stays true.
                    asFeatures = cDbmsFileIO.AvailableFeatures(this.txtSdeHostName.Text, this.txtSdeDatabase.Text,
                                                               this.txtSdeUsername.Text, this.txtSdePassword.Text);
                }
                // An empty array stands in for a file that does not exist yet, so the duplicate
                // check and AddItems never see null. Creating in a new file finds no clashes.
                if (asFeatures == null)
                {
                    asFeatures = new string [0];
                }

                if (this.PreserveFeature == true)
                {   // Preserva el nombre anterior
                    // The literal is passed as the feature class name to the connection builders.
                    // No list or name prompt is shown, and it takes precedence over both open and
                    // create modes.
                    m_sFeatureClass = "$PRESERVE_FEATURE$";
                    m_bCanceled = false;
                }
                else if (this.m_eCreateSource == eSourceTypes.Unknown)
                {   //
                    // Elige el archivo a utilizar
                    //
                    DbmsFeaturesDlg myDlg = new DbmsFeaturesDlg(this);
                    myDlg.Message.Text = ResourceHelper.GetString("Features.PromptSelect");
                    myDlg.AddItems(asFeatures, true);
                    if (myDlg.ShowDialog() != System.Windows.Forms.DialogResult.OK ||
                        myDlg.Selected == null)
                    {
                        // The feature class keeps its previous value here; the still-set flag
                        // alone makes the public getter return empty.
                        return;
                    }
                    this.m_bCanceled = false;
                    this.m_sFeatureClass = myDlg.Selected;
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                }
                else
                {   //
                    // Crea con el nombre
                    //
                    string sFeatureClass = 
                        (this.m_sFeatureClass != null && this.m_sFeatureClass.Length > 0) ?
                        this.m_sFeatureClass
                        : "Feature_X";
                    // Asks until the name is not among the existing features, compared ignoring
                    // case, or the user cancels or leaves it blank. After a clash the rejected
                    // name is offered again.
                    while (true)
                    {
                        // Obtiene el nombre nuevo
                        sFeatureClass = InputTextDlg.InputText
                                (ResourceHelper.GetString("Features.PromptCreate"),
                                ResourceHelper.GetString("Application.Title"), sFeatureClass);
                        if (sFeatureClass == null  ||  // Cancelado
                            sFeatureClass.Length <= 0)
                        {
                            break;
                        }
                        // Verifica que no exista
                        bool bExists = false;
                        // Linear scan of the listed names. Example: with "Roads" listed, typing
                        // "roads" shows the duplicate warning and prompts again with "roads".
                        for (int iObj = 0; iObj < asFeatures.Length; iObj++)
                        {
                            if (String.Compare(asFeatures[iObj], sFeatureClass, true) == 0)
                            {
                                System.Windows.Forms.MessageBox.Show(ResourceHelper.GetString("Features.PromptDuplicated"),
                                    ResourceHelper.GetString("Application.Title"),
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                bExists = true;
                                break;
                            }
                        }
                        if (!bExists)
                        {   // Ok
                            // Reached with a non-empty name that no listed feature matches.
                            break;
                        }
                    }
                    // A cancelled or blank prompt ends as canceled with an empty feature class.
                    this.m_bCanceled = sFeatureClass == null || sFeatureClass.Length <= 0;
                    this.m_sFeatureClass = this.m_bCanceled ? String.Empty : sFeatureClass;
                }
            }
            catch (Exception exc)
            {
                    // Any exception from listing, the list dialog or the prompt ends here, and its
                    // message text is shown unchanged.
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                System.Windows.Forms.MessageBox.Show(exc.Message,
                    ResourceHelper.GetString("Application.Title"),
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
            }
        }


        #region Windows Form Designer generated code
        /// <summary>
        /// Método necesario para admitir el Diseñador, no se puede modificar
        /// el contenido del método con el editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(cDbmsConnectionDlg));
            this.cmdCancel = new System.Windows.Forms.Button();
            this.cmdAccept = new System.Windows.Forms.Button();
            this.pctPictureBox = new System.Windows.Forms.PictureBox();
            this.frmFrame = new System.Windows.Forms.GroupBox();
            this.cmdSelectGpntFileName = new System.Windows.Forms.Button();
            this.txtGpntFileName = new System.Windows.Forms.TextBox();
            this.optGpntType = new System.Windows.Forms.RadioButton();
            this.chkReadOnly = new System.Windows.Forms.CheckBox();
            this.txtSdePassword = new System.Windows.Forms.TextBox();
            this.lblCaption3 = new System.Windows.Forms.Label();
            this.txtSdeUsername = new System.Windows.Forms.TextBox();
            this.lblCaption2 = new System.Windows.Forms.Label();
            this.txtSdeDatabase = new System.Windows.Forms.TextBox();
            this.lblCaption1 = new System.Windows.Forms.Label();
            this.txtSdeHostName = new System.Windows.Forms.TextBox();
            this.lblCaption0 = new System.Windows.Forms.Label();
            this.cmdSelectGmdbFileName = new System.Windows.Forms.Button();
            this.txtGmdbFileName = new System.Windows.Forms.TextBox();
            this.optDbmsType = new System.Windows.Forms.RadioButton();
            this.optGmdbType = new System.Windows.Forms.RadioButton();
            this.oToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.frmFrame.SuspendLayout();
            this.SuspendLayout();
            // 
            // cmdCancel
            // 
            this.cmdCancel.AccessibleDescription = ((string)(resources.GetObject("cmdCancel.AccessibleDescription")));
            this.cmdCancel.AccessibleName = ((string)(resources.GetObject("cmdCancel.AccessibleName")));
            this.cmdCancel.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("cmdCancel.Anchor")));
            this.cmdCancel.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("cmdCancel.BackgroundImage")));
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("cmdCancel.Dock")));
            this.cmdCancel.Enabled = ((bool)(resources.GetObject("cmdCancel.Enabled")));
            this.cmdCancel.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("cmdCancel.FlatStyle")));
            this.cmdCancel.Font = ((System.Drawing.Font)(resources.GetObject("cmdCancel.Font")));
            this.cmdCancel.Image = ((System.Drawing.Image)(resources.GetObject("cmdCancel.Image")));
            this.cmdCancel.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cmdCancel.ImageAlign")));
            this.cmdCancel.ImageIndex = ((int)(resources.GetObject("cmdCancel.ImageIndex")));
            this.cmdCancel.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("cmdCancel.ImeMode")));
            this.cmdCancel.Location = ((System.Drawing.Point)(resources.GetObject("cmdCancel.Location")));
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("cmdCancel.RightToLeft")));
            this.cmdCancel.Size = ((System.Drawing.Size)(resources.GetObject("cmdCancel.Size")));
            this.cmdCancel.TabIndex = ((int)(resources.GetObject("cmdCancel.TabIndex")));
            this.cmdCancel.Text = resources.GetString("cmdCancel.Text");
            this.cmdCancel.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cmdCancel.TextAlign")));
            this.oToolTip.SetToolTip(this.cmdCancel, resources.GetString("cmdCancel.ToolTip"));
            this.cmdCancel.Visible = ((bool)(resources.GetObject("cmdCancel.Visible")));
            this.cmdCancel.Click += new System.EventHandler(this.cmdCancel_Click);
            // 
            // cmdAccept
            // 
            this.cmdAccept.AccessibleDescription = ((string)(resources.GetObject("cmdAccept.AccessibleDescription")));
            this.cmdAccept.AccessibleName = ((string)(resources.GetObject("cmdAccept.AccessibleName")));
            this.cmdAccept.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("cmdAccept.Anchor")));
            this.cmdAccept.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("cmdAccept.BackgroundImage")));
            this.cmdAccept.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.cmdAccept.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("cmdAccept.Dock")));
            this.cmdAccept.Enabled = ((bool)(resources.GetObject("cmdAccept.Enabled")));
            this.cmdAccept.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("cmdAccept.FlatStyle")));
            this.cmdAccept.Font = ((System.Drawing.Font)(resources.GetObject("cmdAccept.Font")));
            this.cmdAccept.Image = ((System.Drawing.Image)(resources.GetObject("cmdAccept.Image")));
            this.cmdAccept.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cmdAccept.ImageAlign")));
            this.cmdAccept.ImageIndex = ((int)(resources.GetObject("cmdAccept.ImageIndex")));
            this.cmdAccept.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("cmdAccept.ImeMode")));
            this.cmdAccept.Location = ((System.Drawing.Point)(resources.GetObject("cmdAccept.Location")));
            this.cmdAccept.Name = "cmdAccept";
            this.cmdAccept.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("cmdAccept.RightToLeft")));
            this.cmdAccept.Size = ((System.Drawing.Size)(resources.GetObject("cmdAccept.Size")));
            this.cmdAccept.TabIndex = ((int)(resources.GetObject("cmdAccept.TabIndex")));
            this.cmdAccept.Text = resources.GetString("cmdAccept.Text");
            this.cmdAccept.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cmdAccept.TextAlign")));
            this.oToolTip.SetToolTip(this.cmdAccept, resources.GetString("cmdAccept.ToolTip"));
            this.cmdAccept.Visible = ((bool)(resources.GetObject("cmdAccept.Visible")));
            this.cmdAccept.Click += new System.EventHandler(this.cmdAccept_Click);
            // 
            // pctPictureBox
            // 
            this.pctPictureBox.AccessibleDescription = ((string)(resources.GetObject("pctPictureBox.AccessibleDescription")));
            this.pctPictureBox.AccessibleName = ((string)(resources.GetObject("pctPictureBox.AccessibleName")));
            this.pctPictureBox.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("pctPictureBox.Anchor")));
            this.pctPictureBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pctPictureBox.BackgroundImage")));
            this.pctPictureBox.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("pctPictureBox.Dock")));
            this.pctPictureBox.Enabled = ((bool)(resources.GetObject("pctPictureBox.Enabled")));
            this.pctPictureBox.Font = ((System.Drawing.Font)(resources.GetObject("pctPictureBox.Font")));
            this.pctPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("pctPictureBox.Image")));
            this.pctPictureBox.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("pctPictureBox.ImeMode")));
            this.pctPictureBox.Location = ((System.Drawing.Point)(resources.GetObject("pctPictureBox.Location")));
            this.pctPictureBox.Name = "pctPictureBox";
            this.pctPictureBox.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("pctPictureBox.RightToLeft")));
            this.pctPictureBox.Size = ((System.Drawing.Size)(resources.GetObject("pctPictureBox.Size")));
            this.pctPictureBox.SizeMode = ((System.Windows.Forms.PictureBoxSizeMode)(resources.GetObject("pctPictureBox.SizeMode")));
            this.pctPictureBox.TabIndex = ((int)(resources.GetObject("pctPictureBox.TabIndex")));
            this.pctPictureBox.TabStop = false;
            this.pctPictureBox.Text = resources.GetString("pctPictureBox.Text");
            this.oToolTip.SetToolTip(this.pctPictureBox, resources.GetString("pctPictureBox.ToolTip"));
            this.pctPictureBox.Visible = ((bool)(resources.GetObject("pctPictureBox.Visible")));
            // 
            // frmFrame
            // 
            this.frmFrame.AccessibleDescription = ((string)(resources.GetObject("frmFrame.AccessibleDescription")));
            this.frmFrame.AccessibleName = ((string)(resources.GetObject("frmFrame.AccessibleName")));
            this.frmFrame.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("frmFrame.Anchor")));
            this.frmFrame.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("frmFrame.BackgroundImage")));
            this.frmFrame.Controls.Add(this.cmdSelectGpntFileName);
            this.frmFrame.Controls.Add(this.txtGpntFileName);
            this.frmFrame.Controls.Add(this.optGpntType);
            this.frmFrame.Controls.Add(this.chkReadOnly);
            this.frmFrame.Controls.Add(this.txtSdePassword);
            this.frmFrame.Controls.Add(this.lblCaption3);
            this.frmFrame.Controls.Add(this.txtSdeUsername);
            this.frmFrame.Controls.Add(this.lblCaption2);
            this.frmFrame.Controls.Add(this.txtSdeDatabase);
            this.frmFrame.Controls.Add(this.lblCaption1);
            this.frmFrame.Controls.Add(this.txtSdeHostName);
            this.frmFrame.Controls.Add(this.lblCaption0);
            this.frmFrame.Controls.Add(this.cmdSelectGmdbFileName);
            this.frmFrame.Controls.Add(this.txtGmdbFileName);
            this.frmFrame.Controls.Add(this.optDbmsType);
            this.frmFrame.Controls.Add(this.optGmdbType);
            this.frmFrame.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("frmFrame.Dock")));
            this.frmFrame.Enabled = ((bool)(resources.GetObject("frmFrame.Enabled")));
            this.frmFrame.Font = ((System.Drawing.Font)(resources.GetObject("frmFrame.Font")));
            this.frmFrame.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("frmFrame.ImeMode")));
            this.frmFrame.Location = ((System.Drawing.Point)(resources.GetObject("frmFrame.Location")));
            this.frmFrame.Name = "frmFrame";
            this.frmFrame.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("frmFrame.RightToLeft")));
            this.frmFrame.Size = ((System.Drawing.Size)(resources.GetObject("frmFrame.Size")));
            this.frmFrame.TabIndex = ((int)(resources.GetObject("frmFrame.TabIndex")));
            this.frmFrame.TabStop = false;
            this.frmFrame.Text = resources.GetString("frmFrame.Text");
            this.oToolTip.SetToolTip(this.frmFrame, resources.GetString("frmFrame.ToolTip"));
            this.frmFrame.Visible = ((bool)(resources.GetObject("frmFrame.Visible")));
            // 
            // cmdSelectGpntFileName
            // 
            this.cmdSelectGpntFileName.AccessibleDescription = ((string)(resources.GetObject("cmdSelectGpntFileName.AccessibleDescription")));
            this.cmdSelectGpntFileName.AccessibleName = ((string)(resources.GetObject("cmdSelectGpntFileName.AccessibleName")));
            this.cmdSelectGpntFileName.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("cmdSelectGpntFileName.Anchor")));
            this.cmdSelectGpntFileName.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("cmdSelectGpntFileName.BackgroundImage")));
            this.cmdSelectGpntFileName.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("cmdSelectGpntFileName.Dock")));
            this.cmdSelectGpntFileName.Enabled = ((bool)(resources.GetObject("cmdSelectGpntFileName.Enabled")));
            this.cmdSelectGpntFileName.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("cmdSelectGpntFileName.FlatStyle")));
            this.cmdSelectGpntFileName.Font = ((System.Drawing.Font)(resources.GetObject("cmdSelectGpntFileName.Font")));
            this.cmdSelectGpntFileName.Image = ((System.Drawing.Image)(resources.GetObject("cmdSelectGpntFileName.Image")));
            this.cmdSelectGpntFileName.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cmdSelectGpntFileName.ImageAlign")));
            this.cmdSelectGpntFileName.ImageIndex = ((int)(resources.GetObject("cmdSelectGpntFileName.ImageIndex")));
            this.cmdSelectGpntFileName.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("cmdSelectGpntFileName.ImeMode")));
            this.cmdSelectGpntFileName.Location = ((System.Drawing.Point)(resources.GetObject("cmdSelectGpntFileName.Location")));
            this.cmdSelectGpntFileName.Name = "cmdSelectGpntFileName";
            this.cmdSelectGpntFileName.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("cmdSelectGpntFileName.RightToLeft")));
            this.cmdSelectGpntFileName.Size = ((System.Drawing.Size)(resources.GetObject("cmdSelectGpntFileName.Size")));
            this.cmdSelectGpntFileName.TabIndex = ((int)(resources.GetObject("cmdSelectGpntFileName.TabIndex")));
            this.cmdSelectGpntFileName.Text = resources.GetString("cmdSelectGpntFileName.Text");
            this.cmdSelectGpntFileName.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cmdSelectGpntFileName.TextAlign")));
            this.oToolTip.SetToolTip(this.cmdSelectGpntFileName, resources.GetString("cmdSelectGpntFileName.ToolTip"));
            this.cmdSelectGpntFileName.Visible = ((bool)(resources.GetObject("cmdSelectGpntFileName.Visible")));
            this.cmdSelectGpntFileName.Click += new System.EventHandler(this.cmdSelectGpntFileName_Click);
            // 
            // txtGpntFileName
            // 
            this.txtGpntFileName.AccessibleDescription = ((string)(resources.GetObject("txtGpntFileName.AccessibleDescription")));
            this.txtGpntFileName.AccessibleName = ((string)(resources.GetObject("txtGpntFileName.AccessibleName")));
            this.txtGpntFileName.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("txtGpntFileName.Anchor")));
            this.txtGpntFileName.AutoSize = ((bool)(resources.GetObject("txtGpntFileName.AutoSize")));
            this.txtGpntFileName.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("txtGpntFileName.BackgroundImage")));
            this.txtGpntFileName.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("txtGpntFileName.Dock")));
            this.txtGpntFileName.Enabled = ((bool)(resources.GetObject("txtGpntFileName.Enabled")));
            this.txtGpntFileName.Font = ((System.Drawing.Font)(resources.GetObject("txtGpntFileName.Font")));
            this.txtGpntFileName.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("txtGpntFileName.ImeMode")));
            this.txtGpntFileName.Location = ((System.Drawing.Point)(resources.GetObject("txtGpntFileName.Location")));
            this.txtGpntFileName.MaxLength = ((int)(resources.GetObject("txtGpntFileName.MaxLength")));
            this.txtGpntFileName.Multiline = ((bool)(resources.GetObject("txtGpntFileName.Multiline")));
            this.txtGpntFileName.Name = "txtGpntFileName";
            this.txtGpntFileName.PasswordChar = ((char)(resources.GetObject("txtGpntFileName.PasswordChar")));
            this.txtGpntFileName.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("txtGpntFileName.RightToLeft")));
            this.txtGpntFileName.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("txtGpntFileName.ScrollBars")));
            this.txtGpntFileName.Size = ((System.Drawing.Size)(resources.GetObject("txtGpntFileName.Size")));
            this.txtGpntFileName.TabIndex = ((int)(resources.GetObject("txtGpntFileName.TabIndex")));
            this.txtGpntFileName.Text = resources.GetString("txtGpntFileName.Text");
            this.txtGpntFileName.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("txtGpntFileName.TextAlign")));
            this.oToolTip.SetToolTip(this.txtGpntFileName, resources.GetString("txtGpntFileName.ToolTip"));
            this.txtGpntFileName.Visible = ((bool)(resources.GetObject("txtGpntFileName.Visible")));
            this.txtGpntFileName.WordWrap = ((bool)(resources.GetObject("txtGpntFileName.WordWrap")));
            this.txtGpntFileName.TextChanged += new System.EventHandler(this.txtGpntFileName_TextChanged);
            // 
            // optGpntType
            // 
            this.optGpntType.AccessibleDescription = ((string)(resources.GetObject("optGpntType.AccessibleDescription")));
            this.optGpntType.AccessibleName = ((string)(resources.GetObject("optGpntType.AccessibleName")));
            this.optGpntType.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("optGpntType.Anchor")));
            this.optGpntType.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("optGpntType.Appearance")));
            this.optGpntType.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("optGpntType.BackgroundImage")));
            this.optGpntType.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("optGpntType.CheckAlign")));
            this.optGpntType.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("optGpntType.Dock")));
            this.optGpntType.Enabled = ((bool)(resources.GetObject("optGpntType.Enabled")));
            this.optGpntType.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("optGpntType.FlatStyle")));
            this.optGpntType.Font = ((System.Drawing.Font)(resources.GetObject("optGpntType.Font")));
            this.optGpntType.Image = ((System.Drawing.Image)(resources.GetObject("optGpntType.Image")));
            this.optGpntType.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("optGpntType.ImageAlign")));
            this.optGpntType.ImageIndex = ((int)(resources.GetObject("optGpntType.ImageIndex")));
            this.optGpntType.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("optGpntType.ImeMode")));
            this.optGpntType.Location = ((System.Drawing.Point)(resources.GetObject("optGpntType.Location")));
            this.optGpntType.Name = "optGpntType";
            this.optGpntType.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("optGpntType.RightToLeft")));
            this.optGpntType.Size = ((System.Drawing.Size)(resources.GetObject("optGpntType.Size")));
            this.optGpntType.TabIndex = ((int)(resources.GetObject("optGpntType.TabIndex")));
            this.optGpntType.Text = resources.GetString("optGpntType.Text");
            this.optGpntType.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("optGpntType.TextAlign")));
            this.oToolTip.SetToolTip(this.optGpntType, resources.GetString("optGpntType.ToolTip"));
            this.optGpntType.Visible = ((bool)(resources.GetObject("optGpntType.Visible")));
            this.optGpntType.CheckedChanged += new System.EventHandler(this.optGpntType_CheckedChanged);
            // 
            // chkReadOnly
            // 
            this.chkReadOnly.AccessibleDescription = ((string)(resources.GetObject("chkReadOnly.AccessibleDescription")));
            this.chkReadOnly.AccessibleName = ((string)(resources.GetObject("chkReadOnly.AccessibleName")));
            this.chkReadOnly.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("chkReadOnly.Anchor")));
            this.chkReadOnly.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("chkReadOnly.Appearance")));
            this.chkReadOnly.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("chkReadOnly.BackgroundImage")));
            this.chkReadOnly.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkReadOnly.CheckAlign")));
            this.chkReadOnly.Checked = true;
            this.chkReadOnly.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkReadOnly.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("chkReadOnly.Dock")));
            this.chkReadOnly.Enabled = ((bool)(resources.GetObject("chkReadOnly.Enabled")));
            this.chkReadOnly.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("chkReadOnly.FlatStyle")));
            this.chkReadOnly.Font = ((System.Drawing.Font)(resources.GetObject("chkReadOnly.Font")));
            this.chkReadOnly.Image = ((System.Drawing.Image)(resources.GetObject("chkReadOnly.Image")));
            this.chkReadOnly.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkReadOnly.ImageAlign")));
            this.chkReadOnly.ImageIndex = ((int)(resources.GetObject("chkReadOnly.ImageIndex")));
            this.chkReadOnly.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("chkReadOnly.ImeMode")));
            this.chkReadOnly.Location = ((System.Drawing.Point)(resources.GetObject("chkReadOnly.Location")));
            this.chkReadOnly.Name = "chkReadOnly";
            this.chkReadOnly.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("chkReadOnly.RightToLeft")));
            this.chkReadOnly.Size = ((System.Drawing.Size)(resources.GetObject("chkReadOnly.Size")));
            this.chkReadOnly.TabIndex = ((int)(resources.GetObject("chkReadOnly.TabIndex")));
            this.chkReadOnly.Text = resources.GetString("chkReadOnly.Text");
            this.chkReadOnly.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("chkReadOnly.TextAlign")));
            this.oToolTip.SetToolTip(this.chkReadOnly, resources.GetString("chkReadOnly.ToolTip"));
            this.chkReadOnly.Visible = ((bool)(resources.GetObject("chkReadOnly.Visible")));
            // 
            // txtSdePassword
            // 
            this.txtSdePassword.AccessibleDescription = ((string)(resources.GetObject("txtSdePassword.AccessibleDescription")));
            this.txtSdePassword.AccessibleName = ((string)(resources.GetObject("txtSdePassword.AccessibleName")));
            this.txtSdePassword.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("txtSdePassword.Anchor")));
            this.txtSdePassword.AutoSize = ((bool)(resources.GetObject("txtSdePassword.AutoSize")));
            this.txtSdePassword.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("txtSdePassword.BackgroundImage")));
            this.txtSdePassword.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("txtSdePassword.Dock")));
            this.txtSdePassword.Enabled = ((bool)(resources.GetObject("txtSdePassword.Enabled")));
            this.txtSdePassword.Font = ((System.Drawing.Font)(resources.GetObject("txtSdePassword.Font")));
            this.txtSdePassword.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("txtSdePassword.ImeMode")));
            this.txtSdePassword.Location = ((System.Drawing.Point)(resources.GetObject("txtSdePassword.Location")));
            this.txtSdePassword.MaxLength = ((int)(resources.GetObject("txtSdePassword.MaxLength")));
            this.txtSdePassword.Multiline = ((bool)(resources.GetObject("txtSdePassword.Multiline")));
            this.txtSdePassword.Name = "txtSdePassword";
            this.txtSdePassword.PasswordChar = ((char)(resources.GetObject("txtSdePassword.PasswordChar")));
            this.txtSdePassword.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("txtSdePassword.RightToLeft")));
            this.txtSdePassword.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("txtSdePassword.ScrollBars")));
            this.txtSdePassword.Size = ((System.Drawing.Size)(resources.GetObject("txtSdePassword.Size")));
            this.txtSdePassword.TabIndex = ((int)(resources.GetObject("txtSdePassword.TabIndex")));
            this.txtSdePassword.Text = resources.GetString("txtSdePassword.Text");
            this.txtSdePassword.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("txtSdePassword.TextAlign")));
            this.oToolTip.SetToolTip(this.txtSdePassword, resources.GetString("txtSdePassword.ToolTip"));
            this.txtSdePassword.Visible = ((bool)(resources.GetObject("txtSdePassword.Visible")));
            this.txtSdePassword.WordWrap = ((bool)(resources.GetObject("txtSdePassword.WordWrap")));
            // 
            // lblCaption3
            // 
            this.lblCaption3.AccessibleDescription = ((string)(resources.GetObject("lblCaption3.AccessibleDescription")));
            this.lblCaption3.AccessibleName = ((string)(resources.GetObject("lblCaption3.AccessibleName")));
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
            // txtSdeUsername
            // 
            this.txtSdeUsername.AccessibleDescription = ((string)(resources.GetObject("txtSdeUsername.AccessibleDescription")));
            this.txtSdeUsername.AccessibleName = ((string)(resources.GetObject("txtSdeUsername.AccessibleName")));
            this.txtSdeUsername.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("txtSdeUsername.Anchor")));
            this.txtSdeUsername.AutoSize = ((bool)(resources.GetObject("txtSdeUsername.AutoSize")));
            this.txtSdeUsername.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("txtSdeUsername.BackgroundImage")));
            this.txtSdeUsername.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("txtSdeUsername.Dock")));
            this.txtSdeUsername.Enabled = ((bool)(resources.GetObject("txtSdeUsername.Enabled")));
            this.txtSdeUsername.Font = ((System.Drawing.Font)(resources.GetObject("txtSdeUsername.Font")));
            this.txtSdeUsername.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("txtSdeUsername.ImeMode")));
            this.txtSdeUsername.Location = ((System.Drawing.Point)(resources.GetObject("txtSdeUsername.Location")));
            this.txtSdeUsername.MaxLength = ((int)(resources.GetObject("txtSdeUsername.MaxLength")));
            this.txtSdeUsername.Multiline = ((bool)(resources.GetObject("txtSdeUsername.Multiline")));
            this.txtSdeUsername.Name = "txtSdeUsername";
            this.txtSdeUsername.PasswordChar = ((char)(resources.GetObject("txtSdeUsername.PasswordChar")));
            this.txtSdeUsername.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("txtSdeUsername.RightToLeft")));
            this.txtSdeUsername.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("txtSdeUsername.ScrollBars")));
            this.txtSdeUsername.Size = ((System.Drawing.Size)(resources.GetObject("txtSdeUsername.Size")));
            this.txtSdeUsername.TabIndex = ((int)(resources.GetObject("txtSdeUsername.TabIndex")));
            this.txtSdeUsername.Text = resources.GetString("txtSdeUsername.Text");
            this.txtSdeUsername.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("txtSdeUsername.TextAlign")));
            this.oToolTip.SetToolTip(this.txtSdeUsername, resources.GetString("txtSdeUsername.ToolTip"));
            this.txtSdeUsername.Visible = ((bool)(resources.GetObject("txtSdeUsername.Visible")));
            this.txtSdeUsername.WordWrap = ((bool)(resources.GetObject("txtSdeUsername.WordWrap")));
            // 
            // lblCaption2
            // 
            this.lblCaption2.AccessibleDescription = ((string)(resources.GetObject("lblCaption2.AccessibleDescription")));
            this.lblCaption2.AccessibleName = ((string)(resources.GetObject("lblCaption2.AccessibleName")));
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
            // txtSdeDatabase
            // 
            this.txtSdeDatabase.AccessibleDescription = ((string)(resources.GetObject("txtSdeDatabase.AccessibleDescription")));
            this.txtSdeDatabase.AccessibleName = ((string)(resources.GetObject("txtSdeDatabase.AccessibleName")));
            this.txtSdeDatabase.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("txtSdeDatabase.Anchor")));
            this.txtSdeDatabase.AutoSize = ((bool)(resources.GetObject("txtSdeDatabase.AutoSize")));
            this.txtSdeDatabase.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("txtSdeDatabase.BackgroundImage")));
            this.txtSdeDatabase.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("txtSdeDatabase.Dock")));
            this.txtSdeDatabase.Enabled = ((bool)(resources.GetObject("txtSdeDatabase.Enabled")));
            this.txtSdeDatabase.Font = ((System.Drawing.Font)(resources.GetObject("txtSdeDatabase.Font")));
            this.txtSdeDatabase.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("txtSdeDatabase.ImeMode")));
            this.txtSdeDatabase.Location = ((System.Drawing.Point)(resources.GetObject("txtSdeDatabase.Location")));
            this.txtSdeDatabase.MaxLength = ((int)(resources.GetObject("txtSdeDatabase.MaxLength")));
            this.txtSdeDatabase.Multiline = ((bool)(resources.GetObject("txtSdeDatabase.Multiline")));
            this.txtSdeDatabase.Name = "txtSdeDatabase";
            this.txtSdeDatabase.PasswordChar = ((char)(resources.GetObject("txtSdeDatabase.PasswordChar")));
            this.txtSdeDatabase.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("txtSdeDatabase.RightToLeft")));
            this.txtSdeDatabase.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("txtSdeDatabase.ScrollBars")));
            this.txtSdeDatabase.Size = ((System.Drawing.Size)(resources.GetObject("txtSdeDatabase.Size")));
            this.txtSdeDatabase.TabIndex = ((int)(resources.GetObject("txtSdeDatabase.TabIndex")));
            this.txtSdeDatabase.Text = resources.GetString("txtSdeDatabase.Text");
            this.txtSdeDatabase.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("txtSdeDatabase.TextAlign")));
            this.oToolTip.SetToolTip(this.txtSdeDatabase, resources.GetString("txtSdeDatabase.ToolTip"));
            this.txtSdeDatabase.Visible = ((bool)(resources.GetObject("txtSdeDatabase.Visible")));
            this.txtSdeDatabase.WordWrap = ((bool)(resources.GetObject("txtSdeDatabase.WordWrap")));
            // 
            // lblCaption1
            // 
            this.lblCaption1.AccessibleDescription = ((string)(resources.GetObject("lblCaption1.AccessibleDescription")));
            this.lblCaption1.AccessibleName = ((string)(resources.GetObject("lblCaption1.AccessibleName")));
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
            // txtSdeHostName
            // 
            this.txtSdeHostName.AccessibleDescription = ((string)(resources.GetObject("txtSdeHostName.AccessibleDescription")));
            this.txtSdeHostName.AccessibleName = ((string)(resources.GetObject("txtSdeHostName.AccessibleName")));
            this.txtSdeHostName.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("txtSdeHostName.Anchor")));
            this.txtSdeHostName.AutoSize = ((bool)(resources.GetObject("txtSdeHostName.AutoSize")));
            this.txtSdeHostName.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("txtSdeHostName.BackgroundImage")));
            this.txtSdeHostName.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("txtSdeHostName.Dock")));
            this.txtSdeHostName.Enabled = ((bool)(resources.GetObject("txtSdeHostName.Enabled")));
            this.txtSdeHostName.Font = ((System.Drawing.Font)(resources.GetObject("txtSdeHostName.Font")));
            this.txtSdeHostName.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("txtSdeHostName.ImeMode")));
            this.txtSdeHostName.Location = ((System.Drawing.Point)(resources.GetObject("txtSdeHostName.Location")));
            this.txtSdeHostName.MaxLength = ((int)(resources.GetObject("txtSdeHostName.MaxLength")));
            this.txtSdeHostName.Multiline = ((bool)(resources.GetObject("txtSdeHostName.Multiline")));
            this.txtSdeHostName.Name = "txtSdeHostName";
            this.txtSdeHostName.PasswordChar = ((char)(resources.GetObject("txtSdeHostName.PasswordChar")));
            this.txtSdeHostName.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("txtSdeHostName.RightToLeft")));
            this.txtSdeHostName.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("txtSdeHostName.ScrollBars")));
            this.txtSdeHostName.Size = ((System.Drawing.Size)(resources.GetObject("txtSdeHostName.Size")));
            this.txtSdeHostName.TabIndex = ((int)(resources.GetObject("txtSdeHostName.TabIndex")));
            this.txtSdeHostName.Text = resources.GetString("txtSdeHostName.Text");
            this.txtSdeHostName.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("txtSdeHostName.TextAlign")));
            this.oToolTip.SetToolTip(this.txtSdeHostName, resources.GetString("txtSdeHostName.ToolTip"));
            this.txtSdeHostName.Visible = ((bool)(resources.GetObject("txtSdeHostName.Visible")));
            this.txtSdeHostName.WordWrap = ((bool)(resources.GetObject("txtSdeHostName.WordWrap")));
            this.txtSdeHostName.TextChanged += new System.EventHandler(this.txtSdeHostName_TextChanged);
            // 
            // lblCaption0
            // 
            this.lblCaption0.AccessibleDescription = ((string)(resources.GetObject("lblCaption0.AccessibleDescription")));
            this.lblCaption0.AccessibleName = ((string)(resources.GetObject("lblCaption0.AccessibleName")));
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
            // cmdSelectGmdbFileName
            // 
            this.cmdSelectGmdbFileName.AccessibleDescription = ((string)(resources.GetObject("cmdSelectGmdbFileName.AccessibleDescription")));
            this.cmdSelectGmdbFileName.AccessibleName = ((string)(resources.GetObject("cmdSelectGmdbFileName.AccessibleName")));
            this.cmdSelectGmdbFileName.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("cmdSelectGmdbFileName.Anchor")));
            this.cmdSelectGmdbFileName.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("cmdSelectGmdbFileName.BackgroundImage")));
            this.cmdSelectGmdbFileName.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("cmdSelectGmdbFileName.Dock")));
            this.cmdSelectGmdbFileName.Enabled = ((bool)(resources.GetObject("cmdSelectGmdbFileName.Enabled")));
            this.cmdSelectGmdbFileName.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("cmdSelectGmdbFileName.FlatStyle")));
            this.cmdSelectGmdbFileName.Font = ((System.Drawing.Font)(resources.GetObject("cmdSelectGmdbFileName.Font")));
            this.cmdSelectGmdbFileName.Image = ((System.Drawing.Image)(resources.GetObject("cmdSelectGmdbFileName.Image")));
            this.cmdSelectGmdbFileName.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cmdSelectGmdbFileName.ImageAlign")));
            this.cmdSelectGmdbFileName.ImageIndex = ((int)(resources.GetObject("cmdSelectGmdbFileName.ImageIndex")));
            this.cmdSelectGmdbFileName.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("cmdSelectGmdbFileName.ImeMode")));
            this.cmdSelectGmdbFileName.Location = ((System.Drawing.Point)(resources.GetObject("cmdSelectGmdbFileName.Location")));
            this.cmdSelectGmdbFileName.Name = "cmdSelectGmdbFileName";
            this.cmdSelectGmdbFileName.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("cmdSelectGmdbFileName.RightToLeft")));
            this.cmdSelectGmdbFileName.Size = ((System.Drawing.Size)(resources.GetObject("cmdSelectGmdbFileName.Size")));
            this.cmdSelectGmdbFileName.TabIndex = ((int)(resources.GetObject("cmdSelectGmdbFileName.TabIndex")));
            this.cmdSelectGmdbFileName.Text = resources.GetString("cmdSelectGmdbFileName.Text");
            this.cmdSelectGmdbFileName.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("cmdSelectGmdbFileName.TextAlign")));
            this.oToolTip.SetToolTip(this.cmdSelectGmdbFileName, resources.GetString("cmdSelectGmdbFileName.ToolTip"));
            this.cmdSelectGmdbFileName.Visible = ((bool)(resources.GetObject("cmdSelectGmdbFileName.Visible")));
            this.cmdSelectGmdbFileName.Click += new System.EventHandler(this.cmdSelectGmdbFileName_Click);
            // 
            // txtGmdbFileName
            // 
            this.txtGmdbFileName.AccessibleDescription = ((string)(resources.GetObject("txtGmdbFileName.AccessibleDescription")));
            this.txtGmdbFileName.AccessibleName = ((string)(resources.GetObject("txtGmdbFileName.AccessibleName")));
            this.txtGmdbFileName.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("txtGmdbFileName.Anchor")));
            this.txtGmdbFileName.AutoSize = ((bool)(resources.GetObject("txtGmdbFileName.AutoSize")));
            this.txtGmdbFileName.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("txtGmdbFileName.BackgroundImage")));
            this.txtGmdbFileName.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("txtGmdbFileName.Dock")));
            this.txtGmdbFileName.Enabled = ((bool)(resources.GetObject("txtGmdbFileName.Enabled")));
            this.txtGmdbFileName.Font = ((System.Drawing.Font)(resources.GetObject("txtGmdbFileName.Font")));
            this.txtGmdbFileName.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("txtGmdbFileName.ImeMode")));
            this.txtGmdbFileName.Location = ((System.Drawing.Point)(resources.GetObject("txtGmdbFileName.Location")));
            this.txtGmdbFileName.MaxLength = ((int)(resources.GetObject("txtGmdbFileName.MaxLength")));
            this.txtGmdbFileName.Multiline = ((bool)(resources.GetObject("txtGmdbFileName.Multiline")));
            this.txtGmdbFileName.Name = "txtGmdbFileName";
            this.txtGmdbFileName.PasswordChar = ((char)(resources.GetObject("txtGmdbFileName.PasswordChar")));
            this.txtGmdbFileName.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("txtGmdbFileName.RightToLeft")));
            this.txtGmdbFileName.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("txtGmdbFileName.ScrollBars")));
            this.txtGmdbFileName.Size = ((System.Drawing.Size)(resources.GetObject("txtGmdbFileName.Size")));
            this.txtGmdbFileName.TabIndex = ((int)(resources.GetObject("txtGmdbFileName.TabIndex")));
            this.txtGmdbFileName.Text = resources.GetString("txtGmdbFileName.Text");
            this.txtGmdbFileName.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("txtGmdbFileName.TextAlign")));
            this.oToolTip.SetToolTip(this.txtGmdbFileName, resources.GetString("txtGmdbFileName.ToolTip"));
            this.txtGmdbFileName.Visible = ((bool)(resources.GetObject("txtGmdbFileName.Visible")));
            this.txtGmdbFileName.WordWrap = ((bool)(resources.GetObject("txtGmdbFileName.WordWrap")));
            this.txtGmdbFileName.TextChanged += new System.EventHandler(this.txtGmdbFileName_TextChanged);
            // 
            // optDbmsType
            // 
            this.optDbmsType.AccessibleDescription = ((string)(resources.GetObject("optDbmsType.AccessibleDescription")));
            this.optDbmsType.AccessibleName = ((string)(resources.GetObject("optDbmsType.AccessibleName")));
            this.optDbmsType.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("optDbmsType.Anchor")));
            this.optDbmsType.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("optDbmsType.Appearance")));
            this.optDbmsType.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("optDbmsType.BackgroundImage")));
            this.optDbmsType.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("optDbmsType.CheckAlign")));
            this.optDbmsType.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("optDbmsType.Dock")));
            this.optDbmsType.Enabled = ((bool)(resources.GetObject("optDbmsType.Enabled")));
            this.optDbmsType.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("optDbmsType.FlatStyle")));
            this.optDbmsType.Font = ((System.Drawing.Font)(resources.GetObject("optDbmsType.Font")));
            this.optDbmsType.Image = ((System.Drawing.Image)(resources.GetObject("optDbmsType.Image")));
            this.optDbmsType.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("optDbmsType.ImageAlign")));
            this.optDbmsType.ImageIndex = ((int)(resources.GetObject("optDbmsType.ImageIndex")));
            this.optDbmsType.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("optDbmsType.ImeMode")));
            this.optDbmsType.Location = ((System.Drawing.Point)(resources.GetObject("optDbmsType.Location")));
            this.optDbmsType.Name = "optDbmsType";
            this.optDbmsType.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("optDbmsType.RightToLeft")));
            this.optDbmsType.Size = ((System.Drawing.Size)(resources.GetObject("optDbmsType.Size")));
            this.optDbmsType.TabIndex = ((int)(resources.GetObject("optDbmsType.TabIndex")));
            this.optDbmsType.Text = resources.GetString("optDbmsType.Text");
            this.optDbmsType.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("optDbmsType.TextAlign")));
            this.oToolTip.SetToolTip(this.optDbmsType, resources.GetString("optDbmsType.ToolTip"));
            this.optDbmsType.Visible = ((bool)(resources.GetObject("optDbmsType.Visible")));
            this.optDbmsType.CheckedChanged += new System.EventHandler(this.optDbmsType_CheckedChanged);
            // 
            // optGmdbType
            // 
            this.optGmdbType.AccessibleDescription = ((string)(resources.GetObject("optGmdbType.AccessibleDescription")));
            this.optGmdbType.AccessibleName = ((string)(resources.GetObject("optGmdbType.AccessibleName")));
            this.optGmdbType.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("optGmdbType.Anchor")));
            this.optGmdbType.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("optGmdbType.Appearance")));
            this.optGmdbType.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("optGmdbType.BackgroundImage")));
            this.optGmdbType.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("optGmdbType.CheckAlign")));
            this.optGmdbType.Checked = true;
            this.optGmdbType.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("optGmdbType.Dock")));
            this.optGmdbType.Enabled = ((bool)(resources.GetObject("optGmdbType.Enabled")));
            this.optGmdbType.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("optGmdbType.FlatStyle")));
            this.optGmdbType.Font = ((System.Drawing.Font)(resources.GetObject("optGmdbType.Font")));
            this.optGmdbType.Image = ((System.Drawing.Image)(resources.GetObject("optGmdbType.Image")));
            this.optGmdbType.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("optGmdbType.ImageAlign")));
            this.optGmdbType.ImageIndex = ((int)(resources.GetObject("optGmdbType.ImageIndex")));
            this.optGmdbType.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("optGmdbType.ImeMode")));
            this.optGmdbType.Location = ((System.Drawing.Point)(resources.GetObject("optGmdbType.Location")));
            this.optGmdbType.Name = "optGmdbType";
            this.optGmdbType.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("optGmdbType.RightToLeft")));
            this.optGmdbType.Size = ((System.Drawing.Size)(resources.GetObject("optGmdbType.Size")));
            this.optGmdbType.TabIndex = ((int)(resources.GetObject("optGmdbType.TabIndex")));
            this.optGmdbType.TabStop = true;
            this.optGmdbType.Text = resources.GetString("optGmdbType.Text");
            this.optGmdbType.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("optGmdbType.TextAlign")));
            this.oToolTip.SetToolTip(this.optGmdbType, resources.GetString("optGmdbType.ToolTip"));
            this.optGmdbType.Visible = ((bool)(resources.GetObject("optGmdbType.Visible")));
            this.optGmdbType.CheckedChanged += new System.EventHandler(this.optGmdbType_CheckedChanged);
            // 
            // cDbmsConnectionDlg
            // 
            this.AcceptButton = this.cmdAccept;
            this.AccessibleDescription = ((string)(resources.GetObject("$this.AccessibleDescription")));
            this.AccessibleName = ((string)(resources.GetObject("$this.AccessibleName")));
            this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.CancelButton = this.cmdCancel;
            this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
            this.Controls.Add(this.frmFrame);
            this.Controls.Add(this.pctPictureBox);
            this.Controls.Add(this.cmdCancel);
            this.Controls.Add(this.cmdAccept);
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.MaximizeBox = false;
            this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
            this.MinimizeBox = false;
            this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
            this.Name = "cDbmsConnectionDlg";
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
            this.Text = resources.GetString("$this.Text");
            this.oToolTip.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.frmFrame.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        #endregion
    }
}
