/*
 * Renders a numbered step tree from XML into the public HTML string. Page_Load parses the Xml
 * property, registers StepTree.js and two script variables holding the image path, then calls
 * LoadTree. LoadTree walks each top-level node, and buildStr recurses into it, appending container
 * DIVs and, for each step, a numbered image, a connector line and a SPAN with the node's text,
 * onclick and extra attributes. Opening and closing tags are appended at different recursion
 * levels, so the markup only balances when the whole walk finishes. FindTree and FindPath walk the
 * same structure to build an XPath string in the xpath field.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;
using System.Web.UI;

    public class PageDesigner_WizardDesigner : System.Web.UI.UserControl
    {
        string _xml;
        /// <summary>
        /// Chooses inline or none as the display of every container DIV when the tree is built.
        /// </summary>
        Boolean _ExpandedAll = false;
        string idToSearch = string.Empty;
        bool idFound = false;
        string _HeaderText;
        string _path;
        string _pathOfCornerImages;
        string _pathOfWizardJS;

        /// <summary>
        /// Already holds the outer DIV's opening tag. LoadTree appends the tree and the closing
        /// tag, so it is complete only after Page_Load has run.
        /// </summary>
        public string HTML = "<DIV style='position:relative; padding:2px;' id='a'>";
        private string styleMiddle = "vertical-align:middle;";
        #region Properties

        public string HeaderText
        {
            get
            {
                return _HeaderText;
            }
            set
            {
                _HeaderText = value;
            }
        }
        /// <summary>
        /// Path of common images
        /// </summary>
        public string PathOfImages
        {
            get
            {
                return _path;
            }
            set
            {
                _path = value;
            }
        }
        /// <summary>
        /// Path of corner images
        /// </summary>
        public string PathOfCornerImages
        {
            get
            {
                return _pathOfCornerImages;
            }
            set
            {
                _pathOfCornerImages = value;
            }
        }

        /// <summary>
        /// Path of wizard js files
        /// </summary>
        public string PathOfWizardJs
        {
            get
            {
                return _pathOfWizardJS;
            }
            set
            {
                _pathOfWizardJS = value;
            }
        }

        /// <summary>
        /// Tree Xml
        /// </summary>
        public string Xml
        {
            get
            {
                return _xml;
            }
            set
            {
                _xml = value;
            }
        }

        /// <summary>
        /// To start expanded in the beginning or not
        /// </summary>
        public Boolean StartExpanded
        {
            get
            {
                return _ExpandedAll;
            }
            set
            {
                _ExpandedAll = value;
            }
        }
        #endregion

        #region methods

        private string xpath = "";
        /// <summary>
        /// Page load event
        /// </summary>
        /// <param name="sender">Page parameter</param>
        /// <param name="e">EventArgs parameter</param>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                XmlDocument objDocument = new XmlDocument();
                Xml = Xml;
                // LoadXml throws on a null or malformed Xml value. The catch logs the error and
                // rethrows, so the page still fails.
                objDocument.LoadXml(_xml);

                // register scripts
                ClientScriptManager cs = Page.ClientScript;
                cs.RegisterClientScriptInclude("Main", PathOfWizardJs + "/StepTree.js");
                cs.RegisterStartupScript(this.GetType(), "Path", "var wzPath = '" + PathOfImages + "'", true);
                // Both script variables receive the same common images path.
                cs.RegisterStartupScript(this.GetType(), "ImgPath", "var wzImgPath = '" + PathOfImages + "'", true);

                LoadTree(objDocument);
            }
            catch (Exception ex)
            {
                Logging.WriteToLog(Logging.CategoryType.PageRuntime, "PageDesigner_WizardDesigner", "Page_Load", ex.Message.ToString(), Logging.LogType.Error);
                throw;
            }
        }

        private void LoadTree(XmlDocument Doc)
        {
            // Only node elements directly under the xml root are visited. Those with no child
            // nodes are skipped, with no separator and no markup.
            XmlNodeList objNdLst = Doc.SelectNodes("/xml/node");

            int i = 0;

            foreach (XmlNode nd in objNdLst)
            {
                if (nd.ChildNodes.Count > 0)
                {
                    // A vertical line image goes before every non-empty top-level node except the
                    // first, so three such nodes give two lines.
                    if (i != 0)
                    {
                        HTML = HTML + "<img src='" + _path + "/vert_line.gif' class='imgRepeat'>";
                    }

                    i++;

                    buildStr(nd, 1);
                }
            }
            HTML = HTML + "</DIV>";
        }
        /// <summary>
        /// Finds path of highlighted node
        /// </summary>
        /// <param name="Doc"></param>
        private void FindTree(XmlDocument Doc)
        {
            // Clears xpath before each top-level node until the target has been found. After that,
            // the path built so far is kept and not reset.
            XmlNodeList objNdLst = Doc.SelectNodes("/xml/node");

            foreach (XmlNode nd in objNdLst)
            {
                if (nd.ChildNodes.Count > 0)
                {
                    if (!idFound)
                    {
                        xpath = "";
                    }
                    FindPath(nd, 1);
                }
            }
        }

        /// <summary>
        /// recursive function
        /// create custom control for each xml doc tag
        /// each node is based over level attribute and sub level nodes (which is child) attribute
        /// </summary>
        /// <param name="node">node to process</param>
        /// <param name="Indent">indentation</param>

        private void buildStr(XmlNode node, int Indent)
        {
            // A child element with children opens a CONTAINER_ DIV and an indented node DIV,
            // recurses one level deeper, then closes both. A data element with children is
            // recursed into with no markup of its own. A child with no children makes its parent,
            // not the child, render as a step, unless that parent is a data element.
            foreach (XmlNode nd in node)
            {
                if (nd.ChildNodes.Count > 0)
                {
                    if (nd.Name != "data")
                    {
                        string collapseAllCntrls = _ExpandedAll == true ? "inline" : "none";
                        // Main container div which get repeated
                        HTML = HTML + "<DIV  style='display:" + collapseAllCntrls + "' ID='CONTAINER_" + nd.Attributes["id"].Value + "'>";

                        // node container div
                        // indentaion is relative
                        HTML = HTML + "<DIV id='" + nd.Attributes["id"].Value + "' indent=" + Indent + " style='position: relative; left: " + Indent.ToString() + "0px;'>";

                        // The node DIV's left offset is the Indent digits followed by 0px. Indent
                        // 1 gives 10px, and indent 12 gives 120px.
                        buildStr(nd, Indent + 1);
                        HTML = HTML + "</DIV>";
                        // end of node container div
                        HTML = HTML + "</DIV>";
                    }
                    else
                    {
                        buildStr(nd, Indent + 1);
                    }
                }
                else
                {
                    if (node.Name != "data")
                    {
                        string jsFunction = GetJsFunction(node);
                        bool disableNode = isDisabledNode(node);
                        string allAttribs = getAllAttribs(node);
                        // The step markup starts by closing a DIV and ends by opening a MAINC_
                        // DIV, leaving the surrounding containers to balance. The n attribute
                        // picks num_grey_n.gif, and the id names the image, span and DIV. A
                        // missing id or n makes the indexer return null and throws. The label is
                        // the first child's trimmed text, decoded with XmlConvert.DecodeName.
                        HTML = HTML + "</DIV>" + "  <img style='" + styleMiddle + "' src='" + _path + "/num_grey_" + node.Attributes["n"].Value + ".gif' id='img_" + node.Attributes["id"].Value + "'> <img style='" + styleMiddle + "' src='" + _path + "/horiz_line.gif'>" +
                            BuildSpan(node.Attributes["id"].Value, jsFunction, System.Xml.XmlConvert.DecodeName(node.FirstChild.InnerText.Trim()), disableNode, allAttribs) + "<DIV class='imgRepeat' ID='MAINC_" +
                            node.Attributes["id"].Value + "' indent=" + Indent + " style='position: relative; left: 8px'>";
                    }
                }
            }
        }

        /// <summary>
        /// Copies every attribute not listed by NotInclude as name='value' followed by a space. For
        /// example, type and step attributes give "type='a' step='2' ". The excluded attributes are
        /// rendered separately or not at all.
        /// </summary>
        private string getAllAttribs(XmlNode xmlNode)
        {
            string returnString = string.Empty;
            System.Collections.Hashtable htbl = NotInclude();
            foreach (XmlAttribute item in xmlNode.Attributes)
            {
                if (!htbl.ContainsKey(item.Name))
                {
                    returnString = returnString + item.Name + "=" + "'" + item.Value + "'" + " ";
                }
            }
            return returnString;
        }

        /// <summary>
        /// A fresh table is built on every call, and only its keys are read, as a set of names.
        /// </summary>
        private System.Collections.Hashtable NotInclude()
        {
            System.Collections.Hashtable htbl = new System.Collections.Hashtable();
            htbl.Add("id", "id");
            htbl.Add("n", "n");
            htbl.Add("onclick", "onclick");
            htbl.Add("disabled", "disabled");
            return htbl;
        }
        /// <summary>
        /// An enabled node gets a default cursor style and its onclick fragment. A disabled node
        /// gets neither, so clicking it runs nothing. The extra attributes follow, then the text
        /// after a non-breaking space.
        /// </summary>
        private string BuildSpan(string id, string function, string text, bool disable, string attibs)
        {
            string span = "<SPAN class='grey_bdtxt'  id='" + id + "'";
            if (!disable)
            {
                span += function != "" ? "style='cursor: default'" : "style='cursor: default'";
                span += function != "" ? function : "";
            }
            span += attibs != "" ? attibs : "";
            span += ">&nbsp;" + text;
            span += "</SPAN>";
            return span;
        }


        /// <summary>
        /// Returns the onclick attribute wrapped as onclick='...'. When the attribute is absent it
        /// returns an empty string, which BuildSpan then leaves out.
        /// </summary>
        private string GetJsFunction(XmlNode node)
        {
            string jsFunct = "";
            XmlAttribute att = node.Attributes["onclick"];
            if (att != null)
            {
                jsFunct = "onclick='" + att.Value + "'";
            }

            return jsFunct;
        }

        /// <summary>
        /// Only the exact value "t" disables a node. Any other value, or no attribute, leaves it
        /// enabled.
        /// </summary>
        private bool isDisabledNode(XmlNode node)
        {
            bool disabledNode = false;
            XmlAttribute att = node.Attributes["disabled"];
            if (att != null)
            {
                if (att.Value == "t")
                {
                    disabledNode = true;
                }
                else
                {
                    disabledNode = false;
                }
            }
            return disabledNode;
        }



        /// <summary>
        /// Walks like buildStr but only builds a path. Before the target is found, each non-data
        /// element with children appends /node. The element whose id is D1_3 appends its predicate
        /// step and sets idFound, which stops further /node steps. Data elements are descended into
        /// without adding a step. An element without an id attribute throws at the id lookup.
        /// </summary>
        private void FindPath(XmlNode node, int Indent)
        {
            foreach (XmlNode nd in node)
            {
                if (nd.ChildNodes.Count > 0)
                {
                    if (nd.Name != "data")
                    {
                        if (!idFound)
                        {
                            xpath += "/node";
                        }
                        if (nd.Attributes["id"].Value == "D1_3")
                        {

                            idFound = true;
                            xpath += "/node[@id='D1_3']";
                        }

                        FindPath(nd, Indent + 1);
                    }
                    else
                    {
                        FindPath(nd, Indent + 1);
                    }
                }
            }
        }
        #endregion
    }
