/*
 * Builds the "Roles" node of the user browser and its child role nodes, both from this one class.
 * The constructor that takes no role makes the container node: it can be expanded but not dragged.
 * The constructor that takes a role makes one leaf per role: it can be dragged but not expanded.
 * When the container expands, OnLoadItems lists the roles from a role manager that is created on
 * first use and creates one leaf per role. It hands the same manager to each leaf. Dragging a leaf
 * serializes a role-type UserFieldPart holding the role name.
 */
using System;
using System.ComponentModel.Design;
using System.IO;
using System.Windows.Forms;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Properties;
using SourceCode.Workflow.VisualDesigners.WizardHost;

namespace SourceCode.Workflow.Plugins.UserBrowser
{
	public class UserBrowserRoleRoot : ObjectBrowserItem
	{
		/// <summary>
		/// Null on the container node and set on each role leaf; GetDragDataObject checks it to
		/// decide whether there is anything to drag.
		/// </summary>
		private SourceCode.Security.UserRoleManager.Management.Role _role;
		private ObjectBrowserVerb mnuRefresh;
		private SourceCode.Security.UserRoleManager.Management.UserRoleManager _userRoleManager;
		/// <summary>
		/// Chooses the node's behaviour: RootType.Role lists roles on load, while RootType.Child
		/// never loads children.
		/// </summary>
		private UserBrowserHelper.RootType _rootType;
		private ObjectBrowserVerb mnuSearch;
        /// <summary>
        /// Role leaf: AllowQuery is false so it shows no expand step, and AllowDrag is true so the
        /// role can be dropped as a field.
        /// </summary>
        public UserBrowserRoleRoot(ObjectBrowserPlugin plugin, SourceCode.Security.UserRoleManager.Management.Role role)
            : base(plugin)
        {
            this.AllowQuery = false;
            this.AllowDrag = true;
            this.Text = role.Name;
            this._role = role;
            this._rootType = UserBrowserHelper.RootType.Child;
            this.mnuSearch = new ObjectBrowserVerb(Resources.mnuSearch, new EventHandler(this.Search_Click));
            this.mnuRefresh = new ObjectBrowserVerb(Resources.MenuItemText_Refresh, new EventHandler(this.Refresh_Click));
        }
		public UserBrowserRoleRoot(ObjectBrowserPlugin plugin) : base(plugin)
		{
			this.AllowQuery = true;
			this.AllowDrag = false;
			this.Text = Resources.lblRoles;
			this._rootType = UserBrowserHelper.RootType.Role;
			this.mnuSearch = new ObjectBrowserVerb(Resources.mnuSearch, new EventHandler(this.Search_Click));
			this.mnuRefresh = new ObjectBrowserVerb(Resources.MenuItemText_Refresh, new EventHandler(this.Refresh_Click));
		}
		public override void QueryMenu(QueryMenuEventArgs e)
		{
			// The base verbs come first, then Refresh and Search are appended in that order.
			base.QueryMenu(e);
			e.Verbs.Add(this.mnuRefresh);
			e.Verbs.Add(this.mnuSearch);
		}
		protected override void OnLoadItems()
		{
			try
			{
                // The getter creates the manager on first read, so the null check covers a failed
                // creation. IsConnected is read only once the manager is known to be non-null.
                // Child nodes fail the first test and load nothing.
                if ((this._rootType == UserBrowserHelper.RootType.Role) && (this.UserRoleManager != null) && this.UserRoleManager.Connection.IsConnected)
                {
                    foreach (SourceCode.Security.UserRoleManager.Management.Role role in this.UserRoleManager.GetRoles())
                    {
                        UserBrowserRoleRoot root = new UserBrowserRoleRoot(base.ObjectBrowserPlugin, role);
                        // Giving each leaf the parent's manager means a leaf's own lazy getter
                        // never builds a second manager.
                        root.UserRoleManager = this.UserRoleManager;
                        this.Items.Add(root);
                    }
                }
			}
			catch (Exception exception)
			{
				// On failure the roles already added stay in the tree, and base.OnLoadItems below
				// still runs.
				ModalWindow.ShowMessage(base.ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Resources.MessageBoxTitle_General, exception.Message, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
			}
			base.OnLoadItems();
		}

		/// <summary>
		/// Returns null for the container node (no role) or when building the part throws; a stream
		/// otherwise.
		/// </summary>
		private object GetDragDataObject()
		{
			MemoryStream stream = null;
			try
			{
				if (this._role != null)
				{
					UserFieldPart part = new UserFieldPart(this._role.Name, UserFieldPart.UserPartTypes.Role);
					part.IsValueType = true;
                    stream = part.CloneToStream();
				}
			}
			catch (Exception exception)
			{
				ModalWindow.ShowMessage(base.ObjectBrowserPlugin.WindowHandle, ModalWindowIconTypes.Error, Resources.MessageBoxTitle_General, exception.Message, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.OK });
			}
			return stream;
		}
		private void Refresh_Click(object sender, EventArgs e)
		{
			this.Refresh();
		}

		private void Search_Click(object sender, EventArgs e)
		{
			UserBrowserHelper.ShowSearchWindow(this.ObjectBrowserPlugin);
		}
		/// <summary>
		/// Builds a new stream on every read; nothing is cached.
		/// </summary>
		public override object DragData
		{
			get
			{
				return this.GetDragDataObject();
			}
		}
		public override string DragDataFormat
		{
			get
			{
				return ClipBoardFormats.CF_PersistableObjectFormat;
			}
		}
		/// <summary>
		/// Created by InitializeRoleManager on the first read only; the internal setter lets a
		/// parent node inject its own manager.
		/// </summary>
		public SourceCode.Security.UserRoleManager.Management.UserRoleManager UserRoleManager
		{
			get
			{
				if (this._userRoleManager == null)
				{
					this._userRoleManager = UserBrowserHelper.InitializeRoleManager();
				}
				return this._userRoleManager;
			}
			internal set
			{
				this._userRoleManager = value;
			}
		}

	}
}
