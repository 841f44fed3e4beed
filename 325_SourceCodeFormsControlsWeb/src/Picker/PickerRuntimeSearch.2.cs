/*
 * Renders the hidden markup for a picker's runtime search dialog. The dialog is a panel holding a
 * find lookup box, a results field, and a nested picker for adding choices. Localized dialog texts
 * are written as data- attributes for the client to read. The constructor stores the parent Picker
 * and registers one script path and one stylesheet path under fixed keys in CodePaths and
 * FormattingPaths. ControlID has to be set before RenderControl, because each generated element ID
 * is built from it, and the whole control tree is rebuilt inside RenderControl on every call.
 */
using SourceCode.Forms.Controls.Web.Properties;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Web.Controls;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Panel = SourceCode.Forms.Web.Controls.Panel;

namespace SourceCode.Forms.Controls.Web.Picker
{

    public class PickerRuntimeSearch : Control, IPropertyConfiguration
    {

        /// <summary>
        /// Each dictionary gets exactly one entry in the constructor. The entries are read through
        /// the public CodePaths and FormattingPaths getters, which hand out the live dictionaries.
        /// </summary>
        private Dictionary<string, string> _codePaths = new Dictionary<string, string>();
        private Dictionary<string, string> _formattingPaths = new Dictionary<string, string>();
        private string _customFormattingPath = "";
        private string _name = "";
        private string _controlID;
        private string _controlName;
        private string _styleSheetName = "";
        private System.Type _controlType;

