/*
 * Shows one workspace URL environment field as a draggable, non-queryable node labelled with the
 * field's display name, with a description from the shared environment helper. A single refresh
 * verb, built in the constructor, is added to each context menu and runs the base refresh.
 */
#region Using Directives

using System;
using System.ComponentModel.Design;

using SourceCode.Workflow.Design;

using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Properties;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using SourceCode.Workflow.Design.EnvironmentSettings;

#endregion

namespace SourceCode.Workflow.Plugins.WorkspaceBrowser
{
  public class WorkspaceUrlItem : EnvironmentPluginField
  {
    private ObjectBrowserVerb _refreshMenuItem;
    public WorkspaceUrlItem(WorkspaceServerPlugin plugin, EnvironmentField BrowserField) :
      base((ObjectBrowserPlugin)plugin, BrowserField)
    {
      Text = BrowserField.DisplayName;


      AllowDrag = true;

      AllowQuery = false;

      _refreshMenuItem = new ObjectBrowserVerb("Refresh", Refresh_Click);
    }

    private void Refresh_Click(object sender, EventArgs e)
    {
      base.Refresh();
    }


    public override void QueryMenu(QueryMenuEventArgs e)
    {
      base.QueryMenu(e);
      e.Verbs.Add(_refreshMenuItem);
    }

    /// <summary>
    /// This override is empty and does not call the base loading, so this node adds no children of
    /// its own here.
    /// </summary>
    protected override void OnLoadItems()
    {
    }

    public override string Description
    {
      get
      {
        return EnvironmentPluginHelper.GetFieldDescription(this);
      }
    }
  }
}
