/*
 * Registers the category server browser. The constructor fills the expanded and collapsed image
 * tables and limits contained items to category server fields. It then builds the root item from
 * that field type's full name, so the root and its children share one field type. No designer
 * context is required. A resource manager is created at construction and released on disposal
 * before base disposal.
 */
using System;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Properties;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.VisualDesigners;
using WHost = SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Workflow.Design.EnvironmentSettings;

namespace SourceCode.Workflow.Plugins.CategoryServerBrowser
{
  [PluginDescription("CategoryServerPlugin")]
  public sealed class CategoryServerPlugin : ObjectBrowserPlugin
  {
    #region Resource manager related

    private ResManager _resManager;

    public ResManager ResourceManager
    {
      get { return _resManager; }
    }

    
    #endregion // Resouce manager releated

    #region Constructor

    public CategoryServerPlugin()
    {
      // Images
      CollapsedImages.Add("CategoryServerBrowserPluginRootCollapsed", new ObjectBrowserImage(Properties.Resources.CategoryServer_s_Closed, typeof(CategoryServerRootItem)));

      Images.Add("CategoryServerBrowserPluginRoot", new ObjectBrowserImage(Properties.Resources.CategoryServers_Open, typeof(CategoryServerRootItem)));
      Images.Add("CategoryServerBrowserItem", new ObjectBrowserImage(Properties.Resources.CategoryServer, typeof(CategoryServerItem)));

      ContainedTypes = new Type[]
      {
        typeof (CategoryServerField)
      };

      // ToString on a Type gives its namespace-qualified name, and the root item receives that as
      // its field type.
      string itemField = typeof(CategoryServerField).ToString();

      this.RootItem = new CategoryServerRootItem(this, itemField);
      RequiresContext = false;

      _resManager = new ResManager("SourceCode.Workflow.Plugins.CategoryServerBrowser.Resources.Resources");
    }

    #endregion Constructor

    protected override void OnContextChanged(object sender, ContextChangedEventArgs e)
    {
      base.OnContextChanged(sender, e);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // The manager is disposed only on an explicit dispose, but the reference is cleared in
        // both paths, so ResourceManager returns null afterwards.
        _resManager.Dispose();
      }

      _resManager = null;

      base.Dispose(disposing);
    }
  }
}
