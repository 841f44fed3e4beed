/*
 * Node for a control bound to a data source; its only possible child is a FormsObjectItem for that
 * source. The node cannot be dragged itself but can be expanded. The child gets the view
 * instance's Guid as its instance ID and a depth one level deeper. The icon is taken by the
 * control's type name, with the folder images used when no image has that key.
 */
using System;
using System.ComponentModel.Design;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Forms.Environment;
using SourceCode.Forms.Client;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Framework;
namespace SourceCode.Workflow.Plugins.Forms
{
  public class FormsControlsWithFieldsItem : BaseFormsItem
  {
    public FormsControlsWithFieldsItem(
      ObjectBrowserPlugin plugin,
      FormsServerField environmentfield,
      FormsItemContext context, int depth, Control currentControl, Source currentSource, ViewInstance viewInstance)
      : base(plugin, environmentfield, context, depth)
    {
      string type = currentControl.Type.Name;
      this.Text = currentControl.Name;
      if (base.ObjectBrowserPlugin.Images.ContainsKey(type))
      {
        this.Image = base.ObjectBrowserPlugin.Images[type];
      }
      else
      {
        // The fallback sets both the expanded and collapsed folder images so that the node looks
        // like a folder.
        this.Image = base.ObjectBrowserPlugin.Images["Category"];
        this.CollapsedImage = base.ObjectBrowserPlugin.CollapsedImages["CategoryCollapsed"];
      }
      this.AllowDrag = false;
      this.AllowQuery = true;

      this.CurrentControl = currentControl;
      this.CurrentSource = currentSource;
      this.CurrentViewInstance = viewInstance;
    }

    public Control CurrentControl { get; private set; }
    public Source CurrentSource { get; private set; }
    public ViewInstance CurrentViewInstance { get; private set; }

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
        // The child is added only when the Field flag is set and the source name passes the limit
        // path. CurrentViewInstance must be non-null here because its Guid is read.
        if (this.IsAvailableInContext(FormsContextEnum.Field) && this.IsInContextPath(CurrentSource.Name))
        {
          FormsObjectItem item =
          new FormsObjectItem(this.ObjectBrowserPlugin, this.FormEnvironmentField, this.Context, this._depth + 1, 
            this.CurrentSource, this.CurrentViewInstance.Guid);
          this.Items.Add(item);
        }
      }
      catch (Exception ex)
      {
        // Errors from building the child are shown in a modal error box rather than thrown.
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
        return SourceCode.Framework.Design.ClipBoardFormats.CF_PersistableObjectFormat;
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

    /// <summary>
    /// Clears the child so that the refresh starts empty; the source and view instance stay as they
    /// were given.
    /// </summary>
    protected override void RefreshItem()
    {
      if (this.Items != null)
      {
        this.Items.Clear();
      }
      this.Refresh();
    }
  }
}
