/*
 * Node for a view's data source; it can be dragged as a ViewSourcePart and expanded into
 * FormsFieldItem children, one per field. The label is the SmartObject's display name when the
 * source's SourceID resolves on the server, and the source name otherwise. Fields are cached in a
 * dictionary keyed by field name and filtered by the Field flag and the limit path. The
 * constructor reads HasItems, so the cache is already built when the node is created; RefreshItem
 * drops the cache so that it is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Forms.Environment;
using SourceCode.Forms.Management;
using SourceCode.Forms.Client;
using View = SourceCode.Forms.Client.View;
using SourceCode.Workflow.Design.Forms.FieldParts;
using SourceCode.Framework.Design;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Framework;
namespace SourceCode.Workflow.Plugins.Forms
{
  public class FormsObjectItem : BaseFormsItem
  {
    Dictionary<string, Field> _fields;

    public FormsObjectItem(
      ObjectBrowserPlugin plugin,
      FormsServerField environmentfield,
      FormsItemContext context, int depth, Source currentSource, System.Guid instanceID)
      : base(plugin, environmentfield, context, depth)
    {
      // A source with no SourceID skips the server lookup, and a SourceID that finds no
      // SmartObject also falls back to the source name.
      if (string.IsNullOrEmpty(currentSource.SourceID))
      {
        this.Text = currentSource.Name;
      }
      else
      {
        SourceCode.SmartObjects.Client.SmartObject so =
          context.SmartObjectClient.GetSmartObject(new Guid(currentSource.SourceID));
        if (so == null)
        {
          this.Text = currentSource.Name;
        }
        else
        {
          this.Text = so.Metadata.DisplayName;
        }
      }

      // CurrentSource must be assigned before HasItems is read below, because Fields enumerates
      // it.
      this.CurrentSource = currentSource;
      this.Image = base.ObjectBrowserPlugin.Images["SmartObject"];
      this.AllowDrag = true;
      // The node can be expanded only when at least one field passes the filters at construction
      // time.
      this.AllowQuery = this.HasItems;

      this.InstanceID = instanceID;
    }

    public Source CurrentSource { get; private set; }
    public System.Guid InstanceID { get; private set; }

    private Dictionary<string, Field> Fields
    {
      get
      {
        if (_fields == null)
        {
          _fields = new Dictionary<string, Field>();
          // Filled under the Field context, which HasItems also checks; it must be enabled for
          // children to show.
          if (this.IsAvailableInContext(FormsContextEnum.Field))
          {
            foreach (Field field in this.CurrentSource.Fields)
            {
              // Dictionary.Add throws if two of the kept fields share a name.
              if (this.IsInContextPath(field.Name))
                this._fields.Add(field.Name, field);
            }
          }
        }
        return _fields;
      }
    }

    private bool HasItems
    {
      get 
      {
        if (this.IsAvailableInContext(FormsContextEnum.Field) && this.Fields.Count > 0)
          return true;
        else
          return false;
      }
    }

    public override void QueryMenu(QueryMenuEventArgs e)
    {
      ObjectBrowserVerb actionMenuItem;

      actionMenuItem = new ObjectBrowserVerb(SourceCode.Workflow.Plugins.Forms.Properties.Resources.MenuItemText_Refresh,
              new EventHandler(this.RefreshClick));
      e.Verbs.Add(actionMenuItem);
    }

    protected override void OnLoadItems()
    {
      try
      {
        // Adds one child per cached field, and each child shares this node's instance ID.
        foreach (Field field in this.Fields.Values)
        {
          FormsFieldItem item =
            new FormsFieldItem(this.ObjectBrowserPlugin, this.FormEnvironmentField, this.Context, this._depth + 1, field, this.InstanceID);
          this.Items.Add(item);
        }
      }
      catch (Exception ex)
      {
        ModalWindow.ShowMessage(
          this.ObjectBrowserPlugin.WindowHandle,
          ModalWindowIconTypes.Error,
          Properties.Resources.MessageBoxTitle_General,
          ex.Message,
          ModalWindowButtonTypes.OK);
      }
    }


    public override string DragDataFormat
    {
      get
      {
        return ClipBoardFormats.CF_PersistableObjectFormat;
      }
    }

    /// <summary>
    /// Reads CurrentSource.View, so the source must belong to a view. The part carries the source
    /// and view identity plus the instance ID.
    /// </summary>
    public override object DragData
    {
      get
      {
        View view = CurrentSource.View;
        return new ViewSourcePart(CurrentSource.Name, CurrentSource.Guid, view.Name, view.DisplayName, view.Guid, InstanceID);
      }
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
    }

    public override string Description
    {
      get
      {
        return string.Empty;
      }
    }

    void RefreshClick(object sender, EventArgs e)
    {
      this.RefreshItem();
    }

    protected override void RefreshItem()
    {
      // Setting _fields to null makes the next load rebuild the cache from CurrentSource.Fields.
      if (this._fields != null)
      {
        this._fields.Clear();
        this._fields = null;
      }
      if (this.Items != null)
      {
        this.Items.Clear();
      }
      this.Refresh();
    }
  }
}
