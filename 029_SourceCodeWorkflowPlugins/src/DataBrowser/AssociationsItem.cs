/*
 * Shows one association of a workflow process as a leaf node in the data browser, with Refresh,
 * Edit and Remove context-menu verbs. The item holds the process, the association and the shared
 * AssociationsPropertyDefinition that owns the association collection. Remove and Edit change that
 * shared definition and then refresh the parent, so the parent rebuilds its children from the
 * collection rather than this item updating itself. Edit expects the parent to be an
 * AssociationsRootItem, because it pauses that parent's AnyItemAdded handler while the wizard
 * runs.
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
using Association = SourceCode.Workflow.Design.Associations.Association;

namespace SourceCode.Workflow.Plugins.DataBrowser
{
	public class AssociationsItem : ObjectBrowserItem
	{
		private Authoring.Process _process;
		/// <summary>
		/// The verbs are built once in the constructor and reused on every menu query.
		/// </summary>
		private ObjectBrowserVerb _menuEdit, _menuRemove, _menuRefresh;
		private AssociationsPropertyDefinition _associationsPropertyDefinition;
		private Association _association;

		public AssociationsItem(ObjectBrowserPlugin plugin, Authoring.Process process, AssociationsPropertyDefinition associationsPropertyDefinition, Association association)
            : base(plugin)
        {
			// The node label is the association's alias name.
			Text = association.AliasName;
			AllowDrag = false;
			// The root item turns querying on only when associations exist, while an association
			// node keeps it off.
			AllowQuery = false;
			_process = process;
			_association = association;
			_associationsPropertyDefinition = associationsPropertyDefinition;
			_menuRefresh = new ObjectBrowserVerb(Resources.MenuItemText_Refresh, new EventHandler(Refresh_Click));
			_menuEdit = new ObjectBrowserVerb(Resources.MenuItemText_Edit, new EventHandler(Edit_Click));
			_menuRemove = new ObjectBrowserVerb(Resources.MenuItemText_Remove, new EventHandler(Remove_Click));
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
			e.Verbs.Add(_menuRefresh);
			e.Verbs.Add(_menuEdit);
			e.Verbs.Add(_menuRemove);
		}

		#region Event Handlers
		private void Refresh_Click(object sender, EventArgs e)
		{
			Refresh();
		}

		private void Remove_Click(object sender, EventArgs e)
		{
			// Removing from the shared collection is what deletes the association, and refreshing
			// the parent rebuilds its children so this node drops out of the tree.
			_associationsPropertyDefinition.Associations.Remove(_association);
            Parent.Refresh();
		}

		private void Edit_Click(object sender, EventArgs e)
		{
			((AssociationsRootItem)Parent).DisableEvent();
			// A non-null association opens the wizard on the existing entry, whereas the root
			// item's Add passes null. The parent's AnyItemAdded handler is detached for the
			// wizard's lifetime, so changes made inside it do not refresh the tree mid-edit.
			DataPluginHelper.ShowAssociationsWizard(_process, ObjectBrowserPlugin.WindowHandle, _association);
			((AssociationsRootItem)Parent).EnableEvent();
			// A single explicit refresh after re-attaching picks up whatever the wizard changed.
			Parent.Refresh();
		}
		#endregion
	}
}
