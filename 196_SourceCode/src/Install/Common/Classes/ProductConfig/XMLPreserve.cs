/*
 * Carries selected XML values from a configuration file through an install. The constructor reads
 * the source file name, an optional target file (defaulting to the source), a condition, a restore
 * window and child xpath elements that map a source xpath to a target path. Preserve must run
 * before Restore on the same instance, because only Preserve fills _preservedNodes. Preserve loads
 * the variable-expanded source file when the condition holds and keeps the first node each xpath
 * matches. Restore loads the target file, finds or builds each target path, applies an optional
 * command written after "|" in the target path, and saves once. PreserveComponentsXMLFileEntries
 * runs Preserve for every preservation of every component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace SourceCode.Install.Common.Classes.ProductConfig
{
    public class XMLPreserve
    {
        private string _condition;
        private string _filename;
        private string _targetFilename;
        private RestorationWindow _restoreWindow;
        /// <summary>
        /// Keyed by target path. The nodes belong to the loaded source document, which is why
        /// Restore imports them with ImportNode before inserting.
        /// </summary>
        private Dictionary<string, XmlNode> _preservedNodes = new Dictionary<string, XmlNode>();
        /// <summary>
        /// Maps the source xpath to the target path. A repeated "value" attribute makes Add throw
        /// in the constructor.
        /// </summary>
        private Dictionary<string, string> _xpaths = new Dictionary<string, string>();

        public XMLPreserve(XmlNode node)
        {
            _filename = Helper.GetAttributeValue(node, "name", true);
            _targetFilename = Helper.GetAttributeValue(node, "targetFile", false);

            if (string.IsNullOrEmpty(_targetFilename))
                _targetFilename = _filename;

            _condition = Helper.GetAttributeValue(node, "condition", false);

            string window = Helper.GetAttributeValue(node, "restoreWindow", false);
            // restoreWindow is optional; when left out, values are restored at the end of the install.
            _restoreWindow = string.IsNullOrEmpty(window) ? RestorationWindow.EndOfInstall : (RestorationWindow)Enum.Parse(typeof(RestorationWindow), window);

            foreach (XmlNode x in node.ChildNodes)
            {
                if (x.Name == "xpath")
                {
                    string xpathValue = Helper.GetAttributeValue(x, "value", true);
                    string targetPath = Helper.GetAttributeValue(x, "targetPath", false);
                    // With no targetPath, the whole value is reused. "a/b|First" therefore becomes
                    // the target "a/b|First", and Restore applies First, while Preserve selects
                    // only "a/b".
                    if (string.IsNullOrEmpty(targetPath)) targetPath = xpathValue;

                    _xpaths.Add(xpathValue, targetPath);
                }
            }
        }

        public void Preserve(Dictionary<string, string> configVars)
        {
            SC_Trace.Write("Preserve xml nodes for file: {0}.", Helper.ReplaceVars(_filename, configVars));
            // When the condition fails nothing is stored, and a later Restore only reloads and
            // saves the target file.
            if (Helper.ConditionValid(_condition, configVars))
            {
                try
                {
                    XmlDocument xd = new XmlDocument();
                    xd.Load(Helper.ReplaceVars(_filename, configVars));
                    XmlNamespaceManager nameSpaceMgr = XmlGeneral.GetNameSpaceManager(xd, "ns");
                    foreach (KeyValuePair<string, string> pair in _xpaths)
                    {
                        string xpathValue = pair.Key;
                        string targetPathKey = pair.Value;

                        SC_Trace.Write("Preserving xpath: {0}", xpathValue);
                        XmlNode preservedNode = null;

                        // Only the part before "|" is used as the source xpath, and only the first
                        // match is kept.
                        if ((preservedNode = xd.DocumentElement.SelectSingleNode(xpathValue.Split('|')[0], nameSpaceMgr)) != null)
                        {
                            // Add throws on a target path that is already stored, for example when
                            // Preserve runs twice on one instance. The catch below then logs a
                            // warning and skips the remaining xpaths.
                            _preservedNodes.Add(targetPathKey, preservedNode);
                            SC_Trace.Write("Preserved: {0}", xpathValue);
                        }
                        else
                            SC_Trace.Write("Could not find xpath to preserve.");
                    }
                }
                catch (Exception e)
                {
                    SC_Trace.WriteWarning("Could not preserve XML for file:{0}, exception: {1}. To manually preserve the entries of this file, add the entries from the backed-up file to the current configuration file.", Helper.ReplaceVars(_filename, configVars), e.ToString());
                }
            }
        }

        public RestorationWindow RestoreWindow
        {
            get { return _restoreWindow; }
        }

        public void Restore(Dictionary<string, string> configVars)
        {
            SC_Trace.WriteIndent("Start restore xml preservation to: {0}", Helper.ReplaceVars(_targetFilename, configVars));
            try
            {
                XmlDocument xd = new XmlDocument();
                xd.Load(Helper.ReplaceVars(_targetFilename, configVars));
                XmlNamespaceManager nameSpaceMgr = XmlGeneral.GetNameSpaceManager(xd, "ns");

                XmlNode xNode;

                foreach (KeyValuePair<string, XmlNode> pair in _preservedNodes)
                {
                    SC_Trace.Write("Restore section: {0}", pair.Key);
                    if (pair.Value == null)
                    {
                        SC_Trace.Write("No nodes found to restore, skipping section");
                        continue;
                    }

                    SC_Trace.Write("Restore with value: {0}", (!string.IsNullOrEmpty(pair.Value.Value))
                                                                  ? pair.Value.Value
                                                                  : pair.Value.OuterXml);

                    // A key has the form "path|command:arg". Without "|", the command is empty and
                    // the default branch below is used.
                    string[] sectionInfo = pair.Key.Split('|');
                    string targetXPath = sectionInfo[0];
                    string conversionString = sectionInfo.Length > 1 ? sectionInfo[1] : string.Empty;

                    xNode = xd.DocumentElement.SelectSingleNode(targetXPath, nameSpaceMgr);
                    bool alreadyAppended = false;
                    // The missing target is built one "/"-separated segment at a time, relative to
                    // the root. A single-segment path is not built here; it falls through to the
                    // root element below.
                    if (xNode == null)
                    {
                        string[] nodeStruct = targetXPath.Split('/');
                        if (nodeStruct.Length > 1)
                        {
                            XmlNode currentNode = xd.DocumentElement;
                            foreach (string currentItem in nodeStruct)
                            {
                                // A segment with a predicate cannot be created. The preserved node
                                // is appended under the deepest node reached so far, and the
                                // conversion command is skipped.
                                if (currentItem.Contains('['))
                                {
                                    // cannot do a xml create here: need to parse the xpath for that, so just append it to the current node
                                    currentNode.AppendChild(xd.ImportNode(pair.Value, true));
                                    alreadyAppended = true;
                                    SC_Trace.Write("Restored: {0}", pair.Key);
                                    break;
                                }

                                XmlNode oldNode = currentNode.SelectSingleNode(currentItem, nameSpaceMgr);
                                if (oldNode == null)
                                {
                                    if (currentItem.Contains('@')) //found attribute
                                    {
                                        SC_Trace.Write("Create attribute: {0}", currentItem.TrimStart('@'));
                                        XmlAttribute xAttr = xd.CreateAttribute(currentItem.TrimStart('@'));
                                        currentNode.Attributes.Append(xAttr);
                                    }
                                    else
                                    {
                                        SC_Trace.Write("Create element: {0}", currentItem);
                                        oldNode = xd.CreateElement(currentItem);
                                        currentNode.AppendChild(oldNode);
                                    }
                                }

                                currentNode = oldNode;
                            }
                        }
                    }

                    if (!alreadyAppended)
                    {
                        xNode = xd.DocumentElement.SelectSingleNode(targetXPath, nameSpaceMgr);
                        if (xNode == null)
                            xNode = xd.DocumentElement;

                        // Splitting into at most two parts keeps later colons in the argument.
                        // "After:ns:item" gives the command "After" and the xpath "ns:item".
                        string[] conversionStringArgs = conversionString.Split(new char[] { ':' }, 2);
                        string conversionStringCommand = conversionStringArgs[0];
                        switch (conversionStringCommand)
                        {
                            case "First":
                                // Replaces the first child of the matched node's parent; parent
                                // and insertion point must agree or InsertBefore throws.
                                XmlNode firstChild = xNode.ParentNode.ChildNodes[0];
                                xNode.ParentNode.InsertBefore(xd.ImportNode(pair.Value, true), firstChild);
                                xNode.ParentNode.RemoveChild(firstChild);
                                break;
                            case "After":
                                // The argument is an xpath from the root. The matched node must be
                                // a child of the target's parent, or InsertAfter throws. The copy
                                // goes after it and the target is removed.
                                XmlNode afterNode = xd.DocumentElement.SelectSingleNode(conversionStringArgs[1], nameSpaceMgr);
                                xNode.ParentNode.InsertAfter(xd.ImportNode(pair.Value, true), afterNode);
                                xNode.ParentNode.RemoveChild(xNode);
                                break;
                            case "ConvertTo":
                                // Only "attribute" is accepted, compared without case. Any other
                                // argument throws into the outer catch, so the file is not saved
                                // and earlier sections restored in this call are lost.
                                if (conversionStringArgs[1].EqualsIgnoreCase("attribute"))
                                {
                                    xNode.Value = pair.Value.InnerText;
                                }
                                else
                                {
                                    throw new Exception("This type of conversion does not exist.");
                                }
                                break;
                            default:
                                // An attribute gets the preserved value. An element with the same
                                // name is replaced by appending the copy and removing the old one,
                                // which moves it to the end of its parent. Any other element
                                // receives the copy as a new child.
                                if (xNode is XmlAttribute)
                                {
                                    xNode.Value = pair.Value.Value;
                                }
                                else if (xNode.Name == pair.Value.Name)
                                {
                                    xNode.ParentNode.AppendChild(xd.ImportNode(pair.Value, true));
                                    xNode.ParentNode.RemoveChild(xNode);
                                }
                                else
                                {
                                    xNode.AppendChild(xd.ImportNode(pair.Value, true));
                                }
                                break;
                        }
                        SC_Trace.Write("Restored: {0}", pair.Key);
                    }
                }

                // Saved once after every section, so an exception anywhere in the loop leaves the
                // target file unchanged.
                xd.Save(Helper.ReplaceVars(_targetFilename, configVars));
            }
            catch (Exception e)
            {
                SC_Trace.WriteWarning("Could not restore preserved XML values for file {1}. Exception: {0}. To manually preserve the entries of this file, add the entries from the backed-up file to the current configuration file.", e.ToString(), Helper.ReplaceVars(_targetFilename, configVars));
            }
        }

        /// <summary>
        /// Preserve handles failures while loading and selecting itself. Anything that escapes it,
        /// such as from ReplaceVars or ConditionValid, lands in this outer catch and stops the
        /// remaining components.
        /// </summary>
        public static void PreserveComponentsXMLFileEntries(IEnumerable<SC_Component> components, Dictionary<string, string> configVariables)
        {
            SC_Trace.WriteIndent("Start xml preservations for installed components");
            try
            {
                foreach (SC_Component component in components)
                {
                    SC_Trace.Write("Checking component: {0}", component.Name);
                    foreach (XMLPreserve pres in component.XMLPreservations)
                    {
                        pres.Preserve(configVariables);
                    }
                }
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Could not preserve xml entries for installed components: {0}", ex.ToString());
            }
            SC_Trace.WriteUnindent("Done with xml preservations for installed components.");
        }
    }
}
