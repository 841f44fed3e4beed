/*
 * Writes the markup for a composite property configuration dialog straight to the given writer. It
 * emits, in order, a first page whose tab hosts a SmartObject selection container, an association
 * page, an empty display template container, a second page holding the data source form, and a
 * hidden properties XML text box. Each block is built as a fresh control tree and rendered at
 * once, so the output order is the order of the RenderControl calls. Localized strings travel as
 * "loc"-prefixed attributes on container elements instead of visible text. The only state set
 * outside rendering is the pair of resource paths registered by the constructor.
 */
#region Using Directives

using SourceCode.Forms.Controls.Web.Shared;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.ControlPack.Common.Properties;
using SourceCode.Forms.Web.Controls;
using SourceCode.Forms.Web.Controls.Input;

#endregion

namespace SourceCode.Forms.Controls.Web.ControlPack.PropertyConfiguration
{
    using Resources = SourceCode.Forms.Controls.Web.ControlPack.Common.Properties.Resources;

    /// <summary>
    /// The same embedded script resource path is also registered under a key in the constructor's
    /// CodePaths entry.
    /// </summary>
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.ListBox.PropertyConfiguration.JS.PropertyConfig.js")]
    public class CompositePropertyConfig : PropertyConfigurationBase
    {
        /// <summary>
        /// Registers one script and one stylesheet by embedded resource path, keyed by name, in
        /// collections inherited from PropertyConfigurationBase.
        /// </summary>
        public CompositePropertyConfig()
        {
            CodePaths.Add("ListBoxPropertyConfiguration",
                "SourceCode.Forms.Controls.Web.ControlPack.ListBox.PropertyConfiguration.JS.PropertyConfig.js");
            FormattingPaths.Add("ListBoxPropertyConfigurationCss",
                "SourceCode.Forms.Controls.Web.ControlPack.ListBox.PropertyConfiguration.CSS.PropertyConfig.css");
        }

