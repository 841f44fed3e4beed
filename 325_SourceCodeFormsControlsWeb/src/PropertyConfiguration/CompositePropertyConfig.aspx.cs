/*
 * Builds the markup for a property configuration dialog and writes it straight to the
 * HtmlTextWriter as separate blocks, in this order: a first page with a tree container, an
 * association page, an empty display-template panel, a second page holding the data-source form,
 * and a hidden text box. The constructor registers one script entry and one stylesheet entry
 * through ControlHelper.HandleExtraPaths and sets Name. RenderControl builds fresh controls on
 * each call and keeps no state between calls. Localized strings come from the
 * DropDownPropertyConfig and PickerPropertyConfig resources and reach the page either as
 * "loc"-prefixed attributes on containers or as labels. Every control ID starts with
 * "propertyConfig_".
 */
namespace SourceCode.Forms.Controls.Web.PropertyConfiguration
{
    using System.Collections.Generic;
    using System.Web;
    using System.Web.UI;
    using SourceCode.Forms.Web.Controls;
    using SourceCode.Forms.Web.Controls.Input;
    using SourceCode.Forms.Controls.Web.Properties;
    using SourceCode.Forms.Controls.Web.Shared;
    using SourceCode.Forms.Controls.Web.Shared.Attributes;

    /// <summary>
    /// The resource key is given as it stands and uses the MultiSelectCheckBox naming, not this
    /// class's name, so renaming the class leaves the key unchanged.
    /// </summary>
    [ClientResources("SourceCode.Forms.Controls.Web.Properties.MultiSelectCheckBoxPropertyConfig")]
    public class CompositePropertyConfig : PropertyConfigurationBase
    {
        /// <summary>
        /// Only registers resources and sets the name; all markup is built later in RenderControl.
        /// </summary>
        public CompositePropertyConfig()
        {
            // The first list holds script paths and the second holds stylesheet paths. Each entry
            // has a key before the colon and a dotted resource path after it; here the paths end
            // in .js and .css.
            Utilities.ControlHelper.HandleExtraPaths(
                this,
                new List<string> {
                    "MultiSelectCheckBoxConfig:SourceCode.Forms.Controls.Web.MultiSelectCheckBox.PropertyConfiguration.JS.PropertyConfig.js"
                },
                new List<string> {
                    "MultiSelectCheckBoxConfig:SourceCode.Forms.Controls.Web.MultiSelectCheckBox.PropertyConfiguration.CSS.PropertyConfig.css"
                });
            // Set after the paths are registered; the value is the multi-select check box name,
            // not "Composite".
            this.Name = "MultiSelectCheckBox";
        }


