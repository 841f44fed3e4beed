using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SourceCode.Install.Logging;
using System.Xml.Linq;

namespace SourceCode.Install.IO.ConfigFunctions
{
    public class ConfigFunctions
    {
        #region Private Members

        /// <summary>
        /// Static and shared by all instances: CreateNsMgr replaces it on every call, and
        /// createNode reads the last one built.
        /// </summary>
        private static XmlNamespaceManager _nsmgr = null;

        private Dictionary<string, string> _vars = new Dictionary<string, string>();

        /// <summary>
        /// Holds the root's default namespace from the last CreateNsMgr call; createNode uses it
        /// for elements written with the "a:" prefix.
        /// </summary>
        private static string _xmlNS = string.Empty;

        #endregion

        #region Constructors

        public ConfigFunctions(Dictionary<string, string> vars)
        {
            _vars = vars;
        }

        public ConfigFunctions()
        {
        }

        #endregion Constructors

        #region Private Methods

        /// <summary>
        /// Undoes only the &amp;lt;, &amp;gt; and &amp;quot; escapes; any other entity such as
        /// &amp;amp; is kept as it is.
        /// </summary>
        private void appendInnerXml(XmlNode node, string innerXml)
        {
            // Since we are not certain which kind of XML is to be set as the inner XML we should try remove its potential HTML encoding first and if not a match do not replace. 
            node.InnerXml = node.InnerXml + innerXml.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"");
        }

        private void insertNodeText(XmlNode node, string nodeText)
        {
            // Parsed as XML and placed before the existing children, so the text must be
            // well-formed markup or plain text.
            node.InnerXml = nodeText + node.InnerXml;
        }

        private void changeInnerXml(XmlNode node, string innerXml)
        {
            node.InnerXml = innerXml;
        }

        /// <summary>
        /// With no old attribute present, a missing new attribute is created with an empty value
        /// instead of failing.
        /// </summary>
        private void changeAttributeName(XmlNode node, string attName, string newAttName)
        {
            XmlAttribute att = (XmlAttribute)node.Attributes.GetNamedItem(attName);

            if (att == null)
            {
                // Attribute does not exist on this node - bomb out inconclusively
                changeAttributeValue(node, newAttName, string.Empty, true);
                return;
            }

            string attVal = att.Value;
            // Deleting before creating means the renamed attribute goes to the end of the
            // attribute list.
            deleteAttribute(node, attName);
            createAttribute(node, newAttName, attVal);
        }

        private void deleteAllAttributes(XmlNode node)
        {
            node.Attributes.RemoveAll();
        }

        private void deleteChildNodes(XmlNode node)
        {
            node.InnerXml = String.Empty;
        }

        private void deleteAttribute(XmlNode node, string attName)
        {
            node.Attributes.RemoveNamedItem(attName);
        }

        private void deleteNode(XmlNode node)
        {
            node.ParentNode.RemoveChild(node);
        }

        private void deleteParentNode(XmlNode node)
        {
            XmlNode parent = node.ParentNode;
            // Needs a grandparent; deleting a child of the document element would call RemoveChild
            // on the document and remove the root.
            parent.ParentNode.RemoveChild(parent);
        }

        /// <summary>
        /// With ignoreIfExists set, an existing value is left alone, but a missing attribute is
        /// still created.
        /// </summary>
        private void changeAttributeValue(XmlNode node, string attName, string attValue, bool ignoreIfExists)
        {
            XmlAttribute att = (XmlAttribute)node.Attributes.GetNamedItem(attName);

            if (att != null)
            {
                if (!ignoreIfExists)
                {
                    //Change value
                    att.Value = attValue;
                }
                return;
            }
            // Attribute does not exist on this node, create it
            createAttribute(node, attName, attValue);
        }

        private void createAttribute(XmlNode node, string attName, string attValue)
        {
            XmlAttribute att = node.OwnerDocument.CreateAttribute(attName);
            att.Value = attValue;
            node.Attributes.Append(att);
        }

