/*
 * Root node of the category server browser. It accepts only category server fields, takes its
 * label from the resources and allows dragging. Each environment field it is given becomes a
 * category server item bound to the same plugin.
 */
#region Using

using System;
using System.ComponentModel.Design;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Properties;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.Design;

#endregion

namespace SourceCode.Workflow.Plugins.CategoryServerBrowser
{
  public class CategoryServerRootItem : EnvironmentPluginRoot
  {
    public CategoryServerRootItem ( CategoryServerPlugin plugin, string fieldType ) :
      base( plugin, fieldType )
    {
      this.ContainedTypes = new Type[]
      {
        typeof (CategoryServerField)
      };

      this.Text = Resources.Resources.labelCategoryServerBrowser;
      this.AllowDrag = true;

    }

        #region GetAllAvailableFields
    public override SourceCode.Workflow.Plugins.ObjectBrowser.ObjectBrowserItem CreateNewFieldContainer ( EnvironmentField field )
    {
      // The plugin is cast with as, so a plugin of another type reaches the item as null.
      return new CategoryServerItem ( ObjectBrowserPlugin as CategoryServerPlugin, field );
    }

    #endregion
      }
}
