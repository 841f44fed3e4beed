/*
 * Renders an HTML property editor whose rows come from an XML source of Prop and Event elements,
 * grouped by their category attribute. Setting Source, Data or ClientControlID calls SetDefaults;
 * once all three are set, it copies the stored values for the selected control from Data into
 * Value and Display elements of Source. GenerateControlXML then builds the child controls in
 * order: a header, one category control per category holding one item per property or event (or a
 * no-properties message), and a footer, or an error item when any step has recorded text in
 * _errors. The nested controls derive from PropertyGrid and read the owning grid's ReadOnly flag,
 * ClientID and client control ID through a stored parent reference. Render writes the children in
 * that order, and OnPreRender registers a startup script that builds the client-side grid object.
 */
using System;
using System.Collections;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Xml;
using SourceCode.Forms.Utilities;

namespace SourceCode.Forms
{
    /// <summary>
    /// A web PropertyGrid control
    /// </summary>
    public class PropertyGrid : Control, INamingContainer
    {
        #region Members

        /// <summary>
        /// Property-definition XML; SetDefaults may replace it with a copy holding merged values,
        /// and GenerateControlXML requires it to be non-empty.
        /// </summary>
        private string _source = "";
        /// <summary>
        /// Stored-values XML holding Control elements; read only by SetDefaults.
        /// </summary>
        private string _data = "";
        /// <summary>
        /// id of the Control element in Data whose values are merged; also written into the
        /// editors' ClientControlID attributes.
        /// </summary>
        private string _clientControlID = "";
        private string _imagePath = "";
        /// <summary>
        /// Becomes the footer's ID and the suffix of its help span id, ClientID + "_foot".
        /// </summary>
        private string _footerID = "foot";
        private int _width = 400;
        /// <summary>
        /// When true, every item renders as plain text and the footer writes nothing.
        /// </summary>
        private bool _isreadonly = false;
        /// <summary>
        /// Numbers category IDs cat0, cat1, ... in the order categories load; only the owning
        /// grid's counter is advanced, through _parentControl.
        /// </summary>
        private int catcounter;
        /// <summary>
        /// Category name to category control; a repeated name makes Add throw.
        /// </summary>
        private Hashtable _htCat = new Hashtable();
        /// <summary>
        /// Item controlid (ClientID + "_" + id) to item control; a repeated controlid makes Add
        /// throw.
        /// </summary>
        private Hashtable _htItem = new Hashtable();
        /// <summary>
        /// Script registered in OnPreRender; the grid's constructor call is appended to whatever it
        /// already holds.
        /// </summary>
        private StringBuilder _addtionalScript = new StringBuilder();
        /// <summary>
        /// Collected error markup. When it is non-empty after building, an ErrorItem takes the
        /// footer's place; SetDefaults writes here too, so a failed merge also shows up.
        /// </summary>
        private StringBuilder _errors = new StringBuilder();
        private string _emptyColor = "LightGrey";
        private string _populatedColor = "Black";
        /// <summary>
        /// When a Prop has a checkbindings attribute, the Prop is shown only if that value equals
        /// this flag.
        /// </summary>
        private bool _showBindings = false;

        #endregion Members

        #region Encapsulated Controls

        /// <summary>
        /// The top header of the PropertyGrid
        /// </summary>
        private class PropertyGridHeader : PropertyGrid
        {
            /// <summary>
            /// Owning grid; the nested controls read its ClientID, ReadOnly and other fields rather
            /// than their own inherited ones, which stay at defaults.
            /// </summary>
            private PropertyGrid _parentControl;

            public PropertyGridHeader(PropertyGrid Parent)
            {
                this._parentControl = Parent;
            }

            protected override void Render(HtmlTextWriter writer)
            {
                // The header's own ID becomes "active" at render time; the div it writes uses the
                // owning grid's ClientID instead.
                this.ID = "active";
                // Editable mode opens two divs, the outer PGC and the inner PGC_CONTAINER, and
                // PropertyGridFooter writes the two matching closing tags.
                if (this._parentControl.ReadOnly)
                {
                    writer.Write("<div id=\"Readonly_{0}\" class=\"PGC_READONLY\">", this._parentControl.ClientID);
                }
                else
                {
                    writer.Write("<div id=\"{0}\" class=\"PGC\"><div class=\"PGC_CONTAINER\">", this._parentControl.ClientID);
                }
            }
        }

        /// <summary>
        /// The bottom footer of the PropertyGrid
        /// </summary>
        private class PropertyGridFooter : PropertyGrid
        {
            private PropertyGrid _parentControl;

            public PropertyGridFooter(PropertyGrid Parent)
            {
                this._parentControl = Parent;
            }

            protected override void OnLoad(EventArgs e)
            {
                base.OnLoad(e);
                // Set when the footer loads, so the ID is the grid's _footerID, "foot" unless
                // changed.
                ID = this._parentControl._footerID;
            }

            protected override void Render(HtmlTextWriter writer)
            {
                // Closes the container div, adds the help footer with span id ClientID + "_foot"
                // (e.g. "pg_foot"), then closes the outer div; in read-only mode nothing is
                // written.
                if (!_parentControl.ReadOnly)
                {
                    writer.Write("</div><div class=\"PGI_FOOTER PGC_DOT\"><span id=\"{0}_{1}\"><span>Help</span></span></div></div>", this._parentControl.ClientID, this._footerID);
                }
            }
        }

        /// <summary>
        /// A category grouping of proeprties
        /// </summary>
        private class PropertyGridCategory : PropertyGrid
        {
            private string catname;
            private PropertyGrid _parentControl;

            public PropertyGridCategory(PropertyGrid Parent)
            {
                this._parentControl = Parent;
            }

            #region Public Properties

            /// <summary>
            /// Gets or Sets the category name
            /// </summary>
            public string CategoryName
            {
                get { return this.catname; }
                set { this.catname = value; }
            }