        /// <summary>
        ///  This function will search for the node based on provided xpath and if node is not found it will create a new node and attach it at the end
        ///  of the given parent node. This function supports the following type of Xpath patterns:
        ///  1. nodeName[@keyName='keyValue']                     - method will look for an element with a key name attribute and key value - if it is not found it will create one 
        ///  2. nodeName[@xmlns='xmlnsValue']                     - method will look for an element with a attribute xmlns and attribute value xmlnsValue - if it is not found it will create one 
        ///  3. nodeName[contains(@xmlns,'xmlnsValue')]           - method will look for an element that has attribute xmlns and contains given value - if it is not found it will create one 
        ///  4. nodeName/nodeName2[@keyName='keyValue']           - In this case first nodeName will be verified and if it already exists will look for nextNode next within its children and if it does not exist it will create both - in that case nodeName2 will be appended in nodeName 
        ///  5. nodeName[@keyName='keyValue']/nodeName2[@keyName2='keyValue2'] - This pattern is also supported where there are more children nodes.  
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="xPath"></param>
        /// <returns></returns>
        private XmlNode createNode(XmlElement parentNode, string xPath)
        {
            XmlDocument doc = parentNode.OwnerDocument;
            // Collects each bracketed predicate, e.g. "[@name='x']", so that slashes inside a
            // predicate don't split the path.
            Match match = Regex.Match(xPath, @"\[ ([^\]]+) \]", RegexOptions.IgnorePatternWhitespace);
            int matchCount = 0;
            List<string> xPathCondition = new List<string>();
            while (match.Success)
            {
                matchCount++;
                xPathCondition.Add(match.Value);
                match = match.NextMatch();
            }

            // If intermediate condition xPath it will create an intermediary path in format {0},{1}...
            string replacedXPathConditons = xPath;

            int index = 0;
            foreach (string xPathConditon in xPathCondition)
            {
                // Replaces every copy of the predicate text, so two identical predicates both
                // become the placeholder of the first match.
                replacedXPathConditons = replacedXPathConditons.Replace(xPathConditon, "{" + index + "}");
                index++;
            }

            // Empty segments are dropped, so a leading "/" or "//" becomes a plain step relative
            // to parentNode.
            string[] nodeParts = replacedXPathConditons.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
            XmlNode childNode = parentNode;
            foreach (string nodePart in nodeParts)
            {
                string queryNode = nodePart;
                for (int i = 0; i < xPathCondition.Count; i++)
                {
                    if (queryNode.Contains("{" + i + "}"))
                    {
                        // Only one placeholder is restored per segment, so a segment is assumed to
                        // carry at most one predicate.
                        queryNode = queryNode.Replace("{" + i + "}", xPathCondition[i]);
                        break;
                    }
                }

                // Each step is queried relative to the node found or created in the step before,
                // so missing ancestors are created first.
                XmlNode queryChildNode = childNode.SelectSingleNode(queryNode, _nsmgr);

                if (queryChildNode == null)
                {
                    // NameSpace Handling  
                    string[] tempPart = null;

                    if (queryNode.Contains("["))
                    {
                        // Gives the element name in [0] and the predicate body in [1];
                        // modifyNodeForXPathCondition reads both.
                        tempPart = queryNode.Split(new string[] { "[", "]" }, StringSplitOptions.RemoveEmptyEntries);

                        if (String.IsNullOrEmpty(childNode.NamespaceURI))
                            queryChildNode = doc.CreateElement(tempPart[0].Trim());
                        else
                        {
                            string name = tempPart[0];
                            string[] nameParts = name.Split(new string[] { ":" }, StringSplitOptions.None);
                            // A prefix such as "a:" is dropped, and the element takes the parent's
                            // namespace so it doesn't end up in an empty namespace.
                            if (nameParts.Length == 2)
                                name = nameParts[1];

                            queryChildNode = doc.CreateNode(XmlNodeType.Element, string.Empty, name, childNode.NamespaceURI);
                        }
                        modifyNodeForXPathCondition(doc, queryChildNode, tempPart);

                    }
                    else
                    {
                        string newNodePart = queryNode;
                        if (newNodePart.StartsWith("a:"))
                        {
                            newNodePart = newNodePart.Substring(2);
                            // A segment prefixed with "a:" is created in the root's default
                            // namespace, which is the namespace CreateNsMgr bound to "a".
                            queryChildNode = doc.CreateElement(newNodePart, _xmlNS);

                        }
                        else
                        {
                            queryChildNode = doc.CreateElement(newNodePart);
                        }
                    }

                    // New elements are always appended as the last child.
                    childNode.AppendChild(queryChildNode);
                }

                childNode = queryChildNode;
            }

            return childNode;
        }

