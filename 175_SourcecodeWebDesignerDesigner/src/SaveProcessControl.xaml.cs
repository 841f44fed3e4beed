/*
 * Backs a wizard page that edits the current process's name, description and project or category
 * before it is saved. The constructor fills the fields from the shared process object, falls back
 * to properties in the host's InputData XML, and can host a settings plugin below them. IsComplete
 * validates the fields, then writes the name, the description and, for a new process (ID -1), a
 * prefixed project back into the shared process. A rename raises a yes/no message at most once per
 * activation, and the message's handlers then continue or revert the name. A category wizard in a
 * popup can replace the category, with invalid characters turned into spaces.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.XPath;
using SourceCode.WebDesigner.DesignerPlugin;
using Sourcecode.WebDesigner.Designer.Category;
using Sourcecode.WebDesigner.Designer.DragDrop;
using SourceCode.WebDesigner.Designer.ObjectModel;
using Sourcecode.WebDesigner.Designer.MVC;
using System.Xml.Linq;
using System.Windows.Input;

namespace Sourcecode.WebDesigner.Designer
{
  public partial class SaveProcessControl : UserControl,IDisposable, IWizardControl, Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop
  {
    /// <summary>
    /// Set only when the constructor receives a non-null control. That control must then implement
    /// IPlugin, or the cast throws.
    /// </summary>
    private SourceCode.WebDesigner.DesignerPlugin.IPlugin _settingsPlugin;
    /// <summary>
    /// Set once the rename warning has been shown, so it appears at most once until OnActivated
    /// clears it.
    /// </summary>
    private bool _userWarnedIfProcessNameChanged;
    private bool _isDisposed;
    /// <summary>
    /// Name held by NameText when the constructor finished. It is compared with the current text to
    /// detect a rename, and restored when the user answers No.
    /// </summary>
    private string _origninalWorkflowName = String.Empty;
	/// <summary>
	/// True when the category name held invalid characters. The process then keeps the cleaned text
	/// as CategoryName and the raw text as CategoryDisplayName.
	/// </summary>
	public bool useDisplayCategory;
	/// <summary>
	/// Category name with each invalid character replaced by a space, as produced by GetCleanName.
	/// </summary>
	public string cleanName = String.Empty;

    /// <summary>
    /// Assigned through SetWizardContainer and cleared by Dispose.
    /// </summary>
    public WizardContainer _wizardContainer;
    /// <summary>
    /// Lowered while the text-changed handlers ask the container to recheck its buttons. IsComplete
    /// then validates without raising the rename warning and without writing into the process.
    /// </summary>
    private bool _applyChanges = true;
    /// <summary>
    /// Reported through RequiredWidth. The constructor replaces it with the plugin's width when
    /// that width is not NaN.
    /// </summary>
    private double reqWidth = 380;
    private bool _isMinMaxButtonEnabled;
    /// <summary>
    /// Category wizard, its popup and its page exist only from SelectCategory_Click until
    /// OnProcessCategoryScreenClosed clears them.
    /// </summary>
    private WizardContainer _categoryWizardContainer;
    private System.Windows.Controls.Primitives.Popup _categoryPopup;
    private CategoryControl _categoryControl;
    public SaveProcessControl(UserControl settingsPlugin)
    {
      InitializeComponent();
      Text1.Text = Sourcecode.WebDesigner.Designer.Resources.SaveProcessControl_Text1;
      Text2.Text = Sourcecode.WebDesigner.Designer.Resources.SaveProcessControl_Text2;
      Text3.Text = Sourcecode.WebDesigner.Designer.Resources.SaveProcessControl_Text3;
      ProjectText.Text = Sourcecode.WebDesigner.Designer.Resources.SaveProcess_Project;
      // InputData is parsed once for the whole constructor. It must be well-formed XML with a root
      // element, or Parse throws.
      XDocument inputData = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
      // A name already on the process takes precedence over the WorkflowName property.
      if (!string.IsNullOrEmpty(MainApplication.MainApplicationControl.Process.Name))
        NameText.Text = MainApplication.MainApplicationControl.Process.Name;
      else
      {
        XElement nameElement = inputData.XPathSelectElement("InputData/Property[Name='WorkflowName']/Value");
        if (nameElement != null)
        {
           NameText.Text = nameElement.Value;
        }
      }
      XElement nameReadOnly = inputData.XPathSelectElement("InputData/Property[Name='NameReadOnly']/Value");
      // A NameReadOnly value of TRUE, in any letter case, locks the name box.
      if (nameReadOnly != null && StringComparer.OrdinalIgnoreCase.Equals(nameReadOnly.Value, "TRUE"))
      {
        NameText.IsReadOnly = true;
        NameText.IsEnabled = false;
      }
      DescriptionText.Text = MainApplication.MainApplicationControl.Process.Description;
      if (string.IsNullOrEmpty(MainApplication.MainApplicationControl.Process.Project))
      {
        // With no project on the process, the project comes from the root child that has a Name
        // element equal to CategoryName. Single throws if no child matches or if more than one
        // does. SingleOrDefault then picks that child's Value element, or null.
        XElement projectNameElement =
           inputData.Root.Elements()
           .Single(tmp => tmp.Elements()
           .Where(tmp2 => tmp2.Name == "Name" && tmp2.Value == "CategoryName").Count() > 0)
           .Elements()
           .SingleOrDefault(tmp => tmp.Name == "Value");
        if (projectNameElement != null)
        {
          Project.Text = projectNameElement.Value;
        }
      }
      else
      {
        Project.Text = MainApplication.MainApplicationControl.Process.Project;
      }

      // BrowseCategory chooses between picking the category through the popup, with a read-only
      // box, and typing it freely. bool.Parse accepts only true or false, ignoring case and
      // surrounding whitespace, and throws on any other text.
      XElement selectCategory = inputData.XPathSelectElement("InputData/Property[Name='BrowseCategory']/Value");
      if (selectCategory != null && bool.Parse(selectCategory.Value)) // bool.TryParse is not supported in SL4
      {
        SelectCategory.Visibility = Visibility.Visible;
        Project.IsReadOnly = true;

      }
      else
      {
        // Without the browse button the box's right margin is set to zero.
        Project.Margin = new Thickness(Project.Margin.Left, Project.Margin.Top, 0, Project.Margin.Bottom);
        SelectCategory.Visibility = Visibility.Collapsed;
        Project.IsReadOnly = false;
      }
      // When CategoryId is -1, the category values are seeded from InputData. Otherwise the
      // category already on the process is shown.
      if (MainApplication.MainApplicationControl.Process.CategoryId == -1)
      {
        XElement catname = inputData.XPathSelectElement("InputData/Property[Name='CategoryName']/Value");
        XElement catfullpath = inputData.XPathSelectElement("InputData/Property[Name='CategoryFullPath']/Value");
        XElement catId = inputData.XPathSelectElement("InputData/Property[Name='CategoryId']/Value");
          Project.Watermark.Text = Sourcecode.WebDesigner.Designer.Resources.SelectCategoryControlText;
        if (catname != null)
        {
          if (!string.IsNullOrEmpty(catname.Value))
          {
			  // A category name with characters that are invalid for a process name is stored
			  // twice: cleaned as CategoryName and raw as CategoryDisplayName. For example, if "/"
			  // is reported invalid, "A/B" is stored as "A B".
			  string Invalid = MVCBaseObject.GetInvalidChars(ValidationTypes.ProcessName | ValidationTypes.SoftcoText, catname.Value);
			  if(!string.IsNullOrEmpty(Invalid))
			  {
				  useDisplayCategory = true;
				  cleanName = GetCleanName(Invalid, catname.Value);
				  MainApplication.MainApplicationControl.Process.CategoryName = cleanName;
				  MainApplication.MainApplicationControl.Process.CategoryDisplayName = catname.Value;

			  }
			  else {  
				MainApplication.MainApplicationControl.Process.CategoryName = catname.Value; }
					  
          }
        }
        if (catfullpath != null)
        {
          if (!string.IsNullOrEmpty(catfullpath.Value))
          {
            MainApplication.MainApplicationControl.Process.CategoryFullPath = catfullpath.Value;
          }
        }
        if (catId != null)
        {
          if (!string.IsNullOrEmpty(catId.Value))
          {
            // int.Parse throws if the CategoryId value is not an integer.
            MainApplication.MainApplicationControl.Process.CategoryId = int.Parse(catId.Value);
          }
        }
      }
      else
      {
			// A stored display name shows that the category was cleaned earlier. The raw display
			// text is shown, and cleanName is recomputed from CategoryName.
			if(!string.IsNullOrEmpty(MainApplication.MainApplicationControl.Process.CategoryDisplayName))
			{
			  useDisplayCategory = true;
			}

				if(!useDisplayCategory)
				{
				  Project.Text = MainApplication.MainApplicationControl.Process.CategoryName;
				}else
				{
				Project.Text = MainApplication.MainApplicationControl.Process.CategoryDisplayName;
				string Invalid = MVCBaseObject.GetInvalidChars(ValidationTypes.ProcessName | ValidationTypes.SoftcoText, MainApplication.MainApplicationControl.Process.CategoryName);
				  if(!string.IsNullOrEmpty(Invalid))
				  {
				  useDisplayCategory = true;
				  cleanName = GetCleanName(Invalid, MainApplication.MainApplicationControl.Process.CategoryName);
				  }else
				  {
				  cleanName = MainApplication.MainApplicationControl.Process.CategoryName;
				  }
				}
      }
      _settingsPlugin = null;

      // A plugin is shown under the fixed fields, and the page height grows by the plugin's
      // height. Without a plugin, its container collapses and the top area stretches within a
      // fixed height.
      if (settingsPlugin != null)
      {
        _settingsPlugin = (IPlugin)settingsPlugin;
        MainSettingsPluginContainer.Content = settingsPlugin;
        Height = 172 + ((UserControl)settingsPlugin).Height;
        if (!double.IsNaN(((UserControl)settingsPlugin).Width))
        {
          reqWidth = ((UserControl)settingsPlugin).Width;
        }
      }
      else
      {
        MainSettingsPluginContainer.Visibility = Visibility.Collapsed;
        Top.Height = Double.NaN;
        Top.VerticalAlignment = VerticalAlignment.Stretch;
        Height = 192;
      }
      // Captured after every field is filled, so later edits can be compared against it.
      _origninalWorkflowName = NameText.Text;
    }

    private bool IsSmartFormsIntegrated()
    {
      // Parses the DesignerPlugins XML on every call. The result gates the rename warning.
      XElement designerPlugins = XElement.Parse(MainApplication.MainApplicationControl.DesignerPlugins);
      return (designerPlugins != null) && (designerPlugins.XPathSelectElements("FormPlugin/FormSettings") != null);
    }

    public bool IsDisposed
    {
      get { return _isDisposed; }
    }
    /// <summary>
    /// Only sets the flag and drops the wizard reference.
    /// </summary>
    public void Dispose()
    {
      _isDisposed = true;
      _wizardContainer = null;
    }

    private void DescriptionText_TextChanged(object sender, TextChangedEventArgs e)
    {
     
    }


    /// <summary>
    /// A name edit makes the container re-evaluate its buttons. _applyChanges is lowered around
    /// that call, so any IsComplete call it triggers neither warns nor writes to the process.
    /// </summary>
    private void NameText_TextChanged(object sender, TextChangedEventArgs e)
    {
      _applyChanges = false;
      _wizardContainer.CheckButtons();
      _applyChanges = true;
    } 


    internal void Save()
    {
      MainApplication.MainApplicationControl.SaveProcess();
    }

    public string ProcessName
    {
      get { return NameText.Text; }
    }
    

    #region IWizardControl Members

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      // Places the caret in the name box as soon as the page loads.
      NameText.Focus();
    }

      private void NameText_KeyDown(object sender, KeyEventArgs e)
      {
          // Enter and Escape in the name box drive the wizard through OnKeyPress.
          OnKeyPress(e.Key);
      }

      private void DescriptionText_KeyDown(object sender, KeyEventArgs e)
    {
    }

    public bool ShowDataFieldsInContextBrowser
    {
      get { return false; }
    }

    public bool ShowReferenceFieldsInContextBrowser
    {
      get
      {
        // Re-parses InputData on every read. The result is true only when the process has
        // reference fields, ContextType is FormsSP, and WorkflowStartType has a Value element
        // other than Form or None; all comparisons ignore case.
        XDocument inputData = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
        XElement contextTypeElement = null;
        XElement valueElement = null;
        try
        {
          if ((MainApplication.MainApplicationControl.Process.ReferenceFields != null) && (MainApplication.MainApplicationControl.Process.ReferenceFields.Count > 0))
          {
            contextTypeElement = inputData.XPathSelectElement("InputData/Property[Name='ContextType']");
            if (contextTypeElement != null)
            {
              valueElement = contextTypeElement.Element("Value");
              if (valueElement != null && valueElement.Value.Equals("FormsSP", StringComparison.InvariantCultureIgnoreCase))
              {
                contextTypeElement = inputData.XPathSelectElement("InputData/Property[Name='WorkflowStartType']");
                if (contextTypeElement != null)
                {
                  valueElement = contextTypeElement.Element("Value");
                  if (valueElement != null && (!valueElement.Value.Equals("Form", StringComparison.InvariantCultureIgnoreCase) && !valueElement.Value.Equals("None", StringComparison.InvariantCultureIgnoreCase)))
                  {
                    return true;
                  }
                }
              }
            }
          }
          return false;
        }
        finally
        {
          valueElement = null;
          contextTypeElement = null;
          inputData = null;
        }
      }
    }

    /// <summary>
    /// Checks run in order and stop at the first failure: rename warning, invalid name characters,
    /// invalid description characters, empty name, empty project, then the plugin's CanFinish.
    /// Messages appear only when showMessages is true.
    /// </summary>
    public bool IsComplete(bool showMessages)
    {
		// Raised here only for a single-page wizard on a check that shows messages. BeforeNext
		// also raises it.
		if(_wizardContainer.Pages.Count == 1 && showMessages && _applyChanges){
		// Added check on process name here
      if (WarnProcessRenaming())
      {
        // Need to display message telling the end-user what's going to happen
        return false;
      }
		}
      string Valid;
      Valid = MVCBaseObject.GetInvalidChars(ValidationTypes.ProcessName | ValidationTypes.SoftcoText, NameText.Text);
      if (!String.IsNullOrEmpty(Valid))
      {
        if (showMessages)
        {
          Page.MainPage.ShowMessage(String.Format(Sourcecode.WebDesigner.Designer.Resources.ProcessName_InvalidChars, Valid, MVCBaseObject.ExtensiveInvalidCharacters),false);
        }
        return false;
      }

      Valid = MVCBaseObject.GetInvalidChars(ValidationTypes.ProcessDescription, DescriptionText.Text);
      if (!String.IsNullOrEmpty(Valid))
      {
        if (showMessages)
        {
          Page.MainPage.ShowMessage(String.Format(Sourcecode.WebDesigner.Designer.Resources.ProcessDescription_InvalidChars, Valid, MVCBaseObject.SimpleInvalidCharacters), false);
        }
        return false;
      }

      // A name or project made only of whitespace counts as empty.
      if (string.IsNullOrEmpty(NameText.Text.Trim()))
      {
        if (showMessages)
        {
          Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_SpecifyProcessName, false);
        }
        return false;
      }

      if (string.IsNullOrEmpty(Project.Text.Trim()))
      {
        if (showMessages)
        {
          Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.Message_SpecifyProcessProject, false);
        }
        return false;
      }
      if (_settingsPlugin != null)
      {
        if (!_settingsPlugin.CanFinish(showMessages))
        {
            return false;
        }
      }
      // Write-back happens only after every check has passed, and only when the call is not coming
      // from a text-changed handler.
      if (this._applyChanges)
      {
        MainApplication.MainApplicationControl.Process.Description = DescriptionText.Text;
        MainApplication.MainApplicationControl.Process.Name = NameText.Text;
        XDocument inputData = XDocument.Parse(MainApplication.MainApplicationControl.InputData);
        // For a new process the project is ProjectPrefix, a space, then the project text, cleaned
        // of invalid characters. For example, prefix "P" and text "X/Y", with "/" reported
        // invalid, give "P X Y". Without a prefix element the value starts with a space.
        if ((MainApplication.MainApplicationControl.Process.ID == -1))
        {
          XElement prefiElement = inputData.XPathSelectElement("InputData/Property[Name='ProjectPrefix']/Value");
          string prefixText = string.Empty;
          if (prefiElement != null)
          {
            prefixText = prefiElement.Value;
          }
          string projectVaue = prefixText + " " + Project.Text;
          Valid = MVCBaseObject.GetInvalidChars(ValidationTypes.ProcessName | ValidationTypes.SoftcoText, projectVaue);
          if (!String.IsNullOrEmpty(Valid))
          {
            projectVaue = GetCleanName(Valid, projectVaue);
          }
          MainApplication.MainApplicationControl.Process.Project = projectVaue;
        }
      }
      return true;
    }

    public IPlugin MainScreenSettingsPlugin
    {
      get { return _settingsPlugin; }
    }

    public void ApplyToActivity(Activity activity)
    {
    }

    public void SetWizardContainer(WizardContainer wizardContainer)
    {
      _wizardContainer = wizardContainer;
    }

    public void OnActivated()
    {
      // Each activation allows the rename warning to be shown once more.
      _userWarnedIfProcessNameChanged = false;
    }

    public void OnDeactivated()
    {
    }

    public string PageTitle
    {
      get { return Sourcecode.WebDesigner.Designer.Resources.ProcessSettingsName; }
    }

    public string PageHeading
    {
      get { return Sourcecode.WebDesigner.Designer.Resources.ProcessSettingsHeading; }
    }

    public double RequiredHeight
    {
      // The height that the constructor set from the plugin or from the fixed layout.
      get { return Height; }
    }

    public double RequiredWidth
    {
      get { return reqWidth; }
    }

    public bool RequiresContextBrowser
    {
      get { return _settingsPlugin != null && _settingsPlugin.RequiresContextBrowser; }
    }

    public bool RequiresIcon
    {
      get { return true; }
    }

    public bool RequiresUsersSearch
    {
      get { return false; }
    }

    /// <summary>
    /// Returns true when it has just opened the rename message, which tells callers to stop. The
    /// outcome arrives later through the message's Yes or No handler. It fires only if there is an
    /// original name, the integration check passes, the name differs in a case-sensitive ordinal
    /// comparison, and no warning has been shown since activation.
    /// </summary>
    private bool WarnProcessRenaming()
    {
      bool asynchWarnProcessRenaming = false;
      if (!string.IsNullOrEmpty(_origninalWorkflowName)
        && IsSmartFormsIntegrated()
        && !(string.Equals(_origninalWorkflowName, NameText.Text))
        && !_userWarnedIfProcessNameChanged)
      {
        MessageBoxControl mc = Page.MainPage.ShowMessage(Sourcecode.WebDesigner.Designer.Resources.RenamingProcessCauseMissingReferences, true);
        _userWarnedIfProcessNameChanged = true;
        // Use event handlers...
        EventHandler yesDelegate = null;
        EventHandler noDelegate = null;
        // Yes resumes the step the user started: the next page when the wizard has several pages,
        // otherwise finish.
        yesDelegate = delegate(object a, EventArgs b)
        {
          if (_wizardContainer.Pages.Count > 1)
          {
            _wizardContainer.ContinueToNextPage();
          }
          else
          {
            _wizardContainer.InvokeFinish();
          }
          mc.YesClicked -= yesDelegate;
          yesDelegate = null;
          mc.Dispose();
          mc = null;
        };
        // No restores the original name in the box and on the process, then returns focus to the
        // box.
        noDelegate = delegate(object a, EventArgs b)
        {
          NameText.Text = _origninalWorkflowName;
          NameText.Focus();
          MainApplication.MainApplicationControl.Process.Name = _origninalWorkflowName;
          mc.NoClicked -= noDelegate;
          noDelegate = null;
          mc.Dispose();
          mc = null;
        };
        mc.YesClicked += yesDelegate;
        mc.NoClicked += noDelegate;
        asynchWarnProcessRenaming = true;
      }
      return asynchWarnProcessRenaming;
    }

    /// <summary>
    /// Blocks Next while the rename warning is pending. Otherwise a plugin that implements
    /// IExtendedPlugin decides through its own BeforeNext; any other plugin, or no plugin, allows
    /// Next.
    /// </summary>
    public bool BeforeNext()
    {
      if (WarnProcessRenaming())
      {
        // Need to display message telling the end-user what's going to happen
        return false;
      }
      if (_settingsPlugin != null)
      {
        if (_settingsPlugin is Sourcecode.WebDesigner.Designer.MVC.IExtendedPlugin)
        {
          if ((_settingsPlugin as Sourcecode.WebDesigner.Designer.MVC.IExtendedPlugin).BeforeNext())
          {
            return true;
          }
          return false;
        }
      }
      return true;
    }

    public bool BeforeBack()
    {
      return true;
    }

    public bool ForceAllowNextButton()
    {
      return false;
    }

    public bool ForceAllowBackButton()
    {
      return false;
    }

    public bool TryFinish()
    {
      return true;
    }

    /// <summary>
    /// Always reports the origin; assigned values are discarded.
    /// </summary>
    public Point Location
    {
      get
      {
        return new Point(0, 0);
      }
      set
      {
      }
    }

    public void OnClose()
    {
    }

    #endregion IWizardControl Members

    #region IDragDrop Members

    public bool ContextBrowserUsesSilverlightDragDrop
    {
      get { return true; }
    }

    public string ContextBrowserType
    {
      // Identifier that this page reports to the context browser.
      get { return "ProcessSettings"; }
    }

    public string ContextBrowserHeading
    {
      get { return string.Empty; }
    }

    public void SetDragPanel(Panel panel)
    {
    }

    #endregion IDragDrop Members

    #region IWizardControl Members


    public bool IsMinMaxButtonEnabled
    {
      get
      {
        return _isMinMaxButtonEnabled;
      }
      set
      {
        _isMinMaxButtonEnabled = value;
      }
    }

    public void OnPageSizeMaximized(Size newSize)
    {
    }

    public void OnPageSizeRestored()
    {
    }
    public int HelpId
    {
        get { return 10153; }
    }

    #endregion

    #region IDragDrop Members

    /// <summary>
    /// Forwards drag-over to the hosted settings plugin and returns whatever target that plugin
    /// reports.
    /// </summary>
    public Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop OnDragOver(object dragData, MouseEventArgs e)
    {
      Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop operationCanBeCompletedBy = null;
      operationCanBeCompletedBy = (MainSettingsPluginContainer.Content as Sourcecode.WebDesigner.Designer.DragDrop.IDragDrop).OnDragOver(dragData, e);
      if (operationCanBeCompletedBy != null)
      {
        return operationCanBeCompletedBy;
      }      
      else
      {
        return null;
      }
    }

    public void OnDragLeave(object dragdata, MouseEventArgs e)
    {
    }

    public void OnDrop(object dragData, MouseEventArgs e)
    { 
    }

    #endregion
    /// <summary>
    /// Enter triggers Next and Escape triggers Cancel. Keys are ignored until a container has been
    /// set.
    /// </summary>
    private void OnKeyPress(Key key)
    {
        if (key == Key.Enter && _wizardContainer != null)
        {
              _wizardContainer.InvokeNext();
        }
        else if (key == Key.Escape && _wizardContainer!=null)
        {
            _wizardContainer.InvokeCancel();
        }
    }

    private void UserControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
    }

    #region IWizardControl Members


    public bool WaitForAsynchronousIsComplete()
    {
      return false;
    }

    #endregion

    #region IWizardControl Members


    public void BeginAsynchronousIsComplete(bool showMessages, WizardContainer.AsynchronousIsCompleteFinished onFinishedMethod)
    {
    }

    #endregion

    #region IWizardControl Members


    public void NotifyHostWhenInitialized(WizardContainer.PageInitializationCompleted onInitializationCompleted)
    {
      // Reports initialization as complete synchronously, because all setup runs in the
      // constructor.
      onInitializationCompleted(this);
    }


    #endregion

    private void Project_TextChanged(object sender, TextChangedEventArgs e)
    {
      // Same guard as the name handler: the button recheck must not warn about a rename or write
      // into the process.
      _applyChanges = false;
      _wizardContainer.CheckButtons();
      _applyChanges = true;
    }

    private void Project_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        OnKeyPress(e.Key);
    }

    /// <summary>
    /// Opens a one-page category wizard in a popup, starting from the current CategoryId. If
    /// building the page throws, the error is shown and the popup still opens with no page added.
    /// Closing is handled by OnProcessCategoryScreenClosed.
    /// </summary>
    private void SelectCategory_Click(object sender, RoutedEventArgs e)
    {
      _categoryWizardContainer = new WizardContainer();
      try
      {
        _categoryControl = new CategoryControl(MainApplication.MainApplicationControl.Process.CategoryId);
        _categoryWizardContainer.AddPage(_categoryControl);
      }
      catch (Exception ex)
      {
        Page.MainPage.ShowMessage(ex.Message, false);
      }
      _categoryPopup = Page.MainPage.ShowPopup(_categoryWizardContainer, null, true);
      _categoryWizardContainer.SetIcon(new SaveProcessIcon());
      System.Windows.Controls.Panel popupDragPanel = Page.MainPage.GetPopupDragPanel(_categoryPopup);
      _categoryWizardContainer.SetDragPanel(popupDragPanel);
      _categoryWizardContainer.Closed += new EventHandler(OnProcessCategoryScreenClosed);
    }

    private void OnProcessCategoryScreenClosed(object sender, EventArgs e)
    {
      // Removing a new delegate instance works because delegates compare equal by target and
      // method.
      _categoryWizardContainer.Closed -= new EventHandler(OnProcessCategoryScreenClosed);
      
      // The chosen category is applied only when the wizard finished. The popup is torn down and
      // its fields cleared in every case.
      if (_categoryWizardContainer.Finished)
      {
        MainApplication.MainApplicationControl.Process.CategoryFullPath = _categoryControl.CategoryFullPath;
        MainApplication.MainApplicationControl.Process.CategoryId = _categoryControl.CategoryId;

		// A name with invalid characters is stored cleaned as CategoryName and raw as the display
		// name. A valid name clears the display name. The box always shows the raw name.
		string Invalid = MVCBaseObject.GetInvalidChars(ValidationTypes.ProcessName | ValidationTypes.SoftcoText, _categoryControl.CategoryName);
		 if(!string.IsNullOrEmpty(Invalid))
		  {
		      useDisplayCategory = true;
			  cleanName = GetCleanName(Invalid, _categoryControl.CategoryName);			  
		  }
		 else
		  {
		      useDisplayCategory = false;
		  }

		  if(!useDisplayCategory)
				{
				  MainApplication.MainApplicationControl.Process.CategoryName = _categoryControl.CategoryName;
				   MainApplication.MainApplicationControl.Process.CategoryDisplayName = string.Empty;
				}
		  else{
				MainApplication.MainApplicationControl.Process.CategoryName = cleanName;
				MainApplication.MainApplicationControl.Process.CategoryDisplayName = _categoryControl.CategoryName;
		  }
		
        Project.Text = _categoryControl.CategoryName;
      }
      _categoryWizardContainer.Dispose();
      _categoryPopup.IsOpen = false;
      _categoryPopup.Child = null;
      _categoryWizardContainer = null;
      _categoryPopup = null;
    }
	
	
	
	/// <summary>
	/// Replaces every occurrence of each character in Invalid with a space, so the length never
	/// changes. For example, Invalid "/:" turns "A/B:C" into "A B C". An empty Invalid returns the
	/// name unchanged.
	/// </summary>
	private string GetCleanName(string Invalid, string CategoryName)
	{string cleanName1 = CategoryName;
		   char[] charRemove = Invalid.ToCharArray();
		   if(charRemove.Length > 0)
		   {
		     for(int c = 0; c<charRemove.Length;c++)
			 {
			   cleanName1 = cleanName1.Replace(charRemove[c],' ');
			 }
		   }
		   return cleanName1;
	}
  }  
}
