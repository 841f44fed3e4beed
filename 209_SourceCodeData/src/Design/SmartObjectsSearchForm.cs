/*
 * Hosts a search tree that fills the dialog, and passes the loading and selection calls on to it.
 * The tree's OK and Cancel events set DialogResult, which ends a modal ShowDialog. The selection
 * string is read and written directly on the tree.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using SourceCode.Data.Properties;

namespace SourceCode.Data.Design
{
	/// <summary>
	/// Dialog around <see cref="SmartObjectsSearchTree"/> that the objects selector shows; OK and
	/// Cancel close it with the matching result.
	/// </summary>
	internal sealed class SmartObjectsSearchForm : Form
	{
		private readonly SmartObjectsSearchTree _searchTree;

		public SmartObjectsSearchForm()
		{
			this._searchTree = new SmartObjectsSearchTree();
			this._searchTree.Dock = DockStyle.Fill;
			// Setting DialogResult on a form shown with ShowDialog closes it, so no separate close
			// call is needed.
			this._searchTree.OkClicked += delegate { this.DialogResult = DialogResult.OK; };
			this._searchTree.CancelClicked += delegate { this.DialogResult = DialogResult.Cancel; };

			this.Text = Resources.ADP_LBL_SelectSmartObjects;
			this.ClientSize = new Size(404, 262);
			// Set after ClientSize, so the starting size including borders becomes the smallest
			// size the user can resize to.
			this.MinimumSize = this.Size;
			this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Controls.Add(this._searchTree);
		}

		public SmartObjectsSearchTree SearchTree
		{
			get { return this._searchTree; }
		}

		public String SelectedSmartObjects
		{
			get { return this._searchTree.SelectedSmartObjects; }
			set { this._searchTree.SelectedSmartObjects = value; }
		}

		public void LoadSmartObjects(String server, Int32 port)
		{
			this._searchTree.LoadSmartObjects(server, port);
		}

		public void SelectAllSmartObjects(Boolean checkedStatus)
		{
			this._searchTree.SelectRootObject(checkedStatus);
		}

		public void SelectSmartObjects(String selectedObjects)
		{
			this._searchTree.SelectSmartObjects(selectedObjects);
		}
	}
}
