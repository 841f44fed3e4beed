/*
 * Applies scripted edits to XML configuration files: UpdateConfig(ConfigUpdateSettings) loads a
 * file, and for each entry it checks the domain condition, finds or creates the node at the
 * entry's XPath, runs the entry's actions in list order, and then saves. CreateNsMgr must run on
 * each loaded document before any XPath is evaluated. It fills the static prefix, namespace and
 * manager fields that the XPath rewriting and createNode read, and every instance shares those
 * fields. A host-server config file also has its smoServices element migrated before the entries
 * run and moved back into place after them. GetConfigEntry reads an attribute through the same
 * XPath handling, and UpdateConfigComment replaces tokens inside comments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Text.RegularExpressions;
using System.Collections;
using SourceCode.Install.Common.Classes;
using SourceCode.Install.IO.ConfigFunctions;
using SourceCode.Install.IO;

namespace SourceCode.Install.Common
{
    public class ConfigFunctions
    {
        /// <summary>
        /// Set only by CreateNsMgr: "//a:" when the root of the last loaded document declares a
        /// default namespace, otherwise empty. Because it is static, it holds the value from
        /// whichever document any instance loaded last, so loading and using a document must not
        /// interleave across instances.
        /// </summary>
        static string _xmlPrefix = string.Empty;
        /// <summary>
        /// URI of the last default namespace found on a root element. CreateNsMgr overwrites it
        /// only when it finds one and never clears it. createNode uses it for path steps written
        /// with the a: prefix.
        /// </summary>
        static string _xmlNS = string.Empty;
        /// <summary>
        /// Manager built by CreateNsMgr. createNode evaluates each step against it, so CreateNsMgr
        /// must already have run for the document being edited.
        /// </summary>
        static XmlNamespaceManager _nsmgr = null;
        /// <summary>
        /// Install variables; the only key read here is "[INST_Label]". The parameterless
        /// constructor keeps this empty dictionary, so the security label always falls back to its
        /// default.
        /// </summary>
        private Dictionary<string, string> _vars = new Dictionary<string, string>();
        ArrayList aNodes = new ArrayList();

        /// <summary>
        /// The dictionary is kept by reference; the host-server migration reads "[INST_Label]" from
        /// it, falling back to the default label when that key is missing.
        /// </summary>
        public ConfigFunctions(Dictionary<string, string> vars)
        {
            _vars = vars;
        }
        public ConfigFunctions()
        {
        }

        #region public static methods

        /// <summary>
        /// Returns the prefix set by the last CreateNsMgr call: "//a:" for a document with a
        /// default namespace, otherwise an empty string.
        /// </summary>
        public static string XmlPrefix()
        {
            return _xmlPrefix;
        }
        #endregion
        #region private helpers

        /// <summary>
        /// Only &amp;lt;, &amp;gt; and &amp;quot; are unescaped, not &amp;amp;, so "&amp;lt;add
        /// key=&amp;quot;x&amp;quot;/&amp;gt;" is appended as the element &lt;add key="x"/&gt;.
        /// Assigning InnerXml reparses the node's whole content, so existing children are replaced
        /// by new copies, and markup that is not well formed throws XmlException.
        /// </summary>
        private void appendInnerXml(XmlNode node, string innerXml)
        {
            node.InnerXml = node.InnerXml + innerXml.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"");
        }

        /// <summary>
        /// Prepends nodeText as raw markup without the unescaping that appendInnerXml does. Like
        /// every InnerXml assignment, it reparses the content and replaces the existing children.
        /// </summary>
        private void insertNodeText(XmlNode node, string nodeText)
        {
            node.InnerXml = nodeText + node.InnerXml;
        }

        /// <summary>
        /// Replaces all children with the parsed markup and leaves attributes untouched; an empty
        /// string clears the node the same way deleteChildNodes does.
        /// </summary>
        private void changeInnerXml(XmlNode node, string innerXml)
        {
            node.InnerXml = innerXml;
        }

        /// <summary>
        /// Renaming is a delete followed by an append, so the renamed attribute moves to the end of
        /// the attribute list. A missing source attribute still yields the new name, with an empty
        /// value when that name is not already present.
        /// </summary>
        private void changeAttributeName(XmlNode node, string attName, string newAttName)
        {
            // get the attribute with the correct name
            XmlAttribute att = (XmlAttribute)node.Attributes.GetNamedItem(attName);

            //if the attribute does not exist, create it without a value
            if (att == null)
            {
                // ignoreIfExists is true, so if newAttName is already present its value is kept;
                // otherwise the attribute is added with an empty value.
                changeAttributeValue(node, newAttName, string.Empty, true);
                return;
            }

            //store the attribute's value
            string attValue = att.Value;

            //delete the attribute
            deleteAttribute(node, attName);

            //create the attribute 
            createAttribute(node, newAttName, attValue);
        }

        /// <summary>
        /// Removes every attribute but keeps the children. A node with no attribute collection,
        /// such as a text node, makes this throw.
        /// </summary>
        private void deleteAllAttributes(XmlNode node)
        {
            node.Attributes.RemoveAll();
        }

        /// <summary>
        /// Clearing InnerXml removes all child elements, text and comments, while the node and its
        /// attributes stay.
        /// </summary>
        private void deleteChildNodes(XmlNode node)
        {
            node.InnerXml = string.Empty;
        }

        /// <summary>
        /// Removing a name that is not present does nothing and raises no error.
        /// </summary>
        private void deleteAttribute(XmlNode node, string attName)
        {
            node.Attributes.RemoveNamedItem(attName);
        }

        /// <summary>
        /// Detaches the node from its parent. A node without a parent, such as an attribute node
        /// selected by XPath, makes this throw.
        /// </summary>
        private void deleteNode(XmlNode node)
        {
            node.ParentNode.RemoveChild(node);
        }
        /// <summary>
        /// Removes the node's parent, and with it the node and all its siblings, from the
        /// grandparent. When the node is a direct child of the root element, the root itself is
        /// removed from the document.
        /// </summary>
        private void deleteParentNode(XmlNode node)
        {
            XmlNode parent = node.ParentNode;
            parent.ParentNode.RemoveChild(parent);
        }
        /// <summary>
        /// Three cases. An existing attribute with ignoreIfExists false gets the new value. An
        /// existing attribute with ignoreIfExists true is left as it is. A missing attribute is
        /// always created with attValue, whatever the flag.
        /// </summary>
        private void changeAttributeValue(XmlNode node, string attName, string attValue, bool ignoreIfExists)
        {
            XmlAttribute att = (XmlAttribute)node.Attributes.GetNamedItem(attName);

            // if the attribute exists, update the value
            if (att != null)
            {
                if (!ignoreIfExists)
                {
                    att.Value = attValue;
                }
            }
            else
            {
                //create the attribute
                createAttribute(node, attName, attValue);
            }
        }

        /// <summary>
        /// The attribute is created in no namespace through the node's own document, which Append
        /// requires. Appending a name that already exists replaces the earlier attribute, and the
        /// new one goes to the end.
        /// </summary>
        private void createAttribute(XmlNode node, string attName, string attValue)
        {
            XmlAttribute newAtt = node.OwnerDocument.CreateAttribute(attName);
            newAtt.Value = attValue;
            node.Attributes.Append(newAtt);
        }

        private XmlNode createNode(XmlElement parentNode, string xPath)
        {
            XmlDocument keepDoc = parentNode.OwnerDocument;

            // With IgnorePatternWhitespace the spaces in the pattern are ignored, so it matches
            // each bracketed predicate, brackets included, such as "[@key='Mode']".
            Match m = Regex.Match(xPath, @"\[ ([^\]]+) \]", RegexOptions.IgnorePatternWhitespace);
            List<string> conditions = new List<string>();
            while (m.Success)
            {
                conditions.Add(m.Value);
                m = m.NextMatch();
            }
            string path2Out = xPath;
            int counter = 0;
            foreach (string s in conditions)
            {
                // Each predicate becomes a numbered placeholder so that slashes inside predicate
                // values do not split the path below; "a/b[@p='x/y']" becomes "a/b{0}".
                path2Out = path2Out.Replace(s, "{" + counter + "}");
                counter++;
            }
            

            //split the XPath on the slashes
            var nodeList = path2Out.Split(new string[] { @"/" }, StringSplitOptions.RemoveEmptyEntries);
            // The split above drops empty entries, so a leading "/" or "//" and doubled slashes
            // add no steps. outNode tracks the deepest node reached so far, and each step is
            // resolved as its child.
            var outNode = (XmlNode)parentNode;
            foreach (var node in nodeList)
            {
                var currentPath = node;
                // Puts the original predicate text back into the step that holds its placeholder,
                // so the step can be selected and its condition read.
                for (int i = 0; i < conditions.Count; i++)
                {
                    if (currentPath.Contains("{" + i + "}"))
                    {
                        currentPath = currentPath.Replace("{" + i + "}", conditions[i]);
                        break;
                    }
                }
                

                // Selected relative to the current node with the shared manager, so a step matches
                // only a direct child, and a prefixed step resolves only if that prefix is
                // registered.
                var currentNode = outNode.SelectSingleNode(currentPath, _nsmgr);
                if (currentNode == null)
                {
                    if (currentPath.Contains("["))
                    {
                        // Splitting on both brackets puts the element name in nodeParts[0] and the
                        // predicate text in nodeParts[1]; "add[@key='Mode']" gives "add" and
                        // "@key='Mode'".
                        string[] nodeParts = currentPath.Split(new string[] { "[", "]" }, StringSplitOptions.RemoveEmptyEntries);

                        // If the parent is in no namespace, the child is created in no namespace
                        // under the name as written. Otherwise any prefix is stripped and the
                        // child is created in the parent's namespace with no prefix, so "a:add"
                        // under a namespaced parent becomes add in that namespace.
                        if (string.IsNullOrEmpty(outNode.NamespaceURI))
                        {
                            currentNode = keepDoc.CreateElement(nodeParts[0].Trim());
                        }
                        else
                        {
                            var localName = nodeParts[0];
                            var parts = localName.Split(new[] {":"}, StringSplitOptions.None);
                            if (parts.Length == 2)
                            {
                                localName = parts[1];
                            }
                            currentNode = keepDoc.CreateNode(XmlNodeType.Element, string.Empty, localName, outNode.NamespaceURI);
                        }
                        

                        // Adds what the predicate describes, so that for a predicate like
                        // [@key='Mode'] the new node matches the step it was created for.
                        modifyNodeForXPathCondition(keepDoc, currentNode, nodeParts);
                    }
                    else
                    {
                        var nodeName = currentPath;
                        // A step without a predicate that starts with "a:" is created in the
                        // stored default namespace with the prefix removed. Any other name is
                        // created in no namespace.
                        if (nodeName.StartsWith("a:"))
                        {
                            nodeName = nodeName.Substring(2);
                            currentNode = keepDoc.CreateElement(nodeName, _xmlNS);
                        }
                        else
                        {
                            currentNode = keepDoc.CreateElement(nodeName);
                        }
                    }

                    // New nodes are appended after existing children, and the walk continues from
                    // the new node, so deeper missing steps are created beneath it.
                    outNode.AppendChild(currentNode);
                }

                //store the current node
                outNode = currentNode;
            }

            return outNode;
        }

        private void modifyNodeForXPathCondition(XmlDocument doc, XmlNode node, string[] nodeParts)
        {
            //if an attribute is to be created based on an XPath condition
            if (nodeParts[1].Contains("@"))
            {
                string att = string.Empty;
                string attVal = string.Empty;

                //if we do not have an equal (=) indicator, we know this is not an attribute value pairing, else, continue as normal
                if (!nodeParts[1].Contains("="))
                {
                    att = nodeParts[1].Trim().Replace("@", string.Empty);
                }
                else
                {
                    var cnArr = nodeParts[1].Split(new[] { "=" }, StringSplitOptions.None);
                    if (cnArr[0].Contains("@"))
                    {
                        att = cnArr[0].Trim().Replace("@", string.Empty);
                        attVal = cnArr[1].Trim().Replace("'", string.Empty);
                    }
                    else
                    {
                        att = cnArr[1].Trim().Replace("@", string.Empty);
                        attVal = cnArr[0].Trim().Replace("'", string.Empty);
                    }
                }

                var newAtt = doc.CreateAttribute(att);
                newAtt.Value = attVal;
                node.Attributes.Append(newAtt);
            }
            else
            {
                string nodeVal = string.Empty;
                if (nodeParts[1].Contains("="))
                {
                    var cnArr = nodeParts[1].Split(new[] { "=" }, StringSplitOptions.None);

                    if (cnArr[0].Contains("'"))
                    {
                        nodeVal = cnArr[0].Trim().Replace("'", string.Empty);
                    }
                    else
                    {
                        nodeVal = cnArr[1].Trim().Replace("'", string.Empty);
                    }
                    node.InnerText = nodeVal;
                }
            }
        }
        /// <summary>
        /// Builds a manager on the document's name table, stores it in the static _nsmgr and resets
        /// _xmlPrefix first. XPath 1.0 cannot address a default namespace without a prefix, so when
        /// the root has an xmlns attribute, its URI is bound to "a" and _xmlPrefix becomes "//a:".
        /// Prefixed declarations such as xmlns:x have a different name and are skipped. A document
        /// with no root, as when GetConfigEntry finds no file, gets a manager with no bindings.
        /// </summary>
        public static XmlNamespaceManager CreateNsMgr(XmlDocument doc)
        {
            _xmlPrefix = string.Empty;
            _nsmgr = new XmlNamespaceManager(doc.NameTable);

            //The namespaceManager will lookup the namespace prefixes
            XmlNode rootNode = doc.SelectSingleNode("/*");
            if (rootNode == null)
            {
                return _nsmgr;
            }

            foreach (XmlAttribute nsAttribute in rootNode.Attributes)
            {
                if (nsAttribute.Name == "xmlns")
                {
                    _xmlNS = nsAttribute.Value;
                    _xmlPrefix = "//a:";
                    _nsmgr.AddNamespace("a", _xmlNS);
                }
            }
            return _nsmgr;
        }

        #endregion
        #region public update functions

        /// <summary>
        /// Convenience overloads. Each wraps its arguments in one ConfigUpdateEntry and one
        /// ConfigUpdateSettings for fileName, then calls UpdateConfig(ConfigUpdateSettings) and
        /// discards its success flag. Overloads without a create argument pass true.
        /// </summary>
        public void UpdateConfig(string fileName, ConfigUpdateEntry entry)
        {
            ConfigUpdateSettings cus = new ConfigUpdateSettings(fileName);
            cus.ConfigEntries.Add(entry);
            UpdateConfig(cus);
        }
        public void UpdateConfig(string fileName, string xPath, string attributeName, string attributeValue, string newAttributeName, string nodeValue, XmlNodeActions action)
        {
            // A single action is passed as its integer text, for example "3", because the entry
            // constructor takes action strings and parses them with int.TryParse.
            string[] actions = { Convert.ToString((int)action) };
            UpdateConfig(fileName, xPath, attributeName, attributeValue, newAttributeName, nodeValue, actions, true);
        }

        public void UpdateConfig(string fileName, string xPath, string attributeName, string attributeValue, string newAttributeName, string nodeValue, XmlNodeActions action, bool create)
        {
            string[] actions = { Convert.ToString((int)action) };
            UpdateConfig(fileName, xPath, attributeName, attributeValue, newAttributeName, nodeValue, actions, create);
        }

        public void UpdateConfig(string fileName, string xPath, string attributeName, string attributeValue, string newAttributeName, string nodeValue, string[] actions)
        {
            UpdateConfig(fileName, xPath, attributeName, attributeValue, newAttributeName, nodeValue, actions, true);
        }

        public void UpdateConfig(string fileName, string xPath, string attributeName, string attributeValue, string newAttributeName, string nodeValue, string[] actions, bool create)
        {

            ConfigUpdateEntry cue = new ConfigUpdateEntry(xPath, attributeName, attributeValue, newAttributeName, nodeValue, actions, create);
            UpdateConfig(fileName, cue);
        }
      

        /// <summary>
        /// Returns false and changes nothing when the file does not exist; otherwise returns the
        /// result of the final save. Each run goes in this order: load, optional smoServices
        /// migration, CreateNsMgr, each entry in list order, smoServices repositioning, save. A
        /// failing entry is logged and rethrown, which skips the remaining entries and the save, so
        /// the file on disk stays unchanged.
        /// </summary>
        public bool UpdateConfig(ConfigUpdateSettings cus)
        {
            

            bool success = false;
            
                SC_Trace.WriteIndent("Start update config");
                XmlDocument outputContent = new XmlDocument();
                if (File.Exists(cus.FileName))
                {
                    // XmlDocument.Load keeps the default PreserveWhitespace of false, so the saved
                    // file can differ from the original in insignificant whitespace.
                    outputContent.Load(cus.FileName);
                    string smoNodeString = string.Empty;
                    XmlNode smoNode = null;
                    // The file name match is case-insensitive and by substring, so any path
                    // containing the host-server config name gets the migration below. Errors in
                    // the migration are logged, and the entries still run.
                    if (cus.FileName.ToLower().Contains("k2hostserver.config"))
                    {
                        try
                        {
                            if (outputContent.DocumentElement != null)
                            {
                                XmlNode smoNodes = outputContent.DocumentElement.SelectSingleNode("smoServices");
                                if (smoNodes != null)
                                {
                                    XmlAttribute baseUriAttribute = smoNodes.Attributes["baseUri"];
                                    if (baseUriAttribute != null)
                                    {
                                        SourceCodeLog.LogMsg("UpdateConfig", "Updating schema for " + cus.FileName + " ...", SourceCodeLog.MSG_ID.MSG_INFO);

                                        //get base URI
                                        string baseUri = baseUriAttribute.Value;

                                        //remove baseURI attribute from current smoNodes 
                                        smoNodes.Attributes.Remove(baseUriAttribute);

                                        var baseUriObj = new Uri(baseUri);
                                        //get scheme
                                        string baseUriScheme = baseUriObj.Scheme;

                                        //get host
                                        string baseUriHost = baseUriObj.Host;

                                        //get port
                                        string baseUriPort =  baseUriObj.Port.ToString();

                                        //get serviceRoot
                                        string baseUriServiceRoot = baseUriObj.AbsolutePath.Substring(1, baseUriObj.AbsolutePath.Length - 1);

                                        //create required attributes
                                        XmlAttribute schemeAttribute = outputContent.CreateAttribute("scheme");
                                        schemeAttribute.Value = baseUriScheme;

                                        XmlAttribute serverAttribute = outputContent.CreateAttribute("server");
                                        serverAttribute.Value = baseUriHost;

                                        XmlAttribute portAttribute = outputContent.CreateAttribute("port");
                                        portAttribute.Value = baseUriPort;

                                        XmlAttribute serviceRootAttribute = outputContent.CreateAttribute("serviceRoot");
                                        serviceRootAttribute.Value = baseUriServiceRoot;

                                        //add required attributes to smoNodes
                                        smoNodes.Attributes.Append(schemeAttribute);
                                        smoNodes.Attributes.Append(serverAttribute);
                                        smoNodes.Attributes.Append(portAttribute);
                                        smoNodes.Attributes.Append(serviceRootAttribute);

                                        SourceCodeLog.LogMsg("UpdateConfig", "Schema for " + cus.FileName + " updated successfully.", SourceCodeLog.MSG_ID.MSG_INFO);
                                    }

                                    XmlAttribute bindingAttribute = smoNodes.Attributes["binding"];
                                    if (bindingAttribute != null)
                                    {
                                        SourceCodeLog.LogMsg("UpdateConfig", "Updating schema for " + cus.FileName + " ...", SourceCodeLog.MSG_ID.MSG_INFO);

                                        //remove binding attribute from current smoNodes 
                                        smoNodes.Attributes.Remove(bindingAttribute);

                                        SourceCodeLog.LogMsg("UpdateConfig", "Schema for " + cus.FileName + " updated successfully.", SourceCodeLog.MSG_ID.MSG_INFO);
                                    }

                                    // The label is added only when the attribute is absent, so an
                                    // existing label is never overwritten.
                                    var defaultSecurityLabel = smoNodes.Attributes["defaultSecurityLabel"];
                                    if (defaultSecurityLabel == null)
                                    {
                                        defaultSecurityLabel = outputContent.CreateAttribute("defaultSecurityLabel");
                                        // Falls back to the default label when the variable is missing or empty.
                                        string instLabel;
                                        defaultSecurityLabel.Value = (!_vars.TryGetValue("[INST_Label]", out instLabel) || string.IsNullOrEmpty(instLabel)) ? "K2" : instLabel;
                                        smoNodes.Attributes.Append(defaultSecurityLabel);
                                    }

                                    // Renames enableMetaData to enableMetadata by copying the
                                    // value into a new attribute. XML names are case-sensitive, so
                                    // these are two distinct attributes, and the new one is
                                    // appended last.
                                    var metadataAttribute = smoNodes.Attributes["enableMetaData"];
                                    if (metadataAttribute != null)
                                    {
                                        var metadataAttribute1 = outputContent.CreateAttribute("enableMetadata");
                                        metadataAttribute1.Value = metadataAttribute.Value;
                                        smoNodes.Attributes.Remove(metadataAttribute);
                                        smoNodes.Attributes.Append(metadataAttribute1);
                                    }

                                    // rest and wcf children are added only when missing, each with
                                    // fixed binding values. Both are prepended and wcf goes
                                    // second, so a freshly migrated smoServices starts with wcf,
                                    // then rest.
                                    var restNode = smoNodes.SelectSingleNode("rest");
                                    if (restNode == null)
                                    {
                                        restNode = outputContent.CreateElement("rest");

                                        var bindingAttribute1 = outputContent.CreateAttribute("binding");
                                        bindingAttribute1.Value = "webHttpBinding";
                                        restNode.Attributes.Append(bindingAttribute1);

                                        var bindingConfigurationAttribute = outputContent.CreateAttribute("bindingConfiguration");
                                        bindingConfigurationAttribute.Value = "webHttpBinding+Windows";
                                        restNode.Attributes.Append(bindingConfigurationAttribute);

                                        smoNodes.PrependChild(restNode);
                                    }

                                    var wcfNode = smoNodes.SelectSingleNode("wcf");
                                    if (wcfNode == null)
                                    {
                                        wcfNode = outputContent.CreateElement("wcf");

                                        var bingingAttribute2 = outputContent.CreateAttribute("binding");
                                        bingingAttribute2.Value = "wsHttpBinding";
                                        wcfNode.Attributes.Append(bingingAttribute2);

                                        var bindingAttribute3 = outputContent.CreateAttribute("bindingConfiguration");
                                        bindingAttribute3.Value = "wsHttpBinding+Windows";
                                        wcfNode.Attributes.Append(bindingAttribute3);

                                        smoNodes.PrependChild(wcfNode);
                                    }

                                    // Captured only when the migration block completes, so an
                                    // exception above leaves smoNodeString empty and turns off the
                                    // repositioning after the entries.
                                    smoNodeString = smoNodes.OuterXml;
                                    smoNode = smoNodes;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            SourceCodeLog.LogMsg("UpdateConfig", "Schema for " + cus.FileName + " could not be updated. Exception: " + e.Message, SourceCodeLog.MSG_ID.MSG_ERROR);
                        }
                    }
                    // Must run after the migration and before any entry, because the XPath
                    // rewriting and createNode below depend on the prefix and manager it sets.
                    XmlNamespaceManager nsManager = CreateNsMgr(outputContent);
                    foreach (ConfigUpdateEntry cue in cus.ConfigEntries)
                    {
                        bool condition = false;
                        // condition set to true means skip. "DOMAIN" entries apply only on a
                        // domain-joined machine, and "NODOMAIN" entries only on one that is not;
                        // any other value, null included, always applies.
                        switch (cue.Condition)
                        {
                            case "DOMAIN":
                                if (!Classes.Network.IsInDomain()) condition = true;
                                break;
                            case "NODOMAIN":
                                if (Classes.Network.IsInDomain()) condition = true;
                                break;
                            default:
                                break;

                        }
                        if (condition)
                        {
                            SC_Trace.Write("Update condition not met, file will not be updated.");
                            continue;
                        }

                        SC_Trace.Write("Update condition met, file be updated.");
                        try
                        {
                            // With a default namespace, each "/" becomes "//a:" and the same
                            // prefix goes in front, so "configuration/appSettings" turns into
                            // "//a:configuration//a:appSettings", a descendant search at each
                            // step. The rewritten path is stored back on the entry.
                            if (!_xmlPrefix.Equals(string.Empty))
                            {
                                cue.XPath = _xmlPrefix + cue.XPath.TrimStart('/').Replace("/", _xmlPrefix);
                            }
                            SC_Trace.Write(@"Applying update to XPATH: {0}", cue.XPath);
                            // The lookup is relative to the root element; a path starting with "/"
                            // still resolves from the document root.
                            var configNode = outputContent.DocumentElement.SelectSingleNode(cue.XPath, nsManager);
                            if (configNode == null)
                            {
                                // When nothing matched and the path has an [@xmlns='...'] step,
                                // the path is rebuilt so that this step and every later step carry
                                // a "b:" prefix bound by UpdateNsMgr. Such paths are never created
                                // when missing.
                                if (cue.XPath.Contains("[@xmlns='"))
                                {
                                    // Example: for "a/b/c[@xmlns='urn:x']/d", the loop builds
                                    // "a/b" first. Once UpdateNsMgr binds b to a default namespace
                                    // declared on a child of the node at "a/b", the path becomes
                                    // "a/b/b:c". The loop stops at that step with i equal to its
                                    // index, and the code after it appends "/b:d".
                                    var nodes = cue.XPath.Split(new string[] { "/" }, StringSplitOptions.None);
                                    var i = 0;
                                    cue.XPath = string.Empty;
                                    var prefix = string.Empty;
                                    foreach (var node in nodes)
                                    {
                                        if (node.Contains("[@xmlns='"))
                                        {
                                            configNode = outputContent.DocumentElement.SelectSingleNode(cue.XPath, nsManager);
                                            if (configNode == null) { break; }
                                            UpdateNsMgr(configNode, out prefix, ref nsManager);
                                            if (string.IsNullOrEmpty(prefix)) { break; }
                                            string nodeToUse = node.Substring(0, node.IndexOf("[@xmlns='"));
                                            if (i == 0)
                                            {
                                                cue.XPath =  prefix + nodeToUse;
                                                break;
                                            }
                                            cue.XPath = cue.XPath + "/" + prefix + nodeToUse;
                                            break;

                                        }
                                        if (i == 0)
                                        {
                                            cue.XPath = node ;
                                        }
                                        else
                                        {
                                            cue.XPath = cue.XPath + "/" + node;
                                        }
                                        i++;
                                    }
                                    if (i < nodes.Length - 1)
                                    {
                                        for (int j = i + 1; j < nodes.Length; j++)
                                        {
                                            cue.XPath = cue.XPath + "/" +  prefix + nodes[j];
                                        }
                                    }
                                    configNode = outputContent.DocumentElement.SelectSingleNode(cue.XPath, nsManager);
                                }
                                else if (!cue.NodeActions.Contains(XmlNodeActions.DeleteNode) && cue.Create)
                                {
                                    // Other missing nodes are created only when the entry allows
                                    // creation and has no DeleteNode action, so a delete never
                                    // builds the path it is about to remove.
                                    configNode = createNode(outputContent.DocumentElement, cue.XPath);
                                }
                            }
                            if (configNode != null)
                            {
                                // Actions run in list order on the same node, so order matters:
                                // DeleteAllAttributes followed by ChangeAttributeValue leaves only
                                // that one attribute. Action numbers with no case here are
                                // ignored.
                                foreach (XmlNodeActions action in cue.NodeActions)
                                {
                                    switch (action)
                                    {
                                        case XmlNodeActions.ChangeAttributeName:
                                            changeAttributeName(configNode, cue.Attribute, cue.NewAttribute);
                                            break;
                                        case XmlNodeActions.ChangeAttributeValue:
                                            changeAttributeValue(configNode, cue.Attribute, cue.AttributeValue, cue.IgnoreIfExists);
                                            break;
                                        case XmlNodeActions.DeleteAllAttributes:
                                            deleteAllAttributes(configNode);
                                            break;
                                        case XmlNodeActions.DeleteAttribute:
                                            deleteAttribute(configNode, cue.Attribute);
                                            break;
                                        case XmlNodeActions.DeleteChildNodes:
                                            deleteChildNodes(configNode);
                                            break;
                                        case XmlNodeActions.DeleteNode:
                                            deleteNode(configNode);
                                            break;
                                        case XmlNodeActions.DeleteParentNode:
                                            deleteParentNode(configNode);
                                            break;
                                        case XmlNodeActions.ChangeInnerXml:
                                            changeInnerXml(configNode, cue.NodeValue);
                                            break;
                                        case XmlNodeActions.InsertNodeText:
                                            insertNodeText(configNode, cue.NodeValue);
                                            break;
                                        case XmlNodeActions.AppendInnerXml:
                                            appendInnerXml(configNode, cue.NodeValue);
                                            break;
                                    }

                                }
                            }
                            else
                            {
                                if (configNode == null)
                                {
                                    SourceCodeLog.LogMsg("UpdateConfig", "Node flagged not to be created: " + cue.XPath + " for file: " + cus.FileName, SourceCodeLog.MSG_ID.MSG_INFO);
                                }
                                if (cue.IgnoreIfExists)
                                {
                                    SourceCodeLog.LogMsg("UpdateConfig", "Node already exists and flagged not to be updated: " + cue.XPath + " for file: " + cus.FileName, SourceCodeLog.MSG_ID.MSG_INFO);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            SourceCodeLog.LogMsg("UpdateConfig", "Exception occurred while trying to update node " + cue.XPath + " for file: " + cus.FileName + " Exception Type: " + e.GetType().Name + " Exception Msg: " + e.Message + " Stacktrace: " + e.StackTrace, SourceCodeLog.MSG_ID.MSG_ERROR);
                            // The per-component overload catches this per file, and the
                            // single-component overload lets it propagate.
                            throw;
                        }
                    }
                    // Runs only if the migration completed. The current smoServices is removed,
                    // and the captured node is reinserted as a deep copy before
                    // system.serviceModel. When that element is absent, the current markup is
                    // appended at the end of the root instead, which reparses the root's content.
                    if (cus.FileName.ToLower().Contains("k2hostserver.config") && !string.IsNullOrEmpty(smoNodeString) )
                    {
                        if (outputContent.DocumentElement != null)
                        {
                            XmlNode removeSmoNode = outputContent.DocumentElement.SelectSingleNode("smoServices");
                            if (removeSmoNode != null)
                            {
                                smoNodeString = removeSmoNode.OuterXml;
                                outputContent.DocumentElement.RemoveChild(removeSmoNode);
                            }
                            XmlNode systemServiceModelNode = outputContent.DocumentElement.SelectSingleNode("system.serviceModel");
                            if (systemServiceModelNode != null && smoNode != null)
                            {
                                outputContent.DocumentElement.InsertBefore(outputContent.ImportNode(smoNode, true), systemServiceModelNode);
                            }
                            else
                            {
                                outputContent.DocumentElement.InnerXml = outputContent.DocumentElement.InnerXml + smoNodeString;
                            }
                        }
                    }

                    // success is whatever IOHelper.TrySaveXMLFile reports.
                    success = IOHelper.TrySaveXMLFile(outputContent, cus.FileName, 0);
                }
                outputContent = null;

                SC_Trace.WriteUnindent("End update config. Success: {0}", success);
            return success;
        }

        /// <summary>
        /// Read-only counterpart of UpdateConfig: it builds the same entry and settings objects but
        /// never saves. The actions, new attribute name, node value and create flag play no part in
        /// the lookup.
        /// </summary>
        public string GetConfigEntry(string fileName, string xPath, string attributeName, string newAttributeName, string nodeValue, string[] actions, bool create)
        {
            ConfigUpdateEntry cue = new ConfigUpdateEntry(xPath, attributeName, "", newAttributeName, nodeValue, actions, create);
            return GetConfigEntry(fileName, cue);
        }

        public string GetConfigEntry(string fileName, ConfigUpdateEntry entry)
        {
            ConfigUpdateSettings cus = new ConfigUpdateSettings(fileName);
            cus.ConfigEntries.Add(entry);
            return GetConfigEntry(cus);
        }

        /// <summary>
        /// Returns the named attribute's value from the first entry whose XPath matches. It returns
        /// an empty string when the file is missing, the document has no root, or no entry matches.
        /// A matching node without that attribute throws, and like any failure here it is logged
        /// and rethrown.
        /// </summary>
        public string GetConfigEntry(ConfigUpdateSettings cus)
        {
           
            XmlDocument doc = new XmlDocument();

            if (File.Exists(cus.FileName))
            {
                doc.Load(cus.FileName);
            }
            XmlNamespaceManager nsManager = CreateNsMgr(doc);
               
          

            foreach (ConfigUpdateEntry cue in cus.ConfigEntries)
            {
                try
                {
                    // The same default-namespace rewrite as in UpdateConfig, also stored back on
                    // the entry.
                    if (!_xmlPrefix.Equals(string.Empty))
                    {
                        cue.XPath = _xmlPrefix + cue.XPath.TrimStart('/').Replace("/", _xmlPrefix);
                    }
                    if (doc.DocumentElement != null)
                    {
                        var configNode = doc.DocumentElement.SelectSingleNode(cue.XPath, nsManager);
                        if (configNode != null)
                        {
                            return configNode.Attributes.GetNamedItem(
                        cue.Attribute).Value.ToString();
                        }
                    }
                }
                catch (Exception e)
                {
                    SourceCodeLog.LogMsg("UpdateConfig", "Exception occurred while trying to update node " + cue.XPath + " for file: " + cus.FileName + " Exception Type: " + e.GetType().Name + " Exception Msg: " + e.Message + " Stacktrace: " + e.StackTrace, SourceCodeLog.MSG_ID.MSG_ERROR);
                    throw;
                }
            }
            return string.Empty;
        }
        #endregion

        /// <summary>
        /// Finds the first element child of node that has an xmlns attribute, binds prefix "b" in
        /// the passed manager to that namespace, and returns "b:". With no such child, prefix stays
        /// empty and nothing is bound. In UpdateConfig the manager is the shared static one, so the
        /// binding lasts until the next CreateNsMgr.
        /// </summary>
        static void UpdateNsMgr(XmlNode node, out string prefix, ref XmlNamespaceManager nsmgr)
        {
            prefix = string.Empty;
            XmlNodeList children = node.SelectNodes("*");
            bool foundDefaultNS = false;
            foreach (XmlNode n in children)
            {
                foreach (XmlAttribute nsAttribute in n.Attributes)
                {
                    if (nsAttribute.Name == "xmlns")
                    {
                        prefix = "b:";
                        nsmgr.AddNamespace("b", nsAttribute.Value);
                        foundDefaultNS = true;
                        break;
                    }
                }
                if (foundDefaultNS) { break; }
            }
        }
        /// <summary>
        /// Runs UpdateConfig for each file of one component. Success flags are ignored, and an
        /// exception stops the remaining files.
        /// </summary>
        public void UpdateConfig(ComponentConfigFiles compCfgFiles)
        {
            foreach (string file in compCfgFiles.ConfigFiles.Keys)
            {
                ConfigUpdateSettings cus = compCfgFiles.ConfigFiles[file];
                UpdateConfig(cus);
            }
        }

        /// <summary>
        /// Processes every file of every component, catching and logging failures per file so one
        /// bad file does not stop the rest. The success message is logged whenever no exception
        /// occurred, even when UpdateConfig returned false because the file was missing. Dictionary
        /// keys name files only in the logs; the path loaded is each settings object's FileName.
        /// </summary>
        public void UpdateConfig(Dictionary<string, ComponentConfigFiles> componentsConfigs)
        {
            foreach (string component in componentsConfigs.Keys)
            {
                ComponentConfigFiles compCfgFiles = componentsConfigs[component];
                foreach (string file in compCfgFiles.ConfigFiles.Keys)
                {
                    try
                    {
                        ConfigUpdateSettings cus = compCfgFiles.ConfigFiles[file];
                        UpdateConfig(cus);
                        SourceCodeLog.LogMsg("UpdateConfig", "Successfully updated config file: " + file + " for component: " + component, SourceCodeLog.MSG_ID.MSG_INFO);
                    }
                    catch (Exception e)
                    {
                        SourceCodeLog.LogMsg("UpdateConfig", "Exception occurred while trying to update config file. Component: " + component + " File: " + file + " Exception Type: " + e.GetType().Name + " Exception Msg: " + e.Message + " Stacktrace: " + e.StackTrace, SourceCodeLog.MSG_ID.MSG_ERROR);
                    }
                }
            }
        }
        // this method replaces text within XML comments
        public void UpdateConfigComment(string filename, Dictionary<string, string> tokenValueList)
        {
            try
            {
                var xDoc = new XmlDocument();
                xDoc.Load(filename);
                // Every comment node is visited, and tokens are replaced in dictionary order, each
                // on the result of the previous one, so text inserted by one token's value can
                // itself be replaced by a later token.
                foreach (XmlNode node in xDoc.SelectNodes("//comment()"))
                {
                    foreach (var item in tokenValueList)
                    {
                        node.Value = node.Value.Replace(item.Key, item.Value);
                    }
                }
                xDoc.Save(filename);
            }
            catch (Exception e)
            {
                // Load, parse and save failures are logged and not rethrown. An empty token key
                // also lands here, because String.Replace throws on it.
                SourceCodeLog.LogMsg("UpdateConfigComment", "Exception occurred while trying to update comments for file: " + filename + " Exception Type: " + e.GetType().Name + " Exception Msg: " + e.Message + " Stacktrace: " + e.StackTrace, SourceCodeLog.MSG_ID.MSG_ERROR);
            }
        }
    }
}