            #endregion Public Properties

            protected override void Render(HtmlTextWriter writer)
            {
                // The output holds the HTML-encoded name as a heading, and the category's item
                // controls are written right after it.
                writer.Write("<div class=\"PGC_HEAD PGC_DOT\"><span>{0}</span></div>", HttpUtility.HtmlEncode(this.CategoryName), this.ClientID, this._parentControl.ClientID);
                this.RenderChildren(writer);
            }

            protected override void OnLoad(EventArgs e)
            {
                base.OnLoad(e);
                // Post-increments the owning grid's counter, so categories get cat0, cat1, ... in
                // load order; OnPreRender later strips this ID back to its number.
                ID = "cat" + this._parentControl.catcounter++;
            }
        }

        /// <summary>
        /// An item in a category
        /// </summary>
        private class PropertyGridItem : PropertyGrid
        {
            private PropertyGrid _parentControl;
            /// <summary>
            /// The Prop or Event element this row edits; SetDefaults may have added Value and
            /// Display children to it.
            /// </summary>
            private XmlNode _xmlProp;

            /// <summary>
            /// Markup id, ClientID + "_" + the node's id attribute, set by CreateCategories before
            /// the item is added.
            /// </summary>
            internal string controlid;

            public PropertyGridItem(PropertyGrid Parent, XmlNode XMLProp)
            {
                this._parentControl = Parent;
                this._xmlProp = XMLProp;
            }

            #region Private Methods

            /// <summary>
            /// Returns "" for a missing attribute, so callers cannot tell it apart from an empty
            /// one.
            /// </summary>
            private string GetAttributeFromNode(string AttibuteToGet)
            {
                if (this._xmlProp.Attributes[AttibuteToGet] == null)
                {
                    return "";
                }
                else
                {
                    return this._xmlProp.Attributes[AttibuteToGet].Value;
                }
            }

            /// <summary>
            /// Reads the last child whenever there is any child. With
            /// &lt;Value&gt;1&lt;/Value&gt;&lt;Display&gt;One&lt;/Display&gt;, the order
            /// SetDefaults appends them to a bare Prop, this returns "One"; with no children it
            /// returns "".
            /// </summary>
            private string GetValueFromNode()
            {
                if (this._xmlProp.FirstChild != null)
                {
                    return this._xmlProp.LastChild.InnerText;
                }
                return "";
            }

            /// <summary>
            /// Prefers the Value child and otherwise takes the first child. For the same
            /// Value/Display pair this returns "1"; with no children it returns "".
            /// </summary>
            private string GetDisplayValueFromNode()
            {
                XmlElement ValueElement = (XmlElement)this._xmlProp.SelectSingleNode("Value");
                if (ValueElement != null)
                {
                    return ValueElement.InnerText;
                }

                if (this._xmlProp.FirstChild != null)
                {
                    return this._xmlProp.FirstChild.InnerText;
                }
                return "";
            }

