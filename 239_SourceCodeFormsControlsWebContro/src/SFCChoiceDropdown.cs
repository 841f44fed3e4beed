/*
 * Builds the dropdown form of a choice control inside the wrapper it is given. For a STATIC source
 * outside design mode, it creates a list hidden with display:none, fills it from FixedListItems as
 * XML or JSON, and sets the selected index. For an empty or SMARTOBJECT source, only the disabled
 * state gets a list, which is empty and disabled. When the control allows its own value, a radio
 * button is placed before the list and a row with a second radio button and a text box after it.
 * ProcessJSON sets hasDefaultItem and GenerateOwnValueSelection reads it, so that call order must
 * hold.
 */
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Utilities;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    internal class SFCChoiceDropdown : SFCChoiceBase, ISFCChoice
    {
        private ControlState State;
        private String DataSourceType;
        private HtmlGenericControlInternal Wrapper;
        private Choice Choice;
        private DropDownListInternal Dropdown;
        /// <summary>
        /// Reset at the start of the static path and set by ProcessJSON when any item is marked
        /// default; the XML path leaves it false.
        /// </summary>
        private Boolean hasDefaultItem;
        public SFCChoiceDropdown(ControlState ControlState, string DataSourceType, HtmlGenericControlInternal Wrapper, IControl Choice)
        {
            this.State = ControlState;
            this.DataSourceType = DataSourceType;
            this.Wrapper = Wrapper;
            this.Choice = (Choice)Choice;
        }

        public void Generate()
        {
            switch (DataSourceType.ToUpper())
            {
                case "":
                    GenerateWithEmptyDataSource();
                    break;
                case "STATIC":
                    // dont show static items in design mode
                    if (State != ControlState.Design)
                        GenerateWithStaticItems();
                    break;
                case "SMARTOBJECT":
                    GenerateWithSmartObject();
                    break;
            }
        }

        /// <summary>
        /// An empty source is treated like SMARTOBJECT, so only the disabled state produces a list.
        /// </summary>
        internal IControlInternal GenerateWithEmptyDataSource()
        {
            GenerateWithSmartObject();
            return Wrapper;
        }

        internal void GenerateWithStaticItems()
        {
            hasDefaultItem = false;
            if (Choice.FixedListItems.Length > 0)
            {
                // The disabled state passes true to the list constructor and forces the list off.
                // Other states follow the control's Enabled setting.
                if (State == ControlState.Disable)
                {
                     this.Dropdown = new DropDownListInternal(true, Choice.WatermarkText);
                    this.Dropdown.Enabled = false;
                }
                else
                {
                    this.Dropdown = new DropDownListInternal(false, Choice.WatermarkText);
                    this.Dropdown.Enabled = Choice.Enabled;
                }
                Dropdown.CssClass += " choiceddl";
                if (Choice.ReadOnly)
                {
                    this.Dropdown.CssClass += " read-only";
                }
                this.Dropdown.Style.Add("display", "none");

                // The blank entry goes in first, at index 0, before any items. ProcessJSON's index
                // adjustment relies on this.
                if (Choice.SelectEmptyValue) {
                    Dropdown.Items.Add(string.Empty);
                }

                var test = CheckLegacyData(Choice.FixedListItems);
                if (test == null)
                {
                    ProcessJSON();
                }
                else
                {
                    ProcessXml(test);
                }
                // The selection radio button is added before the list and the own-value row after
                // it, giving the wrapper the order: radio, list, own-value row.
                if (Choice.AllowOwnValue)
                {
                    GenerateOwnValueSelection();
                }
                this.Wrapper.Controls.Add(Dropdown);
                if (Choice.AllowOwnValue)
                {
                    GenerateOwnValue();
                }
            }
        }

        internal void ProcessXml(XmlDocument xmlDoc)
        {
            XmlNodeList nodeList = xmlDoc.SelectNodes("/Items/Item");
            // Stays 0, so the first entry is selected: the blank entry when SelectEmptyValue added
            // one, otherwise the first XML item.
            int DefaultItemIndex = 0;
            for (int i = 0; i < nodeList.Count; i++)
            {
                string text = nodeList[i].InnerText;
                Dropdown.Items.Add(text);


            }
            Dropdown.SelectedIndex = DefaultItemIndex;
        }

        internal void ProcessJSON()
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<StaticItem> staticItems = js.Deserialize<List<StaticItem>>(Choice.FixedListItems);
            int DefaultItemIndex = 0;
            for (int i = 0; i < staticItems.Count; i++)
            {
                System.Web.UI.WebControls.ListItem _item = new System.Web.UI.WebControls.ListItem();
                _item.Text = staticItems[i].Display;
                _item.Value = staticItems[i].Value;

                 Dropdown.Items.Add(_item);

                // When several items are marked default, the last one wins, because each one
                // overwrites the index.
                if (staticItems[i].IsDefault)
                {

                    DefaultItemIndex = i;
                    hasDefaultItem = true;
                }


            }
            // Accounts for the blank entry at index 0. For example, with a blank entry a default
            // at item 2 becomes SelectedIndex 3, and with no default the blank entry at index 0
            // stays selected.
            if(Choice.SelectEmptyValue && hasDefaultItem)
            {
                DefaultItemIndex++;
            }
            Dropdown.SelectedIndex = DefaultItemIndex;
        }

        /// <summary>
        /// Only the disabled state builds an empty, disabled list here, and the own-value controls
        /// are added around it just as in the static path.
        /// </summary>
        internal void GenerateWithSmartObject()
        {
            if (State == ControlState.Disable)
            {
                this.Dropdown = new DropDownListInternal(true, Choice.WatermarkText);
                this.Dropdown.Enabled = false;
                Dropdown.CssClass += " choiceddl";
                if (Choice.AllowOwnValue)
                {
                    GenerateOwnValueSelection();
                }
                this.Wrapper.Controls.Add(Dropdown);
                if (Choice.AllowOwnValue)
                {
                    GenerateOwnValue();
                }
            }
        }

        internal void AddDummy()
        {
        }

        /// <summary>
        /// The radio button starts checked when there is no blank entry or when a default item was
        /// found, and stays unchecked when the blank entry is selected. In the SMARTOBJECT path
        /// hasDefaultItem is never set, so only SelectEmptyValue decides.
        /// </summary>
        internal void GenerateOwnValueSelection()
        {

            SourceCode.Forms.Web.Controls.Input.RadioButton _radio_button = new SourceCode.Forms.Web.Controls.Input.RadioButton();
            
            if (State == ControlState.Disable)
            {
                _radio_button.Disabled = true;
            }
            if (!Choice.SelectEmptyValue)
            {
                _radio_button.Checked = true;
            }
            if (hasDefaultItem)
            {
                _radio_button.Checked = true;
            }
            if (Choice.ReadOnly || Choice.IsParentReadOnly)
            {
                _radio_button.ReadOnly = true;
            }
            this.Wrapper.Controls.Add(_radio_button);
        }

        /// <summary>
        /// Requires Dropdown to exist, since it appends a class to it. Left-aligns the wrapper and
        /// adds a row with a labelled radio button and a text box that always starts disabled. Both
        /// follow the read-only setting of the control or its parent.
        /// </summary>
        internal void GenerateOwnValue()
        {
            this.Wrapper.Attributes.Add("style", "text-align: left;");
            Dropdown.CssClass += " withownvalue";
            HtmlGenericControlInternal _option = new HtmlGenericControlInternal();
            _option.TagName = "div";
            _option.Attributes.Add("class", "choice-control-item-row ownoption");
            SourceCode.Forms.Web.Controls.Input.RadioButton _radio_button = new SourceCode.Forms.Web.Controls.Input.RadioButton();
            _radio_button.Label = Properties.Choice.SpecifyOwnValueMessage;
            _radio_button.Description = Properties.Choice.SpecifyOwnValueMessage;
            _radio_button.ReadOnly = Choice.ReadOnly || Choice.IsParentReadOnly;
            if (State == ControlState.Disable)
            {
                _radio_button.Disabled = true;
            }
            _option.Controls.Add(_radio_button);

            SourceCode.Forms.Web.Controls.Input.Textbox _textbox = new SourceCode.Forms.Web.Controls.Input.Textbox();
            
            _textbox.Watermark = Choice.WatermarkText;
            _textbox.CssClass += " ownvalue";
            _textbox.Disabled = true;
            _textbox.ReadOnly = Choice.ReadOnly || Choice.IsParentReadOnly;
            _option.Controls.Add(_textbox);

            this.Wrapper.Controls.Add(_option);
        }
    }
}
