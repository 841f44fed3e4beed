/*
 * Shows a process's associations as a browser node that lists one AssociationsItem per entry in
 * the plugin's shared AssociationsPropertyDefinition. On construction it takes that definition
 * from the plugin when the plugin is a DataBrowserPlugin, and subscribes to AnyItemAdded so
 * additions refresh the node. It offers Add and Refresh verbs. Children are rebuilt from the
 * definition's collection on each load. AssociationsItem.Edit_Click calls DisableEvent and
 * EnableEvent around its wizard to pause that subscription, and Dispose removes it.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;
using AD = System.Design;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Framework;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.Activities.Forms;
using SourceCode.Workflow.Design.Authorization;
using SourceCode.Workflow.Design.Splashers;
using SourceCode.Workflow.Design.Wizards.ErrorsProvider;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Management.Criteria;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.OfflineWizard;
using SourceCode.Workflow.Management.OfflineWizard.Filter;
using SourceCode.Workflow.Management.Vcs;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Properties;
using SourceCode.Workflow.Plugins;
using SourceCode.Workflow.Design.Associations;
using ItemChangeEventArgs = SourceCode.Framework.ItemChangeEventArgs;
using Association = SourceCode.Workflow.Design.Associations.Association;

namespace SourceCode.Workflow.Plugins.DataBrowser
{
	public class AssociationsRootItem: ObjectBrowserItem
	{

		private Authoring.Process _process;
		private ObjectBrowserVerb _menuAdd, _menuRefresh;
		/// <summary>
		/// The definition stays null when the plugin is not a DataBrowserPlugin or has no
		/// definition. In that case nothing loads and no event is hooked.
		/// </summary>
		private AssociationsPropertyDefinition _associationsPropertyDefinition;

		public AssociationsRootItem(ObjectBrowserPlugin plugin, Authoring.Process process): base(plugin)
		{
			Text = Resources.DataBrowserAssociationsRootItem;
			AllowDrag = true;
			AllowQuery = false;
			_process = process;
			// This call comes before the verbs are created, and it may switch AllowQuery back on
			// after the line above set it off.
			InitializeDefinition();
			_menuAdd = new ObjectBrowserVerb(Resources.MenuItemText_Add, new EventHandler(Add_Click));
			_menuRefresh = new ObjectBrowserVerb(Resources.MenuItemText_Refresh, new EventHandler(Refresh_Click));
		}

		/// <summary>
		/// The DisableEvent and EnableEvent calls must be paired: each EnableEvent adds another
		/// subscription, so an extra call would refresh the node once more per added item.
		/// </summary>
		internal void DisableEvent()
		{
			_associationsPropertyDefinition.AnyItemAdded -= new EventHandler<ItemChangeEventArgs>(AssociationsPropertyDefinition_AnyItemAdded);
		}

		internal void EnableEvent()
		{
			_associationsPropertyDefinition.AnyItemAdded += new EventHandler<ItemChangeEventArgs>(AssociationsPropertyDefinition_AnyItemAdded);
		}

		public Authoring.Process Process
		{
			get
			{
				return _process;
			}
		}

		public override void QueryMenu(QueryMenuEventArgs e)
		{
			base.QueryMenu(e);
			e.Verbs.Add(_menuAdd);
			e.Verbs.Add(_menuRefresh);
		}

		protected override void OnLoadItems()
		{
			try
			{
				if (_associationsPropertyDefinition != null)
				{
					// One child per association, each sharing the same definition so its Remove
					// and Edit act on this collection.
					foreach (Association association in _associationsPropertyDefinition.Associations)
					{
						Items.Add(new AssociationsItem(ObjectBrowserPlugin, _process, _associationsPropertyDefinition, association), true);
					}
				}

			}
			catch (Exception)
			{
			}
		}

		protected override void Dispose(bool disposing)
		{
			// The handler is detached only on an explicit dispose with a definition present, so
			// the long-lived definition no longer refers to this node.
			if (disposing && _associationsPropertyDefinition != null)
				_associationsPropertyDefinition.AnyItemAdded -= new EventHandler<ItemChangeEventArgs>(AssociationsPropertyDefinition_AnyItemAdded);

			_associationsPropertyDefinition = null;
			_menuAdd = null;
			_menuRefresh = null;
			_process = null;
			base.Dispose(disposing);
		}

		#region AssociationsPropertyDefinition
		private void InitializeDefinition()
		{
			try
			{
				DataBrowserPlugin plugin = ObjectBrowserPlugin as DataBrowserPlugin;
				if (plugin != null && plugin.AssociationsPropertyDefinition != null)
				{
					_associationsPropertyDefinition = plugin.AssociationsPropertyDefinition;
					_associationsPropertyDefinition.AnyItemAdded += new EventHandler<ItemChangeEventArgs>(AssociationsPropertyDefinition_AnyItemAdded);
					// Querying is enabled only if associations already exist at construction. With
					// zero entries, AllowQuery stays as the constructor set it.
					if (_associationsPropertyDefinition.Associations.Count > 0)
						AllowQuery = true;
				}
			}
			catch (Exception)
			{
			}
		}

		private void AssociationsPropertyDefinition_AnyItemAdded(object sender, ItemChangeEventArgs e)
		{
			// Any item added to the definition reloads this node's children, which is how new
			// associations from the Add wizard appear without an explicit refresh.
			Refresh();
		}
		#endregion

		private void Add_Click(object sender, EventArgs e)
		{
			try
			{
				if (_process != null)
				{
					// A process with zero data fields gets a warning instead of the wizard. A null
					// process makes the click do nothing.
					if (_process.DataFields.Count <= 0)
						DataPluginHelper.ShowWarningMessage(ObjectBrowserPlugin.WindowHandle, "Warning", "Cannot add association with no process data fields!");
					else
						DataPluginHelper.ShowAssociationsWizard(_process, ObjectBrowserPlugin.WindowHandle, null);
				}
			}
			catch (Exception ex)
			{
				// Wizard or warning failures are reported in a plain message box rather than
				// propagated.
				MessageBox.Show(ex.Message);
			}
		}

		private void Refresh_Click(object sender, EventArgs e)
		{
			Refresh();
		}
		
	}
}
