/*
 * Shows one context-browser entry as an icon and a title taken from a ContextRuleTemplate.
 * Pressing the mouse starts a drag in one of two ways: an in-app drag through Page.MainPage with a
 * cloned template, or a call to the page script DragHtmlValues with the template's HTML drag data.
 * A tooltip can come from the supplied element, from a plugin tooltip service loaded on the first
 * mouse enter, or from the title. A right-click menu is offered for data fields and for deletable
 * saved expressions or inline functions. DoDelete asks for confirmation and calls the web service
 * asynchronously, and its completion handler removes the item from its parent panel or reports the
 * error.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using SourceCode.WebDesigner.Designer.ObjectModel;
using System.Xml.Linq;
using Sourcecode.WebDesigner.Designer.WizardIcons;
using Sourcecode.WebDesigner.Designer.MVC;

namespace Sourcecode.WebDesigner.Designer
{
  public partial class ContextRuleGroupItemControl : UserControl, IDisposable
	{
    ContextRuleTemplate _template;
    UserControl _dragIcon;
    UserControl _icon;
    Panel _dragDropPanel;
    bool _doSilverlightDrag;
    /// <summary>
    /// When true, hovering never shows the selection rectangle.
    /// </summary>
    bool _isDragger;
    /// <summary>
    /// Holds the plugin XML from construction until the first mouse enter, then is set to null so
    /// the plugin is created only once.
    /// </summary>
    XDocument _tooltipXML;
    bool _isDataField;
    /// <summary>
    /// Both flags come from template.DeleteType. Because they test different strings, at most one
    /// of them is true. They decide whether a delete menu is offered and which message text is
    /// used.
    /// </summary>
    bool _isDeletableInlineFunction;
    bool _isDeletableExpression;

    public ContextRuleGroupItemControl(Panel dragDropPanel, ContextRuleTemplate template, UserControl icon, UserControl dragIcon, XElement element, bool doSilverlightDrag, bool isDragger, bool isDataField)
		{
      _isDataField = isDataField;
      _isDragger = isDragger;
      _doSilverlightDrag = doSilverlightDrag;
      _dragDropPanel = dragDropPanel;
      _template = template;
      _dragIcon = dragIcon;
      _icon = icon;
      _isDeletableInlineFunction = template.DeleteType == "InlineFunction";
      _isDeletableExpression = template.DeleteType == "Expression";

      InitializeComponent();
      FieldName.Text = String.IsNullOrEmpty(template.SpecialTitle) ? template.Title : template.SpecialTitle;

      // Tooltips are set up only when a drag/drop panel is given. The order of preference is the
      // element's Tooltip child, then plugin XML whose root has a TooltipService child (deferred
      // to mouse enter), then the title.
      if (dragDropPanel != null)
      {
        if (element != null && element.Element("Tooltip") != null)
          ToolTipService.SetToolTip(FieldName, element.Element("Tooltip").Value);
        else if (!String.IsNullOrEmpty(template.PluginXml))
        {
          XDocument xmlDoc = XDocument.Parse(template.PluginXml);
          if (xmlDoc.Root.Element("TooltipService") != null)
          {
            _tooltipXML = xmlDoc;            
          }
          else
            ToolTipService.SetToolTip(FieldName, template.Title);      
        }
        else
          ToolTipService.SetToolTip(FieldName, template.Title);
      }

      icon.HorizontalContentAlignment = HorizontalAlignment.Stretch;
      icon.VerticalContentAlignment = VerticalAlignment.Stretch;
      Icon.Content = icon;

      // On browsers other than MSIE, right-button presses on the layout root are marked handled so
      // they go no further up the tree.
      if (HtmlPage.BrowserInformation.ProductName != "MSIE")
      {
        LayoutRoot.MouseRightButtonDown += delegate(object s, MouseButtonEventArgs e)
        {
          e.Handled = true;
        };
      }
		}

    /// <summary>
    /// Runs once, because it unsubscribes itself. It uses the service's tooltip for ExtraData, and
    /// falls back to the title if there is no service class or creating it returns null.
    /// </summary>
    void dp_PluginLoaded(object sender, EventArgs e)
    {
      DesignerPlugin dp = sender as DesignerPlugin;
      dp.PluginLoaded -= new EventHandler(dp_PluginLoaded);

      if (!String.IsNullOrEmpty(dp.TooltipServiceClass))
      {
        IContextBrowserTooltipService tooltipService = dp.CreateTooltipServiceClass();
        if (tooltipService != null)
        {
          ToolTipService.SetToolTip(FieldName, tooltipService.GetTooltip(_template.ExtraData));
        }
        else
        {
          ToolTipService.SetToolTip(FieldName, _template.Title);
        }
      }
      else
      {
        ToolTipService.SetToolTip(FieldName, _template.Title);
      }
    }

    private void InDragDropStarted(MouseEventArgs e)
    {
      SelectionRectangle.Visibility = Visibility.Collapsed;
    }

    private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {           
      e.Handled = true;            
      
      if (_doSilverlightDrag)
      {        
        // The template is cloned so the drop target gets its own copy rather than this item's
        // instance.
        Page.MainPage.PrepareForDragDrop(this, _dragIcon, _template.Clone(), e, new Page.OnDragDropCompleted(OnDragDropCompleted), new Page.OnDragDropStarted(InDragDropStarted), _dragDropPanel);        
      }      
      else
      {
        try
        {
          HtmlPage.Window.Invoke("DragHtmlValues", _template.GetHtmlDragData());
        }
        catch (Exception ex)
        {
          // A failure in the script call is shown with its stack trace, and no drag starts.
          Page.MainPage.ShowMessage("Unable to invoke HTML drag/drop:\r"+ex.Message+ "\r"+ex.StackTrace,false,true);
          return;
        }        
      }      
    }    

    /// <summary>
    /// Shows the selection again only if the mouse was released inside this control. The left and
    /// top tests are strict: with a width of 120, X = 0 fails but X = 120 passes.
    /// </summary>
    internal void OnDragDropCompleted(MouseEventArgs e)
    {
      Point point = e.GetPosition(this);
      if (point.X > 0 && point.X <= ActualWidth && point.Y > 0 && point.Y <= ActualHeight)      
        SelectionRectangle.Visibility = Visibility.Visible;
    }

    private void UserControl_MouseEnter(object sender, MouseEventArgs e)
    {
      if (!_isDragger)
        SelectionRectangle.Visibility = Visibility.Visible;

      // The plugin is built lazily on the first hover, and its tooltip is applied in
      // dp_PluginLoaded.
      if (_tooltipXML != null)
      {
        DesignerPlugin dp = new DesignerPlugin(_tooltipXML.Root);
        dp.PluginLoaded += new EventHandler(dp_PluginLoaded);
        _tooltipXML = null;
      }
    }

    private void UserControl_MouseLeave(object sender, MouseEventArgs e)
    {
      if (!_isDragger)
        SelectionRectangle.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Drops the object references but leaves event subscriptions in place.
    /// </summary>
    public void Dispose()
    {
      _template = null;
      _dragIcon = null;
      _dragDropPanel = null;
      _icon = null;
    }      

    internal void SetDragDropPanel(Panel dragDropPanel)
    {
      _dragDropPanel = dragDropPanel;
    }

    internal void SetSilverlightDrag(bool doSilverlightDrag)
    {
      _doSilverlightDrag = doSilverlightDrag;
    }    

    /// <summary>
    /// Only a ServerWizardIcon can be cloned; for any other icon this returns null. The copy gets a
    /// null element and isDataField false, so it has no element tooltip and no data-field menu.
    /// </summary>
    public ContextRuleGroupItemControl Clone()
    {
      if (_icon is ServerWizardIcon)
        return new ContextRuleGroupItemControl(_dragDropPanel, _template,  ((ServerWizardIcon)_icon).Clone(), _dragIcon, null, _doSilverlightDrag, _isDragger, false);

      return null;  
    }  

    /// <summary>
    /// Measures the width of the first searchTextLength characters by putting them briefly into the
    /// hidden SearchText block, then sizes the highlight canvas to that width. With "Customer" and
    /// 4, the width of "Cust" is used. A length greater than the title's length makes Substring
    /// throw.
    /// </summary>
    internal void HighlightText(int searchTextLength)
    {
      SearchText.Visibility = Visibility.Visible;
      SearchText.Text = FieldName.Text.Substring(0, searchTextLength);
      HighlightTextCanvas.Visibility = Visibility.Visible;
      HighlightTextCanvas.Width = SearchText.ActualWidth;
      HighlightTextCanvas.Height = SearchText.ActualHeight;
      SearchText.Visibility = Visibility.Collapsed;
      SearchText.Text = "";
    }

    internal void OnContextMenu(ContextBrowser contextBrowser, ContextMenuEventArgs e)
    {
      try
      {
        base.TransformToVisual(Page.MainPage);

        // The menu opens only while the selection rectangle is visible, meaning the mouse is over
        // the item. The data-field menu takes precedence, and no delete menu is shown while a
        // delete is pending. Any exception is swallowed.
        if (SelectionRectangle.Visibility == Visibility.Visible)
        {

          if (_isDataField)
          {
            RightClickControl menu = new RightClickControl();
            menu.SetDataFieldsMenu(contextBrowser, true);

            Page.MainPage.ShowPopup(menu, null, false, e.Location);
            e.Handled = true;
          }
          else if (_isDeletableInlineFunction || _isDeletableExpression)
          {
            if (!_isDeleting)
            {
              RightClickControl menu = new RightClickControl();
              menu.SetDeleteableContextBrowserMenu(contextBrowser, this);
              Page.MainPage.ShowPopup(menu, null, false, e.Location);
              e.Handled = true;
            }
          }

        }

      }
      catch { }
    }

    bool _isDeleting=false;
    

    /// <summary>
    /// Returns at once while a delete is pending. The confirmation text is chosen by
    /// _isDeletableExpression, so anything else gets the inline-function wording.
    /// </summary>
    internal void DoDelete()
    {
      if (_isDeleting)
        return;

      string message = String.Format(_isDeletableExpression ? Sourcecode.WebDesigner.Designer.Resources.Message_AreYouSureYouWantToDeleteSavedExpression : Sourcecode.WebDesigner.Designer.Resources.Message_AreYouSureYouWantToDeleteSavedInlineFunction, this.FieldName.Text);
      MessageBoxControl mc = Page.MainPage.ShowMessage(message, true);
      
      EventHandler yes = null;
      // On confirmation the item is dimmed to 0.4 and marked as deleting until the service
      // replies. The service receives 1 for an inline function and 2 otherwise. The handler then
      // unsubscribes itself and disposes the message box.
      yes = delegate(object a, EventArgs b)
      {
        this.Opacity = .4;
        _isDeleting = true;

        FrameworkInterop.FrameworkInteropSoapClient c = Page.GetFrameworkInteropSoapClient();        
        c.DeleteObjectForLaterUseCompleted += new EventHandler<FrameworkInterop.DeleteObjectForLaterUseCompletedEventArgs>(c_DeleteObjectForLaterUseCompleted);
        c.DeleteObjectForLaterUseAsync(MainApplication.MainApplicationControl.QueryString, _template.Name, _isDeletableInlineFunction ? 1 : 2, MainApplication.MainApplicationControl.SecurityLabel);

        mc.YesClicked -= yes;
        yes = null;
        mc.Dispose();
        mc = null;
      };

      mc.YesClicked += yes;
    }

    /// <summary>
    /// Opacity and the deleting flag are reset before the result is examined, so another delete can
    /// be tried even after a failure.
    /// </summary>
    void c_DeleteObjectForLaterUseCompleted(object sender, FrameworkInterop.DeleteObjectForLaterUseCompletedEventArgs e)
    {
      string errorMessage = String.Format(_isDeletableExpression ? Sourcecode.WebDesigner.Designer.Resources.Message_UnableToDeleteSavedExpression : Sourcecode.WebDesigner.Designer.Resources.Message_UnableToDeleteSavedInlineFunction, this.FieldName.Text);

      _isDeleting = false;
      this.Opacity = 1;

      try
      {
        string result = "";

        if (e.Error != null)
        {
          // A transport error is wrapped in an Error element so it goes through the same path as
          // an error the service reports.
          result = "<Error>" + Sourcecode.WebDesigner.Designer.Resources.Message_ErrorConnectingToWebService + "\r" + Page.GetWebServiceEndpoingAddress().ToString() + "\r" + e.Error.Message + "</Error>";
        }
        else
        {
          result = e.Result;
        }
        try
        {
          // An empty reply counts as success. Here the parent is cast to StackPanel, while the XML
          // branch below casts it to Panel.
          if (String.IsNullOrEmpty(result))
          {
            (this.Parent as StackPanel).Children.Remove(this);
          }
          else
          {
            XDocument doc = XDocument.Parse(result);
            // A root element named "error" or "Error" means the delete failed. Any other XML
            // counts as success, and the item is removed from its parent panel.
            if (doc.Root.Name == "error" || doc.Root.Name == "Error")
            {
              Page.MainPage.ShowMessage(errorMessage + " - " + Page.GetErrorMessage(doc), false);
            }
            else
            {
              (this.Parent as Panel).Children.Remove(this);
            }
          }
        }
        catch (Exception ex)
        {
          // If parsing or removal fails, the raw reply is shown along with the exception message.
          Page.MainPage.ShowMessage(errorMessage + " - " + result + "\r\n\r\n" + ex.Message, false);
        }

      }
      catch (Exception ex)
      {
        Page.MainPage.ShowMessage(errorMessage + " - " + ex.Message, false);
      }
    }
	}


}
