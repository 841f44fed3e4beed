/*
 * Provides a wizard page and plugin whose only real content is a category tree loaded into
 * CategoryExplorer by Initialize. Almost every other interface member returns a constant or does
 * nothing. The exceptions are PageHeading, which reads a resource string, and RequiredHeight and
 * RequiredWidth, which are derived from the control's own size. The tree can only be filled after
 * the constructor has run InitializeComponent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Sourcecode.WebDesigner.Designer;
using Sourcecode.WebDesigner.Designer.MVC;
using SourceCode.WebDesigner.Designer.ObjectModel;

namespace SourceCode.WebDesigner.DesignerPlugin.Sharepoint.Documents
{
  public partial class ProcessCategoryControl : UserControl, IDisposable, IWizardControl, IPlugin
  {
    public ProcessCategoryControl()
    {
      // Creates the XAML-declared elements, including CategoryExplorer, which Initialize needs to
      // exist before it loads the tree.
      InitializeComponent();
    }

    public void Dispose()
    {
    }

    public void ApplyToActivity(Activity activity)
    {
    }

    /// <summary>
    /// Returning true means this page never blocks moving back.
    /// </summary>
    public bool BeforeBack()
    {
      return true;
    }

    /// <summary>
    /// Returning true means this page never blocks moving forward.
    /// </summary>
    public bool BeforeNext()
    {
      return true;
    }

    /// <summary>
    /// Empty body, so onFinishedMethod is never invoked from this overload.
    /// </summary>
    public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
    {
    }

    public string ContextBrowserHeading
    {
      get { return string.Empty; }
    }

    public string ContextBrowserType
    {
      get { return string.Empty; }
    }

    public bool ContextBrowserUsesSilverlightDragDrop
    {
      get { return true; }
    }

    public bool ForceAllowBackButton()
    {
      return false;
    }

    public bool ForceAllowNextButton()
    {
      return false;
    }

    public int HelpId
    {
      get { return -1; }
    }

    /// <summary>
    /// Always reports the page as complete and ignores showMessages, so no messages are shown.
    /// </summary>
    public bool IsComplete(bool showMessages)
    {
      return true;
    }

    /// <summary>
    /// The setter discards its value, so the getter keeps returning false.
    /// </summary>
    public bool IsMinMaxButtonEnabled
    {
      get { return false; }
      set { }
    }

    /// <summary>
    /// Always returns a fresh default Point, (0,0), and the setter discards its value, so the
    /// location cannot be changed.
    /// </summary>
    public Point Location
    {
      get { return new System.Windows.Point(); }
      set { }
    }

    public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
    {
    }

    public void OnActivated()
    {
    }

    public void OnClose()
    {
    }

    public void OnDeactivated()
    {
    }

    public void OnPageSizeMaximized(Size newSize)
    {
    }

    public void OnPageSizeRestored()
    {
    }

    /// <summary>
    /// The only text this page reports comes from the resource file; PageTitle stays empty.
    /// </summary>
    public string PageHeading
    {
      get { return Properties.Resources.ProcessCategoryHeading; }
    }

    public string PageTitle
    {
      get { return String.Empty; }
    }

    public double RequiredHeight
    {
      // Reports 4 less than the control's height, so a Height of 300 gives 296.
      get { return Height - 4; }
    }

    public double RequiredWidth
    {
      // Reports 12 more than the control's width, so a Width of 400 gives 412.
      get { return Width + 12; }
    }

    public event EventHandler<KeyEventArgs> KeyDown;

    public bool RequiresContextBrowser
    {
      get { return false; }
    }

    public bool RequiresIcon
    {
      get { return false; }
    }

    public bool RequiresUsersSearch
    {
      get { return false; }
    }

    public void SetDragPanel(System.Windows.Controls.Panel panel)
    {
    }

    public void SetWizardContainer(WizardContainer wizardContainer)
    {
    }

    public bool ShowDataFieldsInContextBrowser
    {
      get { return false; }
    }

    public bool ShowReferenceFieldsInContextBrowser
    {
      get { return false; }
    }

    public bool TryFinish()
    {
      return true;
    }

    public bool WaitForAsynchronousIsComplete()
    {
      // False tells the caller there is no asynchronous completion check to wait for.
      return false;
    }

    #region IPage Members

    /// <summary>
    /// Object-typed overload that accepts the callback but never calls it, just like the typed
    /// overload above.
    /// </summary>
    public void BeginAsynchronousIsComplete(bool showMessages, object onFinishedMethod)
    {
      //do nothing!!!
    }

    public bool CanFinish(bool showMessage)
    {
      // Finishing is always allowed, and no message is shown whatever showMessage is.
      return true;
    }

    public string GetResultDisplayText()
    {
      // This page produces no result text, return type or result XML; all three getters return an
      // empty string.
      return String.Empty;
    }

    public string GetResultReturnType()
    {
      return String.Empty;
    }

    public string GetResultXml()
    {
      return String.Empty;
    }

    /// <summary>
    /// Fills the explorer with a fixed tree, whatever xmlData and objectData contain.
    /// </summary>
    public void Initialize(string xmlData, string objectData)
    {
      // The tree is a single root Cat with three categories of three sub-categories each, and Sub
      // Cat CCC holds five more children. Every node uses the same folder icon, and each line
      // starts with "\r\n", so the text begins with a line break.
      CategoryExplorer.LoadFromXml("" +
          "\r\n<Cat Name=\"Category root\" Icon=\"Images/CreateFolder16.png\">" +
          "\r\n  <Cat Name=\"Category 1\" Icon=\"Images/CreateFolder16.png\">" +
          "\r\n    <Cat Name=\"Sub Cat 1\" Icon=\"Images/CreateFolder16.png\" />" +
          "\r\n    <Cat Name=\"Sub Cat 2\" Icon=\"Images/CreateFolder16.png\" />" +
          "\r\n    <Cat Name=\"Sub Cat 3\" Icon=\"Images/CreateFolder16.png\" />" +
          "\r\n  </Cat>" +
          "\r\n  <Cat Name=\"Category 2\" Icon=\"Images/CreateFolder16.png\">" +
          "\r\n    <Cat Name=\"Sub Cat A\" Icon=\"Images/CreateFolder16.png\" />" +
          "\r\n    <Cat Name=\"Sub Cat B\" Icon=\"Images/CreateFolder16.png\" />" +
          "\r\n    <Cat Name=\"Sub Cat C\" Icon=\"Images/CreateFolder16.png\" />" +
          "\r\n  </Cat>" +
          "\r\n  <Cat Name=\"Category 3\" Icon=\"Images/CreateFolder16.png\">" +
          "\r\n    <Cat Name=\"Sub Cat AAA\" Icon=\"Images/CreateFolder16.png\" />" +
          "\r\n    <Cat Name=\"Sub Cat BBB\" Icon=\"Images/CreateFolder16.png\" />" +
          "\r\n    <Cat Name=\"Sub Cat CCC\" Icon=\"Images/CreateFolder16.png\">" +
          "\r\n        <Cat Name=\"Sub Cat CCC__1\" Icon=\"Images/CreateFolder16.png\" />" +
          "\r\n        <Cat Name=\"Sub Cat CCC__2\" Icon=\"Images/CreateFolder16.png\" />" +
          "\r\n        <Cat Name=\"Sub Cat CCC__3\" Icon=\"Images/CreateFolder16.png\" />" +
          "\r\n        <Cat Name=\"Sub Cat CCC__4\" Icon=\"Images/CreateFolder16.png\" />" +
          "\r\n        <Cat Name=\"Sub Cat CCC__5\" Icon=\"Images/CreateFolder16.png\" />" +
          "\r\n    </Cat>" +
          "\r\n  </Cat>" +
          "\r\n</Cat>"
          );
    }

    #endregion

    #region IWizardControl Members

    public void NotifyHostWhenInitialized(object onInitializationCompleted)
    {
      //do nothing!!!
    }

    #endregion

    #region IPage Members


    public void OnActivate(object wizardContainer, object parent, object[] allPages)
    {
      //do nothing!!!
    }

    public void SetParentType(string parentType, bool parentExtendedStringDragDrop)
    {
      //do nothing!!!
    }

    #endregion
  }
}
