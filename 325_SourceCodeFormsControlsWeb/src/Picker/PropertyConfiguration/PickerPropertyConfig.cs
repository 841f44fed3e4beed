/*
 * Builds the markup for the picker control's property configuration panel. The constructor
 * registers the embedded script and stylesheet and captures the thread culture. RenderControl then
 * writes, in order: a first page holding a tree view container; an empty display template panel; a
 * second page holding the fields for SmartObject, method, filter properties, identifier, display
 * template, pre-load and parent filtering; and a hidden properties XML text box. Localized strings
 * are emitted as attributes on these elements and read with the captured culture.
 */
using System.Globalization;
using System.Threading;
using System.Web.UI;
using SourceCode.Forms.Controls.Web.Properties;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Web.Controls;
using SourceCode.Forms.Web.Controls.Input;
using WC = System.Web.UI.WebControls;

namespace SourceCode.Forms.Controls.Web.Picker.PropertyConfiguration
{
    /// <summary>
    /// Derives from PropertyConfigurationBase, whose CodePaths, FormattingPaths and Name the
    /// constructor fills.
    /// </summary>
    public class PickerPropertyConfig : PropertyConfigurationBase
    {
        /// <summary>
        /// Set once at construction, so every lookup in RenderControl uses it and not the culture
        /// current at render time.
        /// </summary>
        private CultureInfo resourceCulture;

        /// <summary>
        /// Registers the picker's script and stylesheet under the "PickerConfig" key. It also
        /// keeps the current thread's culture, which both resource sets are read with, so the
        /// localized strings match the request.
        /// </summary>
        public PickerPropertyConfig()
        {
            // The script and the stylesheet share the PickerConfig key, one in the code paths and
            // one in the formatting paths.
            CodePaths.Add("PickerConfig", "SourceCode.Forms.Controls.Web.Picker.PropertyConfiguration.JS.PropertyConfig.js");
            FormattingPaths.Add("PickerConfig", "SourceCode.Forms.Controls.Web.Picker.PropertyConfiguration.CSS.PropertyConfig.css");
            Name = "Picker";
            // Both resource classes are read with it because this panel reads strings from
            // DropDownPropertyConfig as well as PickerPropertyConfig.
            resourceCulture = Thread.CurrentThread.CurrentCulture;
        }