        protected string ControlName 
        { 
            get 
            {
                return _controlName; 
            }
            set 
            {
                _controlName = value;
            }
        }
        protected string StyleSheetName 
        {
            get 
            {
                return _styleSheetName;
            } 
            set 
            {
                _styleSheetName = value;
            }
        }
        public string ControlID
        {
            get
            { return _controlID; }
            set
            {
                // The server-side ID becomes the value plus "_Base", while the raw value goes into
                // the element IDs. For example, "p1" gives ID "p1_Base" but element IDs such as
                // "rtSearchConfig_ffFind_p1".
                this.ID = value + "_Base";
                _controlID = value;
            }
        }
        public Dictionary<string, string> CodePaths
        {
            get { return _codePaths; }
        }
        public Dictionary<string, string> FormattingPaths
        {
            //The cs file currently uses PickerSearchFormatitng as a key to pull in the css so hard code it here
            get { return _formattingPaths; }
        }
        public string CustomFormattingPath
        {
            get { return _customFormattingPath; }
            set { _customFormattingPath = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public System.Type ControlType
        {
            get { return _controlType; }
            set { _controlType = value; }
        }

        /// <summary>
        /// RenderControl reads State and WaterMarkText from this picker, so it must be non-null
        /// before rendering.
        /// </summary>
        public Picker ParentPicker { get; set; }

        public PickerRuntimeSearch(Picker parentPicker)
        {

            this.ParentPicker = parentPicker;

            #region Set codePaths
            //The cs file currently uses PickerSearchConfig as a key to pull in the js so hard code it here
            CodePaths.Add("PickerSearchConfig", "SourceCode.Forms.Controls.Web.Picker.Resources.PickerBehavior.js");
            #endregion

            // The key is matched as an exact string, so it must stay spelled as shown in the
            // comment on FormattingPaths.
            FormattingPaths.Add("PickerSearchFormatitng", "SourceCode.Forms.Controls.Web.general-design.css");
            // Name ends up as the last part of the outer panel's ID.
            Name = "pickerSearch";
        }

        protected override void OnInit(System.EventArgs e)
        {
            base.OnInit(e);
        }

        public override void RenderControl(HtmlTextWriter writer)
        {
            // With ControlID "p1" and the default Name, this ID is
            // "rtSearchConfig_secondPage_p1_Primary_pickerSearch".
            PanelInternal panel = new PanelInternal()
            {
                ControlID = "rtSearchConfig_secondPage_" + this.ControlID + "_Primary_" + Name,
                CssClass = "wrapper",
            };
            // The whole dialog is emitted hidden with an inline style; nothing in this class makes
            // it visible.
            panel.Style.Add("display", "none");

            Panel panelPrimary = new Panel();
            panelPrimary.Behavior = Panel.Behaviors.None;
            panel.Controls.Add(panelPrimary);

            PanelInternal panelInternal = new PanelInternal() 
            {
                ControlID = "rtSearchConfig_secondPageInternal_" + this.ControlID,
                CssClass = "wrapper",
            };
            // The dialog captions, button labels and error messages come from the
            // PickerRuntimeSearch resource class and are placed as data- attributes on the inner
            // panel.
            panelInternal.Attributes.Add("data-searchModalHeader", Properties.PickerRuntimeSearch.searchModalHeader);
            panelInternal.Attributes.Add("data-SearchButtonTooltipComplex", Properties.PickerRuntimeSearch.SearchButtonTooltipComplex);
            panelInternal.Attributes.Add("data-SearchOKButton", Properties.PickerRuntimeSearch.SearchOKButton);
            panelInternal.Attributes.Add("data-SearchCancelButton", Properties.PickerRuntimeSearch.SearchCancelButton);
            panelInternal.Attributes.Add("data-searchModalDisplayColHeader", Properties.PickerRuntimeSearch.searchModalDisplayColHeader);
            panelInternal.Attributes.Add("data-searchModalErrorAddaValue", Properties.PickerRuntimeSearch.searchModalErrorAddaValue);
            panelInternal.Attributes.Add("data-searchModalErrorSelectaValue", Properties.PickerRuntimeSearch.searchModalErrorSelectaValue);

            // The inner panel goes into panelPrimary through a template's InstantiateControls list
            // rather than through panelPrimary.Controls.
            GenericTemplateImplementation genericPanelContent1 = new GenericTemplateImplementation();
            genericPanelContent1.InstantiateControls.Add(panelInternal);
            panelPrimary.Content = genericPanelContent1;

            FormField ffFind = new FormField()
            {
                ID = "rtSearchConfig_ffFind_" + this.ControlID,
                Text = Properties.PickerRuntimeSearch.searchModalFindField,
            };
            // The find box is editable, takes its watermark from the parent picker, and has
            // TabIndex -1.
            LookupBox findLookup = new LookupBox() {
                ID = "rtSearchConfig_FindValueTextBox_" + this.ControlID,
                ButtonID ="rtSearchConfig_FindValueButton_" + this.ControlID,
                ReadOnly = false,
                Watermark = ParentPicker.WaterMarkText,
                TabIndex = -1,
            };
            ffFind.Controls.Add(findLookup);
            panelInternal.Controls.Add(ffFind);

            // The results field only gets a label here; no child control is added to it.
            FormField ffResults = new FormField()
            {
                ID = "rtSearchConfig_ffResults_" + this.ControlID,
                Text = Properties.PickerRuntimeSearch.searchModalResultsField,
            };
            panelInternal.Controls.Add(ffResults);

            FormField ffChoice = new FormField()
            {
                ID = "rtSearchConfig_ffChoice_" + this.ControlID,
            };

            // The nested picker is built with the constructor argument true and shares the
            // parent's State and watermark. Its ID and ControlID are set to the same string.
            Picker addPicker = new Picker(true) { State = ParentPicker.State, WaterMarkText = ParentPicker.WaterMarkText, ID = "rtSearchConfig_AddTextBox_" + this.ControlID, ControlID = "rtSearchConfig_AddTextBox_" + this.ControlID};
            ffChoice.Controls.Add(addPicker);

            panelInternal.Controls.Add(ffChoice);

            // Only the outer panel is written out. None of these controls is added to this
            // control's Controls collection, so they exist only for the length of this call.
            panel.RenderControl(writer);
        }


    }
}
