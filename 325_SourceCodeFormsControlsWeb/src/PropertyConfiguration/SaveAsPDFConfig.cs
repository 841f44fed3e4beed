/*
 * Renders the markup for a save-as-PDF property configuration dialog. The constructor registers
 * one script and one stylesheet under keys and sets the configuration name. RenderControl then
 * writes, in this order: a first page holding an empty tree container inside a collapsible panel,
 * an empty display-template panel, a second page with a lookup box and three drop-down lists, and
 * a hidden text box. No values are bound here. Every control is created empty with a fixed ID and,
 * where it has a label, a text from SaveAsPDFResources, so the element IDs are what other code
 * must use to find these elements.
 */
using SourceCode.Forms.Controls.Web.Shared;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SourceCode.Forms.Controls.Web.PropertyConfiguration
{
    internal class SaveAsPDFConfig : PropertyConfigurationBase
    {
        /// <summary>
        /// Each Add pairs a key with a dotted resource path in collections inherited from the base
        /// class, one for script and one for styling.
        /// </summary>
        public SaveAsPDFConfig()
            : base()
        {
            CodePaths.Add("SaveAsPDFPropertyConfigJS", "SourceCode.Forms.Controls.Web.SaveAsPDF.JS.SaveAsPDFPropertyConfig.js");
            FormattingPaths.Add("PDFStyles", "SourceCode.Forms.Controls.Web.SaveAsPDF.Resources.SaveAsPDFStyle.css");

            // The name must be set in the constructor, so it is in place before any rendering
            // happens.
            Name = "SaveAsPDFPropertyConfig";
        }

        /// <summary>
        /// Writes each block straight to the writer instead of building one control tree. The order
        /// of the RenderControl calls below is the order the elements appear in the output.
        /// </summary>
        public override void RenderControl(HtmlTextWriter writer)
        {
            // The first page is a wrapper panel that holds one collapsible panel. Its template
            // creates only an empty container, so nothing inside it is rendered as content from
            // this code.
            var _firstPage = new PanelInternal
            {
                ControlID = "SaveAsPDFPropertyConfig_firstPage",
                CssClass = "wrapper",

                Controls =
                {
                    new SourceCode.Forms.Web.Controls.Panel
                    {
                        // The collapsible behavior applies to the inner panel, not to the outer
                        // wrapper.
                        Behavior = Forms.Web.Controls.Panel.Behaviors.Collapsible,

                        Content = new Forms.Web.Controls.GenericTemplateImplementation
                        {
                            InstantiateControls =
                            {
                                new PanelInternal { ControlID = "SaveAsPDFPropertyConfig_TreeCont" }
                            }
                        }
                    }
                }
            };

            // Rendered before the display-template panel, so in the document the first page comes
            // before that panel.
            _firstPage.RenderControl(writer);

            // This panel has no CSS class and no children. It sits between the two pages and
            // outside both wrappers.
            new PanelInternal { ControlID = "SaveAsPDFPropertyConfig_DisplayTemplatePanel" }.RenderControl(writer);

            // The second page has the same wrapper-and-collapsible layout as the first. Its
            // template holds the four labelled form fields.
            var _secondPage = new PanelInternal
            {
                ControlID = "SaveAsPDFPropertyConfig_secondPage",
                CssClass = "wrapper",

                Controls =
                {
                    new SourceCode.Forms.Web.Controls.Panel
                    {
                        Behavior = Forms.Web.Controls.Panel.Behaviors.Collapsible,

                        Content = new Forms.Web.Controls.GenericTemplateImplementation
                        {
                            InstantiateControls =
                            {
                                new PanelInternal
                                {
                                    ControlID = "SaveAsPDFPropertyConfig_secondPageInternal",

                                    Controls =
                                    {
                                        new Forms.Web.Controls.FormField
                                        {
                                            // FormField and LookupBox use ID, while the internal
                                            // panels and drop-downs use ControlID. Keep the
                                            // matching property when you add controls of either
                                            // kind.
                                            ID = "SaveAsPDFPropertyConfig_ffSmartObject",
                                            Text = Controls.Web.Properties.SaveAsPDFResources.ffAssociationSOText,
                                            Controls =
                                            {
                                                new Forms.Web.Controls.LookupBox
                                                {
                                                    // The readonly attribute stops the user from typing
                                                    // into the box, so its value can only be changed
                                                    // from outside the text input. The button gets its
                                                    // own ID, separate from the text box.
                                                    ID = "SaveAsPDFPropertyConfig_SOTextBox",
                                                    ButtonID = "SaveAsPDFPropertyConfig_SOButton",
                                                    Icon = "none",
                                                    Attributes = { { "readonly", "readonly" } },
                                                }
                                            }
                                        },
                                        new Forms.Web.Controls.FormField
                                        {
                                            ID = "SaveAsPDFPropertyConfig_ffAssociationMethod",
                                            Text = Controls.Web.Properties.SaveAsPDFResources.ffAssociationMethodText,
                                            Controls =
                                            {
                                                new DropDownListInternal
                                                {
                                                    // All three drop-downs are created with no items and
                                                    // share the icon-control class.
                                                    ControlID = "SaveAsPDFPropertyConfig_ddListAssociationMethod",
                                                    CssClass = "icon-control"
                                                }
                                            }
                                        },
                                        new Forms.Web.Controls.FormField
                                        {
                                            ID = "SaveAsPDFPropertyConfig_ffFileProperty",
                                            Text = Controls.Web.Properties.SaveAsPDFResources.ffFilePropertyText,
                                            Controls =
                                            {
                                                new DropDownListInternal
                                                {
                                                    ControlID = "SaveAsPDFPropertyConfig_ddListFileProperty",
                                                    CssClass = "icon-control"
                                                }
                                            }
                                        },
                                        new Forms.Web.Controls.FormField
                                        {
                                            ID = "SaveAsPDFPropertyConfig_ffKeyPropertyName",
                                            Text = Controls.Web.Properties.SaveAsPDFResources.ffValuePropertyPropertyText,
                                            Controls =
                                            {
                                                new DropDownListInternal
                                                {
                                                    // This field's ID says KeyPropertyName, but its
                                                    // label comes from the ffValuePropertyPropertyText
                                                    // resource.
                                                    ControlID = "SaveAsPDFPropertyConfig_ddListKeyPropertyName",
                                                    CssClass = "icon-control"
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            };

            _secondPage.RenderControl(writer);

            // The hidden text box is rendered last, with inline display set to none. Its ID uses a
            // propertyConfig_ prefix instead of the SaveAsPDFPropertyConfig_ prefix used
            // everywhere else, so any lookup must use exactly this ID.
            new TextBoxInternal { ControlID = "propertyConfig_propertiesXml", Style = { { "display", "none" } } }.RenderControl(writer);
        }
    }
}
