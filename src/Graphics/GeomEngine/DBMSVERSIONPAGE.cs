/*
 * Lets a user view and edit the two string fields of a cDbmsVersionInfo through two text boxes, on
 * a page whose layout, text and tooltips are all read from resources. The constructor builds the
 * controls and keeps the object. Initialize then copies the object's fields into the boxes,
 * IsDirty compares the boxes with the fields, and UpdateData copies the boxes back. HandleObject
 * matches an object by identity. Initialize must run before IsDirty or UpdateData give a
 * meaningful answer, because until then the boxes hold the resource text, and UpdateData would
 * write that text into the object.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using LORVETEC.Data;

namespace LORVETEC.Graphics.GeomEngine
{
	/// <summary>
	/// Property page for a cDbmsVersionInfo. It edits the object's TableName and Description in
	/// place, and changes reach the object only when UpdateData runs.
	/// </summary>
	internal class cDbmsVersionPage : IPropertyPage {
		/// <summary>
		/// The container owns the tooltip, so disposing it in Dispose also frees the tooltip. It
		/// stays null only if InitializeComponent never ran.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// This box is the editor for TableName. Initialize fills it, and UpdateData and IsDirty
		/// read it.
		/// </summary>
		private System.Windows.Forms.TextBox txtSourceName;
		/// <summary>
		/// The two labels only show resource text. No method after InitializeComponent reads or
		/// changes them.
		/// </summary>
		private System.Windows.Forms.Label lblSourceName;
		private System.Windows.Forms.Label lblSourceTitle;
		/// <summary>
		/// This box is the editor for Description. It is filled and read the same way as
		/// txtSourceName.
		/// </summary>
		private System.Windows.Forms.TextBox txtDescription;
		/// <summary>
		/// One tooltip instance serves all four controls and the page itself, each with its own
		/// resource string.
		/// </summary>
		private System.Windows.Forms.ToolTip oToolTip;
		/// <summary>
		/// This object is shared by every override on the page. It is protected, so a derived page
		/// can reach the same object.
		/// </summary>
		protected cDbmsVersionInfo m_oRefObject;
		public cDbmsVersionPage(cDbmsVersionInfo oRefObject) {
			// This runs before anything on the page reads strings through ResourceHelper, such as
			// GetTitle.
			ResourceHelper.InitResourceHelper("LORVETEC.Graphics.GeomEngine");
			// The controls are built before the reference is stored, and nothing copies the
			// object's values into the boxes here. That copy happens only in Initialize.
			InitializeComponent();
			// This can be null. Initialize and UpdateData then do nothing and leave the text boxes
			// as the resources set them.
			m_oRefObject = oRefObject;
		}
		protected override void Dispose(bool disposing) {
			// The container is null if InitializeComponent never ran.
			if(disposing && components != null)components.Dispose();
			// The base cleanup runs last, after the container this class owns has been released.
			base.Dispose(disposing);
		}
		/// <summary>
		/// Nearly every control property comes from this class's resource file, so localized
		/// resources can change layout, text and tooltips without changing code.
		/// </summary>
		private void InitializeComponent () {
			this.components = new System.ComponentModel.Container();
			// The manager is keyed to this type and reads resources for the current UI culture, so
			// a localized resource set can replace any value below.
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(cDbmsVersionPage));
			this.lblSourceName = new System.Windows.Forms.Label();
			this.txtSourceName = new System.Windows.Forms.TextBox();
			// The tooltip is created inside the components container, so Dispose releases it along
			// with the container.
			this.oToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.txtDescription = new System.Windows.Forms.TextBox();
			this.lblSourceTitle = new System.Windows.Forms.Label();
			// Layout is suspended while dozens of properties change. ResumeLayout(false) below
			// resumes it without forcing an immediate layout pass.
			this.SuspendLayout();
			//
			// lblSourceName
			//
			this.lblSourceName.AccessibleDescription = resources.GetString("lblSourceName.AccessibleDescription");
			this.lblSourceName.AccessibleName = resources.GetString("lblSourceName.AccessibleName");
			// For value-type properties such as Anchor, AutoSize and TabIndex, a missing key makes
			// GetObject return null, and the unboxing cast then throws. Every key read here must
			// therefore be present in the resources.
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
			// Names are set in code and not taken from resources, so a control keeps the same Name
			// in every culture.
			this.lblSourceName.Name = "lblSourceName";
			this.lblSourceName.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("lblSourceName.RightToLeft")));
			this.lblSourceName.Size = ((System.Drawing.Size)(resources.GetObject("lblSourceName.Size")));
			this.lblSourceName.TabIndex = ((int)(resources.GetObject("lblSourceName.TabIndex")));
			this.lblSourceName.Text = resources.GetString("lblSourceName.Text");
			this.lblSourceName.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblSourceName.TextAlign")));
			// This attaches a tooltip to the label through the shared oToolTip instead of setting
			// a property on the label.
			this.oToolTip.SetToolTip(this.lblSourceName, resources.GetString("lblSourceName.ToolTip"));
			this.lblSourceName.Visible = ((bool)(resources.GetObject("lblSourceName.Visible")));
			//
			// txtSourceName
			//
			this.txtSourceName.AccessibleDescription = resources.GetString("txtSourceName.AccessibleDescription");
			this.txtSourceName.AccessibleName = resources.GetString("txtSourceName.AccessibleName");
			this.txtSourceName.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("txtSourceName.Anchor")));
			this.txtSourceName.AutoSize = ((bool)(resources.GetObject("txtSourceName.AutoSize")));
			this.txtSourceName.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("txtSourceName.BackgroundImage")));
			this.txtSourceName.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("txtSourceName.Dock")));
			this.txtSourceName.Enabled = ((bool)(resources.GetObject("txtSourceName.Enabled")));
			this.txtSourceName.Font = ((System.Drawing.Font)(resources.GetObject("txtSourceName.Font")));
			this.txtSourceName.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("txtSourceName.ImeMode")));
			this.txtSourceName.Location = ((System.Drawing.Point)(resources.GetObject("txtSourceName.Location")));
			// The resource MaxLength limits how long a TableName the user can type. Initialize can
			// still load a longer value, because it sets Text from code.
			this.txtSourceName.MaxLength = ((int)(resources.GetObject("txtSourceName.MaxLength")));
			this.txtSourceName.Multiline = ((bool)(resources.GetObject("txtSourceName.Multiline")));
			this.txtSourceName.Name = "txtSourceName";
			this.txtSourceName.PasswordChar = ((char)(resources.GetObject("txtSourceName.PasswordChar")));
			this.txtSourceName.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("txtSourceName.RightToLeft")));
			this.txtSourceName.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("txtSourceName.ScrollBars")));
			this.txtSourceName.Size = ((System.Drawing.Size)(resources.GetObject("txtSourceName.Size")));
			this.txtSourceName.TabIndex = ((int)(resources.GetObject("txtSourceName.TabIndex")));
			this.txtSourceName.Text = resources.GetString("txtSourceName.Text");
			this.txtSourceName.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("txtSourceName.TextAlign")));
			this.oToolTip.SetToolTip(this.txtSourceName, resources.GetString("txtSourceName.ToolTip"));
			this.txtSourceName.Visible = ((bool)(resources.GetObject("txtSourceName.Visible")));
			this.txtSourceName.WordWrap = ((bool)(resources.GetObject("txtSourceName.WordWrap")));
			//
			// txtDescription
			//
			this.txtDescription.AcceptsReturn = true;
			this.txtDescription.AccessibleDescription = resources.GetString("txtDescription.AccessibleDescription");
			this.txtDescription.AccessibleName = resources.GetString("txtDescription.AccessibleName");
			this.txtDescription.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("txtDescription.Anchor")));
			this.txtDescription.AutoSize = ((bool)(resources.GetObject("txtDescription.AutoSize")));
			this.txtDescription.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("txtDescription.BackgroundImage")));
			this.txtDescription.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("txtDescription.Dock")));
			this.txtDescription.Enabled = ((bool)(resources.GetObject("txtDescription.Enabled")));
			this.txtDescription.Font = ((System.Drawing.Font)(resources.GetObject("txtDescription.Font")));
			this.txtDescription.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("txtDescription.ImeMode")));
			this.txtDescription.Location = ((System.Drawing.Point)(resources.GetObject("txtDescription.Location")));
			this.txtDescription.MaxLength = ((int)(resources.GetObject("txtDescription.MaxLength")));
			this.txtDescription.Multiline = ((bool)(resources.GetObject("txtDescription.Multiline")));
			this.txtDescription.Name = "txtDescription";
			this.txtDescription.PasswordChar = ((char)(resources.GetObject("txtDescription.PasswordChar")));
			this.txtDescription.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("txtDescription.RightToLeft")));
			this.txtDescription.ScrollBars = ((System.Windows.Forms.ScrollBars)(resources.GetObject("txtDescription.ScrollBars")));
			this.txtDescription.Size = ((System.Drawing.Size)(resources.GetObject("txtDescription.Size")));
			this.txtDescription.TabIndex = ((int)(resources.GetObject("txtDescription.TabIndex")));
			// This resource text is what the box shows until Initialize replaces it.
			this.txtDescription.Text = resources.GetString("txtDescription.Text");
			this.txtDescription.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("txtDescription.TextAlign")));
			this.oToolTip.SetToolTip(this.txtDescription, resources.GetString("txtDescription.ToolTip"));
			this.txtDescription.Visible = ((bool)(resources.GetObject("txtDescription.Visible")));
			this.txtDescription.WordWrap = ((bool)(resources.GetObject("txtDescription.WordWrap")));
			//
			// lblSourceTitle
			//
			this.lblSourceTitle.AccessibleDescription = resources.GetString("lblSourceTitle.AccessibleDescription");
			this.lblSourceTitle.AccessibleName = resources.GetString("lblSourceTitle.AccessibleName");
			this.lblSourceTitle.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("lblSourceTitle.Anchor")));
			this.lblSourceTitle.AutoSize = ((bool)(resources.GetObject("lblSourceTitle.AutoSize")));
			this.lblSourceTitle.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("lblSourceTitle.Dock")));
			this.lblSourceTitle.Enabled = ((bool)(resources.GetObject("lblSourceTitle.Enabled")));
			this.lblSourceTitle.Font = ((System.Drawing.Font)(resources.GetObject("lblSourceTitle.Font")));
			this.lblSourceTitle.Image = ((System.Drawing.Image)(resources.GetObject("lblSourceTitle.Image")));
			this.lblSourceTitle.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblSourceTitle.ImageAlign")));
			this.lblSourceTitle.ImageIndex = ((int)(resources.GetObject("lblSourceTitle.ImageIndex")));
			this.lblSourceTitle.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("lblSourceTitle.ImeMode")));
			this.lblSourceTitle.Location = ((System.Drawing.Point)(resources.GetObject("lblSourceTitle.Location")));
			this.lblSourceTitle.Name = "lblSourceTitle";
			this.lblSourceTitle.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("lblSourceTitle.RightToLeft")));
			this.lblSourceTitle.Size = ((System.Drawing.Size)(resources.GetObject("lblSourceTitle.Size")));
			this.lblSourceTitle.TabIndex = ((int)(resources.GetObject("lblSourceTitle.TabIndex")));
			this.lblSourceTitle.Text = resources.GetString("lblSourceTitle.Text");
			this.lblSourceTitle.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("lblSourceTitle.TextAlign")));
			this.oToolTip.SetToolTip(this.lblSourceTitle, resources.GetString("lblSourceTitle.ToolTip"));
			this.lblSourceTitle.Visible = ((bool)(resources.GetObject("lblSourceTitle.Visible")));
			//
			// $this
			//
			this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
			this.AccessibleName = resources.GetString("$this.AccessibleName");
			this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
			this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
			this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
			// This is fixed in code, so resources cannot override the page background.
			this.BackColor = System.Drawing.SystemColors.Control;
			this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
			// Controls added earlier sit higher in the z-order, so txtDescription is drawn above
			// the others if they overlap. Tab order comes from the resource TabIndex values, not
			// from this order.
			this.Controls.Add(this.txtDescription);
			this.Controls.Add(this.lblSourceTitle);
			this.Controls.Add(this.txtSourceName);
			this.Controls.Add(this.lblSourceName);
			this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
			this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
			this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
			this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
			// The page Name is fixed in code, in the same way as the control names.
			this.Name = "cDbmsVersionPage";
			this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
			this.Size = ((System.Drawing.Size)(resources.GetObject("$this.Size")));
			this.oToolTip.SetToolTip(this, resources.GetString("$this.ToolTip"));
			// ResumeLayout(false) makes no layout pass here. The page is laid out later, when it
			// is shown or resized.
			this.ResumeLayout(false);
		}
		/// <summary>
		/// The title is a general application string read through ResourceHelper, and it does not
		/// depend on the edited object. It relies on the InitResourceHelper call in the
		/// constructor.
		/// </summary>
		public override string GetTitle() {
			return ResourceHelper.GetString("Application.PromptGeneral");
		}

		/// <summary>
		/// String.Compare is case-sensitive, so a change in case alone counts as dirty. A null
		/// field sorts below every string, so a null TableName or Description next to an empty text
		/// box also reports dirty.
		/// </summary>
		public override bool IsDirty() {
			// Without an object there is nothing to compare, so the page always reports clean.
			if(m_oRefObject == null) return false;
			// Text is compared exactly as typed, with no trimming. For example, TableName "Roads"
			// against the box text "Roads " gives a nonzero Compare, so the page reports dirty.
			// The second comparison is skipped once the first finds a difference.
			return (String.Compare(m_oRefObject.TableName , this.txtSourceName.Text) != 0 ||
				String.Compare(m_oRefObject.Description , this.txtDescription.Text) != 0);
		}
		/// <summary>
		/// Any text the user has typed is discarded, and the object's current values are shown
		/// again.
		/// </summary>
		public override void Initialize() {
			if(m_oRefObject == null) return;
			// Setting a text box to a null field leaves the box empty. So if TableName is null,
			// IsDirty can report dirty right after Initialize, before the user changes anything.
			this.txtSourceName.Text = m_oRefObject.TableName;
			this.txtDescription.Text = m_oRefObject.Description;
		}
		/// <summary>
		/// Both fields are always written back, even when IsDirty would report no change.
		/// </summary>
		public override void UpdateData() {
			// With no object, the edits stay only in the text boxes and are lost when the page
			// closes.
			if(m_oRefObject == null) return;
			// The text is assigned exactly as it stands, with no trimming or check, and it
			// replaces whatever the field held.
			m_oRefObject.TableName = this.txtSourceName.Text;
			m_oRefObject.Description = this.txtDescription.Text;
		}
		/// <summary>
		/// Nothing to undo here, because the text boxes are copied into the reference object only
		/// in UpdateData.
		/// </summary>
		public override void CancelData() {
		}
		/// <summary>
		/// When no object was given, this returns true only for a null argument.
		/// </summary>
		public override bool HandleObject(object oRefObject) {
			// Compares by reference, so an equal but separate cDbmsVersionInfo is not handled by
			// this page.
			return (m_oRefObject == oRefObject);
		}
	}
	//===============================================================
	// CLASS cDbmsVersionInfo
	//===============================================================
	internal class cDbmsVersionInfo {
		/// <summary>
		/// The field is public and has no setter logic, so the page and any other code can store
		/// null or any string in it.
		/// </summary>
		public String TableName;
		public String Description;
		/// <summary>
		/// Both values are stored exactly as passed. Null is accepted, and the page then shows an
		/// empty box for that field.
		/// </summary>
		public cDbmsVersionInfo(String sTableName, String sDescription) {
			TableName = sTableName;
			Description = sDescription;
		}
	}
}