        /// <summary>
        /// Does not call the base RenderControl. Each page is rendered as soon as it is complete,
        /// so the order of blocks in the output matches the order of the RenderControl calls below.
        /// Moving a block changes the markup order.
        /// </summary>
        public override void RenderControl(HtmlTextWriter writer)
        {
            // The first page carries its localized strings as attributes on the outer wrapper
            // rather than as visible text, so nothing here renders those strings as content.
            PanelInternal FirstPage = new PanelInternal();
            FirstPage.Attributes.Add("locDropDownConfigHeader", DropDownPropertyConfig.DropDownConfigHeader);
            FirstPage.Attributes.Add("locDisplayItems", DropDownPropertyConfig.DisplayItems);
            FirstPage.Attributes.Add("locDisplayTemplateHeader", DropDownPropertyConfig.DisplayTemplateHeader);
            FirstPage.Attributes.Add("locItemsRequired", DropDownPropertyConfig.ItemsRequired);
            // This is the only string taken from PickerPropertyConfig; all the others come from
            // DropDownPropertyConfig.
            FirstPage.Attributes.Add("locSelectSoErrorNoListMethod", PickerPropertyConfig.locSelectSoErrorNoListMethod);
            FirstPage.Attributes.Add("locOptionNone", DropDownPropertyConfig.OptionNone);
            FirstPage.ControlID = "propertyConfig_firstPage";
            FirstPage.CssClass = "wrapper";
            // The scroll panel gets no children directly; its content is supplied through a
            // template a few lines below.
            var panel1 = new Panel
            {
                Behavior = Panel.Behaviors.Scroll
            };
            FirstPage.Controls.Add(panel1);

            // An empty container whose only payload is its ID and the two localized attributes; no
            // child controls are added to it.
            var TreeCont = new PanelInternal
            {
                ControlID = "propertyConfig_TreeCont"
            };
            TreeCont.Attributes.Add("locSelectSmartObjectHeader", DropDownPropertyConfig.SelectSOHeader);
            TreeCont.Attributes.Add("locSelectSOError", DropDownPropertyConfig.SelectSoError);

            // The container reaches the scroll panel only through this template's
            // InstantiateControls list, not through panel1.Controls.
            var template1 = new GenericTemplateImplementation();
            template1.InstantiateControls.Add(TreeCont);
            panel1.Content = template1;
            // The first page is written now, before the next page is built, so this block comes
            // first in the output.
            FirstPage.RenderControl(writer);

            var targetPage = new PanelInternal
            {
                ControlID = "propertyConfig_assocPage",
                CssClass = "wrapper"
            };

            // panel1 is reused. The previous Panel is already a child of FirstPage and has been
            // rendered, so replacing the variable does not affect it.
            panel1 = new Panel
            {
                Behavior = Panel.Behaviors.Scroll
            };
            targetPage.Controls.Add(panel1);

            // Holds the four association and lookup strings as attributes. Like TreeCont, it has
            // no child controls.
            var TargetCont = new PanelInternal
            {
                ControlID = "propertyConfig_AssocCont"
            };
            TargetCont.Attributes.Add("locNodeAssociatedSmartObjects", DropDownPropertyConfig.nodeAssociatedSmartObjects);
            TargetCont.Attributes.Add("locNodeCompositeSmartObjects", DropDownPropertyConfig.nodeCompositeSmartObjects);
            TargetCont.Attributes.Add("locSelectLookupSmartObjectHeader", DropDownPropertyConfig.SelectLookupSOHeader);
            TargetCont.Attributes.Add("locSelectLookupSOError", DropDownPropertyConfig.SelectLookupSoError);

            // template1 is also reused. A new instance is created so that the first page's
            // template keeps only TreeCont.
            template1 = new GenericTemplateImplementation();
            template1.InstantiateControls.Add(TargetCont);
            panel1.Content = template1;
            // Written second, directly after the first page.
            targetPage.RenderControl(writer);

            // Rendered with no children and no scroll panel, so it produces only an empty wrapper
            // carrying the ID and CSS class.
            var displayTmpltPanel = new PanelInternal
            {
                ControlID = "propertyConfig_DisplayTemplatePanel",
                CssClass = "wrapper"
            };
            displayTmpltPanel.RenderControl(writer);

            var secondPage = new PanelInternal
            {
                ControlID = "propertyConfig_secondPage",
                CssClass = "wrapper"
            };

            // The third scroll panel. Like the others, it is added to its page before its content
            // template exists.
            panel1 = new Panel
            {
                Behavior = Panel.Behaviors.Scroll
            };
            secondPage.Controls.Add(panel1);


            // The inner container of the second page. Its attributes carry the fixed-list dialog
            // and validation strings.
            var secondPageInternal = new PanelInternal();
            secondPageInternal.Attributes.Add("locEmptyFixedListValidation", DropDownPropertyConfig.EmptyFixedListValidation);
            secondPageInternal.Attributes.Add("locFixedListDialogTitle", DropDownPropertyConfig.FixedListDialogTitle);
            secondPageInternal.Attributes.Add("locFixedListItemsLabel", DropDownPropertyConfig.FixedListItemsLabel);
            secondPageInternal.Attributes.Add("locFixedListItemsWatermark", DropDownPropertyConfig.FixedListItemsWatermark);

            secondPageInternal.ControlID = "propertyConfig_secondPageInternal";
            secondPageInternal.CssClass = "composite-property-config";

            // The template is assigned before any child controls exist. The rest of the method
            // keeps adding children to secondPageInternal, and secondPage is rendered only after
            // all of them are added.
            template1 = new GenericTemplateImplementation();
            template1.InstantiateControls.Add(secondPageInternal);
            panel1.Content = template1;

            // The wrapper keeps the fixed-list radio button in its own padded row, while the
            // smart-object radio button below is added directly to secondPageInternal.
            var fixedListRadioButtonWrapper = new PanelInternal {
                ControlID = "propertyConfig_fixedListRadioButtonWrapper",
                CssClass  = "complexPopupPaddedWrapper"
            };

            secondPageInternal.Controls.Add(fixedListRadioButtonWrapper);

            // Shares its Name with smartObjectRadioButton, so the two form one radio group where
            // choosing one clears the other.
            var fixedListRadioButton = new RadioButton {
                ID    = "propertyConfig_fixedListRadioButton",
                Name  = "propertyConfig_toggleDataSource",
                Label = DropDownPropertyConfig.UseFixedListAsDataSource
            };

            fixedListRadioButtonWrapper.Controls.Add(fixedListRadioButton);

            // Starts disabled to match the default selection, because the smart-object radio
            // button in the same group is the one checked.
            var fixedListFormField = new FormField {
                ID       = "propertyConfig_fixedListFormField",
                Disabled = true,
                Text     = DropDownPropertyConfig.FixedListLabel
            };

            secondPageInternal.Controls.Add(fixedListFormField);

            // The lookup sits inside the fixed-list form field and has its own ButtonID, so the
            // field and its button can be addressed separately.
            var fixedListLookupBox = new LookupBox {
                ID       = "propertyConfig_fixedListLookupBox",
                ButtonID = "propertyConfig_fixedListLookupBoxButton",
                Display  = true,
            };

            fixedListFormField.Controls.Add(fixedListLookupBox);

            // Checked by default. Together with the disabled fixed-list field, this makes the
            // smart object the initial data source.
            var smartObjectRadioButton = new RadioButton {
                ID      = "propertyConfig_smartObjectRadioButton",
                Name    = "propertyConfig_toggleDataSource",
                Label   = DropDownPropertyConfig.UseSmartObjectAsDataSource,
                Checked = true
            };

            secondPageInternal.Controls.Add(smartObjectRadioButton);

            // A padded row that holds both the composite check box and the hidden
            // original-property text box.
            var IsCompositeRow = new PanelInternal
            {
                ControlID = "propertyConfig_IsCompositeRow",
                CssClass = "complexPopupPaddedWrapper"
            };
            var IsCompositeCheckBox = new Checkbox();
            IsCompositeCheckBox.ID = "propertyConfig_IsCompositeCheckBox";
            IsCompositeCheckBox.Label = DropDownPropertyConfig.UseCompositeSO;


            IsCompositeRow.Controls.Add(IsCompositeCheckBox);

            // Hidden with an inline display:none style. It is present in the markup but not shown,
            // and can be found only by its ControlID.
            var OriginalPropertyTextBox = new TextBoxInternal();
            OriginalPropertyTextBox.ControlID = "propertyConfig_OriginalPropertyTextBox";
            OriginalPropertyTextBox.Style.Add("display", "none");
            IsCompositeRow.Controls.Add(OriginalPropertyTextBox);

            secondPageInternal.Controls.Add(IsCompositeRow);

            // Composite SmartObject name field. It uses the same AlternateCssClass,
            // "property-DisplaySO", as the lookup SmartObject field further down.
            var ffCompositeSO = new FormField();
            ffCompositeSO.ID = "propertyConfig_ffCompositeSO";
            ffCompositeSO.Text = DropDownPropertyConfig.CompositeSOName;
            ffCompositeSO.AlternateCssClass = "property-DisplaySO";
            // Icon is set to "none" and CssClass is replaced outright here, unlike the drop-down
            // lists below that append to their default class.
            var CompositeSOTextBox = new LookupBox();
            CompositeSOTextBox.ID = "propertyConfig_CompositeSOTextBox";
            CompositeSOTextBox.ButtonID = "propertyConfig_CompositeSOButton";
            CompositeSOTextBox.Display = true;
            CompositeSOTextBox.Icon = "none";
            CompositeSOTextBox.CssClass = "icon-control";

            ffCompositeSO.Controls.Add(CompositeSOTextBox);
            secondPageInternal.Controls.Add(ffCompositeSO);

            // List SmartObject field. The lookup's CssClass repeats the field's alternate class,
            // so both carry "property-AssociationSO".
            var ffAssociationSO = new FormField();
            ffAssociationSO.ID = "propertyConfig_ffAssociationSO";
            ffAssociationSO.Text = DropDownPropertyConfig.labelListSmartObject;
            ffAssociationSO.AlternateCssClass = "property-AssociationSO";
            var AssociationSOTextBox = new LookupBox();
            AssociationSOTextBox.ID = "propertyConfig_AssociationSOTextBox";
            AssociationSOTextBox.ButtonID = "propertyConfig_AssociationSOButton";
            AssociationSOTextBox.Display = true;
            AssociationSOTextBox.Icon = "none";
            AssociationSOTextBox.CssClass = "property-AssociationSO icon-control";

            ffAssociationSO.Controls.Add(AssociationSOTextBox);
            secondPageInternal.Controls.Add(ffAssociationSO);

            var ffAssociationSOMethod = new FormField();
            ffAssociationSOMethod.ID = "propertyConfig_ffAssociationSOMethod";
            ffAssociationSOMethod.Text = DropDownPropertyConfig.labelMethod;
            ffAssociationSOMethod.AlternateCssClass = "property-AssociationMethod";
            // The new classes are appended to the list's existing CssClass, so any default class
            // the control starts with is kept.
            var ddListAssociationSOMethod = new DropDownListInternal();
            ddListAssociationSOMethod.ControlID = "propertyConfig_ddListAssociationSOMethod";
            ddListAssociationSOMethod.CssClass = ddListAssociationSOMethod.CssClass + " icon-control  property-AssociationMethod";
            ffAssociationSOMethod.Controls.Add(ddListAssociationSOMethod);
            secondPageInternal.Controls.Add(ffAssociationSOMethod);

            // Value property picker. It appends to the default CssClass in the same way as the
            // method list above.
            var ffValueProperty = new FormField();
            ffValueProperty.ID = "propertyConfig_ffValueProperty";
            ffValueProperty.Text = DropDownPropertyConfig.labelValue;
            ffValueProperty.AlternateCssClass = "property-ValueProperty";
            var ddListValueProperty = new DropDownListInternal();
            ddListValueProperty.ControlID = "propertyConfig_ddListValueProperty";
            ddListValueProperty.CssClass = ddListValueProperty.CssClass + " icon-control property-ValueProperty";
            ffValueProperty.Controls.Add(ddListValueProperty);
            secondPageInternal.Controls.Add(ffValueProperty);

            // Starts a second radio group, separate from the data-source group because it uses a
            // different Name.
            var WithoutDisplaySORow = new PanelInternal
            {
                ControlID = "propertyConfig_WithoutDisplaySORow",
                CssClass = "complexPopupPaddedWrapper"
            };
            // Neither radio button in this group is set Checked, so neither display option is
            // preselected.
            var WithoutDisplaySORadioButton = new RadioButton();
            WithoutDisplaySORadioButton.ID = "propertyConfig_WithoutDisplaySORadioButton";
            WithoutDisplaySORadioButton.Name = "propertyConfig_ToggleDisplaySORadioButtonGroup";
            WithoutDisplaySORadioButton.Label = DropDownPropertyConfig.withoutDisplaySo;
            WithoutDisplaySORow.Controls.Add(WithoutDisplaySORadioButton);

            secondPageInternal.Controls.Add(WithoutDisplaySORow);

            // Display template lookup for the list SmartObject. It shares its label text with the
            // lookup-side template field further down but uses a different ID and class.
            var ffAssociationSODisplayTemplate = new FormField();
            ffAssociationSODisplayTemplate.ID = "propertyConfig_ffAssociationSODisplayTemplate";
            ffAssociationSODisplayTemplate.Text = DropDownPropertyConfig.labelDisplay;
            ffAssociationSODisplayTemplate.AlternateCssClass = "property-DisplayTemplate";
            var AssociationSODisplayTemplateTextBox = new LookupBox();
            AssociationSODisplayTemplateTextBox.ID = "propertyConfig_AssociationSODisplayTemplateTextBox";
            AssociationSODisplayTemplateTextBox.ButtonID = "propertyConfig_AssociationSODisplayTemplateButton";
            AssociationSODisplayTemplateTextBox.Display = true;
            AssociationSODisplayTemplateTextBox.CssClass = "property-DisplayTemplate";

            ffAssociationSODisplayTemplate.Controls.Add(AssociationSODisplayTemplateTextBox);

            secondPageInternal.Controls.Add(ffAssociationSODisplayTemplate);

            // The only field with a Title. It carries the tooltip string alongside the label.
            var ffDefaultProperty = new FormField();
            ffDefaultProperty.ID = "propertyConfig_ffDefaultProperty";
            ffDefaultProperty.Text = DropDownPropertyConfig.LabelDefault;
            ffDefaultProperty.Title = DropDownPropertyConfig.LabelDefault_Tooltip;
            ffDefaultProperty.AlternateCssClass = "property-DefaultSOProperty";
            var ddListDefaultProperty = new DropDownListInternal();
            ddListDefaultProperty.ControlID = "propertyConfig_ddListDefaultProperty";
            ddListDefaultProperty.CssClass = ddListDefaultProperty.CssClass + " icon-control property-DefaultSOProperty";
            ffDefaultProperty.Controls.Add(ddListDefaultProperty);
            secondPageInternal.Controls.Add(ffDefaultProperty);

            // Second member of the display SmartObject radio group. It has the same Name as
            // WithoutDisplaySORadioButton.
            var WithDisplaySORow = new PanelInternal
            {
                ControlID = "propertyConfig_WithDisplaySORow",
                CssClass = "complexPopupPaddedWrapper"
            };
            var WithDisplaySORadioButton = new RadioButton();
            WithDisplaySORadioButton.ID = "propertyConfig_WithDisplaySORadioButton";
            WithDisplaySORadioButton.Name = "propertyConfig_ToggleDisplaySORadioButtonGroup";
            WithDisplaySORadioButton.Label = DropDownPropertyConfig.withDisplaySo;
            WithDisplaySORow.Controls.Add(WithDisplaySORadioButton);
            secondPageInternal.Controls.Add(WithDisplaySORow);


            var ffDisplaySO = new FormField();
            ffDisplaySO.ID = "propertyConfig_ffDisplaySO";
            ffDisplaySO.Text = DropDownPropertyConfig.labelLookupSmartObject;
            ffDisplaySO.AlternateCssClass = "property-DisplaySO";
            // A plain Textbox, not a LookupBox, so no ButtonID is set for the lookup SmartObject
            // field.
            var DisplaySOTextBox = new Textbox();
            DisplaySOTextBox.ID = "propertyConfig_DisplaySOTextBox";
            DisplaySOTextBox.CssClass = DisplaySOTextBox.CssClass + " icon-control";

            ffDisplaySO.Controls.Add(DisplaySOTextBox);
            secondPageInternal.Controls.Add(ffDisplaySO);


            var ffDisplaySOMethod = new FormField();
            ffDisplaySOMethod.ID = "propertyConfig_ffDisplaySOMethod";
            ffDisplaySOMethod.Text = DropDownPropertyConfig.labelLookupMethod;
            ffDisplaySOMethod.AlternateCssClass = "property-DisplayMethod";
            // Unlike the other method list, the CssClass here replaces any default class instead
            // of appending to it.
            var ddListDisplaySOMethod = new DropDownListInternal();
            ddListDisplaySOMethod.ControlID = "propertyConfig_ddListDisplaySOMethod";
            ddListDisplaySOMethod.CssClass = "property-DisplayMethod icon-control";
            ffDisplaySOMethod.Controls.Add(ddListDisplaySOMethod);
            secondPageInternal.Controls.Add(ffDisplaySOMethod);

            var ffAssociatedJoinProperty = new FormField();
            ffAssociatedJoinProperty.ID = "propertyConfig_ffAssociatedJoinProperty";
            ffAssociatedJoinProperty.Text = DropDownPropertyConfig.labelSourceJoinProperty;
            ffAssociatedJoinProperty.AlternateCssClass = "property-AssociatedJoinProperty";
            // Rendered as a read-only wrapper panel, not an input. The form field holds no
            // editable control for the join property.
            var AssociatedJoin = new PanelInternal();
            AssociatedJoin.ControlID = "propertyConfig_AssociatedJoinProperty";
            AssociatedJoin.CssClass = "complexPopupReadOnlyWrapper" + " property-AssociatedJoinProperty";

            ffAssociatedJoinProperty.Controls.Add(AssociatedJoin);
            secondPageInternal.Controls.Add(ffAssociatedJoinProperty);

            var ffDisplayJoinProperty = new FormField();
            ffDisplayJoinProperty.ID = "propertyConfig_ffDisplayJoinProperty";
            ffDisplayJoinProperty.Text = DropDownPropertyConfig.labelLookupJoinProperty;
            ffDisplayJoinProperty.AlternateCssClass = "property-DisplayJoinProperty";
            // Same read-only wrapper pattern as the associated join property, with its own class
            // suffix.
            var DisplayJoinProperty = new PanelInternal();
            DisplayJoinProperty.ControlID = "propertyConfig_DisplayJoinProperty";
            DisplayJoinProperty.CssClass = "complexPopupReadOnlyWrapper" + " property-DisplayJoinProperty";

            ffDisplayJoinProperty.Controls.Add(DisplayJoinProperty);
            secondPageInternal.Controls.Add(ffDisplayJoinProperty);


            // Display template lookup for the lookup SmartObject side. Its ID, button ID and class
            // all differ from the list-side template field.
            var ffDisplaySODisplayTemplate = new FormField();
            ffDisplaySODisplayTemplate.ID = "propertyConfig_ffDisplaySODisplayTemplate";
            ffDisplaySODisplayTemplate.Text = DropDownPropertyConfig.labelDisplay;
            ffDisplaySODisplayTemplate.AlternateCssClass = "property-DisplayTemplateForDisplaySO";
            var DisplaySODisplayTemplateTextBox = new LookupBox();
            DisplaySODisplayTemplateTextBox.ID = "propertyConfig_DisplaySODisplayTemplateTextBox";
            DisplaySODisplayTemplateTextBox.ButtonID = "propertyConfig_DisplaySODisplayTemplateButton";
            DisplaySODisplayTemplateTextBox.Display = true;
            DisplaySODisplayTemplateTextBox.CssClass = "property-DisplayTemplateForDisplaySO";

            ffDisplaySODisplayTemplate.Controls.Add(DisplaySODisplayTemplateTextBox);

            secondPageInternal.Controls.Add(ffDisplaySODisplayTemplate);

            // A padded row that holds only the filter check box.
            var FilterWrapper = new PanelInternal
            {
                ControlID = "propertyConfig_FilterWrapper",
                CssClass = "complexPopupPaddedWrapper"
            };
            // The check box is given a Name as well as an ID, which the other check box on this
            // page does not have.
            var FilterFromControl = new Checkbox();
            FilterFromControl.ID = "propertyConfig_FilterFromControl";
            FilterFromControl.Name = "propertyConfig_ToggleFilterFromControl";
            FilterFromControl.Label = DropDownPropertyConfig.FilterFromControl;
            FilterWrapper.Controls.Add(FilterFromControl);

            secondPageInternal.Controls.Add(FilterWrapper);

            var ffParentControl = new FormField();
            ffParentControl.ID = "propertyConfig_ffParentControl";
            ffParentControl.Text = DropDownPropertyConfig.ParentControl;
            ffParentControl.AlternateCssClass = "property-ParentControl";

            // The parent control list replaces its CssClass instead of appending to the default
            // one.
            var ddParentControl = new DropDownListInternal();
            ddParentControl.ControlID = "propertyConfig_ddParentControl";
            ddParentControl.CssClass = "icon-control property-ParentControl";
            ffParentControl.Controls.Add(ddParentControl);
            secondPageInternal.Controls.Add(ffParentControl);

            // No AlternateCssClass is set on this field or on the child join field, unlike the
            // fields above.
            var ffParentJoinProperty = new FormField();
            ffParentJoinProperty.ID = "propertyConfig_ffParentJoinProperty";
            ffParentJoinProperty.Text = DropDownPropertyConfig.ParentJoinProperty;

            // Read-only wrapper for the parent join property, with no input inside.
            var ParentJoinProperty = new PanelInternal();
            ParentJoinProperty.ControlID = "propertyConfig_ParentJoinProperty";
            ParentJoinProperty.CssClass = "complexPopupReadOnlyWrapper";
            ffParentJoinProperty.Controls.Add(ParentJoinProperty);

            secondPageInternal.Controls.Add(ffParentJoinProperty);

            var ffChildJoinProperty = new FormField();
            ffChildJoinProperty.ID = "propertyConfig_ffChildJoinProperty";
            ffChildJoinProperty.Text = DropDownPropertyConfig.ChildJoinProperty;

            // The child join property is the only join field that uses a drop-down list instead of
            // a read-only panel.
            var ddChildJoinProperty = new DropDownListInternal();
            ddChildJoinProperty.ControlID = "propertyConfig_ddChildJoinProperty";
            ddChildJoinProperty.CssClass = " icon-control property-ChildJoinProperty";
            ffChildJoinProperty.Controls.Add(ddChildJoinProperty);

            secondPageInternal.Controls.Add(ffChildJoinProperty);

            // Rendered only after every child has been added to secondPageInternal, so the whole
            // form is written here in the order it was added.
            secondPage.RenderControl(writer);

            // Written last, outside every page wrapper, and hidden with an inline style; it is
            // addressed only by its ControlID.
            var hiddenField = new TextBoxInternal();
            hiddenField.ControlID = "propertyConfig_propertiesXml";
            hiddenField.Style.Add("display", "none");
            hiddenField.RenderControl(writer);

        }
    }
}
