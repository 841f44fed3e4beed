/*
 * Writes the hidden markup for a picker's search dialog when rendered. The markup is a wrapper
 * panel with a container Panel whose content template holds three fields: a find field with a
 * LookupBox, a results field, and a nested Picker. The nested Picker copies its state and
 * watermark from the parent. Every element ID is built from ControlID, and localized strings
 * travel to the client as data- attributes. ParentPicker and ControlID must both be set before
 * rendering.
 */
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Management;
using SourceCode.Forms.Web.Controls;
using System;
using System.Collections.Generic;
using System.Resources;
using System.Web.UI;
using System.Web.UI.WebControls;
using IO = System.IO;
using ASBCS = System.Web.UI.AttributeCollection;
using Resources = SourceCode.Forms.Controls.Web.Properties.PickerRuntimeSearch;

namespace SourceCode.Forms.Controls.Web.Picker
{
    public class PickerRuntimeSearch : Control, IPropertyConfiguration
    {
        /// <summary>
        /// Resource names keyed by a label; the constructor seeds one script entry and one
        /// stylesheet entry.
        /// </summary>
        private Dictionary<string, string> _codePaths = new Dictionary<string, string>();
        private Dictionary<string, string> _formattingPaths = new Dictionary<string, string>();
        private string _customFormattingPath = "";
        private string _controlID;
        private string _name = "";
        private string _controlName;
        private Type _controlType;
        protected string ControlName { get { return _controlName; } set { _controlName = value; } }
        private string _styleSheetName = "";
        protected string StyleSheetName { get { return _styleSheetName; } set { _styleSheetName = value; } }

        /// <summary>
        /// Setting ControlID also sets the ASP.NET ID with a "_Base" suffix. For example, "p1"
        /// gives the ID "p1_Base", while the rendered element IDs use "p1" as given.
        /// </summary>
        public string ControlID { get { return _controlID; } set { this.ID = value + "_Base"; _controlID = value; } }
        public Dictionary<string, string> CodePaths { get { return _codePaths; } }
        public Dictionary<string, string> FormattingPaths { get { return _formattingPaths; } }
        public string CustomFormattingPath { get { return _customFormattingPath; } set { _customFormattingPath = value; } }
        public string Name { get { return _name; } set { _name = value; } }
        public Type ControlType { get { return _controlType; } set { _controlType = value; } }
        public Picker ParentPicker { get; set; }
        /// <summary>
        /// The parent is required: RenderControl reads ParentPicker.WaterMarkText and
        /// ParentPicker.State, so a null parent fails at render time.
        /// </summary>
        public PickerRuntimeSearch(Picker parentPicker)
        {
            ParentPicker = parentPicker;
            CodePaths.Add("PickerSearchConfig", "SourceCode.Forms.Controls.Web.Picker.Resources.PickerBehavior.js");
            FormattingPaths.Add("PickerSearchFormatitng", "SourceCode.Forms.Controls.Web.general-design.css");
            this.Name = "pickerSearch";
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        /// <summary>
        /// The control tree is built anew on every call and rendered straight to the writer. It is
        /// never added to this control's Controls collection.
        /// </summary>
        public override void RenderControl(HtmlTextWriter writer)
        {
            // For example, ControlID "p1" with Name "pickerSearch" gives
            // "rtSearchConfig_secondPage_p1_Primary_pickerSearch".
            var secondPage = new PanelInternal
            {
                ControlID = "rtSearchConfig_secondPage_" + ControlID + "_" + "Primary" + "_" + Name,
                CssClass = "wrapper",
            };
            // The whole dialog is written with display:none, so it starts hidden.
            secondPage.Style.Add("display", "none");
            {
                var panel = new SourceCode.Forms.Web.Controls.Panel { Behavior = SourceCode.Forms.Web.Controls.Panel.Behaviors.Container };
                secondPage.Controls.Add(panel);
                var pageContent = new PanelInternal { ControlID = "rtSearchConfig_secondPageInternal_" + ControlID, CssClass = "wrapper" };
                // Each localized string rides on a data- attribute, so the client can read the
                // text without a separate request.
                pageContent.Attributes.Add("data-searchModalHeader", Resources.searchModalHeader);
                pageContent.Attributes.Add("data-SearchButtonTooltipComplex", Resources.SearchButtonTooltipComplex);
                pageContent.Attributes.Add("data-SearchOKButton", Resources.SearchOKButton);
                pageContent.Attributes.Add("data-SearchCancelButton", Resources.SearchCancelButton);
                pageContent.Attributes.Add("data-searchModalDisplayColHeader", Resources.searchModalDisplayColHeader);
                pageContent.Attributes.Add("data-searchModalErrorAddaValue", Resources.searchModalErrorAddaValue);
                pageContent.Attributes.Add("data-searchModalErrorSelectaValue", Resources.searchModalErrorSelectaValue);
                {
                    // The template holds a reference to pageContent, so the fields added to
                    // pageContent after this point still appear in it.
                    var pageContentTemplate = new GenericTemplateImplementation();
                    pageContentTemplate.InstantiateControls.Add(pageContent);
                    panel.Content = pageContentTemplate;
                    var find = new FormField { ID = "rtSearchConfig_" + "ffFind" + "_" + ControlID, Text = Resources.searchModalFindField };
                    // TabIndex -1 keeps the find box out of keyboard tab order. Its ButtonID
                    // follows the same prefix pattern as the other IDs.
                    var findValue = new LookupBox { ID = "rtSearchConfig_" + "FindValueTextBox" + "_" + ControlID, ButtonID = "rtSearchConfig_" + "FindValueButton" + "_" + ControlID, ReadOnly = false, Watermark = ParentPicker.WaterMarkText, TabIndex = -1, SVG = "<svg><use xlink:href=\"#svg-icon-picker-search\"></use></svg>" };
                    find.Controls.Add(findValue);
                    pageContent.Controls.Add(find);

                    var results = new FormField { ID = "rtSearchConfig_" + "ffResults" + "_" + ControlID, Text = Resources.searchModalResultsField };
                    pageContent.Controls.Add(results);

                    var choice = new FormField { ID = "rtSearchConfig_" + "ffChoice" + "_" + ControlID };
                    // The nested picker shares the parent's State and watermark, so it matches the
                    // picker that opened the dialog.
                    var pickerResults = new Picker(true) { State = ParentPicker.State };
                    pickerResults.WaterMarkText = ParentPicker.WaterMarkText;
                    // ID and ControlID get the same string, keeping the server ID and the rendered
                    // id equal.
                    pickerResults.ID = "rtSearchConfig_" + "AddTextBox"+"_"+ControlID;
                    pickerResults.ControlID = "rtSearchConfig_" + "AddTextBox" + "_" + ControlID;
                    choice.Controls.Add(pickerResults);
                    pageContent.Controls.Add(choice);
                }

            }

            // Only secondPage is written; base rendering is not called, so nothing else from this
            // control appears in the output.
            secondPage.RenderControl(writer);
        }
    }
}
