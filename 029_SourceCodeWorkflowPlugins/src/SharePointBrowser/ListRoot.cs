/*
 * Top-level Lists node of the SharePoint browser tree. On expansion it asks the browser for the
 * site's lists and adds one ListItem per list, sorted by title. A refresh verb is always offered,
 * and errors during loading appear in a SharePoint error dialog.
 */
namespace SourceCode.Workflow.Plugins.SharePointBrowser
{
	using System;
	using System.ComponentModel.Design;
	using System.Linq;

	using SourceCode.Framework;
	using SourceCode.Framework.Design;
	using SourceCode.Framework.Serialization;
	using SourceCode.SharePoint.WebServices;
	using SourceCode.Workflow.Authoring;
	using SourceCode.Workflow.Design;
	using SourceCode.Workflow.Design.EnvironmentSettings;
	using SourceCode.Workflow.Plugins.ObjectBrowser;
	using SourceCode.Workflow.Plugins.Properties;
	using SourceCode.Workflow.Plugins.SharePointBrowser.Resources;
	using SourceCode.Workflow.Plugins.UserBrowser;
	using SourceCode.Workflow.Serialization;
	using SourceCode.Workflow.SharePoint.Common;
	using SourceCode.Workflow.VisualDesigners.WizardHost;

  public class ListRoot : ObjectBrowserItem
  {
		#region Members
    private SharePointBrowserPlugin _sharepointPlugin;
    private Browser _spBrowser;
    private ObjectBrowserVerb _refreshMenuItem;
		#endregion

		#region Constructors
    public ListRoot(SharePointBrowserPlugin Plugin, Browser Browser)
      : base(Plugin)
    {
      _sharepointPlugin = Plugin;
      _spBrowser = Browser;

      // Built once and reused every time QueryMenu runs.
      _refreshMenuItem = new ObjectBrowserVerb(Resource.actionRefresh, new EventHandler(this.Refresh_Click));

      this.Text = Resource.labelLists;
      this.Image = new ObjectBrowserImage(Properties.Resources.Generic_List);
    }
		#endregion
		
		#region Properties
    internal Browser BrowserInstance
    {
      get
      {
        return _spBrowser;
      }
    }
		#endregion

		#region Methods
    private void Refresh_Click(object sender, EventArgs e)
    {
      this.Refresh();
    }

    public override void QueryMenu(QueryMenuEventArgs e)
    {
      // Unlike ListItem, the root adds the refresh verb unconditionally.
      e.Verbs.Add(this._refreshMenuItem);
    }
    protected override void OnLoadItems()
    {
      try
      {
        // Only loads while the node has no children, so expanding again does not add each list a
        // second time.
        if (Items.Count <= 0)
        {
          // Ordering by title, e.g. Tasks, Documents and Announcements appear as Announcements,
          // Documents, Tasks. Each child gets the same plugin and browser.
          foreach (var item in _spBrowser.GetLists().OrderBy(x => x.Title))
          {
            var li = new ListItem(_sharepointPlugin, _spBrowser, item);
            
            Items.Add(li);
          }
        }
      }
      catch (Exception err)
      {
        // Errors are reported rather than thrown, leaving any lists added before the failure.
        BrowserHelper.ShowSharePointError(_sharepointPlugin.WindowHandle, _sharepointPlugin.Resources.GetString("infoError"), err.Message.ToString());
      }
    }
		#endregion
  }
}
