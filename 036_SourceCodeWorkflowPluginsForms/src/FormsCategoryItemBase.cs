/*
 * Category node that shows a category's child categories and its forms as children one level
 * deeper. OnLoadItems first adds FormsCategoryItem nodes for the child categories, then fetches
 * the category's form entries through the forms manager and adds FormsFormItem nodes. Each group
 * needs its own context flag, and each child's name must pass the limit path. Every check here
 * reads CurrentCategory, which is never assigned in this class. Refresh empties the children
 * before refreshing the node.
 */
using System;
using System.ComponentModel.Design;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Forms.Environment;
using SourceCode.Categories.Client;
using SourceCode.Forms.Management;
using SourceCode.Forms.Client;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using SourceCode.Framework;
namespace SourceCode.Workflow.Plugins.Forms
{
  public class FormsCategoryItemBase : BaseFormsItem
  {
    /// <summary>
    /// Created on the first read of CategoryManager and kept for the life of the node.
    /// </summary>
    CategoryManager _catManager = null;

    public FormsCategoryItemBase(
      ObjectBrowserPlugin plugin,
      FormsServerField environmentfield,
      FormsItemContext context, int depth)
      : base(plugin, environmentfield, context, depth)
    {

    }

    protected Category CurrentCategory { get; set;}

    protected CategoryManager CategoryManager
    {
      get
      {
        if (this._catManager == null)
        {
          // Asks the shared context's category server for the manager of the category tree named
          // "SmartObject Categories".
          this._catManager = this.Context.CategoryServer.GetCategoryManager("SmartObject Categories", true);
        }
        return _catManager;
      }
    }

    protected bool HasItems
    {
      get
      {
        return (this.HasCategories || this.HasForms);
      }
    }

    protected bool HasCategories
    {
      get
      {
        if (this.CurrentCategory != null && CurrentCategory.ChildCategoryIds != null 
          && CurrentCategory.ChildCategoryIds.Count > 0)
        {
          return true;
        }
        else
        {
          return false;
        }
      }
    }

    /// <summary>
    /// True as soon as any data entry of the current category has the Form data type.
    /// </summary>
    protected bool HasForms
    {
      get
      {
        if (this.CurrentCategory != null && this.CurrentCategory.DataList != null)
        {
          foreach (CategoryData data in CurrentCategory.DataList)
          {
            if (data.DataType == CategoryServer.dataType.Form)
            {
              return true;
            }
          }
        }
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
        // Get the child categories.
        if (ContextHelper.IsAvailableInContext(Context.PluginContext, FormsContextEnum.Category) && this.HasCategories
          && this.CurrentCategory.ChildCategoryIds.Count > 0)
        {
          foreach (Category childCat in this.CurrentCategory.GetChildCategories())
          {
            if (this.IsInContextPath(childCat.Metadata.DisplayName))
            {
              FormsCategoryItem item =
               new FormsCategoryItem(this.ObjectBrowserPlugin, this.FormEnvironmentField, this.Context, this._depth + 1, childCat);
              this.Items.Add(item);
            }
          }
        }

        if (ContextHelper.IsAvailableInContext(Context.PluginContext, FormsContextEnum.Form) && this.HasForms)
        {
          // formGuids is indexed like DataList, so entry i maps to slot i; slots for entries that
          // are not forms are left unset.
          int count = CurrentCategory.DataList.Count;
          if (count > 0)
          {
            System.Guid[] formGuids = new System.Guid[count];
            for (int i = 0; i < count; i++)
            {
              if (CurrentCategory.DataList[i].DataType == CategoryServer.dataType.Form)
              {
                formGuids[i] = new System.Guid(CurrentCategory.DataList[i].Data);
              }
            }

            // All forms come back in a single call, and each becomes a child only if its display
            // name passes the limit path.
            foreach (FormInfo formInfo in Context.FormsManager.GetForms(formGuids).Forms)
            {
              if (this.IsInContextPath(formInfo.DisplayName))
              {
                FormsFormItem item = new FormsFormItem(this.ObjectBrowserPlugin, this.FormEnvironmentField, this.Context, this._depth + 1, formInfo);
                this.Items.Add(item);
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // On a failure the message is shown in a modal error box; children added before the
        // failure stay in the list.
        ModalWindow.ShowMessage(
          this.ObjectBrowserPlugin.WindowHandle,
          ModalWindowIconTypes.Error,
          Properties.Resources.MessageBoxTitle_General,
          ex.Message,
          ModalWindowButtonTypes.OK);
      }
    }

    void RefreshClick(object sender, EventArgs e)
    {
      this.RefreshItem();
    }

    /// <summary>
    /// Items are cleared first so that the refresh starts from an empty child list.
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
