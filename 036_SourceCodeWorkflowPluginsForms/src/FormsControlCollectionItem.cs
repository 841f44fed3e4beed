/*
 * Folder node, titled from a resource, that shows the input and listing controls of a
 * ControlCollection as FormsControlItem children. The Controls property builds a sorted list keyed
 * by control name on first use, using the collection given to the constructor and keeping only
 * controls that pass the context flags and the limit path. OnLoadItems walks that list in key
 * order and adds a child for each control whose own category flag is enabled. Every child gets the
 * same instance ID. RefreshItem drops the cached list so that it is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Forms.Management;
using SourceCode.Forms.Client;
using ControlTypeCategory = SourceCode.Forms.Client.ControlTypeCategory;
using SourceCode.Workflow.Plugins.Forms.Environment;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Framework;
using SourceCode.Framework.Design;
namespace SourceCode.Workflow.Plugins.Forms
{
  public class FormsControlCollectionItem : BaseFormsItem
  {
    /// <summary>
    /// Instance of the sorted list of controls
    /// (This is used to ensure the folders come up n alphabetical order.
    /// </summary>
    SortedList<string, Control> _controls = null;

    /// <summary>
    /// Instance of the collection where the controls are stored
    /// </summary>
    ControlCollection _innerCollection;

    /// <summary>
    /// Instance ID passed unchanged to every FormsControlItem child.
    /// </summary>
    System.Guid _instanceID;

    public FormsControlCollectionItem(
      ObjectBrowserPlugin plugin,
      FormsServerField environmentfield,
      FormsItemContext context, int depth, ControlCollection controls, System.Guid instanceID)
      : base(plugin, environmentfield, context, depth)
    {
      this.Text = SourceCode.Workflow.Plugins.Forms.Properties.Resources.ControlsFolderName;
      this.Image = base.ObjectBrowserPlugin.Images["Category"];
      this.CollapsedImage = base.ObjectBrowserPlugin.CollapsedImages["CategoryCollapsed"];
      this.AllowDrag = false;
      this.AllowQuery = true;
      this._innerCollection = controls;
      this._instanceID = instanceID;
    }

    /// <summary>
    /// SOrted list of controls
    /// </summary>
    SortedList<string, Control> Controls
    {
      get
      {
        // Populate the SortedList of form fields from the available form fields
        if (this._controls == null)
        {
          this._controls = new SortedList<string, Control>();
          // The list is filled when either flag is on, but OnLoadItems checks the flag for each
          // control's own category. With only InputControl enabled, listing controls sit in the
          // list but get no node.
          if (this.IsAvailableInContext(FormsContextEnum.InputControl) 
            || this.IsAvailableInContext(FormsContextEnum.ListingControl))
          {
            foreach (Control control in this._innerCollection)
            {
              if (control.Type.Category == ControlTypeCategory.Input || control.Type.Category == ControlTypeCategory.Listing)
              {
                // Controls in different views may share a name, so the key is made unique to keep
                // each of them in the list.
                if (this.IsInContextPath(control.Name))
                {
                  string key = control.Name;
                  int n = 1;
                  // Example: three controls named Name get the keys Name, Name 2 and Name 3,
                  // because n starts at 1 and is raised before it is used.
                  while (this._controls.ContainsKey(key))
                    key = control.Name + " " + (++n);
                  this._controls.Add(key, control);
                }
              }
            }
          }
        }
        return _controls;
      }
    }

    public override void QueryMenu(QueryMenuEventArgs e)
    {
      ObjectBrowserVerb actionMenuItem;

      actionMenuItem = new ObjectBrowserVerb(SourceCode.Workflow.Plugins.Forms.Properties.Resources.MenuItemText_Refresh,
              new EventHandler(this.RefreshClick));
      e.Verbs.Add(actionMenuItem);
    }

    /// <summary>
    /// Adds a child for the control only when the given context flag is set; otherwise the control
    /// is skipped without notice.
    /// </summary>
    void AddControlToCollection(FormsContextEnum contextEnum, Control control)
    {
      if (this.IsAvailableInContext(contextEnum))
      {
        FormsControlItem item =
           new FormsControlItem(this.ObjectBrowserPlugin, this.FormEnvironmentField, this.Context, this._depth + 1, control, this._instanceID);
        this.Items.Add(item);
      }
    }

    protected override void OnLoadItems()
    {
      try
      {
        foreach (Control control in this.Controls.Values)
        {
          // No other category can reach this point, because Controls keeps only input and listing
          // controls.
          switch (control.Type.Category)
          {
            case ControlTypeCategory.Input:
              AddControlToCollection(FormsContextEnum.InputControl, control);
              break;
            case ControlTypeCategory.Listing:
              AddControlToCollection(FormsContextEnum.ListingControl, control);
              break;
          }
        }
      }
      catch (Exception ex)
      {
        // Errors are shown in a modal error box rather than passed up to the tree.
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
    /// Setting _controls to null makes the next read of Controls rebuild the list from
    /// _innerCollection, which is the same collection that was passed to the constructor.
    /// </summary>
    protected override void RefreshItem()
    {
      if (this._controls != null)
      {
        this._controls.Clear();
        this._controls = null;
      }
      if (this.Items != null)
      {
        this.Items.Clear();
      }
      this.Refresh();
    }
  }
}
