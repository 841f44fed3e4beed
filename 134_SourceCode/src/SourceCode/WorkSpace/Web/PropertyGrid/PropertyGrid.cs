/*
 * Renders a property editor for one design-time control as an XML envelope: a Load part holds
 * client script, and a Data part holds HTML in CDATA. The caller sets Source, the control's
 * definition XML. Once Data and ClientControlID are also set, SetDefaults copies saved values into
 * Source. The caller then calls GenerateControlXML, which parses Source into category and item
 * child controls, grouped by category name and id. OnPreRender adds the client constructor call to
 * the script buffer, and Render writes the envelope around the children. After the Source check
 * nothing is thrown; problems collect in the _errors buffer, and a non-empty buffer swaps the
 * footer for an error panel.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using System.Xml;

namespace SourceCode.WorkSpace.Web.PropertyGrid
{
    /// <summary>
    /// Acts as a naming container, so child ClientIDs are prefixed with this grid's ClientID. The
    /// nested header, category, item, footer, error and message classes all derive from it, write
    /// their own markup, and reach the parent grid's private fields through _parentControl.
    /// </summary>
    public class PropertyGrid : System.Web.UI.Control, System.Web.UI.INamingContainer
    {
        #region Members

        /// <summary>
        /// Holds the definition XML as set; SetDefaults later replaces it with the merged document
        /// it produces.
        /// </summary>
        private string _source = "";
        /// <summary>
        /// XML of saved values; it is only read by SetDefaults.
        /// </summary>
        private string _data = "";
        /// <summary>
        /// Matched against the id attribute of Control elements in Data, and passed to the client
        /// edit functions as the target control.
        /// </summary>
        private string _clientControlID = "";
        /// <summary>
        /// Prefixed directly before "More.png" with no separator added, so a non-empty value needs
        /// its own trailing slash.
        /// </summary>
        private string _imagePath = "";
        /// <summary>
        /// ID the footer takes during its Load phase.
        /// </summary>
        private string _footerID = "foot";

        private bool _isreadonly = false;

        /// <summary>
        /// Not used for layout here; it is passed as a bare number into the client
        /// DisplayCollection and SetDefaults calls.
        /// </summary>
        private int _width = 300;

        /// <summary>
        /// Hover background of editable value cells, written as a hex triple. LightSteelBlue gives
        /// R 176, G 196, B 222, which formats as "#B0C4DE".
        /// </summary>
        private System.Drawing.Color selcolor = System.Drawing.Color.LightSteelBlue;

        /// <summary>
        /// Running counters shared by all children. Categories number their IDs "cat0", "cat1" and
        /// so on as they load, and items take ClientID + "_0", "_1" as they are created.
        /// </summary>
        private int catcounter = 0;
        private int itemcounter = 0;

        /// <summary>
        /// Category controls keyed by category name and item controls keyed by their controlid.
        /// CreateCategories fills both, and OnPreRender reads them.
        /// </summary>
        private System.Collections.Hashtable _htCat = new System.Collections.Hashtable();
        private System.Collections.Hashtable _htItem = new System.Collections.Hashtable();

        /// <summary>
        /// Becomes the body of the client createObject function. OnPreRender appends to it, so
        /// anything added after Render has run never reaches the page.
        /// </summary>
        private System.Text.StringBuilder _addtionalScript = new System.Text.StringBuilder();
        /// <summary>
        /// Accumulates HTML-formatted error fragments from SetDefaults and CreateCategories. Any
        /// content makes GenerateControlXML add the error panel instead of the footer.
        /// </summary>
        private System.Text.StringBuilder _errors = new System.Text.StringBuilder();

        /// <summary>
        /// Compared with each Prop's checkbindings attribute to decide which properties are listed.
        /// </summary>
        private bool _showBindings = false;
        /// <summary>
        /// Text colours for values that are empty and for values that are filled in.
        /// </summary>
        private string _emptyColor = "LightGrey";
        private string _populatedColor = "Black";

        #endregion

        #region Overrides

        /// <summary>
        /// Writes the outer envelope. The Load element names the XML key and type. The Script block
        /// declares a variable named after the ClientID and defines createObject from the script
        /// buffer. The Data block wraps the rendered children in a div that carries this ClientID.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            bool Designmode = false;

            // The key Info/Data is the path of the Data element written below, inside this Info
            // root.
            writer.Write("<Info><Load><XMLKey>Info/Data</XMLKey><Type>PropGrid</Type>");

            //Script
            writer.Write("<Script><![CDATA[");
            // Example: for ClientID "pg1" the script reads "var pg1 = null;function
            // createObject(){pg1 = new PropertyGrid('pg1');}", so the client object exists only
            // after createObject runs.
            writer.Write("var " + this.ClientID + " = null;");
            writer.Write("function createObject(){" + _addtionalScript.ToString() + "}");
            writer.Write("]]></Script>");

            writer.Write("</Load><Data><![CDATA[");
            // Designmode is fixed at false here, so the div always carries the padding style.
            writer.Write(@"<div id=""{0}""{1}>", this.ClientID, Designmode ? "" : " style='padding-right:2px'");
            // Children render in the order GenerateControlXML added them: header, categories with
            // their items, then the footer or the error panel.
            this.RenderChildren(writer);
            writer.Write("</div>");
            writer.Write("]]></Data>");

            writer.Write("</Info>");
        }

        /// <summary>
        /// Reads the child tables that GenerateControlXML filled, so that call has to happen before
        /// PreRender.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            System.Collections.ArrayList lstCatIds = new System.Collections.ArrayList();

            foreach (System.Collections.DictionaryEntry dicentry in _htCat)
            {
                PropertyGridCategory grdCat = dicentry.Value as PropertyGridCategory;

                // Strips the grid prefix so only the counter suffix remains; for a category
                // ClientID of "pg1_cat0" this adds "'0'".
                lstCatIds.Add("'" + grdCat.ClientID.Replace(this.ClientID + "_cat", string.Empty) + "'");
            }

            // Joins the quoted suffixes into a list such as "'0','1'"; items are handled the same
            // way below.
            string propCatIDs = string.Join(",", lstCatIds.ToArray(typeof(string)) as string[]);

            System.Collections.ArrayList lstItemIds = new System.Collections.ArrayList();

            foreach (System.Collections.DictionaryEntry dicentry in _htItem)
            {
                PropertyGridItem grdItem = dicentry.Value as PropertyGridItem;

                // Items use controlid rather than ClientID, so "pg1_3" becomes "'3'".
                lstItemIds.Add("'" + grdItem.controlid.Replace(this.ClientID + "_", string.Empty) + "'");
            }

            string propGridIDs = string.Join(",", lstItemIds.ToArray(typeof(string)) as string[]);

            // Appends the client constructor call that createObject will run, passing the ClientID
            // as both the variable name and the argument.
            _addtionalScript.Append(string.Format("{0} = new PropertyGrid('{0}');", this.ClientID));

            base.OnPreRender(e);
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets or Sets the Xml Source for the Control
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        [System.ComponentModel.Category("Data")]
        public string Source
        {
            get { return _source; }
            set
            {
                _source = value;

                // Source, Data and ClientControlID each re-run SetDefaults, which does nothing
                // until all three are non-empty. After that the merge runs on every further set,
                // each time starting from the current _source.
                SetDefaults();
            }
        }

        /// <summary>
        /// Gets or Sets the ImagePath for the Control
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        [System.ComponentModel.Category("Setup")]
        public string ImagePath
        {
            get { return _imagePath; }
            set { _imagePath = value; }
        }

        /// <summary>
        /// Gets or Sets the Width for the Control, default is 300
        /// </summary>
        [System.ComponentModel.DefaultValue(300)]
        [System.ComponentModel.Category("Appearance")]
        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }

        /// <summary>
        /// Gets or Sets teh Readonly status for the Control, default is false.
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        [System.ComponentModel.Category("Behavior")]
        public bool ReadOnly
        {
            // Read by every item at render time; when true, every item gets the read-only span
            // regardless of its own IsReadOnly attribute.
            get { return _isreadonly; }
            set { _isreadonly = value; }
        }

        /// <summary>
        /// Gets or Sets the Xml Data for the Control
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        [System.ComponentModel.Category("Data")]
        public string Data
        {
            get { return _data; }
            set
            {
                _data = value;

                SetDefaults();
            }
        }

        /// <summary>
        /// Gets or Sets the ClientControl ID for the Control
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        [System.ComponentModel.Category("Data")]
        public string ClientControlID
        {
            get { return _clientControlID; }
            set
            {
                _clientControlID = value;

                SetDefaults();
            }
        }

        /// <summary>
        /// Gets or Sets flag for showing Bindings
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        [System.ComponentModel.Category("Behavior")]
        public bool ShowBindings
        {
            get { return _showBindings; }
            // Must be set before GenerateControlXML, because the checkbindings filter reads it
            // during parsing.
            set { _showBindings = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Call this method to generate the XML with the PropertyGrid.Source Property
        /// </summary>
        public void GenerateControlXML()
        {
            // Builds the full grid from Source rather than the empty message variant.
            this.GenerateControlXML(true);
        }

        /// <summary>
        /// Call this method to generate the XML with the PropertyGrid.Source Property
        /// OR to generate an Empty Control
        /// </summary>
        public void GenerateControlXML(bool PropGridEnabled)
        {

            // Source is required even for the empty variant. An unset Source throws before any
            // child is added, with the message taken from the resources.
            if (_source == "")
            {
                throw new System.ArgumentNullException("Source", Resources.ViewDesigner_Properties.ResourceManager.GetString("ErrSetProp"));
            }


            // The header opens the table that the footer closes, so it is added first in every
            // case.
            this.Controls.Add(new PropertyGridHeader(this));


            if (PropGridEnabled)
            {
                try
                {
                    XmlDocument xmlSource = new XmlDocument();

                    // A malformed Source does not throw out of this method; the parse error is
                    // stored and leads to the error panel below.
                    xmlSource.LoadXml(_source);

                    //Parse Categories
                    CreateCategories(xmlSource);


                }
                catch (System.Exception ex)
                {
                    _errors.Append(string.Format("<br><b>{0}</b><br>{1}", "XML FORMATTING ERROR:",
                    ex.Message
                    ));
                }
            }
            else
            {
                // With PropGridEnabled false, Source is not parsed, and only the message panel
                // sits between header and footer.
                CreateEmptyControl();
            }

            // Errors recorded earlier by SetDefaults also land here, so a failed merge shows the
            // error panel even when Source itself parsed.
            if (_errors.ToString() != "")
            {
                this.Controls.Add(new ErrorItem(this));
            }
            else
            {
                this.Controls.Add(new PropertyGridFooter(this));
            }

        }

        /// <summary>
        /// Groups Prop and Event elements found at any depth into a table that maps category name
        /// to a table of id to node. It then creates one category control per name and one item per
        /// node. If grouping fails for any node, a message is appended and the method returns at
        /// once, so later nodes and all category controls are skipped. Only failures in the final
        /// creation loop leave already added categories in place.
        /// </summary>
        private void CreateCategories(XmlDocument xmlCat)
        {
            string propCategory = "";
            string propID = "";

            try
            {
                System.Collections.Hashtable htCategories = new System.Collections.Hashtable();

                //Use the Hashtable to link the Category with the approburiate Props
                XmlNodeList nodlist = xmlCat.GetElementsByTagName("Prop");

                // Example filter with ShowBindings false: a Prop with checkbindings="true" is
                // dropped, and one with "false" or no attribute is kept. One with an unparseable
                // value such as "yes" is also kept, through the catch.
                for (int i = 0; i < nodlist.Count; i++)
                {
                    try
                    {
                        bool isValid = true;

                        if (nodlist[i].Attributes["checkbindings"] != null)
                        {
                            try
                            {
                                if (Convert.ToBoolean(nodlist[i].Attributes["checkbindings"].Value) != _showBindings)
                                {
                                    isValid = false;
                                }
                            }
                            catch
                            {
                                isValid = true;
                            }
                        }

                        if (isValid)
                        {
                            // The category, id and friendlyname attributes are required. A missing
                            // one records the node's markup, with its leading '<' trimmed, and
                            // stops all parsing.
                            if (nodlist[i].Attributes["category"] != null)
                            {
                                propCategory = nodlist[i].Attributes["category"].Value;
                            }
                            else
                            {
                                _errors.Append(string.Format("<br><b>{0}</b><br>{1}", "PROPERTY INITIALIZE ERROR:",
                                "Missing category attribute ->" + nodlist[i].OuterXml.Trim(new char[] { '<' })));

                                // These returns skip the rest of both loops, so one bad node
                                // leaves the grid with no categories at all.
                                return;
                            }

                            if (nodlist[i].Attributes["id"] != null)
                            {
                                propID = nodlist[i].Attributes["id"].Value;
                            }
                            else
                            {
                                _errors.Append(string.Format("<br><b>{0}</b><br>{1}", "PROPERTY INITIALIZE ERROR:",
                                "Missing id attribute ->" + nodlist[i].OuterXml.Trim(new char[] { '<' })));

                                return;
                            }

                            if (nodlist[i].Attributes["friendlyname"] == null)
                            {
                                _errors.Append(string.Format("<br><b>{0}</b><br>{1}", "PROPERTY INITIALIZE ERROR:",
                                "Missing friendly name attribute ->" + nodlist[i].OuterXml.Trim(new char[] { '<' })));

                                return;
                            }

                            if (nodlist[i].Attributes["additionalAtt"] == null)
                            {
                                // Example: a Prop with category="Layout" and propertyid="Width"
                                // gets additionalAtt
                                // "category|Layout~propertyid|Width~type|prop~". Absent attributes
                                // are skipped, and an existing additionalAtt is kept unchanged.
                                string AddAtt =
                                GetAttributeFromNode(nodlist[i], "category,propertyid,replace,rtevent") + "type|prop~";

                                XmlAttribute xmlAdd = xmlCat.CreateAttribute("additionalAtt");
                                xmlAdd.Value = AddAtt;

                                nodlist[i].Attributes.Append(xmlAdd);
                            }

                            // Creates the inner table on the first node of each category.
                            // Hashtable.Add throws on a duplicate id within a category, and the
                            // catch below turns that into an error that stops parsing; the same id
                            // may appear in different categories.
                            System.Collections.Hashtable htProperties = htCategories[propCategory] as System.Collections.Hashtable;

                            if (htProperties == null)
                            {
                                htCategories[propCategory] = htProperties = new System.Collections.Hashtable();
                            }

                            //Add Property to Category HashTable
                            htProperties.Add(propID, nodlist[i]);
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Any other failure on a single Prop also aborts, so Event elements are
                        // not processed either.
                        _errors.Append(string.Format("<br><b>{0}</b><br>{1}", "PROPERTY INITIALIZE ERROR:",
                        ex.Message
                        ));

                        return;
                    }
                }

                //Use the Hashtable to link the Category with the approburiate Event
                XmlNodeList nodelist = xmlCat.GetElementsByTagName("Event");

                // Events go through the same grouping as Props and share the same category tables.
                // A Prop and an Event with the same id in one category therefore collide as
                // duplicates.
                for (int i = 0; i < nodelist.Count; i++)
                {
                    try
                    {
                        if (nodelist[i].Attributes["category"] != null)
                        {
                            propCategory = nodelist[i].Attributes["category"].Value;
                        }
                        else
                        {
                            _errors.Append(string.Format("<br><b>{0}</b><br>{1}", "EVENT INITIALIZE ERROR:",
                            "Missing category attribute ->" + nodelist[i].OuterXml.Trim(new char[] { '<' })));

                            return;
                        }

                        if (nodelist[i].Attributes["id"] != null)
                        {
                            propID = nodelist[i].Attributes["id"].Value;
                        }
                        else
                        {
                            _errors.Append(string.Format("<br><b>{0}</b><br>{1}", "EVENT INITIALIZE ERROR:",
                            "Missing id attribute ->" + nodelist[i].OuterXml.Trim(new char[] { '<' })));

                            return;
                        }

                        if (nodelist[i].Attributes["friendlyname"] == null)
                        {
                            _errors.Append(string.Format("<br><b>{0}</b><br>{1}", "EVENT INITIALIZE ERROR:",
                            "Missing friendly name attribute ->" + nodelist[i].OuterXml.Trim(new char[] { '<' })));

                            return;
                        }

                        // Events without their own type and SelectionText default to a two-choice
                        // drop-down, which RenderEditor shows as a select with those two options.
                        if (nodelist[i].Attributes["type"] == null)
                        {
                            XmlAttribute xmlType = xmlCat.CreateAttribute("type");

                            xmlType.Value = "drop";

                            nodelist[i].Attributes.Append(xmlType);
                        }

                        if (nodelist[i].Attributes["SelectionText"] == null)
                        {
                            XmlAttribute xmlDT = xmlCat.CreateAttribute("SelectionText");

                            xmlDT.Value = "Exposed|Hidden";

                            nodelist[i].Attributes.Append(xmlDT);
                        }

                        if (nodelist[i].Attributes["additionalAtt"] == null)
                        {
                            // Example: an Event with event="Click" and friendlyname="Click" yields
                            // "event|Click~friendlyname|Click~type|event~".
                            string AddAtt =
                            GetAttributeFromNode(nodelist[i], "event,oninit,tofire,friendlyname,isscript") + "type|event~";

                            XmlAttribute xmlAdd = xmlCat.CreateAttribute("additionalAtt");
                            xmlAdd.Value = AddAtt;

                            nodelist[i].Attributes.Append(xmlAdd);
                        }

                        System.Collections.Hashtable htEvents = htCategories[propCategory] as System.Collections.Hashtable;

                        if (htEvents == null)
                        {
                            htCategories[propCategory] = htEvents = new System.Collections.Hashtable();
                        }

                        // Events are stored as XmlNode values just like Props; PropertyGridItem
                        // tells them apart only through the attributes set above.
                        htEvents.Add(propID, nodelist[i]);

                    }
                    catch (System.Exception ex)
                    {
                        _errors.Append(string.Format("<br><b>{0}</b><br>{1}", "EVENT INITIALIZE ERROR:",
                        ex.Message
                        ));

                        return;
                    }

                }

                // Hashtable enumeration order is not guaranteed to follow document order.
                // Categories, and the items within each, may therefore render in a different order
                // than they appear in Source.
                foreach (System.Collections.DictionaryEntry cat in htCategories)
                {
                    try
                    {


                        //Create Category and Add it to the controls collection
                        PropertyGridCategory prcat = new PropertyGridCategory(this);
                        // Category names are the raw attribute values; they are HTML-encoded only
                        // when the heading is rendered.
                        prcat.CategoryName = cat.Key.ToString();


                        this.Controls.Add(prcat);


                        // Hashtable.Add throws on a repeated key, but these names come from the
                        // keys of htCategories and are therefore distinct.
                        _htCat.Add(cat.Key.ToString(), prcat);

                        foreach (System.Collections.DictionaryEntry item in cat.Value as System.Collections.Hashtable)
                        {
                            try
                            {
                                //Create Item and Add it to the category
                                PropertyGridItem pritem = new PropertyGridItem(this, item.Value as XmlNode);
                                // Item ids come from the shared counter, for example "pg1_0" and
                                // "pg1_1", and run on across categories in creation order. These
                                // ids become the span ids that the client script edits.
                                pritem.controlid = this.ClientID + "_" + itemcounter++;

                                prcat.Controls.Add(pritem);

                                _htItem.Add(pritem.controlid.ToString(), pritem);
                            }
                            catch (System.Exception ex)
                            {
                                _errors.Append(string.Format("<br><b>{0}</b><br>{1}", "ITEM CREATE ERROR:",
                                ex.Message
                                ));

                                // An item failure abandons the remaining items and categories but
                                // keeps the controls already added.
                                return;
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        _errors.Append(string.Format("<br><b>{0}</b><br>{1}", "CATEGORY CREATE ERROR:",
                        ex.Message
                        ));

                        return;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Last-resort handler: it records the message without rethrowing, leaving whatever
                // children were already added.
                _errors.Append(string.Format("<br><b>{0}</b><br>{1}", "GRID CREATE ERROR:",
                ex.Message
                ));

            }
        }

        /// <summary>
        /// Adds the panel that shows the resource message for a control with no properties.
        /// </summary>
        private void CreateEmptyControl()
        {
            this.Controls.Add(new MessageItem(this));
        }

        /// <summary>
        /// Copies saved values from Data into Source. It finds the Control element in Data whose id
        /// equals ClientControlID. For each of that element's Prop children, it finds the Source
        /// Event (type "event") or Prop (any other type) with that key. It sets that node's
        /// Designtime text from the child's first child and its Runtime text from its last child,
        /// creating either element if missing. The merged document replaces _source only after
        /// every Prop succeeds.
        /// </summary>
        private void SetDefaults()
        {
            if (_source != "" && _data != "" && _clientControlID != "")
            {
                try
                {
                    XmlDocument xmlSource = new XmlDocument();

                    xmlSource.LoadXml(_source);


                    XmlDocument xmlData = new XmlDocument();

                    xmlData.LoadXml(_data);

                    // Searches at any depth in Data and uses only the first match; with no match,
                    // _source is left unchanged.
                    XmlNode tempNode = xmlData.SelectSingleNode("//Control[@id='" + _clientControlID + "']");

                    if (tempNode != null)
                    {
                        XmlNodeList nodListProp = tempNode.SelectNodes("Prop");

                        for (int i = 0; i < nodListProp.Count; i++)
                        {
                            XmlNodeList sourceNode;

                            // Every Prop under the matched Control needs type and key attributes.
                            // A missing one throws, and the catch records it as a data error with
                            // _source left as it was.
                            if (nodListProp[i].Attributes["type"].Value == "event")
                            {
                                // These paths are relative to the document, so they match only
                                // when Source's root element is Control.
                                sourceNode = xmlSource.SelectNodes("Control/Events/Event[@id='" + nodListProp[i].Attributes["key"].Value + "']");
                            }
                            else
                            {
                                sourceNode = xmlSource.SelectNodes("Control/Properties/Prop[@id='" + nodListProp[i].Attributes["key"].Value + "']");
                            }

                            // XmlNodeList returns null for an index past the end, so a key with no
                            // definition in Source is skipped.
                            if (sourceNode[0] != null)
                            {
                                XmlNode tempDTnode = sourceNode[0].SelectSingleNode("Designtime");
                                if (tempDTnode != null)
                                {
                                    // Example: a saved Prop with children <a>Hi</a><b>Bye</b> sets
                                    // Designtime to "Hi" and Runtime to "Bye"; with a single
                                    // child, both get the same text.
                                    tempDTnode.InnerText = nodListProp[i].FirstChild.InnerText;
                                }
                                else
                                {
                                    tempDTnode = xmlSource.CreateElement("Designtime");
                                    tempDTnode.InnerText = nodListProp[i].FirstChild.InnerText;

                                    sourceNode[0].AppendChild(tempDTnode);
                                }

                                XmlNode tempRTNode = sourceNode[0].SelectSingleNode("Runtime");
                                if (tempRTNode != null)
                                {
                                    tempRTNode.InnerText = nodListProp[i].LastChild.InnerText;
                                }
                                else
                                {
                                    tempRTNode = xmlSource.CreateElement("Runtime");
                                    tempRTNode.InnerText = nodListProp[i].LastChild.InnerText;

                                    sourceNode[0].AppendChild(tempRTNode);
                                }
                            }
                        }

                        // Assigned to the field rather than through the Source setter, so
                        // SetDefaults does not call itself again.
                        _source = xmlSource.OuterXml;
                    }
                }
                catch (System.Exception ex)
                {
                    // The message is appended to _errors, so GenerateControlXML later shows the
                    // error panel even if Source parses.
                    _errors.Append(string.Format("<br><b>{0}</b><br>{1}", "DATA INITIALIZE ERROR:",
                    ex.Message
                    ));
                }
            }
        }

        /// <summary>
        /// Serialises the listed attributes of a node in the order of the comma-separated list.
        /// Each present attribute becomes its lower-cased name, '|', its value and '~'. Absent
        /// attributes are skipped, and if none are present the result is an empty string. Names are
        /// matched exactly as listed, so their case must match the XML.
        /// </summary>
        private string GetAttributeFromNode(XmlNode Node, string AttibuteToGet)
        {
            string retVal = "";

            string[] AttribArray = AttibuteToGet.Split(",".ToCharArray());

            for (int i = 0; i < AttribArray.Length; i++)
            {
                if (Node.Attributes[AttribArray[i]] != null)
                {
                    retVal += AttribArray[i].ToString().ToLower() + "|" + Node.Attributes[AttribArray[i]].Value + "~";
                }
            }

            return retVal;
        }

        #endregion

        #region Private Classes

        /// <summary>
        /// Opens the grid's table. It keeps a reference to the parent but writes no parent data.
        /// </summary>
        private class PropertyGridHeader : PropertyGrid
        {
            private PropertyGrid _parentControl;

            public PropertyGridHeader(PropertyGrid Parent)
            {
                _parentControl = Parent;
            }

            protected override void Render(HtmlTextWriter writer)
            {
                this.ID = "active";

                writer.Write(@"
                    <table cellpadding=0 cellspacing=0 width=""90%"">");
            }
        }

        /// <summary>
        /// Closes the table the header opened, then adds a hidden popup with a label, a textarea,
        /// and OK and Cancel buttons that call the client SaveCollection and CancelCollection
        /// functions.
        /// </summary>
        private class PropertyGridFooter : PropertyGrid
        {
            private PropertyGrid _parentControl;

            public PropertyGridFooter(PropertyGrid Parent)
            {
                _parentControl = Parent;
            }

            protected override void OnLoad(EventArgs e)
            {
                base.OnLoad(e);
                // Calls base.OnLoad first, then takes the parent's footer ID.
                this.ID = _parentControl._footerID;
            }

            protected override void Render(HtmlTextWriter writer)
            {
                writer.Write("</table>");

                writer.Write(@"
                <div id=""CollectionID"" style=""position:absolute;display:none;background-color:lightgrey;padding:10px;border:1px solid;"">
                        <label id=""CollectionNameID""></label>
                        <br />
                        <textarea id=""CollectionValueID""></textarea>
                        <br />
                        <table id=""CollectionTableID"">
                            <tr align=""center"">
                                <td>          
                                    <input class=""button Wizard_button"" type=""button"" value=""Ok"" onclick=""SaveCollection()"" style=""width:80px""/>
                                </td>                    
                                <td>            
                                    <input class=""button Wizard_button"" type=""button"" value=""Cancel"" onclick=""CancelCollection()"" style=""width:80px""/>
                                </td>
                            </tr>
                        </table>
                    </div>");
            }
        }

        /// <summary>
        /// Writes one heading row for a category, followed by a row holding a nested table for its
        /// items.
        /// </summary>
        private class PropertyGridCategory : PropertyGrid
        {
            private string catname;
            private PropertyGrid _parentControl;

            public PropertyGridCategory(PropertyGrid Parent)
            {
                _parentControl = Parent;
            }

            public string CategoryName
            {
                get { return catname; }
                set { catname = value; }
            }

            protected override void Render(HtmlTextWriter writer)
            {
                // Placeholder {0} is the HTML-encoded category name, and {2} is the parent grid's
                // ClientID used in the CSS class names.
                writer.Write(@"
                    <tr>
                        <td>
                            <div class=""PGC PGC_{2}"">
                            <div class=""PGC_HEAD PGC_HEAD_{2} smllabelbold""><span>{0}</span></div>
                            </div>
                        </td>
                    </tr>
                    <tr>
                        <td colspan=2>
                            <table cellpadding= 0 cellspacing=0 width=""100%"">", HttpUtility.HtmlEncode(CategoryName), ClientID, _parentControl.ClientID);

                // Items were added to this category's Controls, so their rows render inside the
                // nested table.
                this.RenderChildren(writer);

                writer.Write(@"
                            </table>
                        </td> 
                   </tr>");
            }

            protected override void OnLoad(EventArgs e)
            {
                base.OnLoad(e);
                // Uses and advances the parent's counter, so categories are numbered in the order
                // their Load phase runs.
                this.ID = "cat" + _parentControl.catcounter++;

            }
        }

        /// <summary>
        /// Renders one property or event row from its definition node: a name cell that opens help,
        /// then an editor cell chosen by the node's type and read-only state.
        /// </summary>
        private class PropertyGridItem : PropertyGrid
        {
            private PropertyGrid _parentControl;
            private XmlNode _xmlProp;

            /// <summary>
            /// Set by CreateCategories after construction. It is used as the span id, and with
            /// "Input_" prefixed as the id of the hidden input or select.
            /// </summary>
            internal string controlid;

            public PropertyGridItem(PropertyGrid Parent, XmlNode XMLProp)
            {
                _parentControl = Parent;
                _xmlProp = XMLProp;
            }

            /// <summary>
            /// Returns an attribute's value, or an empty string when absent, so callers cannot tell
            /// an absent attribute from an empty one.
            /// </summary>
            private string GetAttributeFromNode(string AttibuteToGet)
            {
                if (_xmlProp.Attributes[AttibuteToGet] == null)
                {
                    return "";
                }
                else
                {
                    return _xmlProp.Attributes[AttibuteToGet].Value;
                }
            }

            /// <summary>
            /// The current value is the first child's text. A node without children counts as
            /// empty, which switches labels to their placeholder resources and the colour to
            /// _emptyColor.
            /// </summary>
            private string GetValueFromNode()
            {
                if (_xmlProp.FirstChild != null)
                {
                    return _xmlProp.FirstChild.InnerText;
                }
                else
                {
                    return "";
                }
            }

            private static string Encode(string value)
            {
                return HttpUtility.HtmlEncode(value);
            }

            /// <summary>
            /// Escapes for a JavaScript single-quoted string first, then for an HTML attribute,
            /// because the browser decodes the attribute before running the script. In the reverse
            /// order, attribute decoding would undo the script escaping.
            /// </summary>
            private static string EncodeScriptArg(string value)
            {
                return HttpUtility.HtmlAttributeEncode(HttpUtility.JavaScriptStringEncode(value));
            }

            /// <summary>
            /// A node is read-only when its IsReadOnly attribute is "true" in any case, or when the
            /// grid is ReadOnly. Any other non-empty IsReadOnly text makes Convert.ToBoolean throw.
            /// </summary>
            private void RenderEditor(HtmlTextWriter writer)
            {
                if ((GetAttributeFromNode("IsReadOnly") != "" && Convert.ToBoolean(GetAttributeFromNode("IsReadOnly"))) || _parentControl.ReadOnly)
                {
                    writer.Write(@"<td><div class=""PGI_VALUE PGI_VALUE_{3} PropBorder""><span title=""{1}""><span id=""{0}"" style=""color:LightGrey"" helpText=""{2}"">{1}</span></span></div></td>", this.controlid, Encode(this.GetValueFromNode()), Encode(GetAttributeFromNode("HelpText")), _parentControl.ClientID);
                }
                else
                {
                    // Drop-down: a clickable display div calls the client BeginEdit with this
                    // item's span and select ids. A hidden select calls CancelEdit on blur and
                    // EndEdit on change, passing the target control, additionalAtt and addevent.
                    if (GetAttributeFromNode("type") == "drop")
                    {
                        //Drop Down
                        writer.Write(@"<td><div class=""PGI_VALUE PGI_VALUE_{2} PropPadding""><div onclick=""{2}.BeginEdit(this,'{0}','Input_{0}'); return false;"" class=""PGI_VALUE PGI_VALUE_{2} PropBorder"" onMouseOver=""this.style.backgroundColor='{4}'"" onMouseOut=""this.style.backgroundColor='#ffffff'""><span id=""{0}"" ServerID=""{3}"" style=""color:{5}"">{1}</span></div>", this.controlid, GetValueFromNode() != "" ? Encode(GetValueFromNode()) : Resources.ViewDesigner_Properties.ResourceManager.GetString("DropDownSelect"), _parentControl.ClientID, Encode(this.GetAttributeFromNode("id")), string.Format("#{0:X2}{1:X2}{2:X2}", _parentControl.selcolor.R, _parentControl.selcolor.G, _parentControl.selcolor.B), GetValueFromNode() != "" ? _parentControl._populatedColor : _parentControl._emptyColor);

                        // The select's name is the encoded item id, while its element id is
                        // "Input_" plus controlid.
                        writer.Write(@"<select class=""controls"" name=""{4}"" id=""Input_{1}"" style=""display:none"" onblur=""{0}.CancelEdit(this,'{1}','Input_{1}','{2}')"" onchange=""{0}.EndEdit(this,'{1}','Input_{1}','{2}','{3}',null,'{5}','{6}')"">", _parentControl.ClientID, this.controlid, EncodeScriptArg(_parentControl._clientControlID), EncodeScriptArg(this.GetAttributeFromNode("additionalAtt")), Encode(this.GetAttributeFromNode("id")), EncodeScriptArg(GetAttributeFromNode("addevent")), Resources.ViewDesigner_Properties.ResourceManager.GetString("DropDownSelect"));

                        bool noselectApplied = false;

                        // Example: SelectionText "Exposed|Hidden" with no SelectionValue yields
                        // options valued "Exposed" and "Hidden". With SelectionValue "1" only, the
                        // first option gets "1" and the second falls back to its text through the
                        // catch for the missing index.
                        if (GetAttributeFromNode("SelectionText") != "")
                        {
                            string[] SelText = GetAttributeFromNode("SelectionText").Split("|".ToCharArray());
                            string[] SelValue = GetAttributeFromNode("SelectionValue").Split("|".ToCharArray());

                            for (int Sel = 0; Sel < SelText.Length; Sel++)
                            {
                                string strValue = "";
                                try
                                {
                                    strValue = (this.GetAttributeFromNode("SelectionValue") != "") ? SelValue[Sel] : SelText[Sel];
                                }
                                catch
                                {
                                    strValue = SelText[Sel];
                                }

                                // The current value is compared with the option text, not the
                                // option value, to decide which option is preselected.
                                if (SelText[Sel] == this.GetValueFromNode())
                                {
                                    writer.Write(@"<option value=""{1}"" selected=""selected"">{0}</option>", Encode(SelText[Sel]), Encode(strValue));
                                    noselectApplied = true;
                                }
                                else
                                    writer.Write(@"<option value=""{1}"">{0}</option>", Encode(SelText[Sel]), Encode(strValue));
                            }
                        }

                        // A placeholder option with value -1 is always added last. It is
                        // preselected only when no option text matched the current value.
                        if (noselectApplied)
                        {
                            writer.Write(@"<option value=""-1"">{0}</option>", Resources.ViewDesigner_Properties.ResourceManager.GetString("DropDownSelect"));
                        }
                        else
                        {
                            writer.Write(@"<option value=""-1"" selected=""selected"">{0}</option>", Resources.ViewDesigner_Properties.ResourceManager.GetString("DropDownSelect"));
                        }

                        writer.Write("</select></div></td>");
                    }
                    else if (GetAttributeFromNode("type") == "coll")
                    {
                        //Collection
                        writer.Write(@"<td><div class=""PGI_COLLECT PGI_COLLECT_{2} PropBorder""><span id=""{0}"" helpText=""{3}""  ServerID=""{4}"" style=""color:{6}"">{5}</span>", this.controlid, GetValueFromNode(), _parentControl.ClientID, Encode(GetAttributeFromNode("HelpText")), Encode(GetAttributeFromNode("id")), GetValueFromNode() != "" ? "(Collection)" : Resources.ViewDesigner_Properties.ResourceManager.GetString("CollClick"), GetValueFromNode() != "" ? _parentControl._populatedColor : _parentControl._emptyColor);

                        // Collection: the label reads "(Collection)" once a value exists. The
                        // image, loaded from ImagePath plus More.png, opens the client
                        // DisplayCollection popup with the grid, target control, width, item id,
                        // controlid, friendly name and additionalAtt.
                        writer.Write(@"</div><div><img class=""PGB_L"" onclick=""DisplayCollection('{0}','{1}',{2},'{3}','{4}','{6}','{7}');"" src=""{5}More.png""/></div></td>", _parentControl.ClientID, EncodeScriptArg(_parentControl._clientControlID), _parentControl._width, EncodeScriptArg(this.GetAttributeFromNode("id")), controlid, _parentControl._imagePath, EncodeScriptArg(this.GetAttributeFromNode("friendlyname")), EncodeScriptArg(this.GetAttributeFromNode("additionalAtt")));
                    }
                    else if (GetAttributeFromNode("type") == "ScriptEditor")
                    {
                        // ScriptEditor, Control and 3rd share one layout. Both the label and the
                        // image call the client SetDefaults with the same arguments and then run
                        // the node's script attribute, which is attribute-encoded only, so it
                        // executes as given. This branch labels a filled value with the
                        // CustomScriptEntered resource text.
                        writer.Write(@"<td><div class=""PGI_COLLECT PGI_COLLECT_{2} PropBorder""><span id=""{0}"" helpText=""{3}""  ServerID=""{4}"" style=""color:{6}"" onclick=""SetDefaults('{2}','{7}',{8},'{16}','{0}','{10}','{11}','{12}','{13}','{15}');{14}"">{5}</span>", this.controlid, GetValueFromNode(), _parentControl.ClientID, Encode(GetAttributeFromNode("HelpText")), Encode(GetAttributeFromNode("id")), GetValueFromNode() != "" ? Resources.ViewDesigner_Properties.ResourceManager.GetString("CustomScriptEntered") : Resources.ViewDesigner_Properties.ResourceManager.GetString("CollClick"), GetValueFromNode() != "" ? _parentControl._populatedColor : _parentControl._emptyColor, EncodeScriptArg(_parentControl._clientControlID), _parentControl._width, _parentControl._imagePath, EncodeScriptArg(GetAttributeFromNode("friendlyname")), EncodeScriptArg(GetAttributeFromNode("additionalAtt")), EncodeScriptArg(GetAttributeFromNode("runtimeconstr")), EncodeScriptArg(GetAttributeFromNode("displaydefault")), HttpUtility.HtmlAttributeEncode(GetAttributeFromNode("script")), Resources.ViewDesigner_Properties.ResourceManager.GetString("CollClick"), EncodeScriptArg(GetAttributeFromNode("id")));
                        writer.Write(@"</div><div><img class=""PGB_L"" onclick=""SetDefaults('{0}','{1}',{2},'{3}','{4}','{6}','{7}','{8}','{9}','{11}');{10}"" src=""{5}More.png""/></div></td>", _parentControl.ClientID, EncodeScriptArg(_parentControl._clientControlID), _parentControl._width, EncodeScriptArg(this.GetAttributeFromNode("id")), controlid, _parentControl._imagePath, EncodeScriptArg(this.GetAttributeFromNode("friendlyname")), EncodeScriptArg(this.GetAttributeFromNode("additionalAtt")), EncodeScriptArg(this.GetAttributeFromNode("runtimeconstr")), EncodeScriptArg(this.GetAttributeFromNode("displaydefault")), HttpUtility.HtmlAttributeEncode(this.GetAttributeFromNode("script")), Resources.ViewDesigner_Properties.ResourceManager.GetString("CollClick"));

                    }
                    else if (GetAttributeFromNode("type") == "Control")
                    {
                        // Same layout as ScriptEditor, except that a filled value is shown as its
                        // own encoded text.
                        writer.Write(@"<td><div class=""PGI_COLLECT PGI_COLLECT_{2} PropBorder""><span id=""{0}"" helpText=""{3}""  ServerID=""{4}"" style=""color:{6}"" onclick=""SetDefaults('{2}','{7}',{8},'{16}','{0}','{10}','{11}','{12}','{13}','{15}');{14}"">{5}</span>", controlid, GetValueFromNode(), _parentControl.ClientID, Encode(GetAttributeFromNode("HelpText")), Encode(GetAttributeFromNode("id")), GetValueFromNode() != "" ? Encode(GetValueFromNode()) : Resources.ViewDesigner_Properties.ResourceManager.GetString("CollClick"), GetValueFromNode() != "" ? _parentControl._populatedColor : _parentControl._emptyColor, EncodeScriptArg(_parentControl._clientControlID), _parentControl._width, _parentControl._imagePath, EncodeScriptArg(this.GetAttributeFromNode("friendlyname")), EncodeScriptArg(this.GetAttributeFromNode("additionalAtt")), EncodeScriptArg(this.GetAttributeFromNode("runtimeconstr")), EncodeScriptArg(this.GetAttributeFromNode("displaydefault")), HttpUtility.HtmlAttributeEncode(this.GetAttributeFromNode("script")), Resources.ViewDesigner_Properties.ResourceManager.GetString("CollClick"), EncodeScriptArg(this.GetAttributeFromNode("id")));

                        writer.Write(@"</div><div><img class=""PGB_L"" onclick=""SetDefaults('{0}','{1}',{2},'{3}','{4}','{6}','{7}','{8}','{9}','{11}');{10}"" src=""{5}More.png""/></div></td>", _parentControl.ClientID, EncodeScriptArg(_parentControl._clientControlID), _parentControl._width, EncodeScriptArg(this.GetAttributeFromNode("id")), controlid, _parentControl._imagePath, EncodeScriptArg(this.GetAttributeFromNode("friendlyname")), EncodeScriptArg(this.GetAttributeFromNode("additionalAtt")), EncodeScriptArg(this.GetAttributeFromNode("runtimeconstr")), EncodeScriptArg(this.GetAttributeFromNode("displaydefault")), HttpUtility.HtmlAttributeEncode(this.GetAttributeFromNode("script")), Resources.ViewDesigner_Properties.ResourceManager.GetString("CollClick"));
                    }
                    else if (GetAttributeFromNode("type") == "3rd")
                    {
                        // Same layout again, with a filled value labelled by the
                        // CustomValuesEntered resource text.
                        writer.Write(@"<td><div class=""PGI_COLLECT PGI_COLLECT_{2} PropBorder""><span id=""{0}"" helpText=""{3}""  ServerID=""{4}"" style=""color:{6}"" onclick=""SetDefaults('{2}','{7}',{8},'{16}','{0}','{10}','{11}','{12}','{13}','{15}');{14}"">{5}</span>", controlid, GetValueFromNode(), _parentControl.ClientID, Encode(GetAttributeFromNode("HelpText")), Encode(GetAttributeFromNode("id")), GetValueFromNode() != "" ? Resources.ViewDesigner_Properties.ResourceManager.GetString("CustomValuesEntered") : Resources.ViewDesigner_Properties.ResourceManager.GetString("CollClick"), GetValueFromNode() != "" ? _parentControl._populatedColor : _parentControl._emptyColor, EncodeScriptArg(_parentControl._clientControlID), _parentControl._width, _parentControl._imagePath, EncodeScriptArg(this.GetAttributeFromNode("friendlyname")), EncodeScriptArg(this.GetAttributeFromNode("additionalAtt")), EncodeScriptArg(this.GetAttributeFromNode("runtimeconstr")), EncodeScriptArg(this.GetAttributeFromNode("displaydefault")), HttpUtility.HtmlAttributeEncode(this.GetAttributeFromNode("script")), Resources.ViewDesigner_Properties.ResourceManager.GetString("CollClick"), EncodeScriptArg(this.GetAttributeFromNode("id")));

                        writer.Write(@"</div><div><img class=""PGB_L"" onclick=""SetDefaults('{0}','{1}',{2},'{3}','{4}','{6}','{7}','{8}','{9}','{11}');{10}"" src=""{5}More.png""/></div></td>", _parentControl.ClientID, EncodeScriptArg(_parentControl._clientControlID), _parentControl._width, EncodeScriptArg(this.GetAttributeFromNode("id")), controlid, _parentControl._imagePath, EncodeScriptArg(this.GetAttributeFromNode("friendlyname")), EncodeScriptArg(this.GetAttributeFromNode("additionalAtt")), EncodeScriptArg(this.GetAttributeFromNode("runtimeconstr")), EncodeScriptArg(this.GetAttributeFromNode("displaydefault")), HttpUtility.HtmlAttributeEncode(this.GetAttributeFromNode("script")), Resources.ViewDesigner_Properties.ResourceManager.GetString("CollClick"));
                    }
                    else
                    {
                        // Any other type, including none, is a text box; type "int" picks the
                        // client HandleIntKey keypress handler, and everything else gets
                        // HandleKey.
                        string validationKey = "";
                        string newValidation = "";
                        validationKey = GetAttributeFromNode("type");

                        if (validationKey != "")
                        {
                            if (GetAttributeFromNode("type") == "int")
                            {
                                newValidation = "HandleIntKey";
                            }
                            else
                            {
                                newValidation = "HandleKey";
                            }
                        }
                        else
                        {
                            newValidation = "HandleKey";
                        }

                        //Standard Text
                        writer.Write(@"<td><div class=""PGI_VALUE PGI_VALUE_{2} PropPadding""><div class=""PGI_VALUE PGI_VALUE_{2} PropBorder"" onclick=""{2}.BeginEdit(this,'{0}','Input_{0}','{7}');return false;"" onMouseOver=""this.style.backgroundColor='{5}'"" onMouseOut=""this.style.backgroundColor='#ffffff'""><span id=""{0}"" helpText=""{3}""  ServerID=""{4}"" style=""color:{6}"">{1}</span></div>", controlid, GetValueFromNode() == "" ? Resources.ViewDesigner_Properties.ResourceManager.GetString("EnterText") : Encode(GetValueFromNode()), _parentControl.ClientID, Encode(GetAttributeFromNode("HelpText")), Encode(GetAttributeFromNode("id")), string.Format("#{0:X2}{1:X2}{2:X2}", _parentControl.selcolor.R, _parentControl.selcolor.G, _parentControl.selcolor.B), GetValueFromNode() != "" ? _parentControl._populatedColor : _parentControl._emptyColor, Resources.ViewDesigner_Properties.ResourceManager.GetString("EnterText"));

                        // A hidden text input that BeginEdit reveals. The maxlength attribute is
                        // written only when inputlength is set, and EndEdit receives the target
                        // control, additionalAtt and runtimeconstr.
                        writer.Write(@"<input id=""Input_{2}"" onkeypress=""return {0}.{1}(this,event)"" onblur=""{0}.CancelEdit(this,'{2}','Input_{2}')"" style=""display:none"" type=""text"" {7} onchange=""{0}.EndEdit(this,'{2}','Input_{2}','{3}','{4}','{5}',null,'{8}')"" value=""{6}""/>",
                            _parentControl.ClientID,
                            newValidation,
                            controlid,
                            EncodeScriptArg(_parentControl._clientControlID),
                            EncodeScriptArg(GetAttributeFromNode("additionalAtt")),
                            EncodeScriptArg(GetAttributeFromNode("runtimeconstr")),
                            GetValueFromNode() == "" ? "&nbsp;" : Encode(GetValueFromNode()),
                            GetAttributeFromNode("inputlength") == "" ? "" : "maxlength=\"" + Encode(GetAttributeFromNode("inputlength")) + "\"",
                            Resources.ViewDesigner_Properties.ResourceManager.GetString("EnterText"));



                        writer.Write("</div></td>");
                    }
                }
            }

            /// <summary>
            /// Rows whose display attribute is "false" in any case are omitted entirely. Otherwise
            /// the name cell calls the client ShowHelp with this item's controlid, and RenderEditor
            /// fills the second cell.
            /// </summary>
            protected override void Render(HtmlTextWriter writer)
            {
                //Display Control
                if (GetAttributeFromNode("display").ToUpper() != "FALSE")
                {
                    writer.Write(@"
                    <tr>
                        <td>
                            <div>
                                <table cellpadding=0 cellspacing=0 border=0 width=""100%"" Height=""22px"">
                                    <tr>
                                        <td style=""width:1px"">&nbsp;</td>
                                        <td>
                                             <div onclick=""{1}.ShowHelp('{2}');return false"" class=""PGI_NAME PGI_NAME_{1} smllabel"" title=""Click for help""><span>{0}</span></div>
                                        </td>"
                        , Encode(GetAttributeFromNode("friendlyname")), _parentControl.ClientID, controlid);

                    // Writes the editor cell into the same row, before the row and inner table are
                    // closed below.
                    RenderEditor(writer);

                    writer.Write(@"
                                    </tr>
                                 </table>
                            </div>
                        </td>
                    </tr>");
                }
            }
        }

        /// <summary>
        /// Shown instead of the footer when _errors is not empty, with a Cancel button that calls
        /// the client CancelGrid.
        /// </summary>
        private class ErrorItem : PropertyGrid
        {
            private PropertyGrid _parentControl;

            public ErrorItem(PropertyGrid Parent)
            {
                _parentControl = Parent;
            }

            protected override void Render(HtmlTextWriter writer)
            {
                // HTML-encodes the whole error buffer, then restores only the <br>, <b> and </b>
                // tags the code itself writes, so node markup or exception text inside the
                // messages shows as text. Example: "<br><b>X</b><br>a<c" becomes
                // "<br><b>X</b><br>a&lt;c".
                writer.Write(@"
            <div class=""PGH PGH_{2}""><b>{0}</b><br>{1}", "GRID INITIALIZATION FAILED", HttpUtility.HtmlEncode(_parentControl._errors.ToString()).Replace("&lt;br&gt;", "<br>").Replace("&lt;b&gt;", "<b>").Replace("&lt;/b&gt;", "</b>"), _parentControl.ClientID);

                writer.Write("</div>");

                writer.Write(@"<table cellspacing=0 cellpadding=0 border=""0"" width=""100%"">
                    <tr>
                        <td align=""right"">
                            <table cellspacing=2 cellpadding=0 border=""0"" >
                                <tr>
                                    <td>
                                        <input class=""button Wizard_button"" type=""button"" value=""Cancel"" onclick=""{0}.CancelGrid();"" style=""width:80px;"" />
                                    </td>
                                </tr>
                            </table>
                        </td>
                    </tr>
                </table>", _parentControl.ClientID);
            }
        }

        /// <summary>
        /// Takes the place of the categories when GenerateControlXML is called with PropGridEnabled
        /// false, showing the resource text for no available properties.
        /// </summary>
        private class MessageItem : PropertyGrid
        {
            private PropertyGrid _parentControl;

            public MessageItem(PropertyGrid Parent)
            {
                _parentControl = Parent;
            }

            protected override void Render(HtmlTextWriter writer)
            {
                writer.Write(@"
            <div class=""PGH PGH_{1}""><b>{0}</b><br>", Resources.ViewDesigner_Properties.ResourceManager.GetString("ErrNoPropAvail"), _parentControl.ClientID);

                writer.Write("</div>");
            }
        }

        #endregion
    }
}
