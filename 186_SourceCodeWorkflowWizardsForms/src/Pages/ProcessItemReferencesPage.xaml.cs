/*
 * Lets the user pick a SmartObject view source and an item reference name, restores those choices
 * when the page is activated, and writes them back to the process when it is deactivated.
 * OnActivate fills txtSmO and txtItemReference from the saved
 * IProcessWizardData.ItemReferenceMapping, or from the current action's parameter mappings when
 * nothing is saved. OnDeactivate does the saving when the create checkbox is ticked. It makes sure
 * a hidden "ItemReferences" XML field exists, registers the reference with the view source
 * lookup's item reference manager, resolves a SmartObject method and stores a WorkflowMapping back
 * into the wizard data. OnValidate and OnDeactivate apply the same emptiness check to the two
 * enabled text boxes.
 */
namespace SourceCode.Workflow.Wizards.Forms.Pages
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using System.Windows;
  using System.Windows.Controls;
  using SourceCode.Forms.Authoring.Eventing;
  using SourceCode.Forms.Client;
  using SourceCode.Workflow.Authoring;
  using SourceCode.Workflow.Design;
  using SourceCode.Workflow.Design.Forms;
  using SourceCode.Workflow.Design.Forms.FieldParts;
  using SourceCode.Workflow.Design.Forms.Interfaces;
  using SourceCode.Workflow.ItemReferences.SmartObjectItem;
  using SourceCode.Workflow.Plugins.Forms.Environment;
  using SourceCode.Workflow.Wizards.Forms.Extensions;
  using SourceCode.Workflow.Wizards.Forms.Interfaces;
  using SourceCode.Workflow.Wizards.Forms.Resources;
  using SourceCode.Workflow.WizardFramework;
  using SourceCode.Workflow.WizardFramework.Controls;
  using SourceCode.Workflow.WizardFramework.Pages;

  /// <summary>
  /// Interaction logic for ProcessItemReferencesPage.xaml.
  /// </summary>
  public partial class ProcessItemReferencesPage : ProcessWizardPageBase
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ProcessItemReferencesPage"/> class.
    /// </summary>
    public ProcessItemReferencesPage()
    {
      this.InitializeComponent();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ProcessItemReferencesPage"/> class.
    /// </summary>
    /// <param name="processPropertyWizardDefinition">The process property wizard definition.</param>
    /// <param name="formsWizard">The forms wizard.</param>
    internal ProcessItemReferencesPage(ProcessPropertyWizardDefinition processPropertyWizardDefinition, IFormsWizard formsWizard)
      : base(processPropertyWizardDefinition, formsWizard)
    {
      this.InitializeComponent();
    }

    #region Protected Methods

    /// <summary>
    /// Called when [set plugin context].
    /// </summary>
    protected override void OnSetPluginContext()
    {
      // The base call runs first because FormsPage assigns its broad FieldPartFilter to every
      // K2TextBox that has a context button; the assignments below must come after it so they are
      // not overwritten.
      base.OnSetPluginContext();

      // An empty type list replaces whatever filter the base call assigned to the item reference
      // box.
      this.txtItemReference.FieldPartFilter = new Type[] { };
      this.txtSmO.ContextBrowserButton = btnSmartObjectContext;
      this.txtSmO.AddContextService(this.Wizard);
      // The SmartObject box accepts only ViewSourcePart, which is the part type OnDeactivate and
      // txtSmO_FieldPartAdded look for as the first part.
      this.txtSmO.FieldPartFilter = new Type[] { typeof(ViewSourcePart) };
    }

    /// <summary>
    /// Components the wizard page implementation called when the page is being hosted in a wizard and this page is activated.
    /// </summary>
    /// <returns>
    /// True if everything is alright, false otherwise.
    /// </returns>
    protected override bool OnActivate()
    {
      // Sets the process wizard context and initial tree path before the controls are filled; the
      // SmartObject context button repeats this call.
      WizardHelper.SetContext(Wizard.Host.ServiceProvider, FormsContextEnum.ProcessWizard, FormsWizard.InitialTreePath);

      // The cast assumes the wizard data implements IProcessWizardData. ItemReferenceMapping is
      // null when OnDeactivate has not stored one, or when it cleared it because the checkbox was
      // not ticked.
      IProcessWizardData wd = (IProcessWizardData)FormsWizard.WizardData;
      if (wd.ItemReferenceMapping == null)
      {
        // Check existing mapping for item reference in Maps To
        IFormsProcessWizard fw = (IFormsProcessWizard)FormsWizard;

        // With no action nothing is prefilled, and both boxes stay as the XAML left them.
        if (this.ProcessWizard.Action != null)
        {
          SourceCode.Forms.Authoring.Eventing.Action action = (SourceCode.Forms.Authoring.Eventing.Action)this.ProcessWizard.Action.InnerItem;
          if (action.Parameters.Count > 0)
          {
            foreach (SourceCode.Forms.Authoring.Eventing.Mapping mapping in action.Parameters)
            {
              // A mapping qualifies only if its source is a SmartObject, its target is a constant,
              // and its source view instance is found in the lookup.
              if (mapping.SourceType == MappingSourceType.SmartObject
                && mapping.TargetType == MappingTargetType.Constant
                && this.ProcessWizard.ViewSourceLookup.ViewInstances[mapping.SourceInstanceGuid] != null)
              {
                // This loop has no break, so when several mappings qualify the last one decides
                // txtSmO; for example, with two qualifying mappings the box shows the second one's
                // source.
                this.txtSmO.K2Field = WizardExtensions.SourceToK2Field(mapping, this.ProcessWizard.ServerForm, this.ProcessWizard.ViewSourceLookup);
                // The item reference name is shown only when the process already has the
                // ItemReferences XML field and the manager knows the mapping's target ID as a
                // reference name.
                if (this.ProcessWizard.WizardData.CurrentProcess.XmlFields.Contains("ItemReferences")
                  && this.ProcessWizard.ViewSourceLookup.ItemReferenceManager.ItemReferenceExists(mapping.TargetID))
                {
                  this.txtItemReference.K2Field = new K2Field(new ValueTypePart(mapping.TargetID));
                }
              }
            }
          }
        }
      }
      else
      {
        // A saved mapping exists only if the box was ticked on the last deactivation, so the tick
        // is restored.
        this.chkCreateItemRef.IsChecked = true;

        SourceCode.Forms.Authoring.Eventing.Action action = this.ProcessWizard.Action != null ? (SourceCode.Forms.Authoring.Eventing.Action)this.ProcessWizard.Action.InnerItem : null;
        if (action != null && action.Parameters.Count > 0)
        {
          foreach (SourceCode.Forms.Authoring.Eventing.Mapping mapping in action.Parameters)
          {
            if (mapping.SourceType == MappingSourceType.SmartObject
              && mapping.TargetType == MappingTargetType.Constant
              && this.ProcessWizard.ViewSourceLookup.ViewInstances[mapping.SourceInstanceGuid] != null)
            {
              this.txtSmO.K2Field = WizardExtensions.SourceToK2Field(mapping, this.ProcessWizard.ServerForm, this.ProcessWizard.ViewSourceLookup);
              if (this.ProcessWizard.WizardData.CurrentProcess.XmlFields.Contains("ItemReferences"))
              {
                if (this.ProcessWizard.ViewSourceLookup.ItemReferenceManager.ItemReferenceExists(mapping.TargetID))
                {
                  this.txtItemReference.K2Field = new K2Field(new ValueTypePart(mapping.TargetID));
                }

                // Unlike the branch above, this loop stops at the first qualifying mapping once
                // the XML field exists, whether or not the reference itself is known.
                break;
              }
            }
          }
        }

        // The saved mapping then overrides whatever the loop put into txtSmO. txtItemReference is
        // replaced only when the target is a single FormsItemReferencePart.
        this.txtSmO.K2Field = wd.ItemReferenceMapping.Source;
        if (wd.ItemReferenceMapping.Target != null
          && wd.ItemReferenceMapping.Target.Parts.Count == 1
          && wd.ItemReferenceMapping.Target.Parts[0] is FormsItemReferencePart)
        {
          var p = wd.ItemReferenceMapping.Target.Parts[0] as FormsItemReferencePart;
          // OnDeactivate builds this part with the variable name, so the part's Name restores the
          // text the user typed.
          this.txtItemReference.K2Field = new K2Field(new ValueTypePart(p.Name));
        }
      }
            
      return base.OnActivate();
    }

    /// <summary>
    /// Components the wizard page implementation called when the page is being hosted in a wizard and this page is deactivated.
    /// </summary>
    /// <returns>
    /// True if everything is alright, false otherwise.
    /// </returns>
    /// <remarks>The user should use this Event to save all the controls on the page.</remarks>
    protected override bool OnDeactivate()
    {
      // With an enabled but empty box, nothing is written and the wizard data keeps its previous
      // mapping; OnValidate reports the same condition as an error.
      if ((this.txtItemReference.IsEnabled && this.txtItemReference.IsEmpty) || (this.txtSmO.IsEnabled && this.txtSmO.IsEmpty))
      {
        return base.OnDeactivate();
      }

      // The field text is used both as the item reference's name and as its second
      // CreateItemReference argument.
      string itemRefVarName = this.txtItemReference.K2Field.Text;
      var soKey = this.txtSmO.K2Field;
      // objName and methodName stay empty unless a SmartObject and a matching method are found;
      // they are stored in the FormsItemReferencePart either way.
      string objName = string.Empty;
      string methodName = string.Empty;

      // IsChecked is a nullable bool; a null state is treated like unchecked here and below, which
      // clears the saved mapping.
      if (this.chkCreateItemRef.IsChecked.HasValue)
      {
        // Create Item Reference
        if (this.chkCreateItemRef.IsChecked.Value)
        {
          Authoring.XmlFieldCollection xfc = this.ProcessWizard.WizardData.CurrentProcess.XmlFields;
          // The schema is added once per process: an itemReferences element holding any number of
          // itemReference elements with string type and name attributes.
          if (!xfc.Contains("ItemReferences"))
          {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(@"<xs:schema attributeFormDefault=""unqualified"" elementFormDefault=""qualified"" xmlns:xs=""http://www.w3.org/2001/XMLSchema"">");
            sb.AppendLine(@"<xs:element name=""itemReferences"">");
            sb.AppendLine(@"<xs:complexType>");
            sb.AppendLine(@"<xs:sequence>");
            sb.AppendLine(@"<xs:element name=""itemReference"" maxOccurs=""unbounded"">");
            sb.AppendLine(@"<xs:complexType>");
            sb.AppendLine(@"<xs:attribute name=""type"" type=""xs:string"" />");
            sb.AppendLine(@"<xs:attribute name=""name"" type=""xs:string"" />");
            sb.AppendLine(@"</xs:complexType>");
            sb.AppendLine(@"</xs:element>");
            sb.AppendLine(@"</xs:sequence>");
            sb.AppendLine(@"</xs:complexType>");
            sb.AppendLine(@"</xs:element>");
            sb.AppendLine("</xs:schema>");
            XmlField xf = new XmlField("ItemReferences", sb.ToString());
            xf.Hidden = true;
            xfc.Add(xf);
          }

          var im = this.FormsWizard.ViewSourceLookup.ItemReferenceManager;

          // An existing reference with the same name is reused rather than created again, but its
          // settings are still updated below.
          if (!im.ItemReferenceExists(itemRefVarName))
          {
            im.CreateItemReference(itemRefVarName, itemRefVarName);
          }

          // A SmartObject can only be resolved from a view source part in first position;
          // otherwise settings are left alone, but the XML field is still refreshed.
          if (soKey.Parts.Count > 0 && soKey.Parts[0] != null && soKey.Parts[0] is ViewSourcePart)
          {
            ViewSourcePart vPart = soKey.Parts[0] as ViewSourcePart;
            if (this.FormsWizard.ViewSourceLookup.ViewInstances[vPart.InstanceID] != null)
            {
              ViewInstance viewInstance = this.FormsWizard.ViewSourceLookup.ViewInstances[vPart.InstanceID];

              // If the SmartObject is not found, smo is still passed to UpdateSettings without a
              // Method assigned.
              SOSettings smo = new SOSettings();
              // The view's SourceID must be a GUID string; otherwise the Guid constructor throws.
              Guid smGuid = new Guid(viewInstance.View.Source.SourceID);
              SourceCode.SmartObjects.Client.SmartObject so = this.FormsWizard.GetSmartObject(smGuid);
              if (so != null)
              {
                SOMethod m = new SOMethod();
                objName = so.Name;
                m.ObjectName = objName;
                // Default views take the DefaultCreate default method, falling back to the first
                // Create method; for example, a SmartObject with no default create but a Create
                // method named Add yields methodName "Add".
                if (viewInstance.View.Type == ViewType.Default)
                {
                  foreach (SourceCode.SmartObjects.Client.DefaultMethod defMs in so.Default.DefaultMethods)
                  {
                    if (defMs.Type == SourceCode.SmartObjects.Client.DefaultsMethodType.DefaultCreate)
                    {
                      m.MethodType = defMs.Method.Type.ToString();
                      methodName = defMs.Method.Name;
                      break;
                    }
                  }

                  if (string.IsNullOrEmpty(methodName))
                  {
                    foreach (SourceCode.SmartObjects.Client.SmartMethod sMs in so.Methods)
                    {
                      if (sMs.Type == SourceCode.SmartObjects.Client.MethodType.Create)
                      {
                        m.MethodType = sMs.Type.ToString();
                        methodName = sMs.Name;
                        break;
                      }
                    }
                  }
                }
                else if (viewInstance.View.Type == ViewType.GridView)
                {
                  //Grid view has no add method
                  foreach (SourceCode.SmartObjects.Client.DefaultMethod defMs in so.Default.DefaultMethods)
                  {
                    // Grid views take the DefaultList default method, falling back to the first
                    // List method.
                    if (defMs.Type == SourceCode.SmartObjects.Client.DefaultsMethodType.DefaultList)
                    {
                      m.MethodType = defMs.Method.Type.ToString();
                      methodName = defMs.Method.Name;
                      break;
                    }
                  }

                  if (string.IsNullOrEmpty(methodName))
                  {
                    foreach (SourceCode.SmartObjects.Client.SmartListMethod sMs in so.ListMethods)
                    {
                      if (sMs.Type == SourceCode.SmartObjects.Client.MethodType.List)
                      {
                        m.MethodType = sMs.Type.ToString();
                        methodName = sMs.Name;
                        break;
                      }
                    }
                  }
                }

                // When no method matched, methodName is an empty string and MethodType keeps
                // whatever SOMethod starts with.
                m.MethodName = methodName;
                smo.Method = m;
              }

              im.UpdateSettings(itemRefVarName, smo);
            }
          }

          // The field value is rewritten from the manager's full XML after each update, so it
          // lists every registered reference, not just this one.
          xfc["ItemReferences"].Value = im.ItemReferencesXml;
        }
      }

      IProcessWizardData wd = (IProcessWizardData)this.FormsWizard.WizardData;
      if (this.chkCreateItemRef.IsChecked.HasValue && this.chkCreateItemRef.IsChecked.Value)
      {
        wd.ItemReferenceMapping = new WorkflowMapping();
        wd.ItemReferenceMapping.Source = this.txtSmO.K2Field;
        // The same name is passed twice, matching how the reference was created above, and objName
        // and methodName may be empty.
        wd.ItemReferenceMapping.Target = new K2Field(new FormsItemReferencePart(itemRefVarName, itemRefVarName, objName, methodName));
      }
      else
      {
        // Clearing the mapping sends the next OnActivate down the branch that reads the action's
        // parameter mappings.
        wd.ItemReferenceMapping = null;
      }
      return base.OnDeactivate();
    }

    /// <summary>
    /// Components the wizard page implementation called when the page is being hosted in a wizard and the Next/Finish button is clicked and the current page is valid.
    /// </summary>
    /// <returns>
    /// True if everything is alright, false otherwise.
    /// </returns>
    /// <remarks>The User should use this Event to return the current state of all the controls on the page and just before the page is deactivated.</remarks>
    protected override bool OnValidate()
    {
      bool valid = true;

      if (this.txtItemReference.IsEnabled && this.txtItemReference.IsEmpty)
      {
        this.Wizard.Host.ShowK2Error(this.txtItemReference, Strings.errPleaseSupplyValue);
        valid = false;
      }

      if (this.txtSmO.IsEnabled && this.txtSmO.IsEmpty)
      {
        this.Wizard.Host.ShowK2Error(this.txtSmO, Strings.errPleaseSupplyValue);
        valid = false;
      }

      // The non-short-circuit & makes base.OnValidate run even when a box failed, so every error
      // is shown in one pass.
      return base.OnValidate() & valid;
    }

    #endregion Protected Methods

    #region Private Methods
    
    /// <summary>
    /// A name is proposed from the view source only when the item reference box is empty, so text
    /// the user typed is never overwritten.
    /// </summary>
    private void txtSmO_FieldPartAdded(object sender, K2FieldPart part)
    {
      if (part is ViewSourcePart)
      {
        ViewSourcePart viewSourcePart = (ViewSourcePart)part;
        if (this.txtItemReference.IsEmpty)
        {
          this.txtItemReference.K2Field = new K2Field(new ValueTypePart(viewSourcePart.Name));
        }
      }
    }
    
    #endregion Private Methods

    /// <summary>
    /// Resets the same process wizard context and tree path that OnActivate sets, so using this
    /// button starts from that context.
    /// </summary>
    private void btnSmartObjectContext_Click(object sender, RoutedEventArgs e)
    {
      WizardHelper.SetContext(Wizard.Host.ServiceProvider, FormsContextEnum.ProcessWizard, FormsWizard.InitialTreePath);
    }
  }
}
