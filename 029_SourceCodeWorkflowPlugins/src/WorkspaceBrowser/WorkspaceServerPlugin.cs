/*
 * Registers the workspace server browser. The constructor adds root images for the expanded and
 * collapsed states and an image for URL items. It restricts contained items to workspace URL
 * fields and builds the root item from that field type's full name. No designer context is
 * required, and context changes go straight to the base plugin.
 */
#region Using Directives

using System;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Properties;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.VisualDesigners;
using WHost = SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Design.EnvironmentSettings;

#endregion

namespace SourceCode.Workflow.Plugins.WorkspaceBrowser
{
  [PluginDescription("WorkspaceServerPlugin")]
  public sealed class WorkspaceServerPlugin : ObjectBrowserPlugin
  {
    #region Resource manager related

    private ResManager _resManager;

    public ResManager ResourceManager
    {
      get { return _resManager; }
    }

    #endregion // Resouce manager releated

    #region Constructor

    public WorkspaceServerPlugin()
    {
      Images.Add("WorkspaceServerPluginRoot", new ObjectBrowserImage(Properties.Resources.WorkflowManagmentServers_Open, typeof(WorkspaceServerRootItem)));
      CollapsedImages.Add("CollapsedRoot", new ObjectBrowserImage(Properties.Resources.WorkflowManagmentServer_s_Closed, typeof(WorkspaceServerRootItem)));

      Images.Add("WorkspaceUrlItem", new ObjectBrowserImage(Properties.Resources.WorkflowManagementServer, typeof(WorkspaceUrlItem)));

      ContainedTypes = new Type[]
      {
        typeof (WorkspaceUrlField)
      };

      // The root item receives this namespace-qualified type name as its field type, matching the
      // single contained type above.
      string itemField = typeof(WorkspaceUrlField).ToString();

      this.RootItem = new WorkspaceServerRootItem(this, itemField);

      RequiresContext = false;
    }

    #endregion Constructor


    protected override void OnContextChanged(object sender, ContextChangedEventArgs e)
    {
      base.OnContextChanged(sender, e);
    }
  }
}
