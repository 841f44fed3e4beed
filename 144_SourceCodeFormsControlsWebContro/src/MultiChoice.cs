/*
 * Renders a two-list picker made of a source listbox, four move buttons with inline SVG icons, and
 * a destination listbox, plus a hidden accessibility label and an off-screen aria-live region.
 * Every setting is a string option read and written through GetOption and SetOption, each with a
 * default. CreateChildControls builds the whole markup tree. When the data source is static, it
 * parses FixedListItems as a JSON array or as an XML fragment and emits each item twice, once in
 * each list, linked by a shared data-mapping-id. In design state it also adds a loader script and
 * disables the control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;

using SourceCode.Forms.Controls.Web;
using SourceCode.Forms.Controls.Web.ControlPack.Common;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.Shared;

namespace SourceCode.Forms.Controls.Web.ControlPack
{
    using Resources = Properties.MultiChoice;

    /// <summary>
    /// Each attribute names an embedded resource or bundle by its full manifest path, so these
    /// strings must match the resource names in the assembly exactly.
    /// </summary>
    [DefaultBundleName("SourceCode.Forms.Controls.Web.ControlPack.ListControls")]
    [ControlTypeDefinition("SourceCode.Forms.Controls.Web.ControlPack.Register.xml")]
    [ClientScript("SourceCode.Forms.Controls.Web.ControlPack.Resources.Script.MultiChoiceBehavior.js")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Resources.Style.MultiChoice.css")]
    [ClientCss("SourceCode.Forms.Controls.Web.ControlPack.Resources.Style.MultiChoice.ControlPack.css")]
    [ClientResources("SourceCode.Forms.Controls.Web.ControlPack.Properties.MultiChoice.Resources")]
    public class MultiChoice : ControlPackBase
    {
        /// <summary>
        /// Passes a fixed string and false to ControlPackBase; nothing else is set here, so every
        /// option below starts at its getter default.
        /// </summary>
        public MultiChoice()
            : base("SFCMultiChoice", false)
        { }

        #region Interface Overrides

        /// <summary>
        /// A new one-element array is built on each read, asking for the behaviour script both at
        /// run time and at design time.
        /// </summary>
        public override ClientIncludeItem[] ClientTypeIncludes
        {
            get
            {
                return new[] { new ClientIncludeItem() { Type = IncludeType.BehaviourScript, IncludeDesignTime = true } };
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Each property below stores its value under the quoted key, not under the property name,
        /// so changing a key such as "associationSO" stops the getter from finding values already
        /// saved under the old key.
        /// </summary>
        public string AssociationSO
        {
            get { return this.GetOption("associationSO", string.Empty); }
            set { this.SetOption("associationSO", value, string.Empty); }
        }

        public string AssociationMethod
        {
            get { return this.GetOption("associationMethod", string.Empty); }
            set { this.SetOption("associationMethod", value, string.Empty); }
        }

        public string AssociatedJoinProperty
        {
            get { return this.GetOption("associatedJoinProperty", string.Empty); }
            set { this.SetOption("associatedJoinProperty", value, string.Empty); }
        }

        public string DefaultSOProperty
        {
            get { return this.GetOption("DefaultSOProperty", ""); }
            set { this.SetOption("DefaultSOProperty", value, ""); }
        }

        public string DisplaySO
        {
            get { return this.GetOption("displaySO", string.Empty); }
            set { this.SetOption("displaySO", value, string.Empty); }
        }

        public string DisplayMethod
        {
            get { return this.GetOption("displayMethod", string.Empty); }
            set { this.SetOption("displayMethod", value, string.Empty); }
        }

        public string DisplayJoinProperty
        {
            get { return this.GetOption("displayJoinProperty", string.Empty); }
            set { this.SetOption("displayJoinProperty", value, string.Empty); }
        }

        public string DisplayTemplate
        {
            get { return this.GetOption("displayTemplate", string.Empty); }
            set { this.SetOption("displayTemplate", value, string.Empty); }
        }

        /// <summary>
        /// CreateChildControls compares this to "static" ignoring case, so "Static" or "STATIC"
        /// also selects the fixed-list branch.
        /// </summary>
        public string DataSourceType
        {
            get { return this.GetOption("dataSourceType", string.Empty); }
            set { this.SetOption("dataSourceType", value, string.Empty); }
        }

        /// <summary>
        /// Parsed in CreateChildControls as a JSON array of static items when it starts with "[",
        /// otherwise as an XML fragment whose text nodes become items.
        /// </summary>
        public string FixedListItems
        {
            get { return this.GetOption("FixedListItems", string.Empty); }
            set { this.SetOption("FixedListItems", value, string.Empty); }
        }

        public string Property
        {
            get { return this.GetOption("property", string.Empty); }
            set { this.SetOption("property", value, string.Empty); }
        }

        public string ValueProperty
        {
            get { return this.GetOption("valueProperty", string.Empty); }
            set { this.SetOption("valueProperty", value, string.Empty); }
        }

        public string StaticValues
        {
            get { return this.GetOption("staticValues", string.Empty); }
            set { this.SetOption("staticValues", value, string.Empty); }
        }

        public string SelectedValue
        {
            get { return this.GetOption("SelectedValue", string.Empty); }
            set { this.SetOption("SelectedValue", value, string.Empty); }
        }

        public string Delimiter
        {
            get { return this.GetOption("delimiter", string.Empty); }
            set { this.SetOption("delimiter", value, string.Empty); }
        }

        public string Field
        {
            get { return this.GetOption("field", string.Empty); }
            set { this.SetOption("field", value, string.Empty); }
        }

        public string DataType
        {
            get { return this.GetOption("dataType", string.Empty); }
            set { this.SetOption("dataType", value, string.Empty); }
        }

        /// <summary>
        /// An empty title still renders its div, with the hidden class added, so the id that
        /// aria-labelledby points to is always present.
        /// </summary>
        public string SourceTitle
        {
            get { return this.GetOption("sourceTitle", string.Empty); }
            set { this.SetOption("sourceTitle", value, string.Empty); }
        }

        public string DestinationTitle
        {
            get { return this.GetOption("destinationTitle", string.Empty); }
            set { this.SetOption("destinationTitle", value, string.Empty); }
        }

        public string Value
        {
            get { return this.GetOption("value", string.Empty); }
            set { this.SetOption("value", value, string.Empty); }
        }

        /// <summary>
        /// Falls back to the control's Name, so the hidden label span is emitted unless both the
        /// option and Name are null or empty.
        /// </summary>
        public string AccessibilityText
        {
            get { return this.GetOption("accessibilityText", this.Name); }
            set { this.SetOption("accessibilityText", value, this.Name); }
        }

        #endregion

        #region ICompositeControl

        /// <summary>
        /// Builds the container's children in a fixed order: label, live region, source list,
        /// button column, destination list. It then fills the lists, adds the design-time script,
        /// and finally appends the container and the overlay to this control.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Height and Width are formatted straight into the inline style, so the outer element
            // takes whatever units those values carry.
            this.Attributes.Add("style", string.Format(@"height:{0};width:{1};", Height, Width));
            var container = new PanelInternal();
            container.CssClass = @"stylewrapper";

            // These ids are built from ClientID, so they stay unique per control instance on the
            // page; the aria-labelledby attributes below refer to them.
            var accelLabelID = this.ClientID + @"_accessibilityLabel";
            var sourceTitleID = this.ClientID + @"_sourceTitle";
            var destinationTitleID = this.ClientID + @"_destTitle";

            #region Accessibility Label
            if (!string.IsNullOrEmpty(this.AccessibilityText))
            {
                var accessibilityLabelSpan = new HtmlGenericControlInternal();
                accessibilityLabelSpan.TagName = @"span";
                accessibilityLabelSpan.Attributes.Add(@"id", accelLabelID);
                accessibilityLabelSpan.Attributes.Add(@"style", @"display:none;");
                accessibilityLabelSpan.InnerText = this.AccessibilityText;
                // Inserted at index 0 so the label stays the container's first child whatever is
                // added afterwards.
                container.Controls.AddAt(0, accessibilityLabelSpan);
            }
            #endregion Accessibility Label

            #region Build the Live Region
            // Create the container that will be used for aria-Live messages. This is necessary to notify the person using a screen reader that an item has been added or removed because 
            // moving from list to list isn't reported. This will be a hidden, but always there div that has just text because it's having a nested element (even a hidden one) is a no-no for some A11y technologies
            var liveRegionContainer = new HtmlGenericControlInternal();
            liveRegionContainer.TagName = "div";
            liveRegionContainer.Attributes.Add("id", this.ClientID + "_liveRegion"); // This is here so that the accessibility code easily grab this later on
            liveRegionContainer.Attributes.Add("aria-live", "polite");
            // Moving the region off-screen keeps it invisible while screen readers still read it,
            // which display:none would prevent.
            liveRegionContainer.Attributes.Add("style", "position:absolute;left:-9999px;top:auto;width:1px;height:1px;overflow:hidden;");
            liveRegionContainer.InnerText = "";
            container.Controls.Add(liveRegionContainer);
            #endregion Build the Live Region

            #region Source List

            PanelInternal sourceSelect = new PanelInternal();
            sourceSelect.CssClass = "selectSourceWrapper";


            var sourceTitle = new HtmlGenericControlInternal();
            // Both branches set the sourcetitle class; only the hidden class differs.
            if (string.IsNullOrEmpty(SourceTitle))
            {
                sourceTitle.Attributes.Add("class", "sourcetitle hidden");
            }
            else
            {
                sourceTitle.Attributes.Add("class", "sourcetitle");
            }
            sourceTitle.Attributes.Add("role", "text");
            sourceTitle.Attributes.Add("id", sourceTitleID);
            // The title is written as inner markup, not as encoded text.
            sourceTitle.InnerHtml = SourceTitle;
            sourceTitle.TagName = "div";

            PanelInternal optionWrapper = new PanelInternal();
            optionWrapper.CssClass = "optionwrapper";

            PanelInternal sourceListWrapper = new PanelInternal();
            sourceListWrapper.CssClass = "optioninnerwrapper";
            sourceListWrapper.Attributes.Add("id", this.ClientID + "_sourceList");
            // A tabindex of 0 puts the list itself in the tab order, while each option row gets -1
            // so it can be focused from script but is not a tab stop.
            sourceListWrapper.Attributes.Add("tabindex", "0");
            // Setting role for accessibilty 
            sourceListWrapper.Attributes.Add("role", "listbox"); 
            // aria-labelledby takes a space-separated list of ids, so the accessible name combines
            // the hidden label with the source title, for example "Colours Available".
            sourceListWrapper.Attributes.Add("aria-labelledby", accelLabelID + " " + sourceTitleID);
            sourceListWrapper.Attributes.Add("aria-multiselectable", "true");

            PanelInternal sourceScrollBox = new PanelInternal();
            sourceScrollBox.CssClass = "multiSelectSelect selectSource";

            // The scroll box holds the title and then the option wrapper, and the option wrapper
            // holds the listbox that the rows are added to later.
            sourceScrollBox.Controls.Add(sourceTitle);
            sourceScrollBox.Controls.Add(optionWrapper);
            optionWrapper.Controls.Add(sourceListWrapper);

            sourceSelect.Controls.Add(sourceScrollBox);
            container.Controls.Add(sourceSelect);

            #endregion

            #region Action Buttons

            PanelInternal optionCenter = new PanelInternal();
            optionCenter.CssClass = "buttonWrapper";

            var img = new XmlDocument();
            // The sprite sheet is read from an embedded resource and parsed on every render;
            // LoadXml throws if the text is not well-formed XML.
            var sprite = ControlPackUtil.ReadResource(@"SourceCode.Forms.Controls.Web.ControlPack.Resources.Image.IconSvgSpriteSheet.svg", System.Reflection.Assembly.GetExecutingAssembly());
            img.LoadXml(sprite);

            // Placeholders: {0} is the icon's viewBox, {1} is the icon's inner markup, and {2} is
            // the class that ties the SVG to its button.
            var svgTemplate = "<svg width=\"20\" height=\"20\" viewBox=\"{0}\" xmlns=\"http://www.w3.org/2000/svg\" class=\"{2}\">{1}</svg>";

            var buttonAll = new HtmlGenericControlInternal();
            buttonAll.Attributes.Add("class", "buttonAll hoverbtn");
            buttonAll.Attributes.Add("title", Resources.AddAll);
            buttonAll.Attributes.Add("type", "button");
            buttonAll.TagName = "a";

            // Selects a direct child of the sprite's root element by id. The sprite must contain
            // all four ids used here, because the result is dereferenced without a null check.
            var svgNode = img.DocumentElement.SelectSingleNode(@"*[@id='multi-select-add-all']");
            var lit = new Literal();
            // For example, a node with viewBox "0 0 20 20" yields an svg element with that
            // viewBox, the node's shapes as content, and class "buttonAll".
            lit.Text = string.Format(svgTemplate, svgNode.Attributes[@"viewBox"].Value, svgNode.InnerXml, "buttonAll");

            //just one
            var buttonOne = new HtmlGenericControlInternal();
            buttonOne.Attributes.Add("class", "buttonOne hoverbtn");
            buttonOne.Attributes.Add("title", Resources.AddSelection);
            buttonOne.Attributes.Add("type", "button");
            buttonOne.TagName = "a";

            svgNode = img.DocumentElement.SelectSingleNode(@"*[@id='multi-select-add']");
            var lit2 = new Literal();
            lit2.Text = string.Format(svgTemplate, svgNode.Attributes[@"viewBox"].Value, svgNode.InnerXml, "buttonOne");

            var buttonOneBack = new HtmlGenericControlInternal();
            buttonOneBack.Attributes.Add("class", "buttonOneBack hoverbtn");
            buttonOneBack.Attributes.Add("title", Resources.RemoveSelection);
            buttonOneBack.Attributes.Add("type", "button");
            buttonOneBack.TagName = "a";

            svgNode = img.DocumentElement.SelectSingleNode(@"*[@id='multi-select-remove']");
            var lit3 = new Literal();
            lit3.Text = string.Format(svgTemplate, svgNode.Attributes[@"viewBox"].Value, svgNode.InnerXml, "buttonOneBack"); 

            var buttonAllBack = new HtmlGenericControlInternal();
            buttonAllBack.Attributes.Add("class", "buttonAllBack hoverbtn");
            buttonAllBack.Attributes.Add("title", Resources.RemoveAll);
            buttonAllBack.Attributes.Add("type", "button");
            buttonAllBack.TagName = "a";

            svgNode = img.DocumentElement.SelectSingleNode(@"*[@id='multi-select-remove-all']");
            var lit4 = new Literal();
            lit4.Text = string.Format(svgTemplate, svgNode.Attributes[@"viewBox"].Value, svgNode.InnerXml, "buttonAllBack");

            // Each anchor is followed by its SVG literal as a sibling, not as a child, in the
            // order add all, add one, remove one, remove all.
            optionCenter.Controls.Add(buttonAll);
            optionCenter.Controls.Add(lit);
            optionCenter.Controls.Add(buttonOne);
            optionCenter.Controls.Add(lit2);
            optionCenter.Controls.Add(buttonOneBack);
            optionCenter.Controls.Add(lit3);
            optionCenter.Controls.Add(buttonAllBack);
            optionCenter.Controls.Add(lit4);
            container.Controls.Add(optionCenter);

            #endregion

            #region Destination List

            // Mirrors the source list, with the _destList id and the destination title as its
            // label.
            PanelInternal destSelect = new PanelInternal();
            destSelect.CssClass = "selectDestinationWrapper";


            var destinationTitle = new HtmlGenericControlInternal();
            if (string.IsNullOrEmpty(DestinationTitle))
            {
                destinationTitle.Attributes.Add("class", "destinationtitle hidden");
            }
            else
            {
                destinationTitle.Attributes.Add("class", "destinationtitle");
            }
            destinationTitle.Attributes.Add("role", "text");
            destinationTitle.Attributes.Add("id", destinationTitleID);
            destinationTitle.InnerHtml = DestinationTitle;
            destinationTitle.TagName = "div";


            PanelInternal optionWrapper2 = new PanelInternal();
            optionWrapper2.CssClass = "optionwrapper";

            PanelInternal destListWrapper = new PanelInternal();
            destListWrapper.CssClass = "optioninnerwrapper";
            destListWrapper.Attributes.Add("id", this.ClientID + "_destList");
            destListWrapper.Attributes.Add("tabindex", "0");
            // Setting role for accessibilty 
            destListWrapper.Attributes.Add("role", "listbox");
            destListWrapper.Attributes.Add("aria-labelledby", accelLabelID + " " + destinationTitleID);
            destListWrapper.Attributes.Add("aria-multiselectable", "true");

            PanelInternal destScrollBox = new PanelInternal();
            destScrollBox.CssClass = "multiSelectSelect selectDestination";

            destScrollBox.Controls.Add(destinationTitle);
            destScrollBox.Controls.Add(optionWrapper2);
            optionWrapper2.Controls.Add(destListWrapper);

            destSelect.Controls.Add(destScrollBox);
            container.Controls.Add(destSelect);

            #endregion

            #region Data binding
            // Any other data source type falls to the else-if below and gets no real rows here.
            if (this.DataSourceType.Equals("static", StringComparison.InvariantCultureIgnoreCase))
            {

                if (!string.IsNullOrEmpty(this.FixedListItems))
                {
                    // The reader is only consumed by the XML branch; the JSON branch deserializes
                    // the string directly.
                    using (var sr = new StringReader(FixedListItems))
                    {
                        var requiresXMLParsing = true;
                        List<SourceCode.Forms.Utilities.StaticItem> mapping = null;
                        // Only a leading "[" selects JSON, so input that starts with whitespace
                        // before "[" goes straight to XML parsing.
                        if (FixedListItems.StartsWith("[")) //we assume this is JSON, NOT a fragment!!
                        {
                            var serializer = new JavaScriptSerializer();
                            try
                            {
                                // A malformed JSON string makes the deserializer throw
                                // ArgumentException, which is caught here. requiresXMLParsing then
                                // becomes false, which sends the same text through the XML
                                // fragment parser below; it stays true only when JSON succeeded.
                                mapping = serializer.Deserialize<List<SourceCode.Forms.Utilities.StaticItem>>(FixedListItems);
                            }
                            catch (ArgumentException)
                            {
                                requiresXMLParsing = false; //drop back to XML
                            }
                            if (requiresXMLParsing)
                            {
                                // Counts rows from 0 and gives the same value to a row's source
                                // and destination copies, so the pair can be matched again on the
                                // client.
                                var mappingID = 0;
                                foreach (var row in mapping)
                                {
                                    var rowAWED = new HtmlGenericControlInternal();
                                    var rowWED = new HtmlGenericControlInternal();
                                    // Only the source copy of a default item gets the selected and
                                    // dontloadonleftside classes; the destination copy is always
                                    // hidden.
                                    if (row.IsDefault)
                                    {
                                        rowAWED.Attributes.Add("class", "option hoverdiv selected dontloadonleftside");
                                    }
                                    else
                                    {
                                        rowAWED.Attributes.Add("class", "option hoverdiv ");
                                    }
                                    rowWED.Attributes.Add("class", "option hoverdiv hidden");
                                    rowAWED.InnerText = (String)row.Display; // Display value
                                    rowAWED.Attributes.Add("data-value", (String)row.Value);
                                    rowAWED.Attributes.Add("data-mapping-id", mappingID.ToString()); //so we later reconstruct
                                    rowAWED.Attributes.Add("data-display", (String)row.Display); //to make regeneration easier later on!
                                    // bool.ToString writes "True" or "False", with a leading
                                    // capital letter.
                                    rowAWED.Attributes.Add("data-default", row.IsDefault.ToString());
                                    rowAWED.Attributes.Add("tabIndex", "-1");
                                    rowAWED.TagName = "div";
                                    // Accessibilty roles
                                    rowAWED.Attributes.Add("role", "option");
                                    rowAWED.Attributes.Add("aria-selected","false");

                                    // For a JSON array of two items, the source list gets two
                                    // visible rows with mapping ids 0 and 1, and the destination
                                    // list gets two hidden rows with the same ids.
                                    sourceListWrapper.Controls.Add(rowAWED);
                                    rowWED.InnerText = (String)row.Display; // Display value
                                    rowWED.Attributes.Add("data-value", (String)row.Value);
                                    rowWED.Attributes.Add("data-mapping-id", mappingID.ToString()); //so we later reconstruct
                                    rowWED.Attributes.Add("data-display", (String)row.Display); //to make regeneration easier later on!
                                    rowWED.Attributes.Add("data-default", row.IsDefault.ToString());
                                    rowWED.Attributes.Add("tabIndex", "-1");
                                    rowWED.TagName = "div";
                                    // Accessibilty roles
                                    rowWED.Attributes.Add("role", "option");
                                    rowWED.Attributes.Add("aria-selected", "false");

                                    destListWrapper.Controls.Add(rowWED);
                                    mappingID++;
                                }
                            }
                        }
                        else
                        {
                            requiresXMLParsing = false;
                        }
                        if (!requiresXMLParsing)
                        {
                            //we assume this is a XML[FRAGMENT]
                            var settings = new XmlReaderSettings();
                            // Fragment conformance lets the text hold several top-level elements
                            // or bare text. For example, "<i>A</i><i>B</i>" yields two Text nodes
                            // and so two row pairs.
                            settings.ConformanceLevel = ConformanceLevel.Fragment;
                            var mappingID = 0;
                            using (var reader = XmlReader.Create(sr, settings))
                            {
                                while (reader.Read())
                                {
                                    var nodeType = reader.NodeType;
                                    // Only Text nodes become items. Whitespace between elements is
                                    // reported as a Whitespace node, and CDATA as CdataSection, so
                                    // neither produces a row.
                                    switch (nodeType)
                                    {
                                        case XmlNodeType.Text:
                                            var rowAWED = new HtmlGenericControlInternal();
                                            var rowWED = new HtmlGenericControlInternal();
                                            // Unlike the JSON rows, these carry no data-display,
                                            // data-default, role or aria-selected attributes, and
                                            // none is ever preselected.
                                            rowAWED.Attributes.Add("class", "option hoverdiv ");
                                            rowAWED.InnerHtml = HttpUtility.HtmlEncode(reader.Value); // Display value
                                            // Setting InnerText replaces the markup set on the
                                            // line above with the encoded text.
                                            rowAWED.InnerText = reader.Value;
                                            rowAWED.Attributes.Add("data-value", reader.Value);
                                            rowAWED.Attributes.Add("data-mapping-id", mappingID.ToString()); //so we later reconstruct
                                            rowAWED.Attributes.Add("tabIndex", "-1");
                                            rowAWED.TagName = "div";
                                            sourceListWrapper.Controls.Add(rowAWED);

                                            rowWED.Attributes.Add("class", "option hoverdiv hidden");
                                            rowWED.InnerHtml = HttpUtility.HtmlEncode(reader.Value); // Display value
                                            rowWED.InnerText = reader.Value;
                                            rowWED.Attributes.Add("data-value", reader.Value);
                                            rowWED.Attributes.Add("data-mapping-id", mappingID.ToString()); //so we later reconstruct
                                            rowWED.Attributes.Add("tabIndex", "-1");
                                            rowWED.TagName = "div";
                                            destListWrapper.Controls.Add(rowWED);
                                            mappingID++;
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            //put some dummy data in the table
            else if (this.State != ControlState.Live)
            {
                for (int i = 1; i < 6; i++)
                {
                    var row = new HtmlGenericControlInternal();
                    row.Attributes.Add("class", "option hoverdiv ");
                    row.InnerHtml = string.Format(Resources.DummyDataValueTextFormat, i);
                    row.TagName = "div";
                    sourceListWrapper.Controls.Add(row);
                }

            }
            #endregion //Data Binding

            #region Designer Script
            // The script element is added to this control before the container, so it renders
            // ahead of the lists. Enabled is then set to false for the designer.
            if (this.State == ControlState.Design)
            {
                var designerScriptWrapper = new HtmlGenericControlInternal();
                designerScriptWrapper.TagName = "script";
                designerScriptWrapper.InnerHtml = "SourceCode.Forms.Controls.Web.ControlPack.MultiChoice.loadWidget();";
                this.Controls.Add(designerScriptWrapper);

                Enabled = false;
            } 
            #endregion

            this.Controls.Add(container);
            // Reads the option, falling back to its default, and writes it back through SetOption,
            // so the setter runs once each time children are created.
            this.Delimiter = this.Delimiter;

            // Added after the container, so the overlay is the last child rendered.
            PanelInternal disableOverlay = new PanelInternal();
            disableOverlay.CssClass = "disable-overlay";
            this.Controls.Add(disableOverlay);

            // Called only after all children are in place, so the base implementation sees the
            // full tree.
            base.CreateChildControls();
        }

        #endregion
    }
}
