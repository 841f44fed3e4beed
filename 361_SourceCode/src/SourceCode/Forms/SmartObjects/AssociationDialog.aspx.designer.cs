namespace SourceCode.Forms.SmartObjects
{
  public partial class AssociationDialog
  {
    protected global::SourceCode.Forms.Web.Controls.Wizard AssociationWizard;
    protected global::SourceCode.Forms.Web.Controls.WizardStep SelectSmartObjectStep;
    protected global::SourceCode.Forms.Web.Controls.Panel SelectSmartObjectPanel;
    protected global::SourceCode.Forms.Web.Controls.Input.HiddenField AssociationName;
    protected global::SourceCode.Forms.Web.Controls.Input.HiddenField AssociatedSmartObjectGuid;
    protected global::SourceCode.Forms.Web.Controls.Input.HiddenField AssociatedSmartObjectDispName;
    protected global::SourceCode.Forms.Web.Controls.Input.HiddenField AssociatedSmartObjectXml;
    protected global::SourceCode.Forms.Web.Controls.WizardStep DefineAssociationStep;
    protected global::SourceCode.Forms.Web.Controls.Panel DefineAssociationContainerPane;
    protected global::SourceCode.Forms.Web.Controls.Input.RadioButtonGroup AssociationPropertyMappingTypeRBG;
    protected global::SourceCode.Forms.Web.Controls.Input.RadioButton ExistingPropertyRadioButton;
    protected global::SourceCode.Forms.Web.Controls.Input.RadioButton NewPropertyRadioButton;
    protected global::SourceCode.Forms.Web.Controls.FormField NewAssociationPropertyNameFF;
    protected global::SourceCode.Forms.Web.Controls.Input.Textbox NewAssociationPropertyName;
    protected global::SourceCode.Forms.Web.Controls.FormField CompositeSoFF;
    protected global::SourceCode.Forms.Web.Controls.Input.Textbox CompositeSOName;
    protected global::SourceCode.Forms.Web.Controls.WizardStep AssociationMappingsStep;
    protected global::SourceCode.Forms.Web.Controls.Grid AssociationMappingsGrid;
    protected global::SourceCode.Forms.Web.Controls.ToolbarGroup AssociationMappingsGridTBG;
    protected global::SourceCode.Forms.Web.Controls.Toolbar AssociationMappingsGridTB;
    protected global::SourceCode.Forms.Web.Controls.ToolbarButton AssociationAssignButton;
    protected global::SourceCode.Forms.Web.Controls.ToolbarButton AssociationClearButton;
    protected global::SourceCode.Forms.Web.Controls.ToolbarButton AssociationClearAllButton;
    protected global::SourceCode.Forms.Web.Controls.WizardStep AssociationFinishStep;
  }
}
