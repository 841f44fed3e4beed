/*
 * Draggable leaf for one form parameter, shown by name with the field icon. Dragging it yields a
 * FormParameterPart built from the parameter's name alone.
 */
using System.ComponentModel.Design;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Design.Forms.FieldParts;
using SourceCode.Workflow.Plugins.Forms.Environment;
using SourceCode.Forms.Management;
using SourceCode.Forms.Client;
using FormParameter = SourceCode.Forms.Management.FormParameter;
using SourceCode.Categories;
using SourceCode.Categories.Client;
using SourceCode.Forms;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Framework;

namespace SourceCode.Workflow.Plugins.Forms
{
  public class FormsParametersItem : BaseFormsItem
  {
    public FormsParametersItem(
      ObjectBrowserPlugin plugin,
      FormsServerField environmentfield,
      FormsItemContext context, int depth, FormParameter currentParameter)
      : base(plugin, environmentfield, context, depth)
    {
      this.Text = currentParameter.Name;
      this.Image = base.ObjectBrowserPlugin.Images["Field"];
      // The node is a leaf: it can be dragged but has no children to query.
      this.AllowDrag = true;
      this.AllowQuery = false;

      this.CurrentParameter = currentParameter;
    }

    /// <summary>
    /// Can be set after construction. Text keeps the name given to the constructor, while DragData
    /// reads whatever parameter is current.
    /// </summary>
    public FormParameter CurrentParameter { get; set; }

    public override object DragData
    {
      get
      {
        // Only the name travels with the drag; no form or Guid is attached.
        return new FormParameterPart(this.CurrentParameter.Name);
      }
    }

    public override string DragDataFormat
    {
      get
      {
        return ClipBoardFormats.CF_PersistableObjectFormat;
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