        /// <summary>
        /// Each top-level panel is written as soon as it is complete, so the output order follows
        /// the RenderControl calls here and the panels come out as siblings, not nested.
        /// </summary>
        public override void RenderControl(HtmlTextWriter writer)
        {
            var pageFirst = new PanelInternal
            {
                ControlID = "pickerPropertyConfig_firstPage",
                CssClass = "wrapper"
            };
            // This label comes from the DropDownPropertyConfig resources, so it calls that
            // resource manager directly instead of GetResourceString, with the same culture.
            pageFirst.Attributes.Add("locDisplayItems", Properties.DropDownPropertyConfig.ResourceManager.GetString("DisplayItems", resourceCulture));

            #region Tree View Section
            {
                var treeViewPanel = new PanelInternal
                {
                    ControlID = "pickerPropertyConfig_TreeCont",
                };
                // The tree container has no children of its own; it only carries the localized
                // header and error texts as attributes.
                treeViewPanel.Attributes.Add("locSelectSmartObjectHeader", GetResourceString("SelectSmo"));
                treeViewPanel.Attributes.Add("locSelectSoError", GetResourceString("SelectSoError"));
                treeViewPanel.Attributes.Add("locSelectSoErrorNoListMethod", GetResourceString("locSelectSoErrorNoListMethod"));
                // A fill-behaviour panel whose template instantiates the tree container, placing
                // it inside the first page.
                var pagePanel = new SourceCode.Forms.Web.Controls.Panel
                {
                    Behavior = SourceCode.Forms.Web.Controls.Panel.Behaviors.Fill,
                    Content = new GenericTemplateImplementation
                    {
                        InstantiateControls =
                        {
                            treeViewPanel,
                        }
                    }
                };
                pageFirst.Controls.Add(pagePanel);
            }
            #endregion

            // Rendered before the display template panel is created, so that panel follows the
            // first page in the output instead of sitting inside it.
            pageFirst.RenderControl(writer);

            #region Display Template Section
            {
                // No child controls are added; only the ControlID, class and header attribute are
                // written.
                var DisplayTemplatePanel = new PanelInternal
                {
                    ControlID = "pickerPropertyConfig_DisplayTemplatePanel",
                    CssClass = "wrapper"
                };
                DisplayTemplatePanel.Attributes.Add("locDisplayTemplateHeader", GetResourceString("DisplayTemplateHeader"));

                DisplayTemplatePanel.RenderControl(writer);
            }
            #endregion

            var pageSecond = new PanelInternal
            {
                ControlID = "pickerPropertyConfig_secondPage",
                CssClass = "wrapper",
            };
            pageSecond.Attributes.Add("locPickerSecondPageConfigHeader" , GetResourceString("PickerPropertiesConfigHeader"));
            #region Internal Second Page

            // Second page nesting: pageSecond holds this fill panel, its template holds
            // pageFirstSecond, and every form field below is added to pageFirstSecond.
            var pagePanelSecond = new SourceCode.Forms.Web.Controls.Panel
            {
                Behavior = SourceCode.Forms.Web.Controls.Panel.Behaviors.Fill
            };
            pageSecond.Controls.Add(pagePanelSecond);

            var pageFirstSecond = new PanelInternal
            {
                ControlID = "pickerPropertyConfig_secondPageInternal",
            };
            pageFirstSecond.Attributes.Add("SelectFilterPropertiesError", GetResourceString("SelectFilterPropertiesError"));
            pageFirstSecond.Attributes.Add("SelectSoError", GetResourceString("SelectSoError"));

            // The template holds this same pageFirstSecond instance, so controls added to it after
            // this assignment still render, provided they are added before
            // pageSecond.RenderControl.
            pagePanelSecond.Content = new GenericTemplateImplementation
            {
                InstantiateControls = { pageFirstSecond }
            };

            #region Smart Object Walk Through Section
            // Each field follows one pattern: a FormField with a localized label wrapping its
            // input, appended to pageFirstSecond in display order.
            var pickerSmartObjectLookupField = new FormField
            {
                ID = "pickerPropertyConfig_ffSmartObject",
                Text = GetResourceString("SmartObjectFieldLabel"),
                AlternateCssClass = "property-AssociationSO"
            };

            // Lookup box with its own button ID and Icon set to none.
            var lookupTextBox = new LookupBox
            {
                ID = "pickerPropertyConfig_SOTextBox",
                ButtonID = "pickerPropertyConfig_SOButton",
                Icon = "none",
                Display = true,
                CssClass = "property-AssociationSO icon-control",
            };

            pickerSmartObjectLookupField.Controls.Add(lookupTextBox);
            pageFirstSecond.Controls.Add(pickerSmartObjectLookupField);
            #endregion

            #region SO Methods
            var pickerMethodsDropDownField = new FormField
            {
                ID = "pickerPropertyConfig_ffSOMethod",
                Text = GetResourceString("SmartObjectMethodLabel"),
                AlternateCssClass = "property-AssociationMethod",
            };

            // The method drop-down sits in a left panel inside this wrapper, with the ellipsis
            // anchor appended after that panel.
            var pickerMethodsDropDownFieldWrapper = new PanelInternal
            {
                CssClass = "pickerPropertyConfig-ffSOMethod-wrapper",
            };

            var pickerMethodsDropDownFieldLeftPanel = new PanelInternal
            {
                CssClass = "pickerPropertyConfig-ffSOMethod-left",
            };
            pickerMethodsDropDownFieldWrapper.Controls.Add(pickerMethodsDropDownFieldLeftPanel);
            var pickerMethodsDropDown = new DropDownListInternal
            {
                ControlID = "pickerPropertyConfig_ddListSOMethod",
                CssClass = "icon-control property-AssociationMethod",
            };
            pickerMethodsDropDownFieldLeftPanel.Controls.Add(pickerMethodsDropDown);

            // Rendered as an anchor containing nested spans around the ellipsis text; its classes
            // mark it as a rule configuration button.
            var ruleButton = new HtmlGenericControlInternal
            {
                TagName = "a",
                InnerHtml = "<span><span>...</span></span>"
            };
            ruleButton.Attributes.Add("class", "input-control-buttons rule-configuration-button ellipsis");
            ruleButton.Attributes.Add("href", "javascript:void;");

            pickerMethodsDropDownFieldWrapper.Controls.Add(ruleButton);
            pickerMethodsDropDownField.Controls.Add(pickerMethodsDropDownFieldWrapper);
            pageFirstSecond.Controls.Add(pickerMethodsDropDownField);

            #endregion

            #region Picker Filter Properties
            // This field has no ID; its content is an empty wrapper that only carries the filter
            // header and error texts as attributes.
            var pickerFilterPropertiesField = new FormField
            {
                Text = GetResourceString("SmartObjectFilterPropertiesLabel"),
            };

            var filterPropertyControlWrapper = new PanelInternal
            {
                CssClass = "checkboxlist-filter-properties input-control-content scroll-wrapper",
            };
            filterPropertyControlWrapper.Attributes.Add("locSelectFilterPropHeader", GetResourceString("SelectFilterProperties"));
            filterPropertyControlWrapper.Attributes.Add("locSelectFilterPropError", GetResourceString("SelectFilterPropertiesError"));

            pickerFilterPropertiesField.Controls.Add(filterPropertyControlWrapper);

            // Hidden with an inline display:none style and added to pageFirstSecond just before
            // the filter field, so it is in the markup but not visible.
            var pickerFilterHiddenInput = new TextBoxInternal
            {
                ControlID = "pickerPropertyConfig_hiddenFilterPropertyTextBox",
            };
            pickerFilterHiddenInput.Style.Add("display", "none");

            pageFirstSecond.Controls.Add(pickerFilterHiddenInput);

            pageFirstSecond.Controls.Add(pickerFilterPropertiesField);
            #endregion

            #region Identifier Property
            var pickerValuePropertyField = new FormField
            {
                ID = "pickerPropertyConfig_ffValueProperty",
                Text = GetResourceString("SmartObjectIdentifierLabel"),
                AlternateCssClass = "property-ValueProperty"
            };

            // Built like the method list but with no wrapper or button around it.
            var pickerValuePropertyDropDown = new DropDownListInternal
            {
                ControlID = "pickerPropertyConfig_ddIdentifierProperty",
                CssClass = "icon-control property-ValueProperty",
            };

            pickerValuePropertyField.Controls.Add(pickerValuePropertyDropDown);
            pageFirstSecond.Controls.Add(pickerValuePropertyField);
            #endregion

            #region Display Template 
            var pickerValueDisplayTemplate = new FormField
            {
                ID = "pickerPropertyConfig_ffDisplayValue",
                Text = GetResourceString("SmartObjectDisplayTemplateLabel"),
                AlternateCssClass = "property-DisplayTemplate"
            };

            // Unlike the SmartObject lookup, this lookup box sets no Icon.
            var lookupBoxDisplayValue = new LookupBox
            {
                ID = "pickerPropertyConfig_lookupBoxDisplayValue",
                ButtonID = "pickerPropertyConfig_lookupBoxDisplayValueButton",
                Display = true,
                CssClass = "property-DisplayTemplate",
            };
            pickerValueDisplayTemplate.Controls.Add(lookupBoxDisplayValue);
            pageFirstSecond.Controls.Add(pickerValueDisplayTemplate);
            #endregion

            #region Pre-load Data
            // The pre-load and filter-from-control checkbox wrappers share the
            // picker-parent-filter class with the parent control and join fields, so all of them
            // can be selected together by that class.
            var propertyConfigCacheCheckboxContainer = new PanelInternal
            {
                ControlID = "propertyConfig_CacheWrapper",
                CssClass = "complexPopupPaddedWrapper picker-parent-filter",
            };
            var cacheCheckbox = new Checkbox
            {
                ID = "propertyConfig_CacheControl",
                Name = "propertyConfig_ToggleCacheControl",
                Label = GetResourceString("PreloadDataCheck"),
            };
            propertyConfigCacheCheckboxContainer.Controls.Add(cacheCheckbox);

            pageFirstSecond.Controls.Add(propertyConfigCacheCheckboxContainer);
            #endregion

            #region Filter From Control
            var propertyConfigFilterCheckboxContainer = new PanelInternal
            {
                ControlID = "propertyConfig_FilterWrapper",
                CssClass = "complexPopupPaddedWrapper picker-parent-filter",
            };
            var filterCheckbox = new Checkbox
            {
                ID = "propertyConfig_FilterFromControl",
                Name = "propertyConfig_ToggleFilterFromControl",
                Label = GetResourceString("FilterFromControl"),
            };
            propertyConfigFilterCheckboxContainer.Controls.Add(filterCheckbox);

            pageFirstSecond.Controls.Add(propertyConfigFilterCheckboxContainer);
            #endregion

            #region Parent Control Dropdown
            var parentControlFormfield = new FormField
            {
                ID = "propertyConfig_ffParentControl",
                Text = GetResourceString("ParentControl"),
                AlternateCssClass = "picker-parent-filter property-ParentControl"
            };

            var propertyConfigParentControlDropdown = new DropDownListInternal
            {
                ControlID = "propertyConfig_ddParentControl",
                CssClass = "icon-control property-ParentControl",
            };
            parentControlFormfield.Controls.Add(propertyConfigParentControlDropdown);

            pageFirstSecond.Controls.Add(parentControlFormfield);
            #endregion

            #region Parent Join Proterty
            var parentJoinPropertyFormfield = new FormField
            {
                ID = "propertyConfig_ffParentJoinProperty",
                Text = GetResourceString("ParentJoinProperty"),
                AlternateCssClass = "picker-parent-filter property-ParentJoinProperty"
            };

            // The parent join property is shown in a read-only wrapper panel, while the child join
            // property below is a drop-down list.
            var propertyConfigParentJoinProperty = new PanelInternal
            {
                ControlID = "propertyConfig_ParentJoinProperty",
                CssClass = "complexPopupReadOnlyWrapper",
            };
            parentJoinPropertyFormfield.Controls.Add(propertyConfigParentJoinProperty);

            pageFirstSecond.Controls.Add(parentJoinPropertyFormfield);
            #endregion

            #region Child Join Proterty
            var childJoinPropertyFormfield = new FormField
            {
                ID = "propertyConfig_ffChildJoinProperty",
                Text = GetResourceString("ChildJoinProperty"),
                AlternateCssClass = "picker-parent-filter property-ChildJoinProperty"
            };

            var propertyConfigChildJoinProperty = new DropDownListInternal
            {
                ControlID = "propertyConfig_ddChildJoinProperty",
                CssClass = " icon-control property-ChildJoinProperty",
            };
            childJoinPropertyFormfield.Controls.Add(propertyConfigChildJoinProperty);

            pageFirstSecond.Controls.Add(childJoinPropertyFormfield);
            #endregion
            #endregion
            // Rendered only after all fields are added; calling it earlier would leave later
            // fields out of the output.
            pageSecond.RenderControl(writer);

            // Rendered last, after and outside the second page, as a text box hidden by an inline
            // style.
            var pickerPropertiesXML = new TextBoxInternal
            {
                ControlID = "propertyConfig_propertiesXml",
            };
            pickerPropertiesXML.Style.Add("display", "none");
            pickerPropertiesXML.RenderControl(writer);

        }

        /// <summary>
        /// Looks up a name in the PickerPropertyConfig resources with the culture captured at
        /// construction; ResourceManager.GetString returns null for a missing name.
        /// </summary>
        private string GetResourceString(string name)
        {
            return Properties.PickerPropertyConfig.ResourceManager.GetString(name, resourceCulture);
        }
    }
}
