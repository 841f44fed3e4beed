/*
 * Builds the checkbox list of a choice control by adding one row div per item to the wrapper it is
 * given. Generate picks the source from DataSourceType: empty gives placeholder rows outside
 * runtime, STATIC reads FixedListItems as XML or JSON, and SMARTOBJECT gives placeholder rows only
 * in the design or disabled state. After the switch, a free-text row is appended whenever the
 * control allows its own value. In the Disable state each generated input is marked disabled.
 */
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Utilities;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    internal class SFCChoiceCheckbox : SFCChoiceBase,ISFCChoice
    {
        private ControlState State;
        private String DataSourceType;
        private HtmlGenericControlInternal Wrapper;
        private Choice Choice;

        /// <summary>
        /// Keeps the arguments for Generate. Because of the cast, the control passed in must be a
        /// Choice, or the constructor throws.
        /// </summary>
        public SFCChoiceCheckbox(ControlState ControlState, string DataSourceType, HtmlGenericControlInternal Wrapper, IControl Choice)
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
                    GenerateWithStaticItems();
                    break;
                case "SMARTOBJECT":
                    GenerateWithSmartObject();
                    break;
            }

            // Runs after the switch, so the own-value row always comes last, even when no list
            // items were added.
            if (Choice.AllowOwnValue)
            {
                GenerateOwnValue();
            }
        }

        /// <summary>
        /// In any state other than Runtime, an empty source shows three placeholder rows. Generate
        /// ignores the returned wrapper.
        /// </summary>
        internal IControlInternal GenerateWithEmptyDataSource()
        {
            if (this.State != ControlState.Runtime)
            {
                AddDummy();
            }

            return Wrapper;
        }

        internal void GenerateWithStaticItems()
        {
            // An empty FixedListItems adds nothing. Otherwise, text that parses as XML is read as
            // item elements, and anything else is deserialized as JSON, which throws if the text
            // is neither.
            if (Choice.FixedListItems.Length > 0)
            {
                var test = CheckLegacyData(Choice.FixedListItems);
                if(test == null)
                {
                    ProcessJSON();
                }
                else
                {
                    ProcessXml(test);
                }
                
            }
        }

        /// <summary>
        /// The inner text of each /Items/Item node serves as value, label and description alike.
        /// Unlike the JSON path, no box starts checked.
        /// </summary>
        internal void ProcessXml(XmlDocument xmlDoc)
        {
            XmlNodeList nodeList = xmlDoc.SelectNodes("/Items/Item");
            for (int i = 0; i < nodeList.Count; i++)
            {
                HtmlGenericControlInternal _option = new HtmlGenericControlInternal();
                _option.TagName = "div";
                _option.Attributes.Add("class", "choice-control-item-row");
                SourceCode.Forms.Web.Controls.Input.Checkbox checkbox = new SourceCode.Forms.Web.Controls.Input.Checkbox();
                checkbox.ReadOnly = Choice.ReadOnly;
                checkbox.Value = nodeList[i].InnerText;
                checkbox.Label = nodeList[i].InnerText;
                checkbox.Description = nodeList[i].InnerText;
                if (State == ControlState.Disable)
                {
                    checkbox.Disabled = true;
                }
                _option.Controls.Add(checkbox);
                this.Wrapper.Controls.Add(_option);
            }
        }

        /// <summary>
        /// Each item's Value becomes the checkbox value, and its Display becomes the label and
        /// description. IsDefault checks a box only at Runtime, so design and disabled views show
        /// no preset selection.
        /// </summary>
        internal void ProcessJSON()
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<StaticItem> staticItems = js.Deserialize<List<StaticItem>>(Choice.FixedListItems);
            for (int i = 0; i < staticItems.Count; i++)
            {
                HtmlGenericControlInternal _option = new HtmlGenericControlInternal();
                _option.TagName = "div";
                _option.Attributes.Add("class", "choice-control-item-row");
                SourceCode.Forms.Web.Controls.Input.Checkbox checkbox = new SourceCode.Forms.Web.Controls.Input.Checkbox();
                checkbox.ReadOnly = Choice.ReadOnly;
                checkbox.Value = staticItems[i].Value;
                checkbox.Label = staticItems[i].Display;
                checkbox.Description = staticItems[i].Display;
                if (State == ControlState.Disable)
                {
                    checkbox.Disabled = true;
                }
                if (State == ControlState.Runtime)
                {
                    checkbox.Checked = staticItems[i].IsDefault;
                }
                _option.Controls.Add(checkbox);
                this.Wrapper.Controls.Add(_option);
            }
        }

        /// <summary>
        /// At Runtime this path adds nothing, so the wrapper holds at most the own-value row.
        /// </summary>
        internal void GenerateWithSmartObject()
        {
            if (State == ControlState.Design || State == ControlState.Disable)
            {
                AddDummy();
            }
        }

        /// <summary>
        /// Builds one row holding a labelled checkbox and a text box marked with the ownvalue
        /// class. The text box shows the control's watermark, and both inputs follow its read-only
        /// setting and the disabled state.
        /// </summary>
        internal void GenerateOwnValue()
        {
            HtmlGenericControlInternal _option = new HtmlGenericControlInternal();
            _option.TagName = "div";
            _option.Attributes.Add("class", "choice-control-item-row ownoption");
            SourceCode.Forms.Web.Controls.Input.Checkbox checkbox = new SourceCode.Forms.Web.Controls.Input.Checkbox();
            checkbox.Label = Properties.Choice.SpecifyOwnValueMessage;
            checkbox.Description = Properties.Choice.SpecifyOwnValueMessage;
            checkbox.ReadOnly = Choice.ReadOnly;
            SourceCode.Forms.Web.Controls.Input.Textbox textbox = new SourceCode.Forms.Web.Controls.Input.Textbox();
            textbox.Watermark = Choice.WatermarkText;
            textbox.CssClass += " ownvalue";
            textbox.ReadOnly = Choice.ReadOnly;
            if (State == ControlState.Disable )
            {
                textbox.Disabled = true;
                checkbox.Disabled = true;
            }

            _option.Controls.Add(checkbox);
            _option.Controls.Add(textbox);

            this.Wrapper.Controls.Add(_option);
        }

        /// <summary>
        /// Adds three unchecked rows whose labels come from the resource format with the numbers 1,
        /// 2 and 3.
        /// </summary>
        internal void AddDummy()
        {
            // add dummy items with default choices
            for (int i = 1,       max = 3; i <= max; i++)
            {
                HtmlGenericControlInternal _option = new HtmlGenericControlInternal();
                _option.TagName = "div";
                _option.Attributes.Add("class", "choice-control-item-row");
                SourceCode.Forms.Web.Controls.Input.Checkbox checkbox = new SourceCode.Forms.Web.Controls.Input.Checkbox();
                checkbox.Label = String.Format(Properties.Choice.DummyOptionTextFormat, i);
                checkbox.Checked = false;
                checkbox.ReadOnly = Choice.ReadOnly;
                if (State == ControlState.Disable)
                {
                    checkbox.Disabled = true;
                }
                _option.Controls.Add(checkbox);
                this.Wrapper.Controls.Add(_option);
            }
        }
    }
}
