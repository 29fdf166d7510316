using System;
using System.Drawing;
using System.Windows.Forms;

namespace LORVETEC.Forms
{
	/// <summary>
	/// Diálogo que muestra una lista de elementos con nombres de ruta ("base/version/...") como un
	/// árbol y deja elegir uno.
	/// </summary>
	public class ListItemsDlg : Form
	{
		protected Label lblMessage;
		protected TreeView tvwItems;
		protected Button cmdAccept;
		protected Button cmdCancel;

		public ListItemsDlg()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Añade los elementos al árbol: cada tramo de la ruta separado por '/' es un nivel, y las
		/// rutas que comparten un tramo (sin distinguir mayúsculas) cuelgan del mismo nodo. Con
		/// bExpandAll se despliegan todas las ramas.
		/// </summary>
		public void AddItems(string[] pItems, bool bExpandAll)
		{
			tvwItems.BeginUpdate();
			foreach (string sItem in pItems ?? new string[0])
			{
				if (sItem == null || sItem.Length == 0) continue;
				TreeNodeCollection oNodes = tvwItems.Nodes;
				TreeNode oNode = null;
				foreach (string sName in sItem.Split('/'))
				{
					oNode = FindNode(oNodes, sName);
					if (oNode == null)
					{
						oNode = new TreeNode(sName);
						oNodes.Add(oNode);
					}
					oNodes = oNode.Nodes;
				}
				// Solo los nodos de un elemento de la lista llevan su ruta (son elegibles).
				oNode.Tag = sItem;
			}
			if (bExpandAll) tvwItems.ExpandAll();
			tvwItems.EndUpdate();
		}

		/// <summary>
		/// El nodo de la ruta dada ("base/version"), sin distinguir mayúsculas, o null si no está.
		/// </summary>
		public TreeNode GetTreeNode(string sPath)
		{
			if (sPath == null || sPath.Length == 0) return null;
			TreeNode oNode = null;
			TreeNodeCollection oNodes = tvwItems.Nodes;
			foreach (string sName in sPath.Split('/'))
			{
				if ((oNode = FindNode(oNodes, sName)) == null) return null;
				oNodes = oNode.Nodes;
			}
			return oNode;
		}

		/// <summary>
		/// La ruta del elemento elegido, o null si el nodo elegido no es un elemento. Se guarda al
		/// elegir: Mono suelta el nodo elegido del árbol al cerrarse la ventana.
		/// </summary>
		protected string SelectedItem
		{
			get { return m_sSelectedItem; }
		}
		private string m_sSelectedItem;

		private static TreeNode FindNode(TreeNodeCollection oNodes, string sName)
		{
			foreach (TreeNode oNode in oNodes)
				if (string.Compare(oNode.Text, sName, true) == 0) return oNode;
			return null;
		}

		private void OnAfterSelect(object sender, TreeViewEventArgs e)
		{
			m_sSelectedItem = (e.Node != null) ? e.Node.Tag as string : null;
			cmdAccept.Enabled = (this.SelectedItem != null);
		}

		private void OnNodeDoubleClick(object sender, EventArgs e)
		{
			if (this.SelectedItem == null) return;
			this.DialogResult = DialogResult.OK;
		}

		private void InitializeComponent()
		{
			lblMessage = new Label();
			tvwItems = new TreeView();
			this.SuspendLayout();
			lblMessage.Name = "lblMessage";
			lblMessage.Text = "Seleccione un elemento:";
			lblMessage.Location = new Point(8, 8);
			lblMessage.Size = new Size(304, 20);
			lblMessage.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			tvwItems.Name = "tvwItems";
			tvwItems.PathSeparator = "/";
			tvwItems.HideSelection = false;
			tvwItems.Location = new Point(8, 32);
			tvwItems.Size = new Size(304, 240);
			tvwItems.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			tvwItems.TabIndex = 0;
			tvwItems.AfterSelect += new TreeViewEventHandler(OnAfterSelect);
			tvwItems.DoubleClick += new EventHandler(OnNodeDoubleClick);
			this.ClientSize = new Size(320, 312);
			this.Controls.Add(lblMessage);
			this.Controls.Add(tvwItems);
			InputTextDlg.SetDialogStyle(this, out cmdAccept, out cmdCancel);
			cmdAccept.Enabled = false;
			this.FormBorderStyle = FormBorderStyle.Sizable;
			this.MinimumSize = new Size(240, 200);
			this.Name = "ListItemsDlg";
			this.Text = "Elementos";
			this.ResumeLayout(false);
		}
	}
}
