/*
 * Builds the markup for a drop-down control's property configuration dialog, writing several
 * sibling wrapper panels straight to the writer one after another. The constructor registers a
 * script and a stylesheet under one key, sets the configuration name, and captures the culture
 * that every later resource lookup uses. RenderControl then writes, in order: a first page with a
 * drawer for choosing a source object, an association page, an empty display-template panel, a
 * second page holding the data-source fields, and a hidden text box. Localized strings are placed
 * as attributes on container panels rather than as visible text, and every element ID carries the
 * propertyConfig_ prefix.
 */
namespace SourceCode.Forms.Controls.Web.PropertyConfiguration
{
    using System.Globalization;
    using System.Threading;
    using System.Web.UI;

    using SourceCode.Forms.Controls.Web.Shared;
    using SourceCode.Forms.Web.Controls;
    using Input = SourceCode.Forms.Web.Controls.Input;

    /// <summary>
    /// The Association Property Configuration.
    /// </summary>
    public class AssociationPropertyConfig : PropertyConfigurationBase
    {
        /// <summary>
        /// Set only in the constructor and read by every lookup in RenderControl, so all strings of
        /// one render share one culture even if the thread's culture changes between construction
        /// and rendering.
        /// </summary>
        private CultureInfo resourceCulture;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssociationPropertyConfig"/> class.
        /// </summary>
        public AssociationPropertyConfig()
        {
            // The script and the stylesheet are registered under the same key, "DropDownConfig",
            // so the two entries pair up across CodePaths and FormattingPaths.
            this.CodePaths.Add("DropDownConfig", "SourceCode.Forms.Controls.Web.DropDown.PropertyConfiguration.JS.PropertyConfig.js");
            this.FormattingPaths.Add("DropDownConfig", "SourceCode.Forms.Controls.Web.DropDown.PropertyConfiguration.CSS.PropertyConfig.css");
            this.Name = "DropDown";

            // Resource lookups from both string tables follow the culture of the thread that built
            // this control, so every text rendered below comes out in the requesting user's language.
            // The picker table is read with it as well because the first page reads one message from it.
            this.resourceCulture = Thread.CurrentThread.CurrentCulture;
        }

