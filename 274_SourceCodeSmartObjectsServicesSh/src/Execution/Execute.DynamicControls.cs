/*
 * Builds authoring objects for a dynamic list form: a hidden text label for the title, an area
 * whose single item holds a flow layout of the given controls, and form controls that register
 * that area and its first item by Guid.
 */
using System;
using SourceCode.Forms.Authoring;
using SourceCode.Framework;
#pragma warning disable 6204,6206,6205

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Execution
{
  public partial class Execute
  {
    /// <summary>
    /// Creates a label control to display the title of the dynamic list form
    /// </summary>
    internal Control CreateDynamicListTitleControl()
    {
      var title = new Control("dlDynamicListTitle", "DataLabel");
      title.Properties.Set("IsVisible", "false", "false", "false");
      title.Properties.Set("DataType", "Text", "Text", "Text");
      title.Properties.Set("LiteralVal", "false", "false", "false");
      title.Properties.Set("ControlName", "dlDynamicListTitle", "dlDynamicListTitle", "dlDynamicListTitle");
      title.DisplayName = "dlDynamicListTitle";
      return title;
    }

    /// <summary>
    /// Creates a flow layout area that contains the dynamic controls
    /// </summary>
    internal Area CreateDynamicControlArea(Control[] controls)
    {
      var area = new Area();
      // Only one item is added, which matches AddDynamicAreaControls registering Items[0] alone.
      var areaItem = area.Items.Add();
      var flowLayout = new FlowLayout();
      areaItem.Canvas = new Canvas(flowLayout);

      // An empty array yields an empty flow layout; a null array throws here.
      foreach (var c in controls)
      {
        flowLayout.Items.AddControl(c);
      }
      return area;
    }

    internal void AddDynamicAreaControls(Form form, Area dynamicArea)
    {
      if (form == null)
        throw new ArgumentNullException(nameof(form));
      if (dynamicArea == null)
        throw new ArgumentNullException(nameof(dynamicArea));

      // Reusing the area's Guid ties this form control to the area itself.
      var ctrl = new Control(dynamicArea.Guid) { Name = "dlDynamicArea", Type = "Area" };
      ctrl.Properties.Add(new Property("ControlName", "Area", "Area", "Area"));
      form.Controls.Add(ctrl);

      // An area without items gets only the area control registered.
      if (dynamicArea.Items.Count > 0)
      {
        ctrl = new Control(dynamicArea.Items[0].Guid) { Name = "dlDynamicAreaItem", Type = "AreaItem" };
        ctrl.Properties.Add(new Property("ControlName", "AreaItem"));
        form.Controls.Add(ctrl);
      }
    }

  }
}
