/*
 * Root node of the workspace server browser. It accepts only workspace URL fields, takes its label
 * from the resources and allows dragging. Each environment field it is given becomes a workspace
 * URL item. It also keeps the plugin passed in.
 */
#region Using

using System;
using System.ComponentModel.Design;

using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Properties;
using SourceCode.EnvironmentSettings.Client;


#endregion

namespace SourceCode.Workflow.Plugins.WorkspaceBrowser
{
  public class WorkspaceServerRootItem : EnvironmentPluginRoot
  {
    private WorkspaceServerPlugin _workspaceServerPlugin;

    public WorkspaceServerRootItem(WorkspaceServerPlugin plugin, string fieldType)
      : base(plugin, fieldType)
    {
      _workspaceServerPlugin = plugin;

      this.ContainedTypes = new Type[]
      {
        typeof (WorkspaceUrlField)
      };

      this.Text = Resources.Resources.WorkspaceServerRootItemText;
      this.AllowDrag = true;
    }


    public override SourceCode.Workflow.Plugins.ObjectBrowser.ObjectBrowserItem CreateNewFieldContainer(EnvironmentField field)
    {
      // A plugin that is not a WorkspaceServerPlugin reaches the item as null through the as cast.
      return new WorkspaceUrlItem(this.ObjectBrowserPlugin as WorkspaceServerPlugin, field);
    }
  }
}