        private void modifyNodeForXPathCondition(XmlDocument doc, XmlNode node, string[] nodeParts)
        {
            // If nodeParts.Length is just 2 it means it is the form of nodeName[attributeConditon] -
            // even in the case of nodeName[somevalue='attributeValue'], the AttributeValue may be part of
            // the text of the XmlNode

            if (nodeParts[1].Contains("@"))
            {
                // this is string containing the condition that is to be a part of the node
                string nodeName = string.Empty;
                string nodeValue = string.Empty;
                // this is the resulting attribute that will be added to the node we're creating.
                if (!nodeParts[1].Contains("="))
                    nodeName = nodeParts[1].Trim().Replace("@", string.Empty);
                else
                {
                    // Since the node name container '=' sign we need to split and add a key node with the nodeValue
                    // this is done because of the multiple xpath query types that are available
                    string[] conditionPart = nodeParts[1].Split(new string[] { "=" }, StringSplitOptions.None);
                    // Splits on every '='; only [0] and [1] are used, so a value with '=' in it is
                    // cut short.
                    if (conditionPart[0].Contains("@"))// XpathPatternType-1 where @ is first
                    {
                        nodeName = conditionPart[0].Trim().Replace("@", string.Empty);
                        // Quotes are stripped, so "[@key='abc']" gives the attribute key="abc".
                        nodeValue = conditionPart[1].Trim().Replace("'", string.Empty);
                    }
                    else//XpathPatternType-2 where @ is last
                    {
                        nodeName = conditionPart[1].Trim().Replace("@", string.Empty);
                        nodeValue = conditionPart[0].Trim().Replace("'", string.Empty);
                    }
                }

                // A predicate without '=' such as "[@enabled]" gives an attribute with an empty
                // value.
                XmlAttribute att = doc.CreateAttribute(nodeName);
                att.Value = nodeValue;

                node.Attributes.Append(att);
            }
            else
            {
                // In the case the node part is of the format nodeName[conditionalStringContainingFullNodeText],
                // we need to substitute the inner text with the string for the node because by our logic a node
                // cannot be of the same name.
                string innerText = string.Empty;
                // A predicate without '@' and without '=' adds nothing to the new node.
                if (nodeParts[1].Contains("="))
                {
                    string[] conditionPart = nodeParts[1].Split(new string[] { "=" }, StringSplitOptions.None);
                    // Whichever side holds the quote is the literal, so "[text()='x']" and
                    // "['x'=text()]" both set the inner text to x.
                    if (conditionPart[0].Contains("'"))
                        innerText = conditionPart[0].Trim().Replace("'", string.Empty);
                    else
                        innerText = conditionPart[1].Trim().Replace("'", string.Empty);

                    node.InnerText = innerText;
                }
            }
        }

        public static XmlNamespaceManager CreateNsMgr(XmlDocument doc, out string xmlPrefix)
        {
            xmlPrefix = string.Empty;

            // Replaces the shared static manager; only a root xmlns attribute is registered, so
            // prefixed namespaces are never mapped.
            _nsmgr = new XmlNamespaceManager(doc.NameTable);
            bool isDefaultNSSet = false;

            XmlNode rootNode = doc.SelectSingleNode("/*");

            foreach (XmlAttribute att in rootNode.Attributes)
            {
                // Check for default namespace
                if (att.Name == "xmlns")
                {
                    _xmlNS = att.Value;
                    // With a default namespace, every step must be qualified as "a:", because
                    // XPath doesn't apply default namespaces; "//a:" also makes each step search
                    // all descendants.
                    xmlPrefix = "//a:";
                    _nsmgr.AddNamespace("a", _xmlNS);
                    isDefaultNSSet = true;
                    break;
                }
            }

            return _nsmgr;
        }

        #endregion Private Methods

        #region Public Methods
        public void UpdateConfig(string fileName, ConfigUpdateEntry entry)
        {
            ConfigUpdateSettings cus = new ConfigUpdateSettings(fileName);
            cus.ConfigEntries.Add(entry);
            UpdateConfig(cus);
        }

        /// <summary>
        /// Update a config file with the given XPath location, action and value to configure.
        /// The only parameter that can be nothing is nodeValue, if it is null then the node value is set to empty.
        /// The create boolean will allow for creating a node if the node does not exist.
        /// An example for this would be: oSCConfigs.UpdateConfig(fileName, "/restHostPool/smoServices/namedInstance", "Name", "SM", "SM_CHANGED", "", XmlNodeActions.ChangeAttributeValue, true);
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="xPath"></param>
        /// <param name="attributeName"></param>
        /// <param name="attributeValue"></param>
        /// <param name="newAttributeName"></param>
        /// <param name="nodeValue"></param>
        /// <param name="action"></param>
        public void UpdateConfig(string fileName, string xPath, string attributeName, string attributeValue, string newAttributeName, string nodeValue, XmlNodeActions action)
        {
            // The action is passed as its integer value in text; ConfigUpdateEntry has to turn it
            // back into XmlNodeActions.
            string[] actions = { Convert.ToString((int)(action)) };
            UpdateConfig(fileName, xPath, attributeName, attributeValue, newAttributeName, nodeValue, actions, true);
        }