            private void RenderEditor(HtmlTextWriter writer)
            {
                // When the whole grid is read-only, every type renders alike, as text from
                // GetDisplayValueFromNode.
                if (this._parentControl.ReadOnly)
                {
                    writer.Write("<div class=\"PGI_READONLY_VALUE\"><span title=\"{1}\"><span id=\"{0}\">{1}</span></span></div>", HttpUtility.HtmlEncode(this.controlid), HttpUtility.HtmlEncode(this.GetDisplayValueFromNode()), this._parentControl.ClientID);
                }
                else
                {
                    // Convert.ToBoolean reads a per-item ReadOnly of "true" or "false" in any
                    // case; any other non-empty text throws FormatException, which nothing here
                    // catches.
                    if ((this.GetAttributeFromNode("ReadOnly") != "" && Convert.ToBoolean(this.GetAttributeFromNode("ReadOnly"))) || this._parentControl.ReadOnly)
                    {
                        writer.Write("<div class=\"PGI_VALUE\"><span title=\"{1}\"><span id=\"{0}\">{1}</span></span></div>", HttpUtility.HtmlEncode(this.controlid), HttpUtility.HtmlEncode(this.GetValueFromNode()), this._parentControl.ClientID);
                        return;
                    }

                    // Drop-downs: SelectionText supplies the option texts and SelectionValue, if
                    // given, the option values, both split on "|". Events default to this type
                    // with the texts "Exposed|Hidden".
                    if (this.GetAttributeFromNode("type") == "drop")
                    {
                        string[] Entry = this.GetAttributeFromNode("SelectionText").Split("|".ToCharArray());
                        string[] Values = this.GetAttributeFromNode("SelectionValue").Split("|".ToCharArray());
                        string _display = "";
                        string _vallist = this.GetValueFromNode();

                        // An empty stored value shows the DropDownSelect resource text in the
                        // span.
                        if (string.IsNullOrEmpty(_vallist))
                        {
                            _display = Resources.ViewDesigner_Properties.ResourceManager.GetString("DropDownSelect");
                        }
                        else
                        {
                            // The last matching entry wins; if no entry matches, the display stays
                            // empty.
                            for (int j = 0; j < Entry.Length; j++)
                            {
                                if (Entry[j] == _vallist)
                                {
                                    // The stored text is the display text, so it is matched
                                    // against the entries, as the options below are.
                                    _display = HttpUtility.HtmlEncode(Entry[j]);
                                }
                            }
                        }

                        // The span shows the chosen text; ServerID carries the node's id and
                        // EmptyText the placeholder text for client code.
                        writer.Write("<div class=\"PGI_VALUE\"><div class=\"PGI_BORDER\"><span id=\"{0}\" ServerID=\"{3}\" ClientControlID=\"{4}\" EmptyText=\"{5}\">{1}</span>", HttpUtility.HtmlEncode(this.controlid), _display, this._parentControl.ClientID, HttpUtility.HtmlEncode(this.GetAttributeFromNode("id")), HttpUtility.HtmlEncode(this._parentControl._clientControlID), Resources.ViewDesigner_Properties.ResourceManager.GetString("DropDownSelect"));

                        // The select's name is the node's id attribute and its id is "Input_" +
                        // controlid.
                        writer.Write("<select class=\"controls\" name=\"{4}\" id=\"Input_{1}\">", this._parentControl.ClientID, HttpUtility.HtmlEncode(this.controlid), this._parentControl._clientControlID, this.GetAttributeFromNode("additionalAtt"), HttpUtility.HtmlEncode(this.GetAttributeFromNode("id")), this.GetAttributeFromNode("addevent"), Resources.ViewDesigner_Properties.ResourceManager.GetString("DropDownSelect"));

                        bool selected = false;

                        // Without SelectionText no entry options are written, leaving only the
                        // placeholder option below.
                        if (this.GetAttributeFromNode("SelectionText") != "")
                        {
                            for (int j = 0; j < Entry.Length; j++)
                            {
                                string _val = "";
                                try
                                {
                                    // Without SelectionValue each option's value is its text. When
                                    // SelectionValue has fewer parts than SelectionText, the
                                    // IndexOutOfRangeException from Values[j] is caught and the
                                    // text is used, so texts "A|B|C" with values "1|2" give values
                                    // 1, 2 and C.
                                    _val = this.GetAttributeFromNode("SelectionValue") == "" ? Entry[j] : Values[j];
                                }
                                catch
                                {
                                    _val = Entry[j];
                                }

                                // The selected option is matched on display text, like the span
                                // above.
                                if (Entry[j] == this.GetValueFromNode())
                                {//<option value="value">display</option>
                                    writer.Write("<option value=\"{1}\" selected=\"selected\">{0}</option>", HttpUtility.HtmlEncode(Entry[j]), HttpUtility.HtmlEncode(_val));
                                    selected = true;
                                }
                                else
                                {
                                    writer.Write("<option value=\"{1}\">{0}</option>", HttpUtility.HtmlEncode(Entry[j]), HttpUtility.HtmlEncode(_val));
                                }
                            }
                        }

                        // The placeholder option with value -1 always comes last and is
                        // preselected only when no entry matched the stored value. With texts
                        // "Exposed|Hidden", value "Hidden" selects Hidden, while value "Other"
                        // selects the placeholder.
                        if (selected)
                        {
                            writer.Write("<option value=\"-1\">{0}</option>", Resources.ViewDesigner_Properties.ResourceManager.GetString("DropDownSelect"));
                        }
                        else
                        {
                            writer.Write("<option value=\"-1\" selected=\"selected\">{0}</option>", Resources.ViewDesigner_Properties.ResourceManager.GetString("DropDownSelect"));
                        }
                        writer.Write("</select></div></div>");
                        return;
                    }
                    else if (this.GetAttributeFromNode("type") == "coll")
                    {
                        // Collection editor: the span shows the CollClick prompt when empty and
                        // "(Collection)" otherwise, never the value itself. The second span marks
                        // the button with type="coll" for client code.
                        writer.Write("<div class=\"PGI_POPUP\"><span id=\"{0}\" ServerID=\"{3}\" ClientControlID=\"{5}\">{4}</span>", HttpUtility.HtmlEncode(this.controlid), this.GetValueFromNode(), this._parentControl.ClientID, HttpUtility.HtmlEncode(this.GetAttributeFromNode("id")), this.GetValueFromNode() == "" ? Resources.ViewDesigner_Properties.ResourceManager.GetString("CollClick") : "(Collection)", HttpUtility.HtmlEncode(this._parentControl._clientControlID));
                        writer.Write("</div><div><span class=\"PGI_IMG\" type=\"coll\">...</span></div>", this._parentControl.ClientID, this._parentControl._clientControlID, this._parentControl._width, this.GetAttributeFromNode("id"), this.controlid, this._parentControl._imagePath, this.GetAttributeFromNode("friendlyname"), this.GetAttributeFromNode("additionalAtt"));
                        return;
                    }
                    else if (this.GetAttributeFromNode("type") == "scripteditor")
                    {
                        // Script editor: like the collection editor, but a filled value shows the
                        // CustomScriptEntered resource.
                        writer.Write("<div class=\"PGI_POPUP\"><span id=\"{0}\" ServerID=\"{3}\" ClientControlID=\"{5}\">{4}</span>", HttpUtility.HtmlEncode(this.controlid), this.GetValueFromNode(), this._parentControl.ClientID, HttpUtility.HtmlEncode(this.GetAttributeFromNode("id")), this.GetValueFromNode() == "" ? Resources.ViewDesigner_Properties.ResourceManager.GetString("CollClick") : Resources.ViewDesigner_Properties.ResourceManager.GetString("CustomScriptEntered"), HttpUtility.HtmlEncode(this._parentControl._clientControlID), this._parentControl._width, this._parentControl._imagePath, this.GetAttributeFromNode("friendlyname"), this.GetAttributeFromNode("additionalAtt"), this.GetAttributeFromNode("runtimeconstr"), this.GetAttributeFromNode("displaydefault"), this.GetAttributeFromNode("script"), Resources.ViewDesigner_Properties.ResourceManager.GetString("CollClick"));
                        writer.Write("</div><div><span class=\"PGI_IMG\" type=\"ScriptEditor\">...</span></div>", this._parentControl.ClientID, this._parentControl._clientControlID, this._parentControl._width, this.GetAttributeFromNode("id"), this.controlid, this._parentControl._imagePath, this.GetAttributeFromNode("friendlyname"), this.GetAttributeFromNode("additionalAtt"), this.GetAttributeFromNode("runtimeconstr"), this.GetAttributeFromNode("displaydefault"), this.GetAttributeFromNode("script"), Resources.ViewDesigner_Properties.ResourceManager.GetString("CollClick"));
                        return;
                    }
                    else if (this.GetAttributeFromNode("type") == "control")
                    {
                        // Control picker: a filled value is shown HTML-encoded.
                        writer.Write("<div class=\"PGI_POPUP\"><span id=\"{0}\" ServerID=\"{3}\" ClientControlID=\"{5}\">{4}</span>", HttpUtility.HtmlEncode(this.controlid), this.GetValueFromNode(), this._parentControl.ClientID, HttpUtility.HtmlEncode(this.GetAttributeFromNode("id")), this.GetValueFromNode() == "" ? Resources.ViewDesigner_Properties.ResourceManager.GetString("CollClick") : HttpUtility.HtmlEncode(this.GetValueFromNode()), HttpUtility.HtmlEncode(this._parentControl._clientControlID), this.GetValueFromNode() != "" ? this._populatedColor : this._emptyColor, this._parentControl._clientControlID, this._parentControl._width, this._parentControl._imagePath, this.GetAttributeFromNode("friendlyname"), this.GetAttributeFromNode("additionalAtt"), this.GetAttributeFromNode("runtimeconstr"), this.GetAttributeFromNode("displaydefault"), this.GetAttributeFromNode("script"), Resources.ViewDesigner_Properties.ResourceManager.GetString("CollClick"));
                        writer.Write("</div><div><span class=\"PGI_IMG\" type=\"control\">...</span></div>", this._parentControl.ClientID, this._parentControl._clientControlID, this._parentControl._width, this.GetAttributeFromNode("id"), this.controlid, this._parentControl._imagePath, this.GetAttributeFromNode("friendlyname"), this.GetAttributeFromNode("additionalAtt"), this.GetAttributeFromNode("runtimeconstr"), this.GetAttributeFromNode("displaydefault"), this.GetAttributeFromNode("script"), Resources.ViewDesigner_Properties.ResourceManager.GetString("CollClick"));
                        return;
                    }
                    else if (this.GetAttributeFromNode("type") == "3rd")
                    {
                        // Custom-values editor: a filled value shows the CustomValuesEntered
                        // resource.
                        writer.Write("<div class=\"PGI_POPUP\"><span id=\"{0}\" ServerID=\"{3}\" ClientControlID=\"{5}\">{4}</span>", HttpUtility.HtmlEncode(this.controlid), this.GetValueFromNode(), this._parentControl.ClientID, HttpUtility.HtmlEncode(this.GetAttributeFromNode("id")), this.GetValueFromNode() == "" ? Resources.ViewDesigner_Properties.ResourceManager.GetString("CollClick") : Resources.ViewDesigner_Properties.ResourceManager.GetString("CustomValuesEntered"), this.GetValueFromNode() != "" ? this._populatedColor : this._emptyColor, this._parentControl._clientControlID, this._parentControl._width, this._parentControl._imagePath, this.GetAttributeFromNode("friendlyname"), this.GetAttributeFromNode("additionalAtt"), this.GetAttributeFromNode("runtimeconstr"), this.GetAttributeFromNode("displaydefault"), this.GetAttributeFromNode("script"), Resources.ViewDesigner_Properties.ResourceManager.GetString("CollClick"));
                        writer.Write("</div><div><span class=\"PGI_IMG\" type=\"3rd\">...</span></div>", this._parentControl.ClientID, this._parentControl._clientControlID, this._parentControl._width, this.GetAttributeFromNode("id"), this.controlid, this._parentControl._imagePath, this.GetAttributeFromNode("friendlyname"), this.GetAttributeFromNode("additionalAtt"), this.GetAttributeFromNode("runtimeconstr"), this.GetAttributeFromNode("displaydefault"), this.GetAttributeFromNode("script"), Resources.ViewDesigner_Properties.ResourceManager.GetString("CollClick"));
                        return;
                    }
                    else if (this.GetAttributeFromNode("type") == "complex")
                    {
                        // Complex editor: the span shows GetDisplayValueFromNode's text, empty
                        // when the node has no children. The button span passes the ServerControl,
                        // id and InitializeServerControl attributes to client code.
                        writer.Write("<div class=\"PGI_POPUP\"><span id=\"{0}\" ServerID=\"{3}\" ClientControlID=\"{5}\">{4}</span>", HttpUtility.HtmlEncode(this.controlid), this.GetValueFromNode(), this._parentControl.ClientID, HttpUtility.HtmlEncode(this.GetAttributeFromNode("id")), HttpUtility.HtmlEncode(this.GetDisplayValueFromNode()), string.IsNullOrEmpty(this.GetValueFromNode()) ? this._emptyColor : this._populatedColor, this._parentControl._clientControlID, this._parentControl._width, this._parentControl._imagePath, this.GetAttributeFromNode("friendlyname"), this.GetAttributeFromNode("additionalAtt"), this.GetAttributeFromNode("runtimeconstr"), this.GetAttributeFromNode("displaydefault"), this.GetAttributeFromNode("script"), Resources.ViewDesigner_Properties.ResourceManager.GetString("CollClick"));
                        writer.Write("</div><div><span class=\"PGI_IMG\" type=\"complex\" ServerControl=\"{0}\" ServerID=\"{1}\" InitializeServerControl=\"{2}\">...</span></div>", HttpUtility.HtmlEncode(this.GetAttributeFromNode("ServerControl")), HttpUtility.HtmlEncode(this.GetAttributeFromNode("id")), HttpUtility.HtmlEncode(this.GetAttributeFromNode("InitializeServerControl")));
                        return;
                    }
                    else
                    {
                        string RenderKeyScript = "";
                        string AttVal = "";

                        AttVal = this.GetAttributeFromNode("type");
                        if (AttVal != "")
                        {
                            if (AttVal == "int")
                            {
                                RenderKeyScript = "HandleIntKey";
                            }
                            else
                            {
                                RenderKeyScript = "HandleKey";
                            }
                        }
                        else
                        {
                            RenderKeyScript = "HandleKey";
                        }

                        // Any other type, including none, gets a text editor; an empty value shows
                        // the EnterText resource, which EmptyText also hands to client code.
                        writer.Write("<div class=\"PGI_VALUE\"><div class=\"PGI_BORDER\"><span id=\"{0}\" ServerID=\"{3}\" ClientControlID=\"{4}\" EmptyText=\"{5}\">{1}</span>", HttpUtility.HtmlEncode(this.controlid), this.GetValueFromNode() == "" ? Resources.ViewDesigner_Properties.ResourceManager.GetString("EnterText") : HttpUtility.HtmlEncode(this.GetValueFromNode()), this._parentControl.ClientID, HttpUtility.HtmlEncode(this.GetAttributeFromNode("id")), HttpUtility.HtmlEncode(this._parentControl._clientControlID), Resources.ViewDesigner_Properties.ResourceManager.GetString("EnterText"));

                        // An empty value is written as "&nbsp;" so the input is not blank; only
                        // placeholders 2, 6 and 7 of the arguments are used.
                        writer.Write("<input id=\"Input_{2}\" type=\"text\" {7} value=\"{6}\"/>", this._parentControl.ClientID, RenderKeyScript, HttpUtility.HtmlEncode(this.controlid), this._parentControl._clientControlID, this.GetAttributeFromNode("additionalAtt"), this.GetAttributeFromNode("runtimeconstr"), this.GetValueFromNode() == "" ? "&nbsp;" : HttpUtility.HtmlEncode(this.GetValueFromNode()), this.GetAttributeFromNode("inputlength") == "" ? "" : "maxlength=\"" + HttpUtility.HtmlEncode(this.GetAttributeFromNode("inputlength")) + "\"", Resources.ViewDesigner_Properties.ResourceManager.GetString("EnterText"));

                        writer.Write("</div></div>");
                    }
                }
            }

