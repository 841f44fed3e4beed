namespace SourceCode.Forms.AppStudio
{
  using System;
  using SourceCode.Forms.Controls.Web;
  using SourceCode.Forms.Management;
  using SourceCode.Forms.Utilities;
  using SourceCode.Forms.Utilities.Design;
  using SourceCode.Forms.Web.Controls;
  using SourceCode.Forms.Controls.Web.SDK.Attributes;

  /// <summary>
  /// Save As dialog
  /// </summary>
  [ValidateAntiXSRFToken]
  public class SaveAsDialog : System.Web.UI.Page
  {
    #region Fields
    /// <summary>
    /// True if the check in form field must be disabled.
    /// </summary>
    public bool DisableCheckInFormField;

    /// <summary>
    /// True if the analyzer found dependency errors.
    /// </summary>
    public bool HasDependencyErrors;

    /// <summary>
    /// The title of the check in form field.
    /// </summary>
    public string CheckInFormFieldTitle = "";

    protected SourceCode.Forms.Web.Controls.Panel SaveAsDialogPanel;
    protected SourceCode.Forms.Web.Controls.FormField NewNameFF;
    protected SourceCode.Forms.Web.Controls.Input.Textbox NewName;
    protected System.Web.UI.HtmlControls.HtmlInputHidden OriginalGuid;
    protected System.Web.UI.HtmlControls.HtmlInputHidden OriginalDatatype;
    protected System.Web.UI.HtmlControls.HtmlInputHidden OriginalSystemName;
    protected SourceCode.Forms.Web.Controls.FormField NewDescFF;
    protected SourceCode.Forms.Web.Controls.Input.TextArea NewDesc;
    protected SourceCode.Forms.Web.Controls.FormField SaveAsCategoryFF;
    protected SourceCode.Forms.Web.Controls.CategoryLookup SaveAsCategoryPathLookup;
    protected System.Web.UI.HtmlControls.HtmlInputHidden SaveAsCategoryID;
    protected SourceCode.Forms.Web.Controls.FormField SaveAsCheckInObjectFF;
    protected SourceCode.Forms.Web.Controls.Input.RadioButtonGroup SaveAsCheckInRBG;
    protected SourceCode.Forms.Web.Controls.Input.RadioButton SaveAsCheckInYes;
    protected SourceCode.Forms.Web.Controls.Input.RadioButton SaveAsCheckInNo;
    protected SourceCode.Forms.Web.Controls.FormField SaveAsCloneObjectFF;
    protected SourceCode.Forms.Web.Controls.Input.RadioButtonGroup SaveAsCloneObjectRBG;
    protected SourceCode.Forms.Web.Controls.Input.RadioButton SaveAsCloneObjectYes;
    protected SourceCode.Forms.Web.Controls.Input.RadioButton SaveAsCloneObjectNo;
    protected SourceCode.Forms.Web.Controls.Panel SaveAsRelatedObjectsPanel;
    protected System.Web.UI.WebControls.PlaceHolder RelatedObjectsPH;
    #endregion Fields

    #region Methods
    /// <summary>
    /// Handles the Load event of the Page control.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
    protected void Page_Load(object sender, System.EventArgs e)
    {
      // Only views and forms take part in dependency analysis and the check in option; other data
      // types skip straight to rendering with the analyzer flags left false.
      if (Request.QueryString["datatype"] == "view" || Request.QueryString["datatype"] == "form")
      {
        FormsManager formsManager = ConnectionClass.GetFormsManager();
        System.Guid guid;
        // An id that does not parse leaves guid as Guid.Empty, and the lookups below run with that
        // value rather than failing here.
        System.Guid.TryParse(Request.QueryString["id"], out guid);

        //
        // Hash the contexts as we need them for dependency parsing.
        //
        ContextCollection contexts = new ContextCollection();
        // The datatype string is parsed case-insensitively into ContextType, so "view" and "form"
        // must match member names of that enum or Enum.Parse throws.
        contexts.Add(new Context((ContextType)Enum.Parse(typeof(ContextType), Request.QueryString["datatype"], true), guid));

        if (Request.QueryString["datatype"] == "form")
        {
          //
          // Get views for this form.
          //
          System.Web.UI.WebControls.PlaceHolder relatedObjectsPH = (System.Web.UI.WebControls.PlaceHolder)this.SaveAsRelatedObjectsPanel.FindControl("RelatedObjectsPH");
          // This repeats the enclosing check and is always true when reached.
          if (Request.QueryString["datatype"] == "form")
          {
            foreach (var view in formsManager.GetViewsForForm(guid).Views)
            {
              FormField formField = new FormField();
              formField.Text = view.DisplayName + " :";
              formField.Required = true;
              // Each view of the form gets a required, disabled textbox seeded with its display
              // name, plus a hidden field holding its Guid so the client can pair the new name
              // with the view.
              formField.Title = this.getTooltipTextForSystemName(view.Name, view.Description);

              Input.Textbox textbox = new Input.Textbox();
              textbox.Value = view.DisplayName;
              textbox.Required = true;
              textbox.Disabled = true;
              textbox.Watermark = Resources.Wizard.ObjectNameWatermarkTextSmartViewSingular;
              // The hidden field is added before the textbox, so the Guid precedes the name inside
              // each form field.
              System.Web.UI.WebControls.HiddenField hidden = new System.Web.UI.WebControls.HiddenField();
              hidden.Value = view.Guid.ToString();

              formField.Controls.Add(hidden);
              formField.Controls.Add(textbox);
              relatedObjectsPH.Controls.Add(formField);

              // Each view of the form is analyzed together with the form itself, so dependency
              // errors in any of its views also flag the save.
              contexts.Add(new Context(ContextType.View, view.Guid));
            }
          }
        }

        //
        // Analyze the objects.
        //       
        bool disableAnalyzer = false;
        bool allowCheckin = false;

        // A missing or unparsable setting leaves the flag false, so the analyzer runs by default
        // and check in is blocked by default when errors are found.
        bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["Forms.Designer.AnalyzeOnCheckin.DisableAnalyzer"], out disableAnalyzer);
        bool.TryParse(System.Configuration.ConfigurationManager.AppSettings["Forms.Designer.AnalyzeOnCheckin.AllowCheckin"], out allowCheckin);

        if (!disableAnalyzer)
        {
          using (SourceCode.Forms.Utilities.Design.FormsAnalyzer formsAnalyzer = new Utilities.Design.FormsAnalyzer(formsManager.Connection))
          {
            if (formsAnalyzer.Analyze(contexts).Count > 0)
            {
              // With errors found, check in stays enabled only when AllowCheckin is set; the title
              // text tells the user which case applies.
              this.DisableCheckInFormField = !allowCheckin;
              this.HasDependencyErrors = true;
              this.CheckInFormFieldTitle = this.DisableCheckInFormField ? Resources.AppStudio.CloneObjectHasDependencyErrorsText : Resources.AppStudio.CloneObjectHasDependencyErrorsAllowCheckinText;
                            (this.SaveAsDialogPanel.FindControl("SaveAsCheckInObjectFF") as FormField).AlternateCssClass = "error";
            }
          }
        }

        // The manager is cleaned up only on the success path; an exception above skips this call.
        ConnectionClass.Cleanup(formsManager);
      }
    }

    /// <summary>
    /// Gets the prompt string.
    /// </summary>
    /// <returns>The prompt with the current data type name</returns>
    public string GetPromptString()
    {
      // The resource text carries a "{0}" placeholder that is filled with the singular name of the
      // data type; an unknown datatype leaves the placeholder in place.
      string prompt = (string)this.GetLocalResourceObject("SaveAsPromptText");

      switch (Request.QueryString["datatype"])
      {
        case "smartobject":
          prompt = prompt.Replace("{0}", Resources.ObjectNames.SmartObjectSingular);
          break;

        case "view":
          prompt = prompt.Replace("{0}", Resources.ObjectNames.SmartViewSingular);
          break;

        case "form":
          prompt = prompt.Replace("{0}", Resources.ObjectNames.SmartFormSingular);
          break;

        case "workflow":
          prompt = prompt.Replace("{0}", Resources.ObjectNames.WorkflowProcessSingular);
          break;
      }

      return prompt;
    }

    /// <summary>
    /// Gets the mulitple prompt string.
    /// </summary>
    /// <returns>The prompt with the current data type name</returns>
    public string GetMulitplePromptString()
    {
      string prompt = (string)this.GetLocalResourceObject("SaveAsMulitplePromptText");
      string datatype = Request.QueryString["datatype"];

      if (datatype == "form")
      {
        prompt = prompt.Replace("{0}", Resources.ObjectNames.SmartViewSingular);
      }

      return prompt;
    }

    /// <summary>
    /// Gets the Guid of the object being cloned.
    /// </summary>
    /// <returns>Unique object Guid as string</returns>
    public string GetObjectGuid()
    {
      // Query values are HTML encoded because these getters are written straight into the page
      // markup.
      return System.Web.HttpUtility.HtmlEncode(Request.QueryString["id"]);
    }

    /// <summary>
    /// Gets the system name of the cloned object.
    /// </summary>
    /// <returns>The system name string.</returns>
    public string GetObjectSystemName()
    {
      return System.Web.HttpUtility.HtmlEncode(Request.QueryString["systemname"]);
    }

    /// <summary>
    /// Gets the Datatype of the object being cloned.
    /// </summary>
    /// <returns>The object datatype as string</returns>
    public string GetObjectDatatype()
    {
      return System.Web.HttpUtility.HtmlEncode(Request.QueryString["datatype"]);
    }

    /// <summary>
    /// Gets the display name of the cloned object.
    /// </summary>
    /// <returns>The display name string.</returns>
    public string GetObjectDisplayName()
    {
      // we want to pre-populate the cloned object name with the original name,
      // this should not be '...copy'. e.g. if the object being cloned is called "Smith"
      // we want the name field to be prepopulated with "Smith". If they clone it again,
      // we want the default name to be "Smith1". Appending "...Copy" generates badly named objects
      String result = "";

      // A missing or invalid id yields Guid.Empty, which makes the view and form lookups below
      // throw their not found exceptions.
      Guid guid;
      Guid.TryParse(Request.QueryString["id"], out guid);
      string datatype = Request.QueryString["datatype"];

      // SC WORKFLOW OBJECTS ARE SYSTEM NAMES  system.name\\version
      if (datatype == "workflow")
      {
        // Workflow system names have the form name\version, so index 1 is the part after the first
        // backslash; a value without a backslash throws IndexOutOfRangeException. For
        // "Folder\Process" the result is "Process" plus the workflow title suffix.
        result = System.Web.HttpUtility.HtmlEncode(Request.QueryString["systemname"].Split('\\')[1] + Resources.AppStudio.SaveAsWorkflowTitle);
      }
      else
      {
        SourceCode.SmartObjects.Management.SmartObjectInfo info;
        switch (datatype)
        {
          case "smartobject":
            SourceCode.SmartObjects.Management.SmartObjectManagementServer soManager = ConnectionClass.GetSmartObjectManager();
            // A missing SmartObject leaves the result empty instead of throwing, unlike views and
            // forms.
            info = soManager.GetSmartObjectInfo(guid);
            if (info != null)
            {
              result = info.Metadata.DisplayName;
            }

            ConnectionClass.Cleanup(soManager);
            break;

          case "view":
            FormsManager formsManager = ConnectionClass.GetFormsManager();
            datatype = Request.QueryString["datatype"];

            ViewInfo viewInfo = formsManager.GetView(guid);
            if (viewInfo == null)
            {
              // The exception is thrown before Cleanup, so the manager is not cleaned up on this
              // path.
              throw new Exception(string.Format(Resources.ExceptionHandler.ViewNotFound, guid));
            }

            result = viewInfo.DisplayName;
            ConnectionClass.Cleanup(formsManager);
            break;

          case "form":
            formsManager = ConnectionClass.GetFormsManager();
            datatype = Request.QueryString["datatype"];

            FormInfo formInfo = formsManager.GetForm(guid);
            if (formInfo == null)
            {
              throw new Exception(string.Format(Resources.ExceptionHandler.FormNotFound, guid));
            }

            result = formInfo.DisplayName;
            ConnectionClass.Cleanup(formsManager);
            break;
        }
      }

      return result;
    }

    /// <summary>
    /// Gets the description of the cloned object.
    /// </summary>
    /// <returns>The description string.</returns>
    public string GetObjectDesc()
    {
      // Unknown data types, including workflow, return an empty description.
      String result = "";

      Guid guid;
      Guid.TryParse(Request.QueryString["id"], out guid);
      string datatype = Request.QueryString["datatype"];

      SourceCode.SmartObjects.Management.SmartObjectInfo info;
      switch (datatype)
      {
        case "smartobject":
          SourceCode.SmartObjects.Management.SmartObjectManagementServer soManager = ConnectionClass.GetSmartObjectManager();
          info = soManager.GetSmartObjectInfo(guid);
          if (info != null)
          {
            result = info.Metadata.Description;
          }

          ConnectionClass.Cleanup(soManager);
          break;

        case "view":
          FormsManager formsManager = ConnectionClass.GetFormsManager();
          datatype = Request.QueryString["datatype"];

          ViewInfo viewInfo = formsManager.GetView(guid);
          if (viewInfo == null)
          {
            throw new Exception(string.Format(Resources.ExceptionHandler.ViewNotFound, guid));
          }

          result = viewInfo.Description;
          ConnectionClass.Cleanup(formsManager);
          break;

        case "form":
          formsManager = ConnectionClass.GetFormsManager();
          datatype = Request.QueryString["datatype"];

          FormInfo formInfo = formsManager.GetForm(guid);
          if (formInfo == null)
          {
            throw new Exception(string.Format(Resources.ExceptionHandler.FormNotFound, guid));
          }

          result = formInfo.Description;
          ConnectionClass.Cleanup(formsManager);
          break;
      }

      return result;
    }

    /// <summary>
    /// Gets the ID of the parent category.
    /// </summary>
    /// <returns>The parent category ID</returns>
    public int GetObjectCategoryID()
    {
      // A datatype not listed below returns category 0.
      int result = 0;

      Guid guid;
      Guid.TryParse(Request.QueryString["id"], out guid);

      CategoryHelper categoryHelper = ConnectionClass.GetCategoryHelper();
      string datatype = Request.QueryString["datatype"];
      switch (datatype)
      {
        case "smartobject":
          result = categoryHelper.GetObjectCategoryId(guid);
          break;

        case "view":
          result = categoryHelper.GetViewCategoryId(guid);
          break;

        case "form":
          result = categoryHelper.GetFormCategoryId(guid);
          break;

        case "workflow":
          //
          // For workflows we do not have a GUID like other objects,
          // the Categories API returns the category of a SmartObject-based process
          // based on a key set that is the system name of a process (SampleProcess) and a version number (1.0.0.0).
          //
          string systemName = Request.QueryString["systemname"];
          // A null category returned for the system name would throw here.
          result = categoryHelper.GetProcessCategory(systemName).Id;
          break;
      }

      return result;
    }

    /// <summary>
    /// Gets the Category Path of the parent category.
    /// </summary>
    /// <returns>The parent category path as string</returns>
    public string GetObjectCategoryPath()
    {
      int catId = this.GetObjectCategoryID();
      // The category path is looked up from the id of GetObjectCategoryID, so every case that
      // returns 0 resolves category 0.
      return ConnectionClass.GetCategoryHelper().GetCategory(catId).FullPath;
    }

    /// <summary>
    /// Returns true if the form fields need to be rendered
    /// </summary>
    /// <returns>Bool</returns>
    public bool DisplayCheckInFormField()
    {
            bool result = false;
            if (Request.QueryString["datatype"] == "view" || Request.QueryString["datatype"] == "form")
            {
                result = true;
            }
 
            return result;
    }

    /// <summary>
    /// Returns true if the form fields need to be rendered
    /// </summary>
    /// <returns>Bool</returns>
    public bool DisplayCloneObjectsFormField()
    {
      bool result = false;
      FormsManager formsManager = ConnectionClass.GetFormsManager();
      System.Guid guid;
      System.Guid.TryParse(Request.QueryString["id"], out guid);
      // The views are loaded for every datatype, even though only forms use the result.
      ViewExplorer viewExplorer = formsManager.GetViewsForForm(guid);

      // The clone option is shown only for a form that has at least one view.
      if (Request.QueryString["datatype"] == "form" && viewExplorer.Views.Count > 0)
      {
        result = true;
      }

      ConnectionClass.Cleanup(formsManager);

      return result;
    }

    /// <summary>
    /// Gets the Clone Label.
    /// </summary>
    /// <returns>The CloneObject label with current data type name</returns>
    public string GetCloneLabel()
    {
      string cloneLabel = (string)this.GetLocalResourceObject("CloneObjectsLabel");
      string datatype = Request.QueryString["datatype"];

      if (datatype == "form")
      {
        cloneLabel = cloneLabel.Replace("{0}", Resources.ObjectNames.SmartViewPlural);
      }

      return cloneLabel;
    }

    /// <summary>
    /// Gets the object name watermark.
    /// </summary>
    /// <returns>The object name watermark for the current datatype in singular form</returns>
    public string GetObjectNameWatermark()
    {
      string objName = "";

      switch (Request.QueryString["datatype"])
      {
        case "smartobject":
          objName = Resources.Wizard.ObjectNameWatermarkTextSmartObjectSingular;
          break;

        case "view":
          objName = Resources.Wizard.ObjectNameWatermarkTextSmartViewSingular;
          break;

        case "form":
          objName = Resources.Wizard.ObjectNameWatermarkTextSmartFormSingular;
          break;
      }

      return objName;
    }

    /// <summary>
    /// Gets the object description watermark.
    /// </summary>
    /// <returns>The object description watermark for the current datatype in singular form</returns>
    public string GetObjectDescWatermark()
    {
      string objName = "";

      switch (Request.QueryString["datatype"])
      {
        case "smartobject":
          objName = Resources.Wizard.ObjectDescriptionWatermarkTextSmartObjectSingular;
          break;

        case "view":
          objName = Resources.Wizard.ObjectDescriptionWatermarkTextSmartViewSingular;
          break;

        case "form":
          objName = Resources.Wizard.ObjectDescriptionWatermarkTextSmartFormSingular;
          break;
      }

      return objName;
    }

    /// <summary>
    /// Gets the tooltip for system name validation failed warning
    /// </summary>
    /// <returns>The tooltip text</returns>
    private string getTooltipTextForSystemName(string name, string description)
    {
      // Null or empty names become empty text, and the description is appended on a new line only
      // when present.
      return
        string.Format(Resources.AppStudio.SystemName, (string.IsNullOrEmpty(name) ? "" : name)) +
        (string.IsNullOrEmpty(description) ? "" : "\n" + description);
    }

    #endregion Methods
  }
}
