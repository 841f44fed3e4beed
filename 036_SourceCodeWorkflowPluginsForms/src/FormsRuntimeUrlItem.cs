/*
 * Draggable leaf that shows an environment field with the runtime URL icon. Its description is the
 * field's value, or a resource label when the field is missing or its value is empty.
 */
using System;
using System.ComponentModel.Design;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using SourceCode.EnvironmentSettings.Client;

namespace SourceCode.Workflow.Plugins.Forms
{
  public class FormsRuntimeUrlItem : EnvironmentPluginField
  {
    ObjectBrowserVerb _refreshMenuItem;

    public FormsRuntimeUrlItem(ObjectBrowserPlugin plugin, EnvironmentField BrowserField)
      : base(plugin, (EnvironmentField)BrowserField)
    {
      this.Text = BrowserField.DisplayName;
      this.Image = base.ObjectBrowserPlugin.Images["RuntimeURL"];
      this.AllowDrag = true;
      this.AllowQuery = false;

      // The Refresh verb is built once here and added again on each QueryMenu call, after the
      // verbs from the base class.
      this._refreshMenuItem = new ObjectBrowserVerb("Refresh",
                    new EventHandler(Refresh_Click));
    }

    private void Refresh_Click(object sender, EventArgs e)
    {
      // The refresh applies to this node alone.
      this.Refresh();
    }

    public override void QueryMenu(QueryMenuEventArgs e)
    {
      base.QueryMenu(e);

      e.Verbs.Add(_refreshMenuItem);
    }

    public override string Description
    {
      get
      {
        EnvironmentField field = EnvironmentFieldInstance;
        if (field != null && !string.IsNullOrEmpty(field.Value))
          return field.Value;
        else
          return SourceCode.Workflow.Plugins.Forms.Properties.Resources.labelEmptyString;
      }
    }
  }
}