            #endregion Private Methods
            protected override void Render(HtmlTextWriter writer)
            {
                // A display attribute of "false" in any case hides the whole row, name and editor;
                // a missing or other value shows it.
                if (this.GetAttributeFromNode("display").ToUpper() != "FALSE")
                {
                    if (this._parentControl.ReadOnly)
                    {
                        // Read-only rows repeat the name as a title tooltip.
                        writer.Write("<div class=\"PGI_NOWRAP\"><div class=\"PGI_READONLY_NAME\" title=\"{3}\"><span>{0}</span></div>", HttpUtility.HtmlEncode(this.GetAttributeFromNode("friendlyname")), this._parentControl.ClientID, this.controlid, HttpUtility.HtmlEncode(this.GetAttributeFromNode("friendlyname")));
                    }
                    else
                    {
                        // Editable rows carry the HelpText attribute for the client-side help.
                        writer.Write("<div><div class=\"PGI_NAME\" HelpText=\"{3}\" title=\"Click for help\"><span>{0}</span></div>", HttpUtility.HtmlEncode(this.GetAttributeFromNode("friendlyname")), this._parentControl.ClientID, this.controlid, HttpUtility.HtmlEncode(this.GetAttributeFromNode("HelpText")));
                    }
                    this.RenderEditor(writer);
                    // Closes the row div opened above.
                    writer.Write("</div>");
                }
            }
        }

