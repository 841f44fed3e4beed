/*
 * Builds a data browser node for one activity that lists either its data fields or its XML fields,
 * as selected by the CollectionType it is given. On construction it subscribes to the activity's
 * PropertyChanged, ItemAdded and ItemRemoved events. These keep the node's Text equal to the
 * activity's display name and its child list in step with the activity's fields. Its context menu
 * holds an Add verb that opens a modal form for creating a data field or an XML field on the
 * activity. Those subscriptions are released when the context changes and on Dispose.
 */
using System;
using System.Collections.Generic;

using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using CALRELIO = SourceCode.Workflow.Plugins.Properties.Resources;
using SourceCode.Workflow.VisualDesigners.WizardHost;
using System.Windows;

namespace SourceCode.Workflow.Plugins.DataBrowser
{
  public class ActivityRootItem : ObjectBrowserItem
  {
    #region Private Members

    private Activity _activity;
    private CollectionType _type;

    /// <summary>
    /// The single Add verb created in the constructor; QueryMenu offers this same instance every
    /// time the menu is built.
    /// </summary>
    private ObjectBrowserVerb mnuAdd;

    /// <summary>
    /// Kept only for the data field form so Dispose can clear the form's window reference; the XML
    /// field form is not stored.
    /// </summary>
    DataFieldAddEditForm3 dataform;
    #endregion Private Members

    #region Constructors

    public ActivityRootItem(ObjectBrowserPlugin plugin, Activity activity, CollectionType type)
      : base(plugin)
    {
      Text = activity.DisplayName;
      _type = type;
      _activity = activity;
      // All three subscriptions are made before any children exist, so fields added later reach
      // the node through OnActivityItemAdded.
      _activity.PropertyChanged += new EventHandler<PropertyChangedEventArgs>(OnActivityFieldPropertyChanged);
      _activity.ItemAdded += new EventHandler<ItemChangeEventArgs>(OnActivityItemAdded);
      _activity.ItemRemoved += new EventHandler<ItemChangeEventArgs>(OnActivityItemRemoved);
      mnuAdd = new ObjectBrowserVerb(CALRELIO.MenuItemText_Add, new EventHandler(Add_Click));
    }

    #endregion Constructors

    #region Public Methods

    public CollectionType Type
    {
      get { return _type; }
    }

    public Activity Activity
    {
      get { return _activity; }
    }

    /// <summary>
    /// Removes the child for a removed DataField or XmlField, matching by reference rather than by
    /// name, and whatever _type is.
    /// </summary>
    private void OnActivityItemRemoved(object sender, ItemChangeEventArgs e)
    {
      if (e.Item != null)
      {
        if (e.Item is DataField || e.Item is XmlField)
        {
          IObjectBrowserItem item = null;
          foreach (IObjectBrowserItem child in this.Items)
          {
            if (e.Item is DataField)
            {
              DataFieldItem dfitem = child as DataFieldItem;
              if (dfitem != null)
              {
                if (dfitem.DataField == e.Item as DataField)
                {
                  item = child;
                  break;
                }
              }
            }
            else
            {
              XmlFieldItem xfitem = child as XmlFieldItem;
              if (xfitem != null)
              {
                if (xfitem.XmlField == e.Item as XmlField)
                {
                  item = child;
                  break;
                }
              }
            }
          }
          this.Items.Remove(item as ObjectBrowserItem);
        }
      }
    }

    /// <summary>
    /// Adds a child for a new field only when its kind matches _type, so a data field node never
    /// gains XML field children.
    /// </summary>
    private void OnActivityItemAdded(object sender, ItemChangeEventArgs e)
    {
      if (e.Item != null)
      {
        if (e.Item is DataField && _type == CollectionType.DataFields)
        {
          foreach (object obj in this.Items)
          {
            // A child whose Text equals the new field's Name counts as already present, which
            // keeps a repeated ItemAdded from adding the field twice.
            if (((IObjectBrowserItem)obj).Text.Equals(((DataField)e.Item).Name))
            {
              return;
            }
          }
          DataFieldItem dfitem = new DataFieldItem(ObjectBrowserPlugin, e.Item as DataField);
          this.Items.Add(dfitem, true);
        }
        if (e.Item is XmlField && _type == CollectionType.XmlFields)
        {
          foreach (IObjectBrowserItem obj in this.Items)
          {
            // The null check means a child with no Text is simply skipped during the duplicate
            // search.
            if (obj.Text != null)
              if (obj.Text.Equals(((XmlField)e.Item).Name))
              {
                return;
              }
          }
          XmlFieldItem dfitem = new XmlFieldItem(ObjectBrowserPlugin, e.Item as XmlField);
          this.Items.Add(dfitem, true);
        }
      }
    }

