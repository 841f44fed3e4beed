public partial class EventBus_EventBus_Wizard
{
    protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

    protected global::System.Web.UI.HtmlControls.HtmlForm form1;

    protected global::PageDesigner_WizardDesigner StepTree1;

    protected global::System.Web.UI.HtmlControls.HtmlInputText txtCustomEventName;

    protected global::System.Web.UI.HtmlControls.HtmlTextArea txtCustomEventDescr;

    protected global::PageDesigner_CategoryTree CategoryTree1;

    protected global::System.Web.UI.HtmlControls.HtmlGenericControl txtFrom;

    protected global::System.Web.UI.HtmlControls.HtmlGenericControl txtTo;

    protected global::System.Web.UI.HtmlControls.HtmlGenericControl txtSubject;

    protected global::wizardControls.wizardButton Back;

    protected global::wizardControls.wizardButton Next;

    protected global::wizardControls.wizardButton Finish;

    protected global::wizardControls.wizardButton Cancel;

    protected global::System.Web.UI.HtmlControls.HtmlGenericControl txtUrlDisplay;

    protected global::System.Web.UI.HtmlControls.HtmlGenericControl txtUrlAddress;

    protected global::System.Web.UI.HtmlControls.HtmlInputHidden ebAssemblyMethodsXML;

    protected global::System.Web.UI.HtmlControls.HtmlInputHidden selectedApp;

    protected global::System.Web.UI.WebControls.TextBox txtTreeType;

    protected global::System.Web.UI.WebControls.TextBox txtSelectCatID;

    protected global::System.Web.UI.WebControls.TextBox txtRequest;

    protected global::System.Web.UI.WebControls.TextBox txtID;

    protected global::PageDesigner_ContextMenusl ContextMenusl;
}