        /// <summary>
        /// Shows an error trapped on the server
        /// </summary>
        private class ErrorItem : PropertyGrid
        {
            private PropertyGrid _parentControl;

            public ErrorItem(PropertyGrid Parent)
            {
                this._parentControl = Parent;
            }

            protected override void Render(HtmlTextWriter writer)
            {
                // Writes the fixed text "Err" in place of the footer.
                writer.Write("Err", this._parentControl.ClientID);
            }
        }

        /// <summary>
        /// Shows a label that there is no control selected
        /// </summary>
        private class MessageItem : PropertyGrid
        {
            private PropertyGrid _parentControl;

            public MessageItem(PropertyGrid Parent)
            {
                this._parentControl = Parent;
            }

            protected override void Render(HtmlTextWriter writer)
            {
                // Shows the ErrNoPropAvail resource text; the PGH_ class suffix is the grid's
                // ClientID.
                writer.Write("<div class=\"PGH PGH_{1}\"><b>{0}</b><br>", Resources.ViewDesigner_Properties.ResourceManager.GetString("ErrNoPropAvail"), this._parentControl.ClientID);
                writer.Write("</div>");
            }
        }

        #endregion Encapsulated Controls

        #region Public Methods

        /// <summary>
        /// Output is exactly the child controls in the order GenerateControlXML added them; nothing
        /// is written if it was never called.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            this.RenderChildren(writer);
        }

        protected override void OnPreRender(EventArgs e)
        {
            // Each entry is a quoted id with the grid prefix removed: for grid ClientID "pg",
            // category "pg_cat0" gives '0' and item controlid "pg_Text" gives 'Text'.
            ArrayList _catList = new ArrayList();
            foreach (DictionaryEntry entry in this._htCat)
            {
                PropertyGridCategory cat = entry.Value as PropertyGridCategory;
                _catList.Add("'" + cat.ClientID.Replace(this.ClientID + "_cat", string.Empty) + "'");
            }

            ArrayList _itemList = new ArrayList();
            foreach (DictionaryEntry entry in this._htItem)
            {
                PropertyGridItem item = entry.Value as PropertyGridItem;
                _itemList.Add("'" + item.controlid.Replace(this.ClientID + "_", string.Empty) + "'");
            }
            // For ClientID "pg" this appends pg = new PropertyGrid('pg');, assigning a script
            // variable named after the ClientID, which must therefore be a valid script
            // identifier.
            _addtionalScript.Append(string.Format("{0} = new PropertyGrid('{0}');", this.ClientID));
            // Keyed by type and ClientID, so a second registration under the same key in one
            // request is ignored; true wraps the text in script tags.
            this.Page.ClientScript.RegisterStartupScript(typeof(PropertyGrid), this.ClientID, _addtionalScript.ToString(), true);

            base.OnPreRender(e);
        }