        /// <summary>
        /// Builds four top-level wrappers plus a hidden text box and renders each one directly. The
        /// base RenderControl is never called, so the only markup this override writes is what it
        /// builds here.
        /// </summary>
        public override void RenderControl(HtmlTextWriter writer)
        {
            // First page wrapper; its tabbed panel's content is the SmartObject selection
            // container.
            PanelInternal panelWrapper = new PanelInternal
            {
                ControlID = "propertyConfig_firstPage",
                CssClass = "wrapper"
            };
            {
                // These localized strings are attached as attributes rather than rendered as text,
                // so they sit on the wrapper element in the markup.
                panelWrapper.Attributes.Add("locDropDownConfigHeader", Resources.DropDownConfigHeader);
                panelWrapper.Attributes.Add("locDisplayItems", Resources.DisplayItems);
                panelWrapper.Attributes.Add("locDisplayTemplateHeader", Resources.DisplayTemplateHeader);
                panelWrapper.Attributes.Add("locItemsRequired", Resources.ItemsRequired);
                panelWrapper.Attributes.Add("locSelectSoErrorNoListMethod", Resources.SelectSoError);
            }

            // The tabbed panel receives its inner content through its Content template, not
            // through its Controls collection.
            Panel tabWrapper = new Panel
            {
                Behavior = Panel.Behaviors.Tabbed
            };
            panelWrapper.Controls.Add(tabWrapper);

            PanelInternal tabSOWrapper = new PanelInternal
            {
                ControlID = "propertyConfig_TreeCont"
            };

            tabSOWrapper.Attributes.Add("locSelectSmartObjectHeader", Resources.SelectSOHeader);
            tabSOWrapper.Attributes.Add("locSelectSOError", Resources.SelectSoError);

            // tabSOWrapper reaches the output only through this template, which is assigned as the
            // tab panel's Content below.
            var tabSO = new GenericTemplateImplementation();
            tabSO.InstantiateControls.Add(tabSOWrapper);
            tabWrapper.Content = tabSO;

            // Rendering here writes the whole first page before any later block is built, so it
            // always precedes the association page in the output.
            panelWrapper.RenderControl(writer);

            // Association page wrapper, built the same way as the first page: wrapper, tabbed
            // panel, then a template holding the inner container.
            PanelInternal tabAssociationWrapper = new PanelInternal
            {
                ControlID = "propertyConfig_assocPage",
                CssClass = "wrapper"
            };

            // Reassigning tabWrapper is harmless because the previous Panel has already been
            // rendered as part of panelWrapper's tree.
            tabWrapper = new Panel
            {
                Behavior = Panel.Behaviors.Tabbed
            };
            tabAssociationWrapper.Controls.Add(tabWrapper);

            PanelInternal panelAssocCont = new PanelInternal
            {
                ControlID = "propertyConfig_AssocCont"
            };

            {
                // Localized labels and error text for the association container, again carried as
                // attributes.
                panelAssocCont.Attributes.Add("locNodeAssociatedSmartObjects", Resources.nodeAssociatedSmartObjects);
                panelAssocCont.Attributes.Add("locNodeCompositeSmartObjects", Resources.nodeCompositeSmartObjects);
                panelAssocCont.Attributes.Add("locSelectLookupSmartObjectHeader", Resources.SelectLookupSOHeader);
                panelAssocCont.Attributes.Add("locSelectLookupSOError", Resources.SelectLookupSoError);
            }

            var tabAssociationSO = new GenericTemplateImplementation();
            tabAssociationSO.InstantiateControls.Add(panelAssocCont);
            tabWrapper.Content = tabAssociationSO;

            tabAssociationWrapper.RenderControl(writer);

            // Has no children or attributes, so only the wrapper element with this ID is emitted.
            PanelInternal displayTemplateWrapper = new PanelInternal
            {
                ControlID = "propertyConfig_DisplayTemplatePanel"
            };

            displayTemplateWrapper.RenderControl(writer);

            // Second page wrapper; everything in the UI region below ends up inside it through the
            // tabbed panel's template.
            PanelInternal tabListWrapper = new PanelInternal
            {
                ControlID = "propertyConfig_secondPage",
                CssClass = "wrapper"
            };

            tabWrapper = new Panel
            {
                Behavior = Panel.Behaviors.Tabbed
            };
            tabListWrapper.Controls.Add(tabWrapper);

            // Inner container for the data source form. The order of the Controls.Add calls on it
            // below sets the order of the fields in the markup.
            PanelInternal tabCompositeSOWrapper = new PanelInternal
            {
                ControlID = "propertyConfig_secondPageInternal",
                CssClass = "wrapper composite-property-config"
            };

            // Localized strings for the fixed list dialog and its validation message.
            tabCompositeSOWrapper.Attributes.Add("locEmptyFixedListValidation",Resources.EmptyFixedListValidation);
            tabCompositeSOWrapper.Attributes.Add("locFixedListDialogTitle",Resources.FixedListDialogTitle);
            tabCompositeSOWrapper.Attributes.Add("locFixedListItemsLabel",Resources.FixedListItemsLabel);
            tabCompositeSOWrapper.Attributes.Add("locFixedListItemsWatermark",Resources.FixedListItemsWatermark);

            var tabCompositeSO = new GenericTemplateImplementation();
            tabCompositeSO.InstantiateControls.Add(tabCompositeSOWrapper);
            tabWrapper.Content = tabCompositeSO;

            #region UI
            {
                // Both data source radio buttons share the Name "propertyConfig_toggleDataSource",
                // so they form one group. The fixed list radio sits inside this padded wrapper,
                // while the SmartObject radio is added straight to the form after the fixed list
                // field.
                PanelInternal radioSmartObjectSelect = new PanelInternal
                {
                    ControlID = "propertyConfig_fixedListRadioButtonWrapper",
                    CssClass = "complexPopupPaddedWrapper"
                };

                {
                    tabCompositeSOWrapper.Controls.Add(radioSmartObjectSelect);

                    RadioButton radioToggleFixedList = new RadioButton
                    {
                        ID = "propertyConfig_fixedListRadioButton",
                        Label = Resources.UseFixedListAsDataSource,
                        Name = "propertyConfig_toggleDataSource"
                    };

                    radioSmartObjectSelect.Controls.Add(radioToggleFixedList);
                }

                // Starts disabled, consistent with the SmartObject radio below being the one
                // checked by default.
                FormField smartObjectFormField = new FormField
                {
                    ID = "propertyConfig_fixedListFormField",
                    Disabled = true,
                    Text = Resources.FixedListLabel
                };
                {
                    tabCompositeSOWrapper.Controls.Add(smartObjectFormField);

                    LookupBox fixedListLookupBox = new LookupBox()
                    {
                        ID = "propertyConfig_fixedListLookupBox",
                        ButtonID = "propertyConfig_fixedListLookupBoxButton",
                        Display = true
                    };

                    smartObjectFormField.Controls.Add(fixedListLookupBox);

                    // Checked is true, so SmartObject is the preselected data source in the
                    // rendered markup.
                    var radioToggleSmartObject = new RadioButton
                    {
                        ID = "propertyConfig_smartObjectRadioButton",
                        Checked = true,
                        Label = Resources.UseSmartObjectAsDataSource,
                        Name = "propertyConfig_toggleDataSource"
                    };
                    tabCompositeSOWrapper.Controls.Add(radioToggleSmartObject);
                }

                // Row holding the composite checkbox and a hidden text box.
                PanelInternal divComposite = new PanelInternal
                {
                    ControlID = "propertyConfig_IsCompositeRow",
                    CssClass = "complexPopupPaddedWrapper"
                };

                {
                    tabCompositeSOWrapper.Controls.Add(divComposite);

                    var chkComposite = new Checkbox
                    {
                        ID="propertyConfig_IsCompositeCheckBox",
                        Label = Resources.UseCompositeSO,
                    };
                    divComposite.Controls.Add(chkComposite);

                    // Hidden only by inline style, so the text box is still emitted and present in
                    // the markup.
                    var hiddenOriginalProperty = new TextBoxInternal
                    {
                        ControlID = "propertyConfig_OriginalPropertyTextBox"
                    };
                    hiddenOriginalProperty.Style.Add("display", "none");
                    divComposite.Controls.Add(hiddenOriginalProperty);
                }

                // Composite SmartObject field: a lookup box with its icon set to "none".
                FormField ffCompositeSO = new FormField
                {
                    ID = "propertyConfig_ffCompositeSO",
                    Text = Resources.CompositeSOName
                };
                {
                    LookupBox lbCompositeSO = new LookupBox
                    {
                        ID = "propertyConfig_CompositeSOTextBox",
                        ButtonID = "propertyConfig_CompositeSOButton",
                        Display = true,
                        Icon = "none"
                    };
                    ffCompositeSO.Controls.Add(lbCompositeSO);

                    tabCompositeSOWrapper.Controls.Add(ffCompositeSO);                    
                }

                FormField ffAssociationSO = new FormField
                {
                    ID = "propertyConfig_ffAssociationSO",
                    Text = Resources.labelListSmartObject
                };
                {
                    LookupBox lbAssociationSO = new LookupBox
                    {
                        ID = "propertyConfig_AssociationSOTextBox",
                        ButtonID = "propertyConfig_AssociationSOButton",
                        Display = true,
                        Icon = "none"
                    };
                    ffAssociationSO.Controls.Add(lbAssociationSO);

                    tabCompositeSOWrapper.Controls.Add(ffAssociationSO);
                }

                FormField ffAssociationSOMethod = new FormField
                {
                    ID = "propertyConfig_ffAssociationSOMethod",
                    Text = Resources.labelMethod
                };
                {

                    // Method drop-down for the association SmartObject.
                    DropDownListInternal ddListAssociationSoMethod = new DropDownListInternal
                    {
                        ControlID = "propertyConfig_ddListAssociationSOMethod"
                    };
                    // Appends to whatever class the control already has. If CssClass starts empty,
                    // the result is " icon-control", and the leading space does not change the
                    // class list.
                    ddListAssociationSoMethod.CssClass = ddListAssociationSoMethod.CssClass + " icon-control";
                    ffAssociationSOMethod.Controls.Add(ddListAssociationSoMethod);

                    tabCompositeSOWrapper.Controls.Add(ffAssociationSOMethod);
                }

                // Value property drop-down, given the same " icon-control" class suffix as the
                // method list.
                FormField ffValueProperty = new FormField
                {
                    ID = "propertyConfig_ffValueProperty",
                    Text =Resources.labelValue
                };
                {
                    DropDownListInternal ddListValueProperty = new DropDownListInternal
                    {
                        ControlID = "propertyConfig_ddListValueProperty"
                    };
                    ddListValueProperty.CssClass = ddListValueProperty.CssClass + " icon-control";
                    ffValueProperty.Controls.Add(ddListValueProperty);

                    tabCompositeSOWrapper.Controls.Add(ffValueProperty);
                }

                // The two display radio buttons share the group name
                // "propertyConfig_ToggleDisplaySORadioButtonGroup". Neither sets Checked, so
                // neither is preselected by this code.
                PanelInternal divWithoutDisplaySO = new PanelInternal
                {
                    ControlID = "propertyConfig_WithoutDisplaySORow",
                    CssClass = "complexPopupPaddedWrapper"
                };

                {
                    tabCompositeSOWrapper.Controls.Add(divWithoutDisplaySO);

                    RadioButton rbWithoutDisplaySO = new RadioButton
                    {
                        ID = "propertyConfig_WithoutDisplaySORadioButton",
                        Name = "propertyConfig_ToggleDisplaySORadioButtonGroup",
                        Label = Resources.withoutDisplaySo
                    };
                    divWithoutDisplaySO.Controls.Add(rbWithoutDisplaySO);
                }


                // The name lbAssociationSO is reused here. This compiles because the earlier
                // declaration lives in its own brace block.
                FormField ffAssociationSoDisplayTemplate = new FormField
                {
                    ID = "propertyConfig_ffAssociationSODisplayTemplate",
                    Text = Resources.labelDisplay
                };
                {
                    LookupBox lbAssociationSO = new LookupBox
                    {
                        ID = "propertyConfig_AssociationSODisplayTemplateTextBox",
                        ButtonID = "propertyConfig_AssociationSODisplayTemplateButton",
                        Display = true
                    };
                    ffAssociationSoDisplayTemplate.Controls.Add(lbAssociationSO);

                    tabCompositeSOWrapper.Controls.Add(ffAssociationSoDisplayTemplate);
                }

                // Second option of the display radio group, followed by the lookup SmartObject
                // fields.
                PanelInternal divWithDisplaySO = new PanelInternal
                {
                    ControlID = "propertyConfig_WithDisplaySORow",
                    CssClass = "complexPopupPaddedWrapper"
                };

                {
                    tabCompositeSOWrapper.Controls.Add(divWithDisplaySO);

                    RadioButton rbWithDisplaySO = new RadioButton
                    {
                        ID = "propertyConfig_WithDisplaySORadioButton",
                        Name = "propertyConfig_ToggleDisplaySORadioButtonGroup",
                        Label = Resources.withDisplaySo
                    };
                    divWithDisplaySO.Controls.Add(rbWithDisplaySO);
                }

                FormField ffDisplaySO = new FormField
                {
                    ID = "propertyConfig_ffDisplaySO",
                    Text = Resources.labelLookupSmartObject
                };
                {
                    // Unlike the other SmartObject fields, this one is a plain text box, not a
                    // lookup box.
                    Textbox tbDisplaySO = new Textbox
                    {
                        ID = "propertyConfig_DisplaySOTextBox"
                    };
                    ffDisplaySO.Controls.Add(tbDisplaySO);

                    tabCompositeSOWrapper.Controls.Add(ffDisplaySO);
                }

                FormField ffDisplaySOMethod = new FormField
                {
                    ID = "propertyConfig_ffDisplaySOMethod",
                    Text = Resources.labelLookupMethod
                };
                {
                    // Unlike the association method list, this drop-down gets no extra CSS class.
                    DropDownListInternal ddListDisplaySoMethod = new DropDownListInternal
                    {
                        ControlID = "propertyConfig_ddListDisplaySOMethod"
                    };
                    ffDisplaySOMethod.Controls.Add(ddListDisplaySoMethod);

                    tabCompositeSOWrapper.Controls.Add(ffDisplaySOMethod);
                }

                FormField ffAssociatedJoinProperty = new FormField
                {
                    ID = "propertyConfig_ffAssociatedJoinProperty",
                    Text = Resources.labelSourceJoinProperty
                };
                {
                    // Despite the variable name, this is a panel with the read-only wrapper class,
                    // not a drop-down list. Its name is reused in the next block's separate scope.
                    PanelInternal ddListValueProperty = new PanelInternal
                    {
                        ControlID = "propertyConfig_AssociatedJoinProperty",
                        CssClass = "complexPopupReadOnlyWrapper"
                    };
                    ffAssociatedJoinProperty.Controls.Add(ddListValueProperty);

                    tabCompositeSOWrapper.Controls.Add(ffAssociatedJoinProperty);
                }

                FormField ffDisplayJoinProperty = new FormField
                {
                    ID = "propertyConfig_ffDisplayJoinProperty",
                    Text = Resources.labelLookupJoinProperty
                };
                {
                    PanelInternal ddListValueProperty = new PanelInternal
                    {
                        ControlID = "propertyConfig_DisplayJoinProperty",
                        CssClass = "complexPopupReadOnlyWrapper"
                    };
                    ffDisplayJoinProperty.Controls.Add(ddListValueProperty);

                    tabCompositeSOWrapper.Controls.Add(ffDisplayJoinProperty);
                }

                // Display template lookup for the lookup SmartObject, shown under the same
                // localized label as the association display field.
                FormField ffDisplaySODisplayTemplate = new FormField
                {
                    ID = "propertyConfig_ffDisplaySODisplayTemplate",
                    Text = Resources.labelDisplay
                };
                {
                    LookupBox lbDisplaySo = new LookupBox
                    {
                        ID = "propertyConfig_DisplaySODisplayTemplateTextBox",
                        ButtonID = "propertyConfig_DisplaySODisplayTemplateButton",
                        Display = true
                    };
                    ffDisplaySODisplayTemplate.Controls.Add(lbDisplaySo);

                    tabCompositeSOWrapper.Controls.Add(ffDisplaySODisplayTemplate);
                }

                // Row with the checkbox for filtering from another control, followed by the parent
                // control and join property fields.
                PanelInternal divFilter = new PanelInternal
                {
                    ControlID = "propertyConfig_FilterWrapper",
                    CssClass = "complexPopupPaddedWrapper"
                };

                {
                    tabCompositeSOWrapper.Controls.Add(divFilter);
                    
                    // Name is set here as well as ID, unlike the composite checkbox.
                    var chkFilterControl = new Checkbox
                    {
                        ID="propertyConfig_FilterFromControl",
                        Name = "propertyConfig_ToggleFilterFromControl",
                        Label = Resources.FilterFromControl
                    };
                    divFilter.Controls.Add(chkFilterControl);
                }

                FormField ffParentControl = new FormField
                {
                    ID = "propertyConfig_ffParentControl",
                    Text = Resources.ParentControl
                };
                {
                    // Parent control drop-down; it is rendered with no items.
                    DropDownListInternal ddlCascade = new DropDownListInternal
                    {
                        ControlID = "propertyConfig_ddParentControl",
                    };

                    ffParentControl.Controls.Add(ddlCascade);
                    tabCompositeSOWrapper.Controls.Add(ffParentControl);
                }

                FormField ffParentJoinProperty = new FormField
                {
                    ID = "propertyConfig_ffParentJoinProperty",
                    Text = Resources.ParentJoinProperty
                };
                {
                    // Read-only panel for the parent join property, styled like the other join
                    // property panels.
                    PanelInternal ppParentJoin = new PanelInternal
                    {
                        ControlID = "propertyConfig_ParentJoinProperty",
                        CssClass = "complexPopupReadOnlyWrapper"
                    };
                    ffParentJoinProperty.Controls.Add(ppParentJoin);

                    tabCompositeSOWrapper.Controls.Add(ffParentJoinProperty);
                }

                FormField ffChildJoinProperty = new FormField
                {
                    ID = "propertyConfig_ffChildJoinProperty",
                    Text = Resources.ChildJoinProperty
                };
                {
                    // The child join property is a drop-down, while the parent join property above
                    // is a read-only panel.
                    DropDownListInternal ddlChildJoin = new DropDownListInternal
                    {
                        ControlID = "propertyConfig_ddChildJoinProperty",
                    };

                    ffChildJoinProperty.Controls.Add(ddlChildJoin);
                    tabCompositeSOWrapper.Controls.Add(ffChildJoinProperty);
                }
            }
            #endregion

            // Renders the second page, including the whole UI region, after the display template
            // container.
            tabListWrapper.RenderControl(writer);

            // Hidden text box for the properties XML. It is rendered last and outside every
            // wrapper, so it is a sibling of the pages and not inside them.
            var propertyXml = new TextBoxInternal
            {
                ControlID = "propertyConfig_propertiesXml"
            };
            propertyXml.Style.Add("display", "none");
            propertyXml.RenderControl(writer);
        }
    }
}