        /// <summary>
        /// Update a config file with the given XPath location, action and value to configure.
        /// The only parameter that can be nothing is nodeValue, if it is null then the node value is set to empty.
        /// The create boolean will allow for creating a node if the node does not exist.
        /// An example for this would be: oSCConfigs.UpdateConfig(fileName, "/restHostPool/smoServices/namedInstance", "Name", "SM", "SM_CHANGED", "", XmlNodeActions.ChangeAttributeValue, true);
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="xPath"></param>
        /// <param name="attributeName"></param>
        /// <param name="attributeValue"></param>
        /// <param name="newAttributeName"></param>
        /// <param name="nodeValue"></param>
        /// <param name="action"></param>
        /// <param name="create"></param>
        public void UpdateConfig(string fileName, string xPath, string attributeName, string attributeValue, string newAttributeName, string nodeValue, XmlNodeActions action, bool create)
        {
            string[] actions = { Convert.ToString((int)(action)) };
            UpdateConfig(fileName, xPath, attributeName, attributeValue, newAttributeName, nodeValue, actions, create);
        }

        /// <summary>
        /// Update a config file with the given XPath location, action and value to configure.
        /// The only parameter that can be nothing is nodeValue, if it is null then the node value is set to empty.
        /// An example for this would be: oSCConfigs.UpdateConfig(fileName, "/restHostPool/smoServices/namedInstance", "Name", "SM", "SM_CHANGED", "", XmlNodeActions.ChangeAttributeValue);
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="xPath"></param>
        /// <param name="attributeName"></param>
        /// <param name="attributeValue"></param>
        /// <param name="newAttributeName"></param>
        /// <param name="nodeValue"></param>
        /// <param name="actions"></param>
        public void UpdateConfig(string fileName, string xPath, string attributeName, string attributeValue, string newAttributeName, string nodeValue, string[] actions)
        {

            UpdateConfig(fileName, xPath, attributeName, attributeValue, newAttributeName, nodeValue, actions, true);
        }

        /// <summary>
        /// Update a config file with the given XPath location, action and value to configure.
        /// The only parameter that can be nothing is nodeValue, if it is null then the node value is set to empty.
        /// Create parameter defines whether the given node should be created if it does not exist. 
        /// An example for this would be: oSCConfigs.UpdateConfig(fileName, "/restHostPool/smoServices/namedInstance", "Name", "SM", "SM_CHANGED", "", XmlNodeActions.ChangeAttributeValue);
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="xPath"></param>
        /// <param name="attributeName"></param>
        /// <param name="attributeValue"></param>
        /// <param name="newAttributeName"></param>
        /// <param name="nodeValue"></param>
        /// <param name="actions"></param>
        /// <param name="create"></param>
        public void UpdateConfig(string fileName, string xPath, string attributeName, string attributeValue, string newAttributeName, string nodeValue, string[] actions, bool create)
        {
            ConfigUpdateEntry entry = new ConfigUpdateEntry(xPath, attributeName, attributeValue, newAttributeName, nodeValue, actions, create);
            UpdateConfig(fileName, entry);
        }