        #endregion Public Methods

        #region Public Properties

        [
        DefaultValue(false),
        Category("Data")
        ]
        /// <summary>
        /// The Source XML
        /// </summary>
        public string Source
        {
            get { return this._source; }
            // Reruns SetDefaults, so reading Source back can return the merged XML rather than the
            // assigned text.
            set { _source = value; this.SetDefaults(); }
        }

        [
        DefaultValue(false),
        Category("Setup")
        ]
        /// <summary>
        /// The web server path to the required images
        /// </summary>
        public string ImagePath
        {
            get { return this._imagePath; }
            set { _imagePath = value; }
        }

        [
        DefaultValue(400),
        Category("Appearance")
        ]
        /// <summary>
        /// The width
        /// </summary>
        public int Width
        {
            get { return this._width; }
            set { _width = value; }
        }

        [
        DefaultValue(false),
        Category("Behavior")
        ]
        /// <summary>
        /// The Read Only Property
        /// </summary>
        public bool ReadOnly
        {
            // Read at render time by the nested controls, so it may be set before or after
            // GenerateControlXML.
            get { return _isreadonly; }
            set { _isreadonly = value; }
        }

        [
        DefaultValue(false),
        Category("Data")
        ]
        /// <summary>
        /// Results Data
        /// </summary>
        public string Data
        {
            get { return this._data; }
            // Like Source, Data and ClientControlID rerun SetDefaults; the merge takes place when
            // the last of the three is set, and again whenever one is reset.
            set { _data = value; this.SetDefaults(); }
        }

        [
        DefaultValue(false),
        Category("Data")
        ]
        /// <summary>
        /// The ID of the selected control
        /// </summary>
        public string ClientControlID
        {
            get { return this._clientControlID; }
            set { _clientControlID = value; this.SetDefaults(); }
        }

        [
        DefaultValue(false),
        Category("Behavior")
        ]
        ///<summary>
        ///Should Key Values for bound proeprties be shown
        ///</summary>

        public bool ShowBindings
        {
            get { return this._showBindings; }
            // Read by CreateCategories, so it has to be set before GenerateControlXML.
            set { _showBindings = value; }
        }


        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// Generates the basic control XML 
        /// </summary>
        public void GenerateControlXML()
        {
            // Builds categories from Source, as GenerateControlXML(true).
            GenerateControlXML(true);
        }

      
        public void GenerateControlXML(bool propGridEnabled)
        {
            // Throws before any control is added when Source is empty.
            if (string.IsNullOrEmpty(this._source))
            {
                throw new ArgumentNullException("Source", Resources.ViewDesigner_Properties.ResourceManager.GetString("ErrSetProp"));
            }

            // The header is always the first child. Call once per instance: a second call adds
            // another header, and _htCat.Add then throws on the repeated category names, recording
            // an error that replaces the footer.
            this.Controls.Add(new PropertyGridHeader(this));
            if (propGridEnabled)
            {
                try
                {
                    // Parse failures are stored in _errors instead of thrown; CreateCategories
                    // records its own failures and returns early.
                    XmlDocument _xmlDoc = XmlHelper.CreateXmlDocument(this._source);
                    CreateCategories(_xmlDoc);
                }
                catch (Exception ex)
                {
                    _errors.Append(string.Format("<br><b>{0}</b><br>{1}", "XML FORMATTING ERROR:", ex.Message));
                }
            }
            else
            {
                // Shows the no-properties message in place of categories.
                CreateEmptyControl();
            }
                

            // Any text in _errors, including from an earlier SetDefaults, replaces the footer with
            // ErrorItem; categories built before a failure still render.
            if (string.IsNullOrEmpty(_errors.ToString()))
            {
                this.Controls.Add(new PropertyGridFooter(this));
            }
            else
            {
                this.Controls.Add(new ErrorItem(this));
            }
        }