    private void OnActivityFieldPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // The property name is compared case-insensitively, and only DisplayName changes update the
      // node's Text.
      if (String.Compare(e.PropertyName, "DisplayName", true) == 0)
      {
        Text = (e.NewValue).ToString();
      }
    }

    public override void QueryMenu(QueryMenuEventArgs e)
    {
      // The Add verb is offered for any collection type, but Add_Click opens a form only for
      // DataFields and XmlFields.
      e.Verbs.Add(mnuAdd);
    }

    protected override void OnContextChanged(object oldContext, object newContext)
    {
      base.OnContextChanged(oldContext, newContext);
      // The handlers are detached whenever the context object changes; nothing here attaches them
      // again.
      if (oldContext != newContext && _activity != null)
      {
        _activity.PropertyChanged -= new EventHandler<PropertyChangedEventArgs>(OnActivityFieldPropertyChanged);
        _activity.ItemAdded -= new EventHandler<ItemChangeEventArgs>(OnActivityItemAdded);
        _activity.ItemRemoved -= new EventHandler<ItemChangeEventArgs>(OnActivityItemRemoved);
      }
    }

    #endregion Public Methods

    protected override void Dispose(bool disposing)
    {
      // Event handlers and the form's window link are released only on an explicit dispose; the
      // field references are cleared in both cases.
      if (disposing)
      {
        if (_activity != null)
        {
          _activity.PropertyChanged -= OnActivityFieldPropertyChanged;
          _activity.ItemAdded -= OnActivityItemAdded;
          _activity.ItemRemoved -= OnActivityItemRemoved;
        }

        if (dataform != null)
          dataform.thisWindows = null;
      }

      mnuAdd = null;
      _activity = null;
      dataform = null;
      base.Dispose(disposing);
    }



    /// <summary>
    /// Opens a modal add form for the activity, chosen by _type: data field or XML field, each in a
    /// 440 by 380 window with OK and Cancel buttons; any other type does nothing.
    /// </summary>
    private void Add_Click(object sender, EventArgs e)
    {
      switch (_type)
      {
        case CollectionType.DataFields:
          dataform = new DataFieldAddEditForm3(_activity);
          IModalWindow window = ModalWindow.ShowModalWindow(ObjectBrowserPlugin.WindowHandle, dataform, new System.Windows.Size(440, 380), false);
          // The form keeps its window so its own code can reach it; Dispose later clears this
          // link.
          dataform.thisWindows = window;
          window.SetTitle(CALRELIO.FormTitleAdd_DataFieldAddEditForm);
          // Undo tracking is enabled only for an activity that belongs to a process.
          if (_activity.Process != null)
            window.EnabledUndoTransaction(_activity.Process);
          window.IsDefaultButtonBehaviourEnabled = true;
          window.CreateButtonArea(true);
          window.ShowButton(ModalWindowButtonTypes.OK);
          window.ShowButton(ModalWindowButtonTypes.Cancel);
          window.Show();
          break;
        case CollectionType.XmlFields:
          XmlFieldAddEditForm3 xform = new XmlFieldAddEditForm3(_activity);
          IModalWindow wind = ModalWindow.ShowModalWindow(ObjectBrowserPlugin.WindowHandle, xform, new System.Windows.Size(440, 380), false);
          xform.ThisWindow = wind;
          wind.SetTitle(CALRELIO.FormTitleAdd_XmlFieldAddEditForm);
          if (_activity.Process != null)
            wind.EnabledUndoTransaction(_activity.Process);
          wind.IsDefaultButtonBehaviourEnabled = true;
          wind.CreateButtonArea(true);
          wind.ShowButton(ModalWindowButtonTypes.OK);
          wind.ShowButton(ModalWindowButtonTypes.Cancel);
          wind.Show();
          break;
      }
    }
  }
}
