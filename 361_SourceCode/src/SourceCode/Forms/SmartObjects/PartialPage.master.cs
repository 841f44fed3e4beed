/*
 * Backs a wizard page for defining a smart object through its details, simple or composite
 * properties, and associations steps. The protected fields hold references to the page's server
 * controls, which ASP.NET assigns by matching each field name to a control ID in the markup. The
 * only logic is Page_Load, which gives four of the wizard steps localized display names from the
 * page's local resources on every request. The many hidden fields, grids and toolbar buttons are
 * declared here, but nothing in this class reads or sets them.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using SourceCode.Forms.Controls.Web.SDK.Attributes;

namespace SourceCode.Forms.SmartObjects
{
    [ValidateAntiXSRFToken]
    public class PartialPage : Page
    {
        /// <summary>
        /// If a field is renamed, or the ID of its control in the markup changes, the two no longer
        /// match and the field stays null. For the four step fields, this makes Page_Load throw.
        /// </summary>
        protected Web.Controls.Wizard SoWizard;
        /// <summary>
        /// DetailsStep, SimpleSOPropertiesStep, CompositeSOPropertiesStep and AssociationsStep are
        /// the four steps that Page_Load renames. No other field is used by this class.
        /// </summary>
        protected Web.Controls.WizardStep DetailsStep;
        protected Web.Controls.FormField FormField1;
        protected Web.Controls.Input.HiddenField soGuid;
        protected Web.Controls.Input.HiddenField isEdit;
        protected Web.Controls.Input.HiddenField soSysName;
        protected Web.Controls.Input.Textbox soNameText;
        protected Web.Controls.FormField FormField2;
        protected Web.Controls.Input.TextArea soDescText;
        protected Web.Controls.FormField FormField4;
        protected Web.Controls.CategoryLookup CategoryLookup1;
        protected Web.Controls.Input.HiddenField SOCategoryId;
        protected Web.Controls.Input.HiddenField SOCategoryPath;
        protected Web.Controls.FormField FormField3;
        protected Web.Controls.Input.RadioBox SOTypeSelector;
        protected Web.Controls.Input.RadioBoxButton SimpleSoButton;
        protected Web.Controls.Input.RadioBoxButton CompositeSoButton;
        protected Web.Controls.FormField FFLinkProcess;
        protected Web.Controls.Input.Checkbox SOLinkProcess;
        protected Web.Controls.Button btnCreateSmartObject;
        protected Web.Controls.Button Button1;
        protected Web.Controls.WizardStep SimpleSOPropertiesStep;
        protected Web.Controls.ToolbarGroup PropertiesGridToolbarGroup;
        protected Web.Controls.Toolbar propsToolbar;
        protected Web.Controls.ToolbarButton AddPropertyButton;
        protected Web.Controls.ToolbarDivider ToolbarDivider1;
        protected Web.Controls.ToolbarButton EditPropertyButton;
        protected Web.Controls.ToolbarDivider ToolbarDivider2;
        protected Web.Controls.ToolbarButton RemovePropertyButton;
        protected Web.Controls.ToolbarDivider ToolbarDivider3;
        protected Web.Controls.ToolbarButton RemoveAllPropertiesButton;
        protected Web.Controls.ToolbarDivider ToolbarDivider4;
        protected Web.Controls.ToolbarButton MovePropertyUpButton;
        protected Web.Controls.ToolbarDivider ToolbarDivider5;
        protected Web.Controls.ToolbarButton MovePropertyDownButton;
        protected Web.Controls.Grid SmartObjectPropertiesGrid;
        protected Web.Controls.WizardStep CompositeSOPropertiesStep;
        protected Web.Controls.PaneContainer CompositeMethodsPropsLayoutPC;
        protected Web.Controls.Pane LeftNavPane;
        protected Web.Controls.Pane ContentPane;
        protected HtmlGenericControl Step1Panel;
        protected Web.Controls.Tab CompositePropertiesTab;
        protected Web.Controls.Tab CompositeMethodsTab;
        protected Web.Controls.Grid SmartObjectMethodsGrid;
        protected Web.Controls.ToolbarGroup CompositeMethodsToolbarGroup;
        protected Web.Controls.Toolbar CompositeMethodsToolbar;
        protected Web.Controls.ToolbarButton addMethodButton;
        protected Web.Controls.ToolbarDivider ToolbarDivider14;
        protected Web.Controls.ToolbarButton editMethodButton;
        protected Web.Controls.ToolbarDivider ToolbarDivider15;
        protected Web.Controls.ToolbarButton removeMethodButton;
        protected Web.Controls.ToolbarDivider ToolbarDivider16;
        protected Web.Controls.ToolbarButton removeAllMethodButton;
        protected Web.Controls.WizardStep AssociationsStep;
        protected Web.Controls.PaneContainer AssociationsLayoutPC;
        protected Web.Controls.Pane AssociationsLeftPane;
        protected UserControls.WebUserControl1 CategoryExplorerPanel;
        protected Web.Controls.Pane AssociationsRightPane;
        protected Web.Controls.PaneContainer AssociationsPaneContainer;
        protected Web.Controls.Pane AssociationsPane;
        protected Web.Controls.PaneContainer AssociationsSubPaneContainer;
        protected Web.Controls.Pane AssociationsSubPane;
        protected Web.Controls.Grid SmartObjectAssociationsGrid;
        protected Web.Controls.ToolbarGroup AssociationsPanelToolbarGroup;
        protected Web.Controls.Toolbar assocToolbar;
        protected Web.Controls.ToolbarButton addAssocButton;
        protected Web.Controls.ToolbarDivider ToolbarDivider6;
        protected Web.Controls.ToolbarButton editAssocButton;
        protected Web.Controls.ToolbarDivider ToolbarDivider7;
        protected Web.Controls.ToolbarButton removeAssocButton;
        protected Web.Controls.ToolbarDivider ToolbarDivider8;
        protected Web.Controls.ToolbarButton removeAllAssocButton;
        /// <summary>
        /// These hidden fields exist so the markup's controls can be bound to them, but this class
        /// neither reads nor writes their values.
        /// </summary>
        protected Web.Controls.Input.HiddenField SmartObjectDefinition;
        protected Web.Controls.Input.HiddenField CurrentAssociationXml;
        protected Web.Controls.Input.HiddenField CurrentMethodXml;
        protected Web.Controls.Input.HiddenField SmartObjectExtraXml;
        protected Web.Controls.Input.HiddenField SelectedAssociation;
        protected Web.Controls.Input.HiddenField HiddenFieldSMOSettings;

        #region Page Events

        /// <summary>
        /// There is no IsPostBack check, so the step names are set again on every load, including
        /// postbacks. Any step name assigned before this handler runs is overwritten.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Each cast throws InvalidCastException if the resource value is not a string, so each
            // of the four keys must be a string entry in this page's local resources.
            DetailsStep.StepName = (string)GetLocalResourceObject("DefineDetailsStepName");
            SimpleSOPropertiesStep.StepName = (string)GetLocalResourceObject("DefinePropertiesStepName");
            CompositeSOPropertiesStep.StepName = (string)GetLocalResourceObject("CompositePropertiesStepName");
            AssociationsStep.StepName = (string)GetLocalResourceObject("DefineAssociationsStepName");
        }

        #endregion
    }
}