        public bool UpdateConfig(ConfigUpdateSettings cus)
        {
            bool returnValue = false;
            string xPathPrefix = string.Empty;
            string restHostServerInnerXml = string.Empty;
            Log.WriteIndent("Start update config");
            XmlDocument doc = new XmlDocument();
            // Keeps the original whitespace and formatting when the file is saved.
            doc.PreserveWhitespace = true;
            // If the file does not exist nothing is changed and the method returns false.
            if (File.Exists(cus.FileName))
            {
                doc.Load(cus.FileName);
                // This is a wrapper around updateConfig for Install. Because most of what the install components
                // need is actually metadata material that is not in their component's config, and can be derived
                // from the metadata interface of the components we are using this assumption.

                //Processing smoServices tag
                XmlNode smoServicesNode = null;//Save this for use on the SCServiceProvider
                // The smoServices migration runs only for files whose name contains
                // k2hostserver.config, in any case.
                if (cus.FileName.ToLower().Contains("k2hostserver.config"))
                {
                    try
                    {
                        XmlNode smoService = doc.DocumentElement.SelectSingleNode("smoServices");
                        if (smoService != null)
                        {
                            XmlAttribute attBaseUri = smoService.Attributes["baseUri"];
                            if (attBaseUri != null)
                            {
                                Log.Write("Updating schema for " + cus.FileName + " ...");
                                string baseUri = attBaseUri.Value;
                                // The single baseUri is replaced by separate scheme, server, port
                                // and serviceRoot attributes.
                                smoService.Attributes.Remove(attBaseUri);
                                Uri oBaseUri = new Uri(baseUri);

                                string scheme = oBaseUri.Scheme;
                                string server = oBaseUri.Host;
                                string port = oBaseUri.Port.ToString();
                                string slash = "/";
                                string serviceRoot = oBaseUri.AbsolutePath.Substring(slash.Length, (oBaseUri.AbsolutePath.Length - slash.Length));

                                XmlAttribute attScheme = doc.CreateAttribute("scheme");
                                attScheme.Value = scheme;

                                XmlAttribute attServer = doc.CreateAttribute("server");
                                attServer.Value = server;

                                XmlAttribute attPort = doc.CreateAttribute("port");
                                attPort.Value = port;

                                XmlAttribute attServiceRoot = doc.CreateAttribute("serviceRoot");
                                attServiceRoot.Value = serviceRoot;

                                smoService.Attributes.Append(attScheme);
                                smoService.Attributes.Append(attServer);
                                smoService.Attributes.Append(attPort);
                                smoService.Attributes.Append(attServiceRoot);

                                Log.Write("Schema for " + cus.FileName + " updated successfully.");
                            }

                            XmlAttribute attBinding = smoService.Attributes["binding"];
                            if (attBinding != null)
                            {
                                Log.Write("Updating schema for " + cus.FileName + " ...");
                                smoService.Attributes.Remove(attBinding);
                                Log.Write("Schema for " + cus.FileName + " updated successfully.");
                            }

                            XmlAttribute attDefaultSecurityLabel = smoService.Attributes["defaultSecurityLabel"];
                            if (attDefaultSecurityLabel == null)
                            {
                                attDefaultSecurityLabel = doc.CreateAttribute("defaultSecurityLabel");
                                // Falls back to the default label when "[INST_Label]" is missing
                                // or empty, for example with the parameterless constructor.
                                string instLabel;
                                attDefaultSecurityLabel.Value = (!_vars.TryGetValue("[INST_Label]", out instLabel) || string.IsNullOrEmpty(instLabel)) ? "CALRELIO" : instLabel;
                                smoService.Attributes.Append(attDefaultSecurityLabel);
                            }

                            XmlAttribute attEnableMetaData = smoService.Attributes["enableMetaData"];
                            if (attEnableMetaData != null)
                            {
                                // Renamed to enableMetadata with the same value; the new attribute
                                // goes to the end.
                                XmlAttribute attMetaData = doc.CreateAttribute("enableMetadata");
                                attMetaData.Value = attEnableMetaData.Value;
                                smoService.Attributes.Remove(attEnableMetaData);
                                smoService.Attributes.Append(attMetaData);
                            }

                            XmlNode restNode = smoService.SelectSingleNode("rest");
                            if (restNode == null)
                            {
                                restNode = doc.CreateElement("rest");
                                XmlAttribute attRestBinding = doc.CreateAttribute("binding");
                                attRestBinding.Value = "webHttpBinding";
                                restNode.Attributes.Append(attRestBinding);
                                XmlAttribute attRestBindingConfiguration = doc.CreateAttribute("bindingConfiguration");
                                attRestBindingConfiguration.Value = "webHttpBinding+Windows";
                                restNode.Attributes.Append(attRestBindingConfiguration);
                                // Prepending rest and then wcf leaves wcf first and rest second.
                                smoService.PrependChild(restNode);
                            }

                            XmlNode wcfNode = smoService.SelectSingleNode("wcf");
                            if (wcfNode == null)
                            {
                                wcfNode = doc.CreateElement("wcf");
                                XmlAttribute attWcfBinding = doc.CreateAttribute("binding");
                                attWcfBinding.Value = "wsHttpBinding";
                                wcfNode.Attributes.Append(attWcfBinding);
                                XmlAttribute attWcfBindingConfiguration = doc.CreateAttribute("bindingConfiguration");
                                attWcfBindingConfiguration.Value = "wsHttpBinding+Windows";
                                wcfNode.Attributes.Append(attWcfBindingConfiguration);
                                smoService.PrependChild(wcfNode);
                            }

                            // The migrated node's markup is captured before the entries run and
                            // refreshed after them; it is used later if no system.serviceModel
                            // node exists.
                            restHostServerInnerXml = smoService.OuterXml;
                            smoServicesNode = smoService;
                        }

                    }
                    catch (Exception ex)
                    {
                        // A failed migration is only logged; the config entries below are still
                        // applied.
                        Log.WriteWarning("Schema for " + cus.FileName + " could not be updated. Exception: " + ex.Message);
                    }
                }

                string xmlPrefix = string.Empty;
                XmlNamespaceManager oNSMGR = ConfigFunctions.CreateNsMgr(doc, out xmlPrefix);

                foreach (ConfigUpdateEntry entry in cus.ConfigEntries)
                {
                    Log.Write(@"Update condition met, file be updated.");

                    try
                    {
                        // If an XPath prefix term is supplied add it to all the xpath entries
                        if (!xmlPrefix.Equals(string.Empty))
                        {
                            // Turns "/a/b" into "//a:a//a:b", which searches descendants at each
                            // step instead of direct children.
                            entry.XPath = xmlPrefix + entry.XPath.TrimStart('/').Replace("/", xmlPrefix);
                        }

                        Log.Write("Applying update to XPATH: {0}", entry.XPath);

                        XmlNode node = doc.DocumentElement.SelectSingleNode(entry.XPath, oNSMGR);

                        // The file path "[@xmlns='" rebuilds the path with a "b:" prefix bound to
                        // the namespace found on a child of the node located before that step.
                        if (node == null) // loop the entire document in memory for a potential match
                        {
                            // Solving issues with setting attributes or adding nodes on a non-default namespaced node.
                            if (entry.XPath.Contains("[@xmlns='"))
                            {
                                string[] parts = entry.XPath.Split(new string[] { "/" }, StringSplitOptions.None);
                                int partCount = 0;
                                entry.XPath = string.Empty;
                                string namespacePrefix = string.Empty;
                                foreach (string part in parts)
                                {
                                    if (part.Contains("[@xmlns='"))
                                    {
                                        // Queries the path built so far, before the namespaced
                                        // step; for an empty path SelectSingleNode throws, and the
                                        // catch below rethrows.
                                        node = doc.DocumentElement.SelectSingleNode(entry.XPath, oNSMGR);
                                        if (node == null)
                                            break;

                                        UpdateNsMgr(node, out namespacePrefix, ref oNSMGR);
                                        if (String.IsNullOrEmpty(namespacePrefix))
                                            break;

                                        string tempPart = part.Substring(0, part.IndexOf("[@xmlns='"));
                                        if (partCount == 0)
                                            entry.XPath = (namespacePrefix + tempPart);
                                        else
                                            entry.XPath = entry.XPath + "/" + namespacePrefix + tempPart;

                                        // Only the first namespaced step is handled; the steps
                                        // after it are added with the same prefix below.
                                        break;
                                    }
                                    else
                                    {
                                        if (partCount == 0)
                                            entry.XPath = part;
                                        else
                                            entry.XPath = entry.XPath + "/" + part;
                                    }
                                    partCount++;
                                }

                                // partCount is not incremented at the break, so the loop below
                                // starts one step past the namespaced one.
                                if (partCount < (parts.Length - 1))
                                {
                                    for (int i = partCount + 1; i < parts.Length; i++)
                                        entry.XPath = entry.XPath + "/" + namespacePrefix + parts[i];
                                }

                                // Query XPath
                                node = doc.DocumentElement.SelectSingleNode(entry.XPath, oNSMGR);
                            }
                            else if (!entry.NodeActions.Contains(XmlNodeActions.DeleteNode) && entry.Create)
                            {
                                // This is to handle the creation of a TaskRedirection node targeting a specific UI type, when the TaskRedirection node may not even yet exist in SmartObjectexecutionserver.Config
                                // if the node does not exist it will be created. 
                                node = createNode(doc.DocumentElement, entry.XPath);
                            }
                        }

                        if (node != null)
                        {
                            // Actions run in list order on the same node; anything after
                            // DeleteNode or DeleteParentNode works on a detached node.
                            foreach (XmlNodeActions updateAction in entry.NodeActions)
                            {
                                switch (updateAction)
                                {
                                    case XmlNodeActions.ChangeAttributeName:
                                        changeAttributeName(node, entry.Attribute, entry.NewAttribute);
                                        break;
                                    case XmlNodeActions.ChangeAttributeValue:
                                        changeAttributeValue(node, entry.Attribute, entry.AttributeValue, entry.IgnoreIfExists);
                                        break;
                                    case XmlNodeActions.DeleteAllAttributes:
                                        deleteAllAttributes(node);
                                        break;
                                    case XmlNodeActions.DeleteAttribute:
                                        deleteAttribute(node, entry.Attribute);
                                        break;
                                    case XmlNodeActions.DeleteChildNodes:
                                        deleteChildNodes(node);
                                        break;
                                    case XmlNodeActions.DeleteNode:
                                        deleteNode(node);
                                        break;
                                    case XmlNodeActions.DeleteParentNode:
                                        deleteParentNode(node);
                                        break;
                                    case XmlNodeActions.ChangeInnerXml:
                                        changeInnerXml(node, entry.NodeValue);
                                        break;
                                    case XmlNodeActions.InsertNodeText:
                                        insertNodeText(node, entry.NodeValue);
                                        break;
                                    case XmlNodeActions.AppendInnerXml:
                                        appendInnerXml(node, entry.NodeValue);
                                        break;
                                }
                            }
                        }
                        else
                        {
                            if (node == null)
                                Log.Write("Node flagged not to be created: " + entry.XPath + " for file: " + cus.FileName);
                            if (entry.IgnoreIfExists)
                                Log.Write("Node already exists and flagged not to be updated: " + entry.XPath + " for file: " + cus.FileName);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteWarning("Exception occurred while trying to update node " + entry.XPath + " for file: " + cus.FileName + " Exception Type: " + ex.GetType().Name + " Exception Msg: " + ex.Message + " Stacktrace: " + ex.StackTrace);
                        // Rethrown after logging, so one failing entry stops the file and nothing
                        // is saved.
                        throw;
                    }
                }

                // Migrate the smoServices node to the system.serviceModel node
                if (cus.FileName.ToLower().Contains("k2hostserver.config") && !string.IsNullOrEmpty(restHostServerInnerXml))
                {
                    //reordering of nodes in config file 
                    XmlNode smoServices = doc.DocumentElement.SelectSingleNode("smoServices");
                    if (smoServices != null)
                    {
                        restHostServerInnerXml = smoServices.OuterXml;
                        doc.DocumentElement.RemoveChild(smoServices);
                    }
                    
                    XmlNode serviceModel = doc.DocumentElement.SelectSingleNode("system.serviceModel");
                    if (serviceModel != null && smoServicesNode != null)
                        doc.DocumentElement.InsertBefore(doc.ImportNode(smoServicesNode, true), serviceModel);
                    else
                        doc.DocumentElement.InnerXml = doc.DocumentElement.InnerXml + restHostServerInnerXml;

                }

                returnValue = IOHelper.TrySaveXMLFile(doc, cus.FileName);
            }

            doc = null;
            Log.WriteUnindent("End update config. Success: {0}", returnValue);

            return returnValue;
        }

        public string GetConfigEntry(string fileName, string xPath, string attributeName, string newAttributeName, string nodeValue, string[] actions, bool create)
        {
            ConfigUpdateEntry entry = new ConfigUpdateEntry(xPath, attributeName, "", newAttributeName, nodeValue, actions, create);
            return GetConfigEntry(fileName, entry);
        }
        public string GetConfigEntry(string fileName, ConfigUpdateEntry entry)
        {
            ConfigUpdateSettings cus = new ConfigUpdateSettings(fileName);
            cus.ConfigEntries.Add(entry);
            return GetConfigEntry(cus);
        }
        public string GetConfigEntry(ConfigUpdateSettings cus)
        {
            string returnValue = string.Empty;
            XmlDocument doc = new XmlDocument();
            doc.PreserveWhitespace = true;
            string xmlPrefix = string.Empty;

            if (File.Exists(cus.FileName))
            {
                doc.Load(cus.FileName);

                XmlNamespaceManager oNSMGR = ConfigFunctions.CreateNsMgr(doc, out xmlPrefix);
                foreach (ConfigUpdateEntry entry in cus.ConfigEntries)
                {
                    try
                    {
                        // If an XPath prefix term is supplied add it to all the xpath entries
                        if (!xmlPrefix.Equals(string.Empty))
                        {
                            // Uses the same "//a:" rewrite as UpdateConfig so the lookup works in
                            // default-namespaced files.
                            entry.XPath = xmlPrefix + entry.XPath.TrimStart('/').Replace("/", xmlPrefix);
                        }

                        XmlNode node = doc.DocumentElement.SelectSingleNode(entry.XPath, oNSMGR);

                        if (node != null)
                        {
                            // Returns the attribute of the first entry whose node is found; a
                            // missing attribute makes GetNamedItem return null, so the next access
                            // throws and the catch rethrows.
                            return node.Attributes.GetNamedItem(entry.Attribute).Value.ToString();

                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteWarning("Exception occurred while trying to update node " + entry.XPath + " for file: " + cus.FileName + " Exception Type: " + ex.GetType().Name + " Exception Msg: " + ex.Message + " Stacktrace: " + ex.StackTrace);
                        throw;
                    }
                }

                doc = null;
            }

            // Returned when the file is missing or no entry's node is found.
            return string.Empty;
        }

        private static void UpdateNsMgr(XmlNode node, out string prefix, ref XmlNamespaceManager nsmgr)
        {
            prefix = string.Empty;
            // Only direct children are checked; the first child with an xmlns attribute sets the
            // namespace bound to "b".
            XmlNodeList nodeList = node.SelectNodes("*");
            bool isDefaultNSSet = false;
            foreach (XmlNode childNode in nodeList)
            {

                // A non-element child has null Attributes, so a text child here would throw.
                foreach (XmlAttribute att in childNode.Attributes)
                {
                    // Check for default namespace
                    if (att.Name == "xmlns")
                    {
                        prefix = "b:";
                        // "b" is added to the shared manager and stays there for later entries in
                        // the same file.
                        nsmgr.AddNamespace("b", att.Value);
                        isDefaultNSSet = true;
                        break;
                    }
                }
                if (isDefaultNSSet)
                    break;
            }
        }

        #endregion Public Methods

        public void UpdateConfig(ComponentConfigFiles compCfgFiles)
        {
            foreach (string filePath in compCfgFiles.ConfigFiles.Keys)
            {
                ConfigUpdateSettings cus = compCfgFiles.ConfigFiles[filePath];
                // Failures are not caught here, so one bad file stops the remaining files.
                UpdateConfig(cus);
            }

        }

        public void UpdateConfig(Dictionary<string, ComponentConfigFiles> componentsConfigs)
        {
            foreach (string componentName in componentsConfigs.Keys)
            {
                ComponentConfigFiles compCfgFiles = componentsConfigs[componentName];
                foreach (string filePath in compCfgFiles.ConfigFiles.Keys)
                {
                    try
                    {
                        ConfigUpdateSettings cus = compCfgFiles.ConfigFiles[filePath];
                        UpdateConfig(cus);
                        Log.Write("Successfully updated config file: " + filePath + " for component: " + componentName);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteWarning("Exception occurred while trying to update config file. Component: " + componentName + " File: " + filePath + " Exception Type: " + ex.GetType().Name + " Exception Msg: " + ex.Message + " Stacktrace: " + ex.StackTrace);
                    }
                }
            }

        }

        /// <summary>
        /// Replaces the given tokens in all comments of an XML file
        /// </summary>
        public void UpdateConfigComment(string filename, Dictionary<string, string> tokenValueList)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.PreserveWhitespace = true;
                // Unlike UpdateConfig, this loads without checking that the file exists; a missing
                // file is caught and logged below.
                doc.Load(filename);

                foreach (XmlNode node in doc.SelectNodes("//comment()"))
                {
                    foreach (KeyValuePair<string, string> entry in tokenValueList)
                    {
                        // Tokens are replaced in dictionary order, so a value that holds another
                        // token may be replaced again.
                        node.Value = node.Value.Replace(entry.Key, entry.Value);
                    }
                }

                doc.Save(filename);
            }
            catch (Exception ex)
            {
                Log.WriteWarning("UpdateConfigComment", "Exception occurred while trying to update comments for file: " + filename + " Exception Type: " + ex.GetType().Name + " Exception Msg: " + ex.Message + " Stacktrace: " + ex.StackTrace);

            }
        }
    }

    public class ComponentConfigFiles
    {
        public ComponentConfigFiles(string name)
        {
            Name = name;
            ConfigFiles = new Dictionary<string, ConfigUpdateSettings>();
        }

        public string Name { get; set; }
        public Dictionary<string, ConfigUpdateSettings> ConfigFiles { get; set; }
    }
}
