/*
 * Leaf node for one form or view control that can be dragged onto a design surface as a
 * ControlPart. The icon is looked up by the control's type name and is left null when no image has
 * that key.
 */
using System;
using System.ComponentModel.Design;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Forms.Client;
using SourceCode.Workflow.Plugins.Forms.Environment;
using SourceCode.Workflow.Design.Forms.FieldParts;
using SourceCode.Framework.Design;
namespace SourceCode.Workflow.Plugins.Forms
{
  public class FormsControlItem : BaseFormsItem
  {
    public FormsControlItem(
      ObjectBrowserPlugin plugin,
      FormsServerField environmentfield,
      FormsItemContext context, int depth, Control currentControl, System.Guid instanceID)
      : base(plugin, environmentfield, context, depth)
    {
      string type = currentControl.Type.Name;
      this.Text = currentControl.Name;
      this.Image = base.ObjectBrowserPlugin.Images.ContainsKey(type) ?
        base.ObjectBrowserPlugin.Images[type] : null;
      this.AllowDrag = true;
      this.AllowQuery = false;

      this.CurrentControl = currentControl;
      this.InstanceID = instanceID;
    }

    public Control CurrentControl { get; private set; }
    /// <summary>
    /// Instance ID supplied by the parent node; DragData uses it only in the view case.
    /// </summary>
    public System.Guid InstanceID { get; private set; }

    public override string DragDataFormat
    {
      get
      {
        return ClipBoardFormats.CF_PersistableObjectFormat;
      }
    }

    /// <summary>
    /// A control with no view is described by its form's name and Guid. A control inside a view
    /// uses the view's name and Guid and also carries the instance ID.
    /// </summary>
    public override object DragData
    {
      get
      {
        if (this.CurrentControl.View == null)
          return new ControlPart(this.CurrentControl.Form.Name, this.CurrentControl.Form.Guid, this.CurrentControl.Name, this.CurrentControl.Guid);
        else
        {
          Guid viewGuid = this.CurrentControl.View.Guid;
          return new ControlPart(this.CurrentControl.View.Name, viewGuid, this.CurrentControl.Name, this.CurrentControl.Guid, this.InstanceID);
        }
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
  }
}