        /// <summary>
        /// Renders the control.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void RenderControl(HtmlTextWriter writer)
        {
            // Each page is built and written to the writer before the next page is created. The
            // pages are never added to a shared parent, so their order in the output follows the
            // order of the RenderControl calls.
            PanelInternal firstPage = new PanelInternal();
            // Localized texts are attached as loc-prefixed attributes on the panel, so they travel
            // in the panel's rendered markup instead of appearing as visible text.
            firstPage.Attributes.Add("locDropDownConfigHeader", this.GetResourceString("DropDownConfigHeader"));
            firstPage.Attributes.Add("locDisplayItems", this.GetResourceString("DisplayItems"));
            firstPage.Attributes.Add("locDisplayTemplateHeader", this.GetResourceString("DisplayTemplateHeader"));
            firstPage.Attributes.Add("locItemsRequired", this.GetResourceString("ItemsRequired"));
            // This lookup goes to a different resource table, PickerPropertyConfig, and it passes
            // the full attribute name including the loc prefix as the key, whereas the other
            // lookups pass a bare key.
            firstPage.Attributes.Add("locSelectSoErrorNoListMethod", Properties.PickerPropertyConfig.ResourceManager.GetString("locSelectSoErrorNoListMethod", this.resourceCulture));
            firstPage.Attributes.Add("locOptionNone", this.GetResourceString("OptionNone"));
            firstPage.ControlID = "propertyConfig_firstPage";
            firstPage.CssClass = "wrapper";

            // The drawer panel sits inside the first page. Its content is not added to its
            // Controls; it is supplied through a template instead.
            Panel drawerPanel = new Panel();
            drawerPanel.Behavior = Panel.Behaviors.DrawerWizard;

            firstPage.Controls.Add(drawerPanel);

            PanelInternal parentPanel1 = new PanelInternal();
            parentPanel1.ControlID = "propertyConfig_TreeCont";
            parentPanel1.Attributes.Add("locSelectSmartObjectHeader", this.GetResourceString("SelectSOHeader"));
            parentPanel1.Attributes.Add("locSelectSOError", this.GetResourceString("SelectSoError"));
            // parentPanel1 reaches the drawer only through this template's InstantiateControls
            // list, and the template is then assigned as the drawer's Content.
            GenericTemplateImplementation template = new GenericTemplateImplementation();
            template.InstantiateControls.Add(parentPanel1);
            drawerPanel.Content = template;

            // Writes the whole first-page subtree (panel, drawer and tree container) before the
            // association page exists.
            firstPage.RenderControl(writer);

            PanelInternal assocPage = new PanelInternal();
            assocPage.ControlID = "propertyConfig_assocPage";
            assocPage.CssClass = "wrapper";

            PanelInternal parentPanel2 = new PanelInternal();
            parentPanel2.ControlID = "propertyConfig_AssocCont";
            parentPanel2.Attributes.Add("locNodeAssociatedSmartObjects", this.GetResourceString("nodeAssociatedSmartObjects"));
            parentPanel2.Attributes.Add("locNodeCompositeSmartObjects", this.GetResourceString("nodeCompositeSmartObjects"));
            parentPanel2.Attributes.Add("locSelectLookupSmartObjectHeader", this.GetResourceString("SelectLookupSOHeader"));
            parentPanel2.Attributes.Add("locSelectLookupSOError", this.GetResourceString("SelectLookupSoError"));
            // A fresh Panel is required here because the previous drawer is already a child of
            // firstPage. Reassigning the variable leaves that earlier page with its own drawer,
            // and the template below is replaced for the same reason.
            drawerPanel = new Panel();
            drawerPanel.Behavior = Panel.Behaviors.DrawerWizard;

            assocPage.Controls.Add(drawerPanel);

            template = new GenericTemplateImplementation();
            template.InstantiateControls.Add(parentPanel2);
            drawerPanel.Content = template;

            assocPage.RenderControl(writer);

            // No children or attributes are added to this panel, so it is written with only its ID
            // and CSS class set.
            PanelInternal PageDisplayTemplate = new PanelInternal();
            PageDisplayTemplate.ControlID = "propertyConfig_DisplayTemplatePanel";
            PageDisplayTemplate.CssClass = "wrapper";

            PageDisplayTemplate.RenderControl(writer);

            // The second page carries the main form: a drawer whose template content,
            // parentPanel3, holds the data-source choice, object and method pickers, value and
            // default properties, and display options, with a nested smartObjectPanel for the
            // lookup, join and filter fields.
            PanelInternal secondPage = new PanelInternal();
            secondPage.ControlID = "propertyConfig_secondPage";
            secondPage.CssClass = "wrapper";

            drawerPanel = new Panel();
            drawerPanel.Behavior = Panel.Behaviors.DrawerWizard;

            secondPage.Controls.Add(drawerPanel);

            PanelInternal parentPanel3 = new PanelInternal();
            // The fixed-list validation and dialog texts ride as attributes on parentPanel3, the
            // container of every second-page field.
            parentPanel3.Attributes.Add("locEmptyFixedListValidation", this.GetResourceString("EmptyFixedListValidation"));
            parentPanel3.Attributes.Add("locFixedListDialogTitle", this.GetResourceString("FixedListDialogTitle"));
            parentPanel3.Attributes.Add("locFixedListItemsLabel", this.GetResourceString("FixedListItemsLabel"));
            parentPanel3.Attributes.Add("locFixedListItemsWatermark", this.GetResourceString("FixedListItemsWatermark"));
            parentPanel3.ControlID = "propertyConfig_secondPageInternal";
            parentPanel3.CssClass = "wrapper association-property-config";
            template = new GenericTemplateImplementation();
            template.InstantiateControls.Add(parentPanel3);
            drawerPanel.Content = template;

            // The fixed-list radio button gets its own padded wrapper panel, whereas the
            // smart-object radio button below is added to parentPanel3 directly.
            PanelInternal panel6 = new PanelInternal() { ControlID = "propertyConfig_fixedListRadioButtonWrapper", CssClass = "complexPopupPaddedWrapper" };
            parentPanel3.Controls.Add(panel6);

            // This button and the smart-object button share the Name
            // "propertyConfig_toggleDataSource", which pairs them as the two choices of one
            // data-source toggle. This one starts unchecked.
            Input.RadioButton Input5 = new Input.RadioButton()
            {
                ID = "propertyConfig_fixedListRadioButton",
                Label = this.GetResourceString("UseFixedListAsDataSource"),
                Name = "propertyConfig_toggleDataSource"
            };
            panel6.Controls.Add(Input5);

            // The fixed-list field starts Disabled, which matches the smart-object radio button
            // being the checked default.
            FormField FormField8 = new FormField()
            {
                ID = "propertyConfig_fixedListFormField",
                Disabled = true,
                Text = this.GetResourceString("FixedListLabel")
            };
            parentPanel3.Controls.Add(FormField8);

            LookupBox Input6 = new LookupBox()
            {
                ID = "propertyConfig_fixedListLookupBox",
                ButtonID = "propertyConfig_fixedListLookupBoxButton",
                Display = true
            };
            FormField8.Controls.Add(Input6);

            // Checked = true makes the smart-object data source the initial selection when the
            // dialog is first rendered.
            Input.RadioButton Input4 = new Input.RadioButton()
            {
                ID = "propertyConfig_smartObjectRadioButton",
                Checked = true,
                Label = this.GetResourceString("UseSmartObjectAsDataSource"),
                Name = "propertyConfig_toggleDataSource"
            };
            parentPanel3.Controls.Add(Input4);

            // The composite row holds the composite checkbox together with a hidden text box.
            PanelInternal panel5 = new PanelInternal() { ControlID = "propertyConfig_IsCompositeRow", CssClass = "complexPopupPaddedWrapper" };
            Input.Checkbox IsCompositeCheckBox = new Input.Checkbox()
            {
                ID = "propertyConfig_IsCompositeCheckBox",
                Label = this.GetResourceString("UseCompositeSO")
            };
            panel5.Controls.Add(IsCompositeCheckBox);

            // The inline display:none style keeps this text box in the rendered markup of the
            // composite row without showing it.
            TextBoxInternal OriginalPropertyTextBox = new TextBoxInternal() { ControlID = "propertyConfig_OriginalPropertyTextBox" };
            OriginalPropertyTextBox.Style.Add("display", "none");
            panel5.Controls.Add(OriginalPropertyTextBox);

            parentPanel3.Controls.Add(panel5);

            FormField FormField9 = new FormField()
            {
                ID = "propertyConfig_ffCompositeSO",
                Text = this.GetResourceString("CompositeSOName")
            };
            LookupBox CompositeSOTextBox = new LookupBox()
            {
                ID = "propertyConfig_CompositeSOTextBox",
                ButtonID = "propertyConfig_CompositeSOButton",
                Display = true,
                CssClass = "property-AssociationSO icon-control"
            };
            FormField9.Controls.Add(CompositeSOTextBox);
            parentPanel3.Controls.Add(FormField9);

            // The fields from here on follow one pattern: a FormField whose AlternateCssClass
            // repeats a class on its inner control. For example, property-AssociationSO is set on
            // both this field and its lookup box.
            FormField FormField0 = new FormField()
            {
                ID = "propertyConfig_ffAssociationSO",
                Text = this.GetResourceString("labelSmartObject"),
                AlternateCssClass = "property-AssociationSO"
            };
            // Icon = "none" is set only on this lookup box and on the display-object lookup box;
            // the other lookup boxes leave Icon unset.
            LookupBox AssociationSOTextBox = new LookupBox()
            {
                ID = "propertyConfig_AssociationSOTextBox",
                ButtonID = "propertyConfig_AssociationSOButton",
                Icon = "none",
                Display = true,
                CssClass = "property-AssociationSO icon-control"
            };
            FormField0.Controls.Add(AssociationSOTextBox);
            parentPanel3.Controls.Add(FormField0);

            FormField FormField3 = new FormField()
            {
                ID = "propertyConfig_ffAssociationSOMethod",
                Text = this.GetResourceString("labelMethod"),
                AlternateCssClass = "property-AssociationMethod"
            };
            DropDownListInternal ddListAssociationSOMethod = new DropDownListInternal()
            {
                ControlID = "propertyConfig_ddListAssociationSOMethod",
                CssClass = "icon-control property-AssociationMethod"
            };
            FormField3.Controls.Add(ddListAssociationSOMethod);
            parentPanel3.Controls.Add(FormField3);

            FormField FormField2 = new FormField()
            {
                ID = "propertyConfig_ffValueProperty",
                Text = this.GetResourceString("labelValue"),
                AlternateCssClass = "property-ValueProperty"
            };
            DropDownListInternal ddListValueProperty = new DropDownListInternal()
            {
                ControlID = "propertyConfig_ddListValueProperty",
                CssClass = "icon-control property-ValueProperty"
            };
            FormField2.Controls.Add(ddListValueProperty);
            parentPanel3.Controls.Add(FormField2);

            // panel4 is reused for four wrapper rows: preload, without-display, with-display and
            // filter. Each wrapper is added to its parent before the variable is reassigned, so
            // every one stays in the tree.
            PanelInternal panel4 = new PanelInternal() { ControlID = "propertyConfig_PreloadWrapper", CssClass = "complexPopupPaddedWrapper" };
            // The checkbox's Name matches its ID, and its Description comes from a separate
            // tooltip resource.
            Input.Checkbox ffPreloadData = new Input.Checkbox()
            {
                ID = "propertyConfig_ffPreloadData",
                Name = "propertyConfig_ffPreloadData",
                Label = this.GetResourceString("PreloadDataCheck"),
                Description = this.GetResourceString("PreloadDataCheckTooltip")
            };
            panel4.Controls.Add(ffPreloadData);
            parentPanel3.Controls.Add(panel4);

            // Title carries the tooltip text for the default property field, taken from its own
            // resource key.
            FormField FormField6 = new FormField()
            {
                ID = "propertyConfig_ffDefaultProperty",
                Text = this.GetResourceString("LabelDefault"),
                Title = this.GetResourceString("LabelDefault_Tooltip"),
                AlternateCssClass = "property-DefaultSOProperty"
            };
            DropDownListInternal ddListDefaultProperty = new DropDownListInternal()
            {
                ControlID = "propertyConfig_ddListDefaultProperty"
            };
            // This appends the class list to whatever CssClass the new list already holds instead
            // of replacing it, so any default class is kept. If it starts as null, the
            // concatenation yields " icon-control property-DefaultSOProperty" with a leading
            // space.
            ddListDefaultProperty.CssClass = ddListDefaultProperty.CssClass + " icon-control property-DefaultSOProperty";
            FormField6.Controls.Add(ddListDefaultProperty);
            parentPanel3.Controls.Add(FormField6);

            panel4 = new PanelInternal() { ControlID = "propertyConfig_WithoutDisplaySORow", CssClass = "complexPopupPaddedWrapper" };
            // This button and the with-display button share the group Name
            // "propertyConfig_ToggleDisplaySORadioButtonGroup", even though they sit in different
            // containers: this one directly in parentPanel3, the other inside smartObjectPanel.
            Input.RadioButton WithoutDisplaySORadioButton = new Input.RadioButton()
            {
                ID = "propertyConfig_WithoutDisplaySORadioButton",
                Name = "propertyConfig_ToggleDisplaySORadioButtonGroup",
                Label = this.GetResourceString("withoutDisplaySo")
            };
            panel4.Controls.Add(WithoutDisplaySORadioButton);
            parentPanel3.Controls.Add(panel4);

            // This field is labelled with the same resource key, labelDisplay, as the
            // display-template field inside smartObjectPanel. The two differ only in ID and CSS
            // class.
            FormField FormField5 = new FormField()
            {
                ID = "propertyConfig_ffAssociationSODisplayTemplate",
                Text = this.GetResourceString("labelDisplay"),
                AlternateCssClass = "property-DisplayTemplate"
            };
            LookupBox AssociationSODisplayTemplateTextBox = new LookupBox()
            {
                ID = "propertyConfig_AssociationSODisplayTemplateTextBox",
                ButtonID = "propertyConfig_AssociationSODisplayTemplateButton",
                Display = true,
                CssClass = "property-DisplayTemplate"
            };
            FormField5.Controls.Add(AssociationSODisplayTemplateTextBox);
            parentPanel3.Controls.Add(FormField5);

            // smartObjectPanel is added to parentPanel3 before its children are filled in. This
            // works because nothing is written until secondPage renders, at which point the
            // panel's full contents are present.
            PanelInternal smartObjectPanel = new PanelInternal() { ControlID = "propertyConfig_smartObjectPanel" };
            parentPanel3.Controls.Add(smartObjectPanel);

            // The with-display radio button opens smartObjectPanel, so it and all the lookup, join
            // and filter fields below render inside that nested panel.
            panel4 = new PanelInternal() { ControlID = "propertyConfig_WithDisplaySORow", CssClass = "complexPopupPaddedWrapper" };
            Input.RadioButton WithDisplaySORadioButton = new Input.RadioButton()
            {
                ID = "propertyConfig_WithDisplaySORadioButton",
                Name = "propertyConfig_ToggleDisplaySORadioButtonGroup",
                Label = this.GetResourceString("withDisplaySo")
            };
            panel4.Controls.Add(WithDisplaySORadioButton);

            smartObjectPanel.Controls.Add(panel4);

            FormField FormField7 = new FormField()
            {
                ID = "propertyConfig_ffDisplaySO",
                Text = this.GetResourceString("labelLookupSmartObject"),
                AlternateCssClass = "property-DisplaySO"
            };
            LookupBox DisplaySOTextBox = new LookupBox()
            {
                ID = "propertyConfig_DisplaySOTextBox",
                ButtonID = "propertyConfig_DisplaySOButton",
                Display = true,
                Icon = "none",
                CssClass = "property-DisplaySO icon-control"
            };
            FormField7.Controls.Add(DisplaySOTextBox);
            smartObjectPanel.Controls.Add(FormField7);

            FormField FormField11 = new FormField()
            {
                ID = "propertyConfig_ffDisplaySOMethod",
                Text = this.GetResourceString("labelLookupMethod"),
                AlternateCssClass = "property-DisplayMethod"
            };
            DropDownListInternal ddListDisplaySOMethod = new DropDownListInternal()
            {
                ControlID = "propertyConfig_ddListDisplaySOMethod",
                CssClass = "icon-control property-DisplayMethod"
            };
            FormField11.Controls.Add(ddListDisplaySOMethod);
            smartObjectPanel.Controls.Add(FormField11);

            FormField FormField13 = new FormField()
            {
                ID = "propertyConfig_ffAssociatedJoinProperty",
                Text = this.GetResourceString("labelSourceJoinProperty"),
                AlternateCssClass = "property-AssociatedJoinProperty"
            };
            // The join-property fields hold a panel with a read-only wrapper class instead of an
            // input control.
            PanelInternal AssociatedJoinProperty = new PanelInternal() { ControlID = "propertyConfig_AssociatedJoinProperty", CssClass = "complexPopupReadOnlyWrapper property-AssociatedJoinProperty" };
            FormField13.Controls.Add(AssociatedJoinProperty);
            smartObjectPanel.Controls.Add(FormField13);

            FormField FormField14 = new FormField()
            {
                ID = "propertyConfig_ffDisplayJoinProperty",
                Text = this.GetResourceString("labelLookupJoinProperty"),
                AlternateCssClass = "property-DisplayJoinProperty"
            };
            PanelInternal DisplayJoinProperty = new PanelInternal() { ControlID = "propertyConfig_DisplayJoinProperty", CssClass = "complexPopupReadOnlyWrapper property-DisplayJoinProperty" };
            FormField14.Controls.Add(DisplayJoinProperty);
            smartObjectPanel.Controls.Add(FormField14);

            FormField FormField15 = new FormField()
            {
                ID = "propertyConfig_ffDisplaySODisplayTemplate",
                Text = this.GetResourceString("labelDisplay"),
                AlternateCssClass = "property-DisplayTemplateForDisplaySO"
            };
            LookupBox DisplaySODisplayTemplateTextBox = new LookupBox()
            {
                ID = "propertyConfig_DisplaySODisplayTemplateTextBox",
                ButtonID = "propertyConfig_DisplaySODisplayTemplateButton",
                Display = true,
                CssClass = "property-DisplayTemplateForDisplaySO"
            };
            FormField15.Controls.Add(DisplaySODisplayTemplateTextBox);
            smartObjectPanel.Controls.Add(FormField15);

            // The filter checkbox row, and the parent-control and join fields after it, also sit
            // inside smartObjectPanel.
            panel4 = new PanelInternal() { ControlID = "propertyConfig_FilterWrapper", CssClass = "complexPopupPaddedWrapper" };
            Input.Checkbox FilterFromControlCheckbox = new Input.Checkbox()
            {
                ID = "propertyConfig_FilterFromControl",
                Name = "propertyConfig_ToggleFilterFromControl",
                Label = this.GetResourceString("FilterFromControl")
            };
            panel4.Controls.Add(FilterFromControlCheckbox);
            smartObjectPanel.Controls.Add(panel4);

            FormField FormField17 = new FormField()
            {
                ID = "propertyConfig_ffParentControl",
                Text = this.GetResourceString("ParentControl"),
                AlternateCssClass = "property-ParentControl"
            };
            DropDownListInternal ddParentControl = new DropDownListInternal()
            {
                ControlID = "propertyConfig_ddParentControl",
                CssClass = "icon-control property-ParentControl"
            };
            FormField17.Controls.Add(ddParentControl);
            smartObjectPanel.Controls.Add(FormField17);

            FormField FormField18 = new FormField()
            {
                ID = "propertyConfig_ffParentJoinProperty",
                Text = this.GetResourceString("ParentJoinProperty"),
                AlternateCssClass = "property-ParentJoinProperty"
            };
            PanelInternal ParentJoinProperty = new PanelInternal() { ControlID = "propertyConfig_ParentJoinProperty", CssClass = "complexPopupReadOnlyWrapper" };
            FormField18.Controls.Add(ParentJoinProperty);
            smartObjectPanel.Controls.Add(FormField18);

            FormField FormField19 = new FormField()
            {
                ID = "propertyConfig_ffChildJoinProperty",
                Text = this.GetResourceString("ChildJoinProperty"),
                AlternateCssClass = "property-ChildJoinProperty"
            };
            DropDownListInternal ddChildJoinProperty = new DropDownListInternal()
            {
                ControlID = "propertyConfig_ddChildJoinProperty",
                CssClass = " icon-control property-ChildJoinProperty"
            };
            FormField19.Controls.Add(ddChildJoinProperty);
            smartObjectPanel.Controls.Add(FormField19);

            // Writes the entire second-page tree, including parentPanel3 and smartObjectPanel, in
            // this one call.
            secondPage.RenderControl(writer);
            // This hidden text box is written last, as a sibling after all the pages and outside
            // every wrapper panel.
            TextBoxInternal Control = new TextBoxInternal() { ControlID = "propertyConfig_propertiesXml" };
            Control.Style.Add("display", "none");
            Control.RenderControl(writer);
        }

        /// <summary>
        /// Every lookup except the picker message goes through this method, using the
        /// DropDownPropertyConfig table and the culture captured at construction.
        /// ResourceManager.GetString returns null when the name is absent for that culture and its
        /// fallbacks, so a misspelled key gives null rather than an exception.
        /// </summary>
        private string GetResourceString(string name)
        {
            return Properties.DropDownPropertyConfig.ResourceManager.GetString(name, this.resourceCulture);
        }
    }
}
