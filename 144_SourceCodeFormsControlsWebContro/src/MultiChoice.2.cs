/*
 * Builds the server-side markup for a two-list picker: a source list, a strip of four buttons, and
 * a destination list, all nested in a style wrapper and followed by a disable overlay. Each public
 * string property reads and writes a named option through GetOption and SetOption, with an
 * empty-string default. When the data source type is "static", CreateChildControls fills both
 * lists from FixedListItems. It reads that text first as a JSON array of StaticItem and falls back
 * to XML text nodes. Each item is emitted twice, visible on the source side and hidden on the
 * destination side, and both copies share a data-mapping-id. Otherwise, outside the rendering
 * state, five placeholder entries fill the source list. The nested resource class supplies the
 * button titles and the placeholder format through a ResourceManager created on first use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Web.UI;
using System.Web.UI.WebControls;
using SourceCode.Forms.Controls.Web.SDK;
using SourceCode.Forms.Controls.Web.SDK.Attributes;
using SourceCode.Forms.Controls.Web.ControlPack.Common;
using System.Web.Script.Serialization;
using System.Web;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Utilities;


namespace SourceCode.Forms.Controls.Web.ControlPack
{
    /// <summary>
    /// The ControlPack multichoice class
    /// </summary>
    [DefaultBundleName(@"SourceCode.Forms.Controls.Web.ControlPack.ListControls")]
    [ControlTypeDefinition(@"SourceCode.Forms.Controls.Web.ControlPack.Register.xml")]
    [ClientScript(@"SourceCode.Forms.Controls.Web.ControlPack.Resources.Script.MultiChoiceBehavior.js")]
    [ClientCss(@"SourceCode.Forms.Controls.Web.ControlPack.Resources.Style.MultiChoice.css")]
    [ClientCss(@"SourceCode.Forms.Controls.Web.ControlPack.Resources.Style.MultiChoice.ControlPack.css")]
    [ClientResources(@"SourceCode.Forms.Controls.Web.ControlPack.Properties.MultiChoice.Resources")]

    public class MultiChoice : ControlPackBase
    {


        /// <summary>
        /// Initializes a new instance of the <see cref="MultiChoice"/> class.
        /// </summary>
        public MultiChoice()
            : base(@"SFCMultiChoice", false)
        {
        }

        /// <summary>
        /// Gets a list of ClientIncludes for the control.
        /// </summary>
        public override ClientIncludeItem[] ClientTypeIncludes =>
            new[]
            {
                new ClientIncludeItem { Type = IncludeType.Style, IncludeDesignTime = true },
            };

        #region Public

        /// <summary>
        /// The name of the Associations data view.
        /// </summary>
        public string AssociationSO
        {
            // The key string passed to GetOption and SetOption, not the property name, identifies
            // the stored option, so the getter and setter of each property must use the same key
            // and the same empty default.
            get { return GetOption(@"associationSO", string.Empty); }
            set { SetOption(@"associationSO", value, string.Empty); }
        }

        /// <summary>
        /// The name of the list method on the Associations data view.
        /// </summary> 
        public string AssociationMethod
        {
            // Stored under its own key with an empty default, like the other string options.
            // Nothing in CreateChildControls reads this value.
            get { return GetOption(@"associationMethod", string.Empty); }
            set { SetOption(@"associationMethod", value, string.Empty); }
        }

        /// <summary>
        /// The field to use in the Associated View to filter the Display List on the page.
        /// </summary>
        public string AssociatedJoinProperty
        {
            // Read and written only through the option store. CreateChildControls never consults
            // it.
            get { return GetOption(@"associatedJoinProperty", string.Empty); }
            set { SetOption(@"associatedJoinProperty", value, string.Empty); }
        }

        /// <summary>
        /// Gets or sets the default SmartObject property.
        /// </summary>
        /// <value>The default SmartObject property.</value>
        public string DefaultSOProperty
        {
            // Uses a plain "" default, which is the same value as string.Empty in the other
            // properties, so the getter behaves identically.
            get { return GetOption("DefaultSOProperty", ""); }
            set { SetOption("DefaultSOProperty", value, ""); }
        }

        /// <summary>
        /// The name of the Display SmartObject.
        /// </summary>
        public string DisplaySO
        {
            // Not read by CreateChildControls. The markup built here depends only on
            // DataSourceType, FixedListItems, the titles and the control state.
            get { return GetOption(@"displaySO", string.Empty); }
            set { SetOption(@"displaySO", value, string.Empty); }
        }


        /// <summary>
        /// The name of a list method to execute when retrieving list items for display.
        /// </summary>
        public string DisplayMethod
        {
            // Kept only as an option value. This class builds no list items from it.
            get { return GetOption(@"displayMethod", string.Empty); }
            set { SetOption(@"displayMethod", value, string.Empty); }
        }


        /// <summary>
        /// The field to use in the Associated View to filter the Value List that gets 
        /// displayed on the page.
        /// </summary>
        public string DisplayJoinProperty
        {
            // Stored and returned unchanged. No server-side markup depends on it.
            get { return GetOption(@"displayJoinProperty", string.Empty); }
            set { SetOption(@"displayJoinProperty", value, string.Empty); }
        }

        /// <summary>
        /// A display template for display items.
        /// </summary>
        public string DisplayTemplate
        {
            // An empty result means no template option has been set.
            get { return GetOption(@"displayTemplate", string.Empty); }
            set { SetOption(@"displayTemplate", value, string.Empty); }
        }


        /// <summary>
        /// The type of data source for the control.
        /// </summary>
        public string DataSourceType
        {
            // Compared case-insensitively against "static" in CreateChildControls, so "Static" or
            // "STATIC" also selects the fixed-list path. Any other value, including the empty
            // default, leads to the placeholder path.
            get { return GetOption(@"dataSourceType", string.Empty); }
            set { SetOption(@"dataSourceType", value, string.Empty); }
        }

        /// <summary>
        /// If DataSourceType are set to static, add items here per line.
        /// </summary>
        public string FixedListItems
        {
            // Parsed only when DataSourceType is "static". Text starting with '[' is tried as
            // JSON, for example [{"Display":"Red","Value":"R","IsDefault":true}]. Any other text,
            // or JSON that fails to parse, is read as an XML fragment instead.
            get { return GetOption(@"FixedListItems", string.Empty); }
            set { SetOption(@"FixedListItems", value, string.Empty); }
        }

        /// <summary>
        /// The Display property for the associated control values.
        /// </summary>
        public string Property
        {
            // Returned as stored. This class does not use it to build items.
            get { return GetOption(@"property", string.Empty); }
            set { SetOption(@"property", value, string.Empty); }
        }

        /// <summary>
        /// The Value property for the associated control values.
        /// </summary>
        public string ValueProperty
        {
            // Held in the option store with an empty default.
            get { return GetOption(@"valueProperty", string.Empty); }
            set { SetOption(@"valueProperty", value, string.Empty); }
        }

        /// <summary>
        /// The static values of the control.
        /// </summary>
        public string StaticValues
        {
            // Kept as an option. The static list items come from FixedListItems, not from this
            // value.
            get { return GetOption(@"staticValues", string.Empty); }
            set { SetOption(@"staticValues", value, string.Empty); }
        }

        /// <summary>
        /// The selected value when the Display values are static.
        /// </summary>
        public string SelectedValue
        {
            // Read and written only through the option store. CreateChildControls marks defaults
            // from StaticItem.IsDefault, not from this value.
            get { return GetOption(@"SelectedValue", string.Empty); }
            set { SetOption(@"SelectedValue", value, string.Empty); }
        }
        /// <summary>
        /// The delimiter used to separate multiple values.
        /// </summary>
        public string Delimiter
        {
            // CreateChildControls assigns this property to itself, so the getter's result, which
            // is an empty string when the option was never set, is passed to SetOption on every
            // build.
            get { return GetOption(@"delimiter", string.Empty); }
            set { SetOption(@"delimiter", value, string.Empty); }
        }

        /// <summary>
        /// The name of the field for the SmartObjectBinding. Normally this would be the name of the SmartProperty field that is bound to the SmartObject.
        /// </summary>
        public string Field
        {
            // Stored with an empty default and not read during child-control creation.
            get { return GetOption(@"field", string.Empty); }
            set { SetOption(@"field", value, string.Empty); }
        }

        /// <summary>
        /// The type of value that will be stored in the control.
        /// </summary>
        public string DataType
        {
            // Kept as an option string. No parsing or validation of the type name happens here.
            get { return GetOption(@"dataType", string.Empty); }
            set { SetOption(@"dataType", value, string.Empty); }
        }

        /// <summary>
        /// Gets or sets the source title.
        /// </summary>
        /// <value>
        /// The source title.
        /// </value>
        public string SourceTitle
        {
            // An empty title still produces a heading div. CreateChildControls only adds the
            // "hidden" class to it.
            get { return GetOption(@"sourceTitle", string.Empty); }
            set { SetOption(@"sourceTitle", value, string.Empty); }
        }

        /// <summary>
        /// Gets or sets the destination title.
        /// </summary>
        /// <value>
        /// The destination title.
        /// </value>
        public string DestinationTitle
        {
            // Treated the same way as SourceTitle: an empty value gives a destination heading with
            // the "hidden" class.
            get { return GetOption(@"destinationTitle", string.Empty); }
            set { SetOption(@"destinationTitle", value, string.Empty); }
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public string Value
        {
            // The option key "value" is the same text as the C# setter keyword, but here it is
            // only a string literal naming the option.
            get { return GetOption(@"value", string.Empty); }
            set { SetOption(@"value", value, string.Empty); }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Create the child controls
        /// </summary>
        protected override void CreateChildControls()
        {

            // Writes the size inline from the string forms of Height and Width. A height of 200px
            // and a width of 300px give "height:200px;width:300px;".
            Attributes.Add(@"style", $"height:{Height};width:{Width};");

            // Outer container. The source side, the button strip and the destination side are
            // added to it in that order, which fixes their order in the markup.
            PanelInternal pnlStyleWrapper = new PanelInternal()
            {
                CssClass = @"stylewrapper"
            };

            //source select panel
            PanelInternal pnlSelectSourceWrapper = new PanelInternal()
            {
                CssClass = @"selectSourceWrapper"
            };

            // source title heading
            HtmlGenericControlInternal sourceHeading = new HtmlGenericControlInternal()
            {
                TagName = @"div",
                InnerHtml = SourceTitle
            };
            // The heading is created in both cases, so the markup has the same structure whether
            // or not a title is set.
            if (string.IsNullOrEmpty(SourceTitle))
            {
                sourceHeading.Attributes.Add(@"class", @"sourcetitle hidden");
            }
            else
            {
                sourceHeading.Attributes.Add(@"class", @"sourcetitle");
            }

            //the option slection panel for the source items
            PanelInternal pnlOptionWrapperSource = new PanelInternal()
            {
                CssClass = @"optionwrapper"
            };

            // Items built in the static branch are added to this inner panel, not to its
            // optionwrapper parent.
            PanelInternal pnlOptionWrapperInnerSource = new PanelInternal()
            {
                CssClass = @"optioninnerwrapper"
            };

            //create the option value list panel
            PanelInternal pnlOptionGroupWrapperMapped = new PanelInternal()
            {
                CssClass = @"multiSelectSelect selectSource"
            };

            // The heading goes in before the option wrapper, so it comes first inside the source
            // list panel.
            pnlOptionGroupWrapperMapped.Controls.Add(sourceHeading);
            pnlOptionGroupWrapperMapped.Controls.Add(pnlOptionWrapperSource);

            // Nesting: multiSelectSelect selectSource > optionwrapper > optioninnerwrapper. This
            // inner panel is where source items land.
            pnlOptionWrapperSource.Controls.Add(pnlOptionWrapperInnerSource);

            // The source column is assembled bottom-up and only then attached to the style
            // wrapper.
            pnlSelectSourceWrapper.Controls.Add(pnlOptionGroupWrapperMapped);

            // The source side is the first child of the style wrapper.
            pnlStyleWrapper.Controls.Add(pnlSelectSourceWrapper);

            //buttons panel

            PanelInternal pnlButtonWrapper = new PanelInternal()
            {
                CssClass = @"buttonWrapper"
            };

            //create option group select all button
            HtmlGenericControlInternal btnOptionGroupSelectAll = new HtmlGenericControlInternal()
            {
                TagName = @"a",
            };
            // The four anchors are told apart only by their first class name (buttonAll,
            // buttonOne, buttonOneBack, buttonAllBack). Each one shares hoverbtn and gets a
            // localized title.
            btnOptionGroupSelectAll.Attributes.Add(@"class", @"buttonAll hoverbtn");
            // The title text comes from the AddAll resource string for the current resource
            // culture.
            btnOptionGroupSelectAll.Attributes.Add(@"title", Properties.MultiChoice.AddAll);
            // A type attribute of "button" is set on an anchor element, alongside the class and
            // title.
            btnOptionGroupSelectAll.Attributes.Add(@"type", @"button");

            //create option group select one button
            HtmlGenericControlInternal btnOptionGroupSelectOne = new HtmlGenericControlInternal()
            {
                TagName = @"a",
            };
            // Same pattern as the add-all anchor, with the buttonOne class and the AddSelection
            // title.
            btnOptionGroupSelectOne.Attributes.Add(@"class", @"buttonOne hoverbtn");
            // Looked up through the generated resource class in this file.
            btnOptionGroupSelectOne.Attributes.Add(@"title", Properties.MultiChoice.AddSelection);
            // Each button anchor gets the same three attributes.
            btnOptionGroupSelectOne.Attributes.Add(@"type", @"button");

            //create option group select one back button
            HtmlGenericControlInternal btnOptionGroupSelectOneBack = new HtmlGenericControlInternal()
            {
                TagName = @"a",
            };

            // Removal counterpart of the single-add anchor, titled from the RemoveSelection
            // resource.
            btnOptionGroupSelectOneBack.Attributes.Add(@"class", @"buttonOneBack hoverbtn");
            // Looked up in the same resource set as the other titles.
            btnOptionGroupSelectOneBack.Attributes.Add(@"title", Properties.MultiChoice.RemoveSelection);
            // Same type attribute as the other three anchors.
            btnOptionGroupSelectOneBack.Attributes.Add(@"type", @"button");

            //create option group select all back button
            HtmlGenericControlInternal btnOptionGroupSelectAllBack = new HtmlGenericControlInternal()
            {
                TagName = @"a",
            };
            // Removal counterpart of add-all, titled from the RemoveAll resource.
            btnOptionGroupSelectAllBack.Attributes.Add(@"class", @"buttonAllBack hoverbtn");
            // Looked up in the same resource set as the other titles.
            btnOptionGroupSelectAllBack.Attributes.Add(@"title", Properties.MultiChoice.RemoveAll);
            // Completes the same attribute set used on the other buttons.
            btnOptionGroupSelectAllBack.Attributes.Add(@"type", @"button");

            //add controls to the buttons panel
            pnlButtonWrapper.Controls.Add(btnOptionGroupSelectAll);
            // Buttons are appended in the order: add all, add one, remove one, remove all. That
            // sequence is their order in the markup.
            pnlButtonWrapper.Controls.Add(btnOptionGroupSelectOne);
            // Third in the strip, after the two add buttons.
            pnlButtonWrapper.Controls.Add(btnOptionGroupSelectOneBack);
            // Last of the four anchors.
            pnlButtonWrapper.Controls.Add(btnOptionGroupSelectAllBack);

            //add the button panel to the stlye wrapper panel
            pnlStyleWrapper.Controls.Add(pnlButtonWrapper);

            //destination select panel
            PanelInternal pnlSelectDestinationWrapper = new PanelInternal()
            {
                CssClass = @"selectDestinationWrapper"
            };

            //destination title heading
            HtmlGenericControlInternal destinationHeading = new HtmlGenericControlInternal()
            {
                TagName = @"div",
                InnerHtml = DestinationTitle
            };
            // Mirrors the source-title handling. An empty destination title yields
            // "destinationtitle hidden".
            if (string.IsNullOrEmpty(DestinationTitle))
            {
                // The hidden heading still carries the empty title as its inner HTML.
                destinationHeading.Attributes.Add(@"class", @"destinationtitle hidden");
            }
            else
            {
                // Only a non-empty title gets the plain class.
                destinationHeading.Attributes.Add(@"class", @"destinationtitle");
            }

            //the option panel for the destination items
            PanelInternal pnlOptionWrapperDestination = new PanelInternal()
            {
                CssClass = @"optionwrapper"
            };

            // Destination items from the static branch are appended here, in the same order as
            // their source copies.
            PanelInternal pnlOptionWrapperInnerDestination = new PanelInternal()
            {
                CssClass = @"optioninnerwrapper"
            };

            //create the option value list panel
            PanelInternal pnlOptionGroupWrapperValues = new PanelInternal()
            {
                CssClass = @"multiSelectSelect selectDestination"
            };

            // The heading precedes the option wrapper, matching the source side.
            pnlOptionGroupWrapperValues.Controls.Add(destinationHeading);
            // The destination list's wrapper follows its heading.
            pnlOptionGroupWrapperValues.Controls.Add(pnlOptionWrapperDestination);

            // Inner panel nested in optionwrapper, as on the source side.
            pnlOptionWrapperDestination.Controls.Add(pnlOptionWrapperInnerDestination);

            // The destination column is attached to its select wrapper.
            pnlSelectDestinationWrapper.Controls.Add(pnlOptionGroupWrapperValues);

            // The destination side is appended last, after the button strip.
            pnlStyleWrapper.Controls.Add(pnlSelectDestinationWrapper);

            // Only an exact "static" (ignoring case) enters this branch. Every other value,
            // including empty, goes to the placeholder branch.
            if (DataSourceType.Equals(@"static", StringComparison.InvariantCultureIgnoreCase))
            {
                // With an empty FixedListItems, the static path adds no items at all, and no
                // placeholders are added either.
                if(!string.IsNullOrEmpty(FixedListItems))
                {
                    // The reader wraps the whole text. The JSON attempt below parses the string
                    // itself and never reads from this reader, so the XML fallback still starts at
                    // the first character.
                    using (StringReader stringReader = new StringReader(FixedListItems))
                    {
                        // Starts true and is cleared when the text does not start with '[' or when
                        // deserialization throws ArgumentException. The XML path runs whenever it
                        // ends up false.
                        bool bIsJson = true;

                        List<StaticItem> _listitems = null;

                        // Only text whose first character is '[' is tried as JSON. Leading
                        // whitespace before the bracket sends the text straight to the XML path.
                        if (FixedListItems.StartsWith(@"["))
                        {
                            JavaScriptSerializer serializer = new JavaScriptSerializer();

                            try
                            {
                                // Each array element maps to a StaticItem, whose Display, Value
                                // and IsDefault members are read in the loop below.
                                _listitems = serializer.Deserialize<List<StaticItem>>(FixedListItems);
                            }
                            catch (ArgumentException)
                            {
                                // Malformed JSON, for example "[abc", lands here. The same text is
                                // then read as an XML fragment, where "[abc" becomes a single text
                                // item.
                                bIsJson = false;
                            }

                            if (bIsJson == true)
                            {
                                // Shared counter for the data-mapping-id attribute. It increases
                                // once per item, so three items get ids 0, 1 and 2 on both sides.
                                int i = 0;

                                foreach (StaticItem staticitem in _listitems)
                                {
                                    HtmlGenericControlInternal htmlOptionsmapped = new HtmlGenericControlInternal();
                                    HtmlGenericControlInternal htmlOptionsvalue = new HtmlGenericControlInternal();

                                    // Default items get the additional classes "selected" and
                                    // "dontloadonleftside" on their source copy. Their destination
                                    // copy is hidden like every other item.
                                    if (staticitem.IsDefault == true)
                                    {
                                        htmlOptionsmapped.Attributes.Add(@"class", @"option hoverdiv selected dontloadonleftside");
                                    }
                                    else
                                    {
                                        // Non-default source items keep only the option and
                                        // hoverdiv classes.
                                        htmlOptionsmapped.Attributes.Add(@"class", @"option hoverdiv ");
                                    }
                                    // Every destination copy starts hidden, whatever the IsDefault
                                    // value.
                                    htmlOptionsvalue.Attributes.Add(@"class", @"option hoverdiv hidden");

                                    // The display text is set through InnerText, so it is written
                                    // as text rather than markup.
                                    htmlOptionsmapped.InnerText = staticitem.Display;
                                    htmlOptionsmapped.Attributes.Add(@"data-value", staticitem.Value);
                                    // The same index is written on the source and destination
                                    // copies, which pairs them with each other.
                                    htmlOptionsmapped.Attributes.Add(@"data-mapping-id", i.ToString());
                                    htmlOptionsmapped.Attributes.Add(@"data-display", staticitem.Display);
                                    // Boolean.ToString gives "True" or "False", so the attribute
                                    // carries those capitalized strings.
                                    htmlOptionsmapped.Attributes.Add(@"data-default", staticitem.IsDefault.ToString());
                                    // A tabIndex of -1 keeps each item out of the sequential tab
                                    // order.
                                    htmlOptionsmapped.Attributes.Add(@"tabIndex", @"-1");
                                    htmlOptionsmapped.TagName = @"div";

                                    // The source copy is appended to the source inner panel in
                                    // array order.
                                    pnlOptionWrapperInnerSource.Controls.Add(htmlOptionsmapped);

                                    // The destination copy repeats all of the source copy's data
                                    // attributes, but its class list is always "option hoverdiv
                                    // hidden".
                                    htmlOptionsvalue.InnerText = staticitem.Display;

                                    htmlOptionsvalue.Attributes.Add(@"data-value", staticitem.Value);
                                    htmlOptionsvalue.Attributes.Add(@"data-mapping-id", i.ToString());
                                    htmlOptionsvalue.Attributes.Add(@"data-display", staticitem.Display);
                                    htmlOptionsvalue.Attributes.Add(@"data-default", staticitem.IsDefault.ToString());
                                    htmlOptionsvalue.Attributes.Add(@"tabIndex", @"-1");
                                    htmlOptionsvalue.TagName = @"div";

                                    // Appended in the same order as the source copies, so
                                    // positions match across the two lists.
                                    pnlOptionWrapperInnerDestination.Controls.Add(htmlOptionsvalue);


                                    i++;
                                }
                            }
                        }
                        else
                        {
                            // Text not starting with '[' skips JSON entirely.
                            bIsJson = false;
                        }

                        if (bIsJson == false)
                        {
                            // Fragment conformance lets the text have several top-level nodes, or
                            // bare text, without a single root element.
                            XmlReaderSettings xmlSettings = new XmlReaderSettings();
                            xmlSettings.ConformanceLevel = ConformanceLevel.Fragment;

                            // The counter restarts at 0 for the XML path.
                            int i = 0;

                            using (XmlReader xmlReader = XmlReader.Create(stringReader, xmlSettings))
                            {

                                // Walks every node. Only Text nodes become items, so element tags,
                                // whitespace-only nodes and CDATA sections are skipped.
                                while (xmlReader.Read())
                                {
                                    XmlNodeType nType = xmlReader.NodeType;
                                    // Each text node is one item. For "<i>A</i><i>B</i>" this
                                    // yields A with id 0 and B with id 1, while plain text without
                                    // tags yields a single item.
                                    if (nType == XmlNodeType.Text)
                                    {
                                        HtmlGenericControlInternal htmlOptionsmapped = new HtmlGenericControlInternal();
                                        HtmlGenericControlInternal htmlOptionsvalue = new HtmlGenericControlInternal();

                                        // Items from XML never get the "selected" or data-default
                                        // markers, because this path has no IsDefault flag.
                                        htmlOptionsmapped.Attributes.Add(@"class", @"option hoverdiv ");
                                        // The content is set first as encoded HTML and then again
                                        // through InnerText, both from the same node text.
                                        htmlOptionsmapped.InnerHtml = HttpUtility.HtmlEncode(xmlReader.Value);
                                        htmlOptionsmapped.InnerText = xmlReader.Value;
                                        // The node text serves as both the data-value and the
                                        // visible label. This path writes no separate data-display
                                        // attribute.
                                        htmlOptionsmapped.Attributes.Add(@"data-value", xmlReader.Value);
                                        // Same pairing rule as the JSON path: both copies carry
                                        // the current counter value.
                                        htmlOptionsmapped.Attributes.Add(@"data-mapping-id", i.ToString());
                                        htmlOptionsmapped.Attributes.Add(@"tabIndex", @"-1");
                                        htmlOptionsmapped.TagName = @"div";

                                        // The source copy goes in first, then its hidden
                                        // destination twin.
                                        pnlOptionWrapperInnerSource.Controls.Add(htmlOptionsmapped);

                                        // The destination copy is hidden, as in the JSON path.
                                        htmlOptionsvalue.Attributes.Add(@"class", @"option hoverdiv hidden");
                                        htmlOptionsvalue.InnerHtml = HttpUtility.HtmlEncode(xmlReader.Value);
                                        htmlOptionsvalue.InnerText = xmlReader.Value;
                                        htmlOptionsvalue.Attributes.Add(@"data-value", xmlReader.Value);
                                        htmlOptionsvalue.Attributes.Add(@"data-mapping-id", i.ToString());
                                        htmlOptionsvalue.Attributes.Add(@"tabIndex", @"-1");
                                        htmlOptionsvalue.TagName = @"div";

                                        // Appended in step with the source list.
                                        pnlOptionWrapperInnerDestination.Controls.Add(htmlOptionsvalue);


                                        // Advances only after a text node, so skipped nodes leave
                                        // no gaps in the ids.
                                        i++;
                                    }
                                }
                            }
                        }
                    }
                }
             }
            else
            {
                // dummy data if data source isn't bound
                if (State != ControlState.Rendering)
                {
                    // Runs for i = 1 to 5, giving exactly five placeholders. Each is formatted
                    // from DummyDataValueTextFormat with its index.
                    for (int i = 1; i < 6; i++)
                    {
                        // Placeholders go only into the source list, and they carry no data
                        // attributes or tabIndex.
                        HtmlGenericControlInternal htmlOptionsmapped = new HtmlGenericControlInternal();

                        htmlOptionsmapped.Attributes.Add(@"class", @"option hoverdiv ");
                        // The index is passed as the single format argument, so a format such as
                        // "Value {0}" yields "Value 1" through "Value 5".
                        htmlOptionsmapped.InnerHtml = string.Format(SourceCode.Forms.Controls.Web.ControlPack.Properties.MultiChoice.DummyDataValueTextFormat, i);
                        htmlOptionsmapped.TagName = @"div";
                        pnlOptionWrapperInnerSource.Controls.Add(htmlOptionsmapped);
                    }
                }
            }

            // Design state adds a script that calls loadWidget and disables the control.
            if (State == ControlState.Design)
            {
                // The call text is fixed and is emitted as the inner content of a script element.
                HtmlGenericControlInternal isRuntimeScript = new HtmlGenericControlInternal()
                {
                    TagName = @"script",
                    InnerHtml = @"SourceCode.Forms.Controls.Web.ControlPack.MultiChoice.loadWidget();"
                };

                // Added before the style wrapper, so the script comes ahead of the list markup
                // among this control's children.
                Controls.Add(isRuntimeScript);

                // Set to false only in design state. In other states this method leaves Enabled
                // unchanged.
                Enabled = false;
            }

            // The whole two-list structure is attached as a single child.
            Controls.Add(pnlStyleWrapper);

            // For compatibility, the Delimiter option is written back once from the server so that it is always present
            Delimiter = Delimiter;

            //create the Disable overlay
            PanelInternal pnlDisableOverlay = new PanelInternal()
            {
                CssClass = @"disable-overlay"
            };

            // The overlay is added after the style wrapper, so it follows the lists in the markup.
            Controls.Add(pnlDisableOverlay);

            // Runs last, after all child controls have been added.
            base.CreateChildControls();
        }

        #endregion

    }

        #region AutoGeneratedResourceDesigner

namespace Properties {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    // This class was auto-generated by the StronglyTypedResourceBuilder
    // class via a tool like ResGen or Visual Studio.
    // To add or remove a member, edit your .ResX file then rerun ResGen
    // with the /str option, or rebuild your VS project.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class MultiChoice {
        
        /// <summary>
        /// Starts null and is filled on the first read of ResourceManager. Every later read returns
        /// the same instance.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Stays null unless Culture is set. A null culture makes ResourceManager.GetString use the
        /// current thread's UI culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        /// <summary>
        /// Internal constructor. Every member is static, so the class is used without an instance.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal MultiChoice() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // A reference check against null decides whether to build the manager. It happens
                // once per field value, not on every lookup.
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must match the embedded resource name in this assembly, or
                    // every GetString call fails to find its resources.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SourceCode.Forms.Controls.Web.ControlPack.Properties.MultiChoice", typeof(MultiChoice).Assembly);
                    // The new manager is built in a local variable before being stored in the
                    // static field.
                    resourceMan = temp;
                }
                // Returns the cached manager.
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                // Returns whatever was last assigned, or null if nothing was.
                return resourceCulture;
            }
            set {
                // Affects every later property lookup in this class, because each one passes
                // resourceCulture to GetString.
                resourceCulture = value;
            }
        }
        
        /// <summary>
        /// Used as the title of the add-all button. GetString returns null if the key is absent
        /// from the resources.
        /// </summary>
        internal static string AddAll {
            get {
                // Each property uses its own name as the resource key, so a key renamed in the
                // resources needs a matching change here.
                return ResourceManager.GetString("AddAll", resourceCulture);
            }
        }
        
        /// <summary>
        /// Supplies the title of the single-add button.
        /// </summary>
        internal static string AddSelection {
            get {
                return ResourceManager.GetString("AddSelection", resourceCulture);
            }
        }
        
        /// <summary>
        /// Like every property below, this one fetches a fresh string on each read. Only the
        /// ResourceManager is cached.
        /// </summary>
        internal static string AssociatedJoinPropertyLabelText {
            get {
                return ResourceManager.GetString("AssociatedJoinPropertyLabelText", resourceCulture);
            }
        }
        
        internal static string AssociationMethodLabelText {
            get {
                return ResourceManager.GetString("AssociationMethodLabelText", resourceCulture);
            }
        }
        
        internal static string AssociationSOLabelText {
            get {
                return ResourceManager.GetString("AssociationSOLabelText", resourceCulture);
            }
        }
        
        internal static string ChildJoinPropertyLabelText {
            get {
                return ResourceManager.GetString("ChildJoinPropertyLabelText", resourceCulture);
            }
        }
        
        internal static string ConditionalStylesLabelText {
            get {
                return ResourceManager.GetString("ConditionalStylesLabelText", resourceCulture);
            }
        }
        
        internal static string ControlDisplayName {
            get {
                return ResourceManager.GetString("ControlDisplayName", resourceCulture);
            }
        }
        
        internal static string ControlNameLabelText {
            get {
                return ResourceManager.GetString("ControlNameLabelText", resourceCulture);
            }
        }
        
        internal static string DataSourceCategoryText {
            get {
                return ResourceManager.GetString("DataSourceCategoryText", resourceCulture);
            }
        }
        
        internal static string DataSourceTypeLabelText {
            get {
                return ResourceManager.GetString("DataSourceTypeLabelText", resourceCulture);
            }
        }
        
        internal static string DataTypeLabelText {
            get {
                return ResourceManager.GetString("DataTypeLabelText", resourceCulture);
            }
        }
        
        internal static string DefaultSOPropertyLabelText {
            get {
                return ResourceManager.GetString("DefaultSOPropertyLabelText", resourceCulture);
            }
        }
        
        internal static string DelimiterLabelText {
            get {
                return ResourceManager.GetString("DelimiterLabelText", resourceCulture);
            }
        }
        
        internal static string DestinationTitleInitialValue {
            get {
                return ResourceManager.GetString("DestinationTitleInitialValue", resourceCulture);
            }
        }
        
        internal static string DestinationTitleLabelText {
            get {
                return ResourceManager.GetString("DestinationTitleLabelText", resourceCulture);
            }
        }
        
        internal static string DetailCategoryText {
            get {
                return ResourceManager.GetString("DetailCategoryText", resourceCulture);
            }
        }
        
        internal static string DisplayCategoryText {
            get {
                return ResourceManager.GetString("DisplayCategoryText", resourceCulture);
            }
        }
        
        internal static string DisplayFieldLabelText {
            get {
                return ResourceManager.GetString("DisplayFieldLabelText", resourceCulture);
            }
        }
        
        internal static string DisplayJoinPropertyLabelText {
            get {
                return ResourceManager.GetString("DisplayJoinPropertyLabelText", resourceCulture);
            }
        }
        
        internal static string DisplayMethodLabelText {
            get {
                return ResourceManager.GetString("DisplayMethodLabelText", resourceCulture);
            }
        }
        
        internal static string DisplaySOLabelText {
            get {
                return ResourceManager.GetString("DisplaySOLabelText", resourceCulture);
            }
        }
        
        internal static string DisplayTemplateLabelText {
            get {
                return ResourceManager.GetString("DisplayTemplateLabelText", resourceCulture);
            }
        }
        
        internal static string DisplayTypeLabelText {
            get {
                return ResourceManager.GetString("DisplayTypeLabelText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Used as a composite format with the placeholder index as its only argument. A format
        /// with a placeholder index above {0} makes string.Format throw.
        /// </summary>
        internal static string DummyDataValueTextFormat {
            get {
                return ResourceManager.GetString("DummyDataValueTextFormat", resourceCulture);
            }
        }
        
        internal static string FieldLabelText {
            get {
                return ResourceManager.GetString("FieldLabelText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Fetched through the same culture-aware lookup as the other labels.
        /// </summary>
        internal static string FixedListItemsLabelText {
            get {
                return ResourceManager.GetString("FixedListItemsLabelText", resourceCulture);
            }
        }
        
        internal static string GeneralCategoryText {
            get {
                return ResourceManager.GetString("GeneralCategoryText", resourceCulture);
            }
        }
        
        internal static string HeightLabelText {
            get {
                return ResourceManager.GetString("HeightLabelText", resourceCulture);
            }
        }
        
        internal static string IsEnabledLabelText {
            get {
                return ResourceManager.GetString("IsEnabledLabelText", resourceCulture);
            }
        }
        
        internal static string IsReadOnlyLabelText {
            get {
                return ResourceManager.GetString("IsReadOnlyLabelText", resourceCulture);
            }
        }
        
        internal static string IsVisibleLabelText {
            get {
                return ResourceManager.GetString("IsVisibleLabelText", resourceCulture);
            }
        }
        
        internal static string ParentControlLabelText {
            get {
                return ResourceManager.GetString("ParentControlLabelText", resourceCulture);
            }
        }
        
        internal static string ParentJoinPropertyLabelText {
            get {
                return ResourceManager.GetString("ParentJoinPropertyLabelText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Supplies the title of the remove-all button.
        /// </summary>
        internal static string RemoveAll {
            get {
                return ResourceManager.GetString("RemoveAll", resourceCulture);
            }
        }
        
        /// <summary>
        /// Supplies the title of the single-remove button.
        /// </summary>
        internal static string RemoveSelection {
            get {
                return ResourceManager.GetString("RemoveSelection", resourceCulture);
            }
        }
        
        /// <summary>
        /// Looked up with the current resourceCulture, like every other string here.
        /// </summary>
        internal static string SourceTitleInitialValue {
            get {
                return ResourceManager.GetString("SourceTitleInitialValue", resourceCulture);
            }
        }
        
        internal static string SourceTitleLabelText {
            get {
                return ResourceManager.GetString("SourceTitleLabelText", resourceCulture);
            }
        }
        
        internal static string StylesLabelText {
            get {
                return ResourceManager.GetString("StylesLabelText", resourceCulture);
            }
        }
        
        internal static string TabIndexLabelText {
            get {
                return ResourceManager.GetString("TabIndexLabelText", resourceCulture);
            }
        }
        
        internal static string ValuePropertyLabelText {
            get {
                return ResourceManager.GetString("ValuePropertyLabelText", resourceCulture);
            }
        }
        
        /// <summary>
        /// Last resource lookup in the class. It follows the same key-equals-name pattern.
        /// </summary>
        internal static string WidthLabelText {
            get {
                return ResourceManager.GetString("WidthLabelText", resourceCulture);
            }
        }
    }
}

#endregion
}
