/*
 * Shows one category server environment field as a draggable, non-queryable browser node. Its
 * label is the field's display name, and its description comes from the shared environment helper.
 * A single refresh verb is built in the constructor, added to the context menu on every query, and
 * runs the base refresh when clicked. Disposal clears that verb before base disposal.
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

namespace SourceCode.Workflow.Plugins.CategoryServerBrowser
{
  public class CategoryServerItem : EnvironmentPluginField
  {
    private ObjectBrowserVerb _refreshMenuItem;
    public CategoryServerItem( CategoryServerPlugin plugin, EnvironmentField BrowserField ) :
      base( plugin, BrowserField )
    {
      Text = BrowserField.DisplayName;

      AllowDrag = true;

      AllowQuery = false;
      // The verb is created once and reused, so each menu query adds the same instance.
      _refreshMenuItem = new ObjectBrowserVerb( Resources.Resources.actionRefresh, Refresh_Click );


    }

    private void Refresh_Click( object sender, EventArgs e )
    {
      base.Refresh();
    }


    public override void QueryMenu( QueryMenuEventArgs e )
    {
      base.QueryMenu( e );
      e.Verbs.Add( _refreshMenuItem );
    }


    protected override void Dispose( bool diposing )
    {
      _refreshMenuItem = null;
      base.Dispose( diposing );
    }

    public override string Description
    {
      get
      {
        return EnvironmentPluginHelper.GetFieldDescription( this );
      }
    }
  }
}