        /// <summary>
        /// Groups the Prop and Event elements by category into a table of tables, fills in default
        /// attributes, and only then creates the category and item controls. A missing required
        /// attribute or an exception records an error and returns at once, so no later node is
        /// read; if this happens in the first two loops, no category control exists.
        /// </summary>
        private void CreateCategories(XmlDocument xmlCat)
        {
            string category = "";
            string id = "";

            try
            {
                Hashtable _tbl = new Hashtable();
                // GetElementsByTagName finds Prop elements at any depth, not only under the root.
                XmlNodeList _propList = xmlCat.GetElementsByTagName("Prop");

                for (int i = 0; i < _propList.Count; i++)
                {
                    try
                    {
                        bool isBinding = true;
                        // Without checkbindings the Prop is always kept. With it, the value must
                        // read as a boolean and match ShowBindings, so checkbindings="true" shows
                        // only when ShowBindings is true. A non-boolean value throws
                        // FormatException, which the outer catch records before returning.
                        if (_propList[i].Attributes["checkbindings"] != null)
                        {
                            try
                            {
                                if (Convert.ToBoolean(_propList[i].Attributes["checkbindings"].Value) != this._showBindings)
                                {
                                    isBinding = false;
                                }
                            }
                            catch (NullReferenceException)
                            {
                                isBinding = true;
                            }
                        }

                        if (isBinding) // Dont show things that are not bindings
                        {
                            // Get the category
                            if (_propList[i].Attributes["category"] != null)
                            {
                                category = _propList[i].Attributes["category"].Value;
                            }
                            else
                            {
                                // The message quotes OuterXml with its leading "<" trimmed. The
                                // return ends the whole build, skipping later props, all events
                                // and all control creation.
                                _errors.Append(string.Format("<br><b>{0}</b><br>{1}", "PROPERTY INITIALIZE ERROR:", "Missing category attribute ->" + _propList[i].OuterXml.Trim("<".ToCharArray())));
                                return;
                            }

                            // Get the Id
                            if (_propList[i].Attributes["id"] != null)
                            {
                                id = _propList[i].Attributes["id"].Value;
                            }
                            else
                            {
                                _errors.Append(string.Format("<br><b>{0}</b><br>{1}", "PROPERTY INITIALIZE ERROR:", "Missing id attribute ->" + _propList[i].OuterXml.Trim("<".ToCharArray())));
                                return;
                            }

                            // Get the Friendlyname
                            if (_propList[i].Attributes["friendlyname"] == null)
                            {
                                _errors.Append(string.Format("<br><b>{0}</b><br>{1}", "PROPERTY INITIALIZE ERROR:", "Missing friendly name attribute ->" + _propList[i].OuterXml.Trim("<".ToCharArray())));
                                return;
                            }

                            // A missing additionalAtt is built from the category, propertyid,
                            // replace and rtevent attributes plus a prop type marker, so
                            // category="General" with replace="x" gives
                            // "category|General~replace|x~type|prop~". It is added to the parsed
                            // document only, not to Source.
                            if (_propList[i].Attributes["additionalAtt"] == null)
                            {
                                string Atts =
                                this.GetAttributeFromNode(_propList[i], "category,propertyid,replace,rtevent") + "type|prop~";

                                XmlAttribute Item = xmlCat.CreateAttribute("additionalAtt");
                                Item.Value = Atts;
                                _propList[i].Attributes.Append(Item);
                            }

                            // Category name maps to a table of id to node, created on first use of
                            // the category.
                            Hashtable _cattbl = _tbl[category] as Hashtable;
                            if (_cattbl == null)
                            {
                                _tbl[category] = _cattbl = new Hashtable();
                            }

                            // Props and Events share the per-category tables, so a repeated id
                            // within one category, from either kind, makes Add throw
                            // ArgumentException; the catch below records it and ends the build.
                            _cattbl.Add(id, _propList[i]);
                        }
                    }
                    catch (Exception ex)
                    {
                        _errors.Append(string.Format("<br><b>{0}</b><br>{1}", "PROPERTY INITIALIZE ERROR:", ex.Message));
                        return;
                    }
                }

                // Events skip the checkbindings test and are always listed.
                XmlNodeList _eventList = xmlCat.GetElementsByTagName("Event");

                for (int i = 0; i < _eventList.Count; i++)
                {
                    try
                    {
                        // Get the category
                        if (_eventList[i].Attributes["category"] != null)
                        {
                            category = _eventList[i].Attributes["category"].Value;
                        }
                        else
                        {
                            _errors.Append(string.Format("<br><b>{0}</b><br>{1}", "EVENT INITIALIZE ERROR:", "Missing category attribute ->" + _eventList[i].OuterXml.Trim("<".ToCharArray())));
                            return;
                        }

                        // Get the Id
                        if (_eventList[i].Attributes["id"] != null)
                        {
                            id = _eventList[i].Attributes["id"].Value;
                        }
                        else
                        {
                            _errors.Append(string.Format("<br><b>{0}</b><br>{1}", "EVENT INITIALIZE ERROR:", "Missing id attribute ->" + _eventList[i].OuterXml.Trim("<".ToCharArray())));
                            return;
                        }

                        // Get the Friendlyname
                        if (_eventList[i].Attributes["friendlyname"] == null)
                        {
                            _errors.Append(string.Format("<br><b>{0}</b><br>{1}", "EVENT INITIALIZE ERROR:", "Missing friendly name attribute ->" + _eventList[i].OuterXml.Trim("<".ToCharArray())));
                            return;
                        }

                        // A missing type and SelectionText default to a drop-down offering Exposed
                        // and Hidden.
                        if (_eventList[i].Attributes["type"] == null)
                        {
                            XmlAttribute tAtt = xmlCat.CreateAttribute("type");
                            tAtt.Value = "drop";
                            _eventList[i].Attributes.Append(tAtt);
                        }
                        if (_eventList[i].Attributes["SelectionText"] == null)
                        {
                            XmlAttribute tAtt = xmlCat.CreateAttribute("SelectionText");
                            tAtt.Value = "Exposed|Hidden";
                            _eventList[i].Attributes.Append(tAtt);
                        }

                        // For example, event="Click" with friendlyname="On click" gives
                        // "event|Click~friendlyname|On click~type|event~".
                        if (_eventList[i].Attributes["additionalAtt"] == null)
                        {
                            string Atts =
                            this.GetAttributeFromNode(_eventList[i], "event,oninit,tofire,friendlyname,isscript")
                                + "type|event~";

                            XmlAttribute Item = xmlCat.CreateAttribute("additionalAtt");
                            Item.Value = Atts;
                            _eventList[i].Attributes.Append(Item);
                        }

                        Hashtable _cattbl = _tbl[category] as Hashtable;
                        if (_cattbl == null)
                        {
                            _tbl[category] = _cattbl = new Hashtable();
                        }

                        _cattbl.Add(id, _eventList[i]);
                    }
                    catch (Exception ex)
                    {
                        _errors.Append(string.Format("<br><b>{0}</b><br>{1}", "EVENT INITIALIZE ERROR:", ex.Message));
                        return;
                    }
                }

                // Hashtable enumeration order is not defined, so categories, and items within
                // them, need not appear in XML order.
                foreach (DictionaryEntry entry in _tbl)
                {
                    try
                    {
                        PropertyGridCategory PropCat = new PropertyGridCategory(this);
                        PropCat.CategoryName = entry.Key.ToString();

                        Controls.Add(PropCat);
                        this._htCat.Add(entry.Key.ToString(), PropCat);

                        foreach (DictionaryEntry entryItem in entry.Value as Hashtable)
                        {
                            try
                            {
                                PropertyGridItem PropItem = new PropertyGridItem(this, entryItem.Value as XmlNode);

                                // Uses the grid's ClientID at this moment, e.g. "pg_Text" for id
                                // "Text". The same id under two categories yields the same
                                // controlid, so _htItem.Add throws and the catch records an ITEM
                                // CREATE ERROR.
                                PropItem.controlid = this.ClientID + "_" + entryItem.Key;

                                PropCat.Controls.Add(PropItem);
                                this._htItem.Add(PropItem.controlid.ToString(), PropItem);
                            }
                            catch (Exception ex)
                            {
                                _errors.Append(string.Format("<br><b>{0}</b><br>{1}", "ITEM CREATE ERROR:", ex.Message));
                                return;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _errors.Append(string.Format("<br><b>{0}</b><br>{1}", "CATEGORY CREATE ERROR:", ex.Message));
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                _errors.Append(string.Format("<br><b>{0}</b><br>{1}", "GRID CREATE ERROR:", ex.Message));
            }
        }

        private void CreateEmptyControl()
        {
            // Reached when GenerateControlXML is called with propGridEnabled false.
            MessageItem MessageItem = new MessageItem(this);
            this.Controls.Add(MessageItem);
        }
        /// <summary>
        /// Updates the source control with the input data
        /// </summary>
        private void SetDefaults()
        {
            // Does nothing until Source, Data and ClientControlID are all non-empty, so the three
            // may be set in any order.
            if (!string.IsNullOrEmpty(this._source) && !string.IsNullOrEmpty(this._data) && !string.IsNullOrEmpty(this._clientControlID))
            {
                // Get the source
                try
                {
                    // new XmlDocument
                    XmlDocument _xmlDoc = XmlHelper.CreateXmlDocument(this._source);
                    XmlDocument _xmlData = XmlHelper.CreateXmlDocument(this._data);

                    // Get the selected id
                    XmlElement _xmlEntry = (XmlElement)_xmlData.SelectSingleNode("//Control[@id=" + XmlHelper.XPathParameterEncode(this._clientControlID) + "]");

                    // Only the first Control element anywhere in Data whose id matches
                    // ClientControlID is used; with none, Source stays as it was.
                    if (_xmlEntry != null)
                    {
                        // Each Prop child names its target through its key attribute; a Prop
                        // without key throws NullReferenceException, caught below as a DATA
                        // INITIALIZE ERROR.
                        XmlNodeList _xmlList = _xmlEntry.SelectNodes("Prop");
                        for (int i = 0; i < _xmlList.Count; i++)
                        {
                            // Targets are Prop children of a root element named Properties. An
                            // empty result gives null at [0], and that data Prop is skipped.
                            XmlNodeList _xmlListSource = _xmlDoc.SelectNodes("Properties/Prop[@id=" + XmlHelper.XPathParameterEncode(_xmlList[i].Attributes["key"].Value) + "]");
                            if (_xmlListSource[0] != null)
                            {
                                #region Setdefault value

                                // For <Prop key="Text"><Value>a</Value><Display>A</Display></Prop>
                                // in Data, the source Prop with id "Text" gets Value "a" and
                                // Display "A".
                                XmlElement _xmlSourceEntry = (XmlElement)_xmlListSource[0].SelectSingleNode("Value");
                                if (_xmlSourceEntry != null)
                                {
                                    // The first child of the data Prop supplies Value and its last
                                    // child supplies Display, so one child fills both. With no
                                    // children FirstChild is null and the merge ends with an
                                    // error.
                                    _xmlSourceEntry.InnerText = _xmlList[i].FirstChild.InnerText;
                                }
                                else
                                {
                                    // New Value and Display elements are appended at the end,
                                    // Value first; this order decides what the item's
                                    // GetValueFromNode and GetDisplayValueFromNode read later.
                                    _xmlSourceEntry = _xmlDoc.CreateElement("Value");
                                    _xmlSourceEntry.InnerText = _xmlList[i].FirstChild.InnerText;
                                    _xmlListSource[0].AppendChild(_xmlSourceEntry);
                                }

                                #endregion Setdefault value

                                #region Set default Display value

                                XmlElement _xmlSourceEntryDisplay = (XmlElement)_xmlListSource[0].SelectSingleNode("Display");
                                if (_xmlSourceEntryDisplay != null)
                                {
                                    _xmlSourceEntryDisplay.InnerText = _xmlList[i].LastChild.InnerText;
                                }
                                else
                                {
                                    _xmlSourceEntryDisplay = _xmlDoc.CreateElement("Display");
                                    _xmlSourceEntryDisplay.InnerText = _xmlList[i].LastChild.InnerText;
                                    _xmlListSource[0].AppendChild(_xmlSourceEntryDisplay);
                                }

                                #endregion Set default Display value
                            }
                        }

                        // Written straight to the field, so SetDefaults is not rerun; a later
                        // merge updates the existing Value and Display elements with the same
                        // text.
                        this._source = _xmlDoc.OuterXml;
                    }
                }
                catch (Exception ex)
                {
                    // The error goes into _errors, so the next GenerateControlXML ends with
                    // ErrorItem; Source keeps its earlier text because the assignment above was
                    // not reached.
                    _errors.Append(string.Format("<br><b>{0}</b><br>{1}", "DATA INITIALIZE ERROR:", ex.Message));
                }
            }
        }

        /// <summary>
        /// Concatenates "name|value~" for each listed attribute present on the node, lower-casing
        /// the name and skipping absent ones; with none present it returns "". Values are copied as
        /// they are, so a value containing "|" or "~" runs into the separators.
        /// </summary>
        private string GetAttributeFromNode(XmlNode Node, string AttibuteToGet)
        {
            string retVal = "";
            string[] Atts = AttibuteToGet.Split(",".ToCharArray());

            for (int i = 0; i < Atts.Length; i++)
            {
                if (Node.Attributes[Atts[i]] != null)
                {
                    retVal += Atts[i].ToString().ToLower() + "|" + Node.Attributes[Atts[i]].Value + "~";
                }
            }

            return retVal;
        }

        #endregion Private Methods
    }
}
