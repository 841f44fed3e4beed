/*
 * Renders a browser tree with the current user at the top and, when the workflow server allows
 * worklists for managed users, one collapsible node per security label. Deeper levels are filled
 * on demand through ASP.NET client callbacks. CreateChildControls emits the static first level.
 * RaiseCallbackEvent parses each request, picks a builder by QueryType and stores markup in
 * _returnResult, which GetCallbackResult hands back to the browser. Each builder writes
 * <tree>/<node> XML into a memory stream, reparses it and passes it to BuildElementXsl, which
 * renders it through the embedded tree stylesheet using the indent the client sent; node types
 * written at one level ("Users", "GetUsers") match QueryType cases handled at the next.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections.Generic;
using System.Web.UI;
using System.Xml.Xsl;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using SourceCode.Workflow.TaskList.Configuration;
using SourceCode.SmartObjects.Client;
using SourceCode.Security.UserRoleManager.Client;
using System.Configuration;
using SourceCode.SmartObjects.Client.Filters;

namespace SourceCode.Workflow.TaskList
{
    /// <summary>
    /// Implements ICallbackEventHandler so the browser can request more tree levels without a
    /// postback. Configuration must be set before child controls are created, because nearly every
    /// step reads server names, connection details or image paths from it.
    /// </summary>
    public class TaskListUserList : CompositeControl, ICallbackEventHandler
    {
        #region properties
        TaskListConfigurationProperties mConfiguration;
        public TaskListConfigurationProperties Configuration
        {
            get
            {
                return mConfiguration;
            }
            set
            {
                mConfiguration = value;
            }
        }

        /// <summary>
        /// Shown as the root node's text and display attribute, and sent as the second data item in
        /// every data packet built for label and domain nodes; it stays empty until a caller sets
        /// CurrentUser.
        /// </summary>
        string mCurrentUser = "";
        public string CurrentUser
        {
            get
            {
                return mCurrentUser;
            }
            set
            {
                mCurrentUser = value;
            }
        }
        #endregion

        #region overrides
        /// <summary>
        /// Loads the child controls
        /// </summary>
        protected override void CreateChildControls()
        {

            // Any failure while building the tree, including a failed server connection, is caught
            // below and turned into an error label instead of breaking the page.
            try
            {

            base.CreateChildControls();

            HtmlGenericControl mainCont = new HtmlGenericControl();
            mainCont.TagName = "div";
            mainCont.Attributes.Add("dropstate", "");
            mainCont.Attributes.Add("class", "divNormal");
            mainCont.Attributes.Add("classType", "tree");
            mainCont.Attributes.Add("display", mCurrentUser);
            mainCont.Attributes.Add("onmouseover", "javascript:showSelectedPlugin(this);");
            mainCont.Attributes.Add("onmouseout", "javascript:hideSelectedPlugin(this);");
            // Clicking the user's own node calls the page script with an empty argument, while
            // label nodes toggle their child container instead.
            mainCont.Attributes.Add("onclick", "RedirectToTasklist(\"\")");
            mainCont.Style.Add("overflow-x", "auto");
            mainCont.Style.Add("overflow-y", "auto");
            mainCont.Style.Add("position", "relative");
            mainCont.Style.Add("width", "100%");
            mainCont.Style.Add("padding", "2px");

            HtmlImage mainImage = new HtmlImage();
            mainImage.Attributes.Add("src", mConfiguration.ImageFolderRelativePath + "ico_user.gif");
            mainImage.Style.Add("position", "relative");
            mainImage.Style.Add("left", "18px");

            mainCont.Controls.Add(mainImage);

            //textbox node
            HtmlGenericControl mainSpan = new HtmlGenericControl();
            mainSpan.TagName = "span";
            mainSpan.Attributes.Add("class", "textTree");
            mainSpan.Style.Add("width", "60%");
            mainSpan.Style.Add("position", "absolute");
            mainSpan.Style.Add("white-space", "nowrap");
            mainSpan.Style.Add("left", "42px");
            mainSpan.Style.Add("cursor", "pointer");
            mainSpan.Style.Add("text-overflow", "ellipsis");
            mainSpan.Style.Add("overflow", "hidden");
            mainSpan.InnerText = mCurrentUser;

            mainCont.Controls.Add(mainSpan);

            Controls.Add(mainCont);

            //check to see user enable worklist parameter is on
            bool enableWL = false;
            // The client is used only to read the managed-user worklist flag and is disposed at
            // the end of the block, before the label server is contacted.
            using (WorkflowClient wfClient = new WorkflowClient(mConfiguration.K2Server, mConfiguration.ConnectionString))
            {
                enableWL = wfClient.ManagedUsersEnableForWorklist();
            }

                // When the flag is false, only the current user's node and the outer placeholder
                // are rendered, and no labels are fetched.
                if (enableWL)
                {

                    string[] labels = GetLabels();
                    // loop through each security label and build a parentnode for each one
                    foreach (string securityLabel in labels)
                    {
                        // A fresh GUID per label ties together the IDs of the node, its images,
                        // its text span and its child container (for example childCont_<guid>), so
                        // these IDs differ on every request.
                        Guid nodeGuid = Guid.NewGuid();
                        HtmlGenericControl cont = new HtmlGenericControl();
                        cont.TagName = "div";
                        cont.ID = nodeGuid.ToString();
                        cont.Attributes.Add("dropstate", "");
                        cont.Attributes.Add("class", "divNormal");
                        cont.Attributes.Add("classType", "tree");
                        cont.Attributes.Add("display", securityLabel);
                        cont.Attributes.Add("onmouseover", "javascript:showSelectedPlugin(this);");
                        cont.Attributes.Add("onmouseout", "javascript:hideSelectedPlugin(this);");
                        // ClientID and UniqueID are passed so the script can address this control
                        // and issue callbacks to it (UniqueID is also the callback context set in
                        // OnPreRender); the third argument names the child container this click
                        // shows or hides.
                        cont.Attributes.Add("onclick", "javascript:showHideWorklistTree('" + this.ClientID + "','" + this.UniqueID + "','childCont_" + nodeGuid.ToString() + "')");
                        cont.Style.Add("overflow-x", "auto");
                        cont.Style.Add("overflow-y", "auto");
                        cont.Style.Add("position", "relative");
                        cont.Style.Add("width", "100%");
                        cont.Style.Add("padding", "2px");


                        HtmlImage im = new HtmlImage();
                        im.ID = "imgOpen_" + nodeGuid.ToString();
                        im.Attributes.Add("src", mConfiguration.ImageFolderRelativePath + "expand.gif");
                        im.Style.Add("position", "relative");
                        im.Style.Add("left", "2px");

                        cont.Controls.Add(im);

                        //item image
                        HtmlImage im2 = new HtmlImage();
                        im2.ID = "imgPlugin_" + nodeGuid.ToString();
                        im2.Attributes.Add("src", mConfiguration.ImageFolderRelativePath + "Organizational_Units.gif");
                        im2.Style.Add("position", "relative");
                        im2.Style.Add("left", "2px");

                        cont.Controls.Add(im2);

                        //open image
                        HtmlImage im3 = new HtmlImage();
                        im3.ID = "imgPluginOpen_" + nodeGuid.ToString();
                        im3.Attributes.Add("src", mConfiguration.ImageFolderRelativePath + "Organizational_Units.gif");
                        im3.Style.Add("position", "relative");
                        im3.Style.Add("left", "2px");
                        im3.Style.Add("display", "none");

                        cont.Controls.Add(im3);


                        //textbox node
                        HtmlGenericControl SecurityLabel = new HtmlGenericControl();
                        SecurityLabel.TagName = "span";
                        SecurityLabel.ID = "plugin_" + nodeGuid.ToString();
                        SecurityLabel.Attributes.Add("class", "textTree");
                        SecurityLabel.Style.Add("width", "60%");
                        SecurityLabel.Style.Add("position", "absolute");
                        SecurityLabel.Style.Add("white-space", "nowrap");
                        SecurityLabel.Style.Add("left", "42px");
                        SecurityLabel.Style.Add("cursor", "pointer");
                        SecurityLabel.Style.Add("text-overflow", "ellipsis");
                        SecurityLabel.Style.Add("overflow", "hidden");
                        SecurityLabel.InnerText = securityLabel;

                        cont.Controls.Add(SecurityLabel);

                        //all the user nodes will be childed in here
                        HtmlGenericControl childCont = new HtmlGenericControl();
                        childCont.TagName = "div";
                        childCont.ID = "childCont_" + nodeGuid.ToString();
                        // The container starts hidden, with loaded=false and hasitems=true. These
                        // attributes and type=SecurityLabel are read by client script, not by this
                        // class, and name carries the raw label text.
                        childCont.Attributes.Add("loaded", "false");
                        childCont.Attributes.Add("indent", "38");
                        childCont.Attributes.Add("name", securityLabel);
                        childCont.Attributes.Add("hasitems", "true");
                        childCont.Attributes.Add("ischeckable", "false");
                        childCont.Attributes.Add("type", "SecurityLabel");
                        childCont.Style.Add("position", "relative");
                        childCont.Style.Add("display", "none");
                        childCont.Style.Add("white-space", "nowrap");

                        //placeholder for new Items
                        HtmlGenericControl newItem = new HtmlGenericControl();
                        newItem.TagName = "div";
                        newItem.ID = "newItem_ " + nodeGuid.ToString();
                        newItem.Attributes.Add("namewidth", "60%");
                        newItem.Style.Add("position", "relative");
                        newItem.Style.Add("text-overflow", "ellipsis");
                        newItem.Style.Add("overflow", "hidden");
                        newItem.Style.Add("white-space", "nowrap");
                        newItem.Style.Add("left", "82px");
                        newItem.Style.Add("display","none");
                        childCont.Controls.Add(newItem);

                        // The header div and its child container are added as siblings, header
                        // first, so the hidden container directly follows the node it belongs to.
                        Controls.Add(cont);
                        Controls.Add(childCont);
                    }
                }


            //placeholder for new Item
            HtmlGenericControl newOuterItem = new HtmlGenericControl();
            newOuterItem.TagName = "div";
            // Added after all label nodes, so it always sits last in the control whether or not
            // any labels were rendered.
            newOuterItem.ID = "newItem_ ";
            newOuterItem.Attributes.Add("namewidth", "60%");
            newOuterItem.Style.Add("position", "relative");
            newOuterItem.Style.Add("text-overflow", "ellipsis");
            newOuterItem.Style.Add("overflow", "hidden");
            newOuterItem.Style.Add("left", "42px");

            Controls.Add(newOuterItem);


            }
            catch (Exception ex)
            {
                // Controls already added before the failure stay in place, and the error label is
                // appended after them.
                Label lb = new Label();
                lb.Font.Bold = true;
                lb.CssClass = mConfiguration.Styles.Error;
                // Replaces the two-character sequence backslash-n, not a real newline, with an
                // HTML break; a message holding the text a\nb becomes a<br>b.
                lb.Text = ex.Message.ToString().Replace("\\n", "<br>") + "<br>";
                Controls.Add(lb);
            }
        }

        /// <summary>
        /// continue on with the prerendering of this control
        /// </summary>
        /// <param name="e">EventArgs</param>
        protected override void OnPreRender(EventArgs e)
        {
            // set the call back javascript
            Page.ClientScript.GetCallbackEventReference(this, "''", "TreeCallback", this.UniqueID, "ErrorCallback", true);
            // GetCallbackEventReference above is called only for its effect of registering the
            // page's callback script, and its returned string is not kept. The call runs
            // asynchronously (last argument true) and sends failures to the client function
            // ErrorCallback.
            base.OnPreRender(e);
        }

        private void BuilTreeRoot()
        {
            XmlDocument xmlDoc = null;
            //build the tree xml
            string strXml = string.Empty;
            using (MemoryStream ms = new MemoryStream())
            {
                XmlWriter writer = CreateXMLWriter(ms);
                writer.WriteStartElement("tree");
                writer.WriteEndElement();
                writer.Flush();
                ms.Seek(0, SeekOrigin.Begin);
                using (StreamReader reader = new StreamReader(ms))
                {
                    strXml = reader.ReadToEnd();
                    reader.Close();
                }
                xmlDoc = new XmlDocument();
                ms.Close();
            }

            xmlDoc.LoadXml(strXml);
        }


        /// <summary>
        /// Every tree builder writes through this writer. It indents with three spaces and encodes
        /// as UTF-8, so the stream starts with a byte order mark that the StreamReaders used
        /// afterwards detect and drop before the text is reparsed.
        /// </summary>
        private XmlWriter CreateXMLWriter(System.IO.MemoryStream ms)
        {
            XmlWriterSettings XmlSetting = new XmlWriterSettings();
            XmlSetting.Indent = true;
            XmlSetting.IndentChars = "\x0020\x0020\x0020";
            XmlSetting.Encoding = Encoding.UTF8;
            return XmlWriter.Create(ms, XmlSetting);
        }

        /// <summary>
        /// Writes one empty &lt;node&gt; element whose attributes carry everything the stylesheet
        /// needs; the writer must already be inside an open &lt;tree&gt; element. hasitems and
        /// isusernode become lower-case text, but isExpanded keeps .NET casing (True/False).
        /// </summary>
        private void BuildTreeNodeXml(ref XmlWriter writer, string name, string text, string imageUrl, bool isExpanded, string nodeId, bool hasItems, string type, string data,bool isUsernode)
        {
            writer.WriteStartElement("node");
            // Each apostrophe in the name gets a backslash in front, so O'Neil becomes O\'Neil;
            // text is written unchanged.
            writer.WriteAttributeString("name", name.Replace("'", "\\'"));
            writer.WriteAttributeString("text", text);
            writer.WriteAttributeString("imageUrl", imageUrl);
            writer.WriteAttributeString("isExpanded", isExpanded.ToString());
            writer.WriteAttributeString("nodeId", nodeId);
            writer.WriteAttributeString("hasitems", hasItems.ToString().ToLower());
            // A new GUID with its hyphens removed gives every node a distinct 32-character id on
            // each call. This id is independent of nodeId, which callers pass as the constant
            // "nodeid".
            writer.WriteAttributeString("id", System.Guid.NewGuid().ToString().Replace("-", ""));
            writer.WriteAttributeString("type", type);
            writer.WriteAttributeString("data", data);
            writer.WriteAttributeString("isusernode", isUsernode.ToString().ToLower());
            writer.WriteEndElement();
        }

        //build users and groups tree
        private string BuildUsersAndGroupsTree(string label,bool isAdLabel)
        {
            // Builds a one-node tree for an expanded security label. For a label whose provider
            // matched the check in RaiseCallbackEvent, the node type is "Users" and its data is
            // the bare label, so expanding it leads to the domain list. For any other label the
            // type is "GetUsers" and the data is a packet of label and current user, which skips
            // the domain level.
            XmlDocument xmlDoc = null;

            //build the tree xml
            using (MemoryStream ms = new MemoryStream())
            {
                XmlWriter writer = CreateXMLWriter(ms);
                writer.WriteStartElement("tree");

                string usersType = "Users";
                string groupsType = "Groups";

                if (!isAdLabel)
                {
                    usersType = "Get" + usersType;
                    groupsType = "Get" + groupsType;

                    BuildTreeNodeXml(ref writer, Resources.GetAvailableResources().GetString("lblUsers"), Resources.GetAvailableResources().GetString("lblUsers"), "../Images/Users.gif", false, "nodeid", true, usersType, buidDataPacket(new string[]{label,mCurrentUser}));
                }
                else {
                    BuildTreeNodeXml(ref writer, Resources.GetAvailableResources().GetString("lblUsers"), Resources.GetAvailableResources().GetString("lblUsers"), "../Images/Users.gif", false, "nodeid", true, usersType, label);
                }

                writer.WriteEndElement();
                writer.Flush();
                // Flush pushes the buffered XML into the stream and Seek rewinds it; without both,
                // ReadToEnd would return nothing.
                ms.Seek(0, SeekOrigin.Begin);
                string strXml = string.Empty;
                using (StreamReader reader = new StreamReader(ms))
                {
                    strXml = reader.ReadToEnd();
                    reader.Close();
                }
                xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(strXml);
                ms.Close();
            }

            //render result;
            return BuildElementXsl(xmlDoc);
        }

        //build users & groups by domain
        private string BuildDomainTree(String SecurityLabel, string queryType)
        {

            // Returns one node per domain of the label, each typed "Get" + queryType; with
            // queryType "Users" that is "GetUsers", which the callback switch matches
            // case-insensitively. Each node's data packet holds label, current user and domain, in
            // that order.
            XmlDocument xmlDoc = null;

            //build the tree xml
            using (MemoryStream ms = new MemoryStream())
            {
                XmlWriter writer = CreateXMLWriter(ms);
                // The array is empty when the label's provider is not the one GetDomains checks
                // for, which yields an empty <tree/>.
                String[] items = GetDomains(SecurityLabel);

                writer.WriteStartElement("tree");
                foreach (String item in items)
                {
                    BuildTreeNodeXml(ref writer, item, item, "../Images/Organizational_Units.gif", false, "nodeid", true, "Get" + queryType, buidDataPacket(new string[]{SecurityLabel, mCurrentUser, item}));


                }
                writer.WriteEndElement();
                writer.Flush();
                ms.Seek(0, SeekOrigin.Begin);
                string strXml = string.Empty;
                using (StreamReader reader = new StreamReader(ms))
                {
                    strXml = reader.ReadToEnd();
                    reader.Close();
                }
                xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(strXml);
                ms.Close();
            }
            //render result;
            return BuildElementXsl(xmlDoc);
        }

        /// <summary>
        /// Serialises the strings as one &lt;data&gt; element per input, in order, inside
        /// &lt;datapacket&gt;; {"L","u"} gives
        /// &lt;datapacket&gt;&lt;data&gt;L&lt;/data&gt;&lt;data&gt;u&lt;/data&gt;&lt;/datapacket&gt;.
        /// The result becomes an attribute value, so its markup is escaped again when the node is
        /// written.
        /// </summary>
        private string buidDataPacket(string[] nodes)
        {
            StringBuilder sb = new StringBuilder();
            StringWriter sw = new StringWriter(sb);
            XmlTextWriter writer = new XmlTextWriter(sw);

            writer.WriteStartElement("datapacket");
            foreach (string node in nodes)
            {
                writer.WriteElementString("data", node);
            }
            writer.Flush();
            writer.Close();
            sw.Flush();
            sw.Close();

            return sb.ToString();
        }

        //Xml nodes are generated here need to trasform these into a string that the
        //client callback can use
        private string BuildElementXsl(XmlDocument xmlDoc)
        {

            // Depends on _treeIndent, which RaiseCallbackEvent sets, so every builder that reaches
            // this point must run inside a callback; a missing or non-numeric indent makes
            // Int32.Parse throw. Example: treeIndent "20" gives imgIndent 20 and pluginIndent 60.
            Int32 pluginIndent = Int32.Parse(_treeIndent) + 40;
            XsltArgumentList arguments = new XsltArgumentList();
            arguments.AddParam("imgIndent", "", _treeIndent);
            arguments.AddParam("pluginIndent", "", pluginIndent);
            arguments.AddParam("imgIncrement", "", "40");
            arguments.AddParam("nameIncrement", "", "40");
            arguments.AddParam("nameWidth", "", "75");
            arguments.AddParam("childNameWidth", "", 60);
            arguments.AddParam("callType", "", "children");
            arguments.AddParam("parentCat", "", "");
            arguments.AddParam("loc_expandPlugin", "", "");
            arguments.AddParam("loc_selectItem", "", "");
            arguments.AddParam("Expandable", "", "true");
            // Only the two indents and the two control IDs vary between calls; the remaining
            // stylesheet parameters are fixed.
            arguments.AddParam("treeContainer", "", "dgFinalUsers");
            arguments.AddParam("clientId", "", this.ClientID);
            arguments.AddParam("uniqueId", "", this.UniqueID);

            return WriteTaskListTreeXslToString(xmlDoc, arguments);
        }

        /// <summary>
        /// Overload for nodes that are not user nodes; isusernode is written as false.
        /// </summary>
        private void BuildTreeNodeXml(ref XmlWriter writer, string name, string text, string imageUrl, bool isExpanded, string nodeId, bool hasItems, string type, string data)
        {
            BuildTreeNodeXml(ref writer, name, text, imageUrl, isExpanded, nodeId, hasItems, type, data, false);
        }

        /// <summary>
        /// Passes the client's XML to JoinApi unchanged.
        /// </summary>
        private string WorkXmlToAPI(string xml) {
            string returnXml = string.Empty;

            returnXml = xml;
            return JoinApi(returnXml);

        }

        /// <summary>
        /// Expects brokerpackage/smartobject elements, each with name, resultname and guid
        /// attributes and one method child with a name attribute. Its property children name a
        /// list-method input, and each property's first child element holds the value as text. Each
        /// smartobject is loaded by guid, has its inputs filled and its list method executed, and
        /// the collected lists go to BuildTreeForSoResults.
        /// </summary>
        private string JoinApi(string Xml)
        {
            string methodXPath = @"brokerpackage/smartobject";


            XmlDocument finalResult = new XmlDocument();

            SmartFormsGetFilterFromXml sp = new SmartFormsGetFilterFromXml();

            SmartObject so = null;
            try
            {

                // The client's XML is parsed with external resolution turned off (see LoadXml); a
                // malformed string throws out of the callback.
                XmlDocument inputXmlDoc = LoadXml(Xml);
                XmlNodeList soNode = inputXmlDoc.SelectNodes(methodXPath);

                sp.IncomingXml = inputXmlDoc;

                // With no smartobject elements nothing is executed, and the method falls through
                // to return the OuterXml of an empty document, which is an empty string.
                if (soNode.Count > 0)
                {

                    List<SmartObjectList> returnedResult;
                    // One client connection serves every smartobject in the request and is
                    // disposed after the last list call.
                    using (SmartObjectClient som = new SmartObjectClient(mConfiguration.K2HostServerName, mConfiguration.K2HostServerPort))
                    {
                        returnedResult = new List<SmartObjectList>();

                        for (int i = 0; i < soNode.Count; i++)
                        {
                            string actualSo = soNode[i].Attributes["name"].InnerText;
                            string resultName = soNode[i].Attributes["resultname"].InnerText;
                            Guid guid = new Guid(soNode[i].Attributes["guid"].InnerText);
                            XmlNode executeSmartObject = soNode[i].SelectSingleNode("method");
                            so = som.GetSmartObject(guid);
                            // Get all Properties under a particular SmartObject
                            string xPathForProperty = @"smartobject/property";
                            XmlDocument soNewXml = new XmlDocument();
                            // Each smartobject is copied into its own document, so the path
                            // smartobject/property matches only that element's properties and not
                            // those of its siblings.
                            soNewXml.LoadXml(soNode[i].OuterXml);

                            XmlNodeList soPropertyNode = ExecuteNodeXp(soNewXml, xPathForProperty);

                            string method = ReturnAttribute(executeSmartObject, @"name");

                            foreach (XmlNode singleProperty in soPropertyNode)
                            {
                                string soPropName = string.Empty;
                                XmlNode singlePropertyNode;
                                soPropName = ReturnAttribute(singleProperty, @"name");
                                // The value sits one level down: for <property
                                // name="Id"><value>abc</value></property>, the first child is
                                // <value>, and returnText reads its text, "abc".
                                singlePropertyNode = singleProperty.ChildNodes[0];

                                // The property name must exist among the named method's input
                                // properties; an element with no text sets the input to null.
                                so.ListMethods[method].InputProperties[soPropName].Value = returnText(singlePropertyNode);
                            }

                            so.ResultName = resultName;
                            so.MethodToExecute = method;
                            // ResultName and MethodToExecute are set first, because ExecuteList
                            // runs whichever method the object names.
                            returnedResult.Add(som.ExecuteList(so));
                        }
                    }

                    return BuildTreeForSoResults(returnedResult);
                }
            }
            catch (Exception ex)
            {
                throw ex;

            }

            return finalResult.OuterXml;
        }

        /// <summary>
        /// Applies the tree stylesheet stored in the project resources, compiling it from a string
        /// with debugging information enabled. The node document is saved into one memory stream,
        /// read back through an XmlTextReader and transformed into a second stream, whose text is
        /// returned. The transform is recompiled on every call.
        /// </summary>
        private string WriteTaskListTreeXslToString(XmlDocument xdoc, XsltArgumentList arguments)
        {
            try
            {

                string returnValue = string.Empty;

                string stylesheetXml = Properties.TaskList.renderTaskListTree;
                using (TextReader tReader = new StringReader(stylesheetXml))
                {
                    using (XmlTextReader textReader = new XmlTextReader(tReader))
                    {
                        XslCompiledTransform xsl = new XslCompiledTransform(true);

                        using (MemoryStream tfmMemStream = new MemoryStream())
                        {
                            using (MemoryStream outputMemStream = new MemoryStream())
                            {
                                xsl.Load(textReader);
                                xdoc.Save(outputMemStream);
                                outputMemStream.Position = 0;
                                using (XmlTextReader outputReader = new XmlTextReader(outputMemStream))
                                {
                                    xsl.Transform(outputReader, arguments, tfmMemStream);
                                    tfmMemStream.Position = 0;
                                    using (StreamReader sr = new StreamReader(tfmMemStream))
                                    {
                                        returnValue = sr.ReadToEnd();
                                    }
                                }
                            }
                        }
                    }
                }
                return returnValue;
            }
            catch (Exception ex)
            {
                // On any error the exception message itself becomes the return value, so the
                // browser receives the message in place of tree markup rather than through its
                // error callback.
                return ex.Message;
            }
        }

        private XmlDocument LoadXml(string Xml)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver set, the document does not fetch external DTDs or entities
            // referenced by the client's XML.
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.LoadXml(Xml);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return xmlDoc;
        }

        /// <summary>
        /// Runs an XPath query against the whole document; an invalid expression throws and is
        /// rethrown to the caller.
        /// </summary>
        private XmlNodeList ExecuteNodeXp(XmlDocument doc, string xpath)
        {
            XmlNodeList tempNodeList = null;
            try
            {
                tempNodeList = doc.SelectNodes(xpath);

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return tempNodeList;
        }

        //XmlNode Atrributes
        private string ReturnAttribute(XmlNode node, string Attr)
        {
            // Returns null for a null node, but for a present node that lacks the attribute the
            // indexer yields null and reading Value throws.
            if (node != null)
            {
                return node.Attributes[Attr].Value;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the value of the first child, typically a text node, so
        /// &lt;value&gt;abc&lt;/value&gt; gives "abc" and an empty element gives null.
        /// </summary>
        private string returnText(XmlNode ValueNode)
        {
            string text = "";
            if (ValueNode.FirstChild != null)
            {
                text = ValueNode.FirstChild.Value;
            }
            else
            {
                text = null;
            }
            return text;
        }

        /// <summary>
        /// Turns the executed lists into a flat tree of user nodes that cannot be expanded
        /// (hasItems false, isusernode true).
        /// </summary>
        private string BuildTreeForSoResults(List<SmartObjectList> joinedSmartObjectList)
        {
            XmlDocument xmlDoc = null;

            // Only the first executed list is read, and its rows come back sorted by key.
            SortedList<string, string> results = SortResults(joinedSmartObjectList[0]);

            //build the tree xml
            using (MemoryStream ms = new MemoryStream())
            {
                XmlWriter writer = CreateXMLWriter(ms);
                writer.WriteStartElement("tree");
                string strImage = string.Empty;
                string strType = string.Empty;
                // The Users image and type "User" apply only when the first sorted entry is a
                // UsersResult; otherwise both stay empty for every node.
                if (results.Count > 0 && results.Values[0] == "UsersResult")
                {
                    strImage = "../Images/Users.gif";
                    strType = "User";
                }

                foreach (KeyValuePair<string, string> item in results)
                {
                    BuildTreeNodeXml(ref writer, item.Key.Replace("\\", "\\\\"), StripLabel(item.Key),strImage, false, "nodeid", false, strType, string.Empty, true);
                }
                writer.WriteEndElement();

                writer.Flush();
                ms.Seek(0, SeekOrigin.Begin);
                string strXml = string.Empty;
                using (StreamReader reader = new StreamReader(ms))
                {
                    strXml = reader.ReadToEnd();
                    reader.Close();
                }
                xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(strXml);
                ms.Close();
            }

            //render result;
            return BuildElementXsl(xmlDoc);


        }

        private string StripLabel(string fqn)
        {
            int index = fqn.IndexOf(":");
            return fqn.Substring(index + 1);
        }

        /// <summary>
        /// Keys are FQN for user and group rows and Name for role rows, and values are the result
        /// kind; rows with any other ResultName are dropped. SortedList rejects duplicate keys, so
        /// two rows with the same FQN throw ArgumentException.
        /// </summary>
        private SortedList<string, string> SortResults(SmartObjectList smartObjectList)
        {
            SortedList<string, string> returnValue = new SortedList<string, string>();

            foreach (SmartObject so in smartObjectList.SmartObjectsList)
            {
                if (so.ResultName == "UsersResult")
                {
                    returnValue.Add(so.Properties["FQN"].Value, "UsersResult");
                }
                else if (so.ResultName == "GroupsResult")
                {
                    returnValue.Add(so.Properties["FQN"].Value, "GroupsResult");
                }
                else if (so.ResultName == "RolesResult")
                {
                    returnValue.Add(so.Properties["Name"].Value, "RolesResult");
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Reads the label's "RoleInit" item from the security management server and casts it to
        /// string for RoleInitXML to parse.
        /// </summary>
        private string GetRoleInit(string labelName)
        {

            string returnValue = string.Empty;

            using (SecurityManagementClient smc = new SecurityManagementClient(mConfiguration.K2HostServerName, mConfiguration.K2HostServerPort))
            {
                returnValue = (string)smc.GetSecurityLabelItem(labelName, "RoleInit");
            }
            return returnValue;
        }

        /// <summary>
        /// Collects the NetBiosName of each data source in the label's RoleInit configuration, but
        /// only when the label's provider name equals the literal checked below; for any other
        /// provider the array is empty.
        /// </summary>
        private string[] GetDomains(String securityLabel)
        {
            List<String> roleNames = new List<string>();

            using (UserRoleManagerClient urmc = new UserRoleManagerClient(mConfiguration.K2HostServerName, mConfiguration.K2HostServerPort))
            {
                // The same literal is compared in RaiseCallbackEvent to choose between the "Users"
                // and "GetUsers" node types.
                if (urmc.GetLabelProvider(securityLabel) == "ADUM.K2UserManager2")
                {
                    // Create list of strings that contains the list of domains.
                    RoleInitXML roleClass = new RoleInitXML(GetRoleInit(securityLabel));

                    foreach (DomainAttribute da in roleClass.DataSources)
                    {
                        roleNames.Add(da.NetBiosName);
                    }
                }
            }

            return roleNames.ToArray();
        }

        /// <summary>
        /// Opens a fresh connection on each call; RaiseCallbackEvent calls it once per
        /// securitylabel request.
        /// </summary>
        public string GetLabelType(string label)
        {
            string providerName = string.Empty;

            using (UserRoleManagerClient urmc = new UserRoleManagerClient(mConfiguration.K2HostServerName, mConfiguration.K2HostServerPort))
            {
                providerName = urmc.GetLabelProvider(label);
            }

            return providerName;

        }

        /// <summary>
        /// Called from CreateChildControls; each label returned becomes one expandable node, in the
        /// order received.
        /// </summary>
        public string[] GetLabels()
        {
            string[] labels;

            using (UserRoleManagerClient urmc = new UserRoleManagerClient(mConfiguration.K2HostServerName, mConfiguration.K2HostServerPort))
            {
                labels = urmc.GetLabels();
            }

            return labels; 
        }

        #endregion

        #region callback

        /// <summary>
        /// Stays empty when the QueryType matches no builder or the xml value is empty, and the
        /// browser then receives an empty string.
        /// </summary>
        string _returnResult = string.Empty;//holds the results of the callback
        /// <summary>
        /// This function will return the result of the callback
        /// </summary>
        /// <returns>string that the callback should send back to the browser</returns>
        public string GetCallbackResult()
        {
            // A result that carries the marker is turned into an exception, so the client's
            // ErrorCallback receives it instead of TreeCallback.
            if (_returnResult.Contains("[pageexceptionthrown]"))
                throw new ApplicationException(_returnResult);
            else
                return _returnResult;
        }

        string _treeIndent;//holds the tree indentation sent by the client

        /// <summary>
        /// This function receives the callbacks from the browser
        /// </summary>
        /// <param name="eventArgument">a string that contains all the arguments sent from the client like querystrings</param>
        public void RaiseCallbackEvent(string eventArgument)
        {
            #region parse out the query string
            // Parses eventArgument as key~value pairs separated by |;
            // "QueryType~users|treeIndent~20|SecurityLabel~L" gives three entries. Pieces without
            // ~ are ignored, a repeated key keeps its first value, and text after a second ~ in a
            // piece is dropped.
            Dictionary<string, string> queryString = new Dictionary<string, string>();//holds the parsed querystring

            foreach (string str in eventArgument.Split('|'))
            {
                string [] fragments = str.Split('~');
                if (fragments.Length > 1 && !(queryString.ContainsKey(fragments[0])))
                    queryString.Add(fragments[0], fragments[1]);
            }

            // treeIndent and QueryType are both required; if either is missing, the lookup throws
            // KeyNotFoundException and the callback fails.
            _treeIndent = queryString["treeIndent"];
            #endregion

            // Matching ignores case, so "Users" and "users" both select the domain tree, while
            // BuildDomainTree still prefixes "Get" to the original casing.
            switch (queryString["QueryType"].ToLowerInvariant())
            {
                // Accepted, but leaves _returnResult empty.
                case @"usersandgroups":
                    break;
                case @"securitylabel":
                    // The bool tells BuildUsersAndGroupsTree whether the label's provider is the
                    // one that has a domain level.
                    _returnResult = BuildUsersAndGroupsTree(queryString["LabelName"], GetLabelType(queryString["LabelName"]) == "ADUM.K2UserManager2");
                    break;
                case @"users":
                    _returnResult = BuildDomainTree(queryString["SecurityLabel"], queryString["QueryType"]);
                    break;
                default:
                    switch (queryString["QueryType"].ToLowerInvariant())
                    {
                        case @"getusers":
                            // Users and groups requests are handled identically; an empty xml
                            // value leaves the result empty.
                            if (queryString["xml"] != null && queryString["xml"].Length > 0)
                            {
                                string sourceXml = queryString["xml"];

                                _returnResult = WorkXmlToAPI(sourceXml);
                            }
                            break;
                        case @"getgroups":
                            if (queryString["xml"] != null && queryString["xml"].Length > 0)
                            {
                                string sourceXml = queryString["xml"];

                                _returnResult = WorkXmlToAPI(sourceXml);
                            }
                            break;
                    }
                    break;
            }

        }

        #endregion
        bool _UsersAndGroupsCheckable = false;
    }

}
