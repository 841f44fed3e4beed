/*
 * Writes the current culture name into an XML file, provided that culture is on an allowed list.
 * The constructor collects the file name, a type, an XPath-like parameter and the text of each
 * acceptablelocale child. Resolve substitutes variables into the file name. For type XML it loads
 * the document, finds the node named by the parameter, sets either an attribute or the node's text
 * to the culture, and saves. Failures are traced rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

namespace SourceCode.Install.Common.Classes.ProductConfig
{
    public class LocalizeFile
    {
        private readonly List<string> _acceptableLocales = new List<string>();
        private readonly string _parameter;
        private readonly string _type;
        /// <summary>
        /// Not readonly because Resolve replaces it with its variable-substituted form.
        /// </summary>
        private string _fileName;

        public LocalizeFile(XmlNode node)
        {
            _fileName = Helper.GetAttributeValue(node, "name");
            _type = Helper.GetAttributeValue(node, "type");
            _parameter = Helper.GetAttributeValue(node, "param");
            SC_Trace.Write("Created localizefile for: {0}", _fileName);
            SC_Trace.Write("Adding locales: ");
            foreach (XmlNode n in node.SelectNodes("acceptablelocale"))
            {
                _acceptableLocales.Add(n.InnerText);
                SC_Trace.Write("\tAdded: {0}", n.InnerText);
            }
        }

        public void Resolve(Dictionary<string, string> configVars)
        {
            SC_Trace.WriteIndent("Start resolve localize file");
            _fileName = Helper.ReplaceVars(_fileName, configVars);
            try
            {
                if (File.Exists(_fileName))
                {
                    // Only the exact, case-sensitive type XML is handled; any other type does
                    // nothing.
                    switch (_type)
                    {
                        case "XML":
                            var doc = new XmlDocument();
                            doc.Load(_fileName);
                            var cultureName = CultureInfo.CurrentCulture.Name;
                            SC_Trace.Write("Current culture: {0}", cultureName);
                            // Culture names come from CultureInfo, for example en-US. The *ALL*
                            // entry accepts any culture.
                            if (_acceptableLocales.Contains(cultureName) || _acceptableLocales.Contains("*ALL*"))
                            {
                                //Split parameter
                                var pNodes = _parameter.Split(new[] {'/'});
                                // last node will be attribute name, thats what we need first.
                                string pXpath;
                                // Worked example: the parameter /config/settings/@lang splits into
                                // pieces whose last is @lang.
                                var pAttributeName = pNodes[pNodes.Length - 1];
                                SC_Trace.Write("Potential attribute name: {0}", pAttributeName);
                                if (pAttributeName.StartsWith("@"))
                                {
                                    // Continuing the example, the XPath becomes /config/settings
                                    // and the attribute name becomes lang. Replace removes every
                                    // occurrence of the last piece's text, not only the final one.
                                    pXpath = _parameter.Replace(pNodes[pNodes.Length - 1], string.Empty).TrimEnd(new[] { '/' });
                                    pAttributeName = pAttributeName.Trim(new[] { '@' });
                                }
                                else
                                {
                                    // When the last piece has no leading @, the whole parameter
                                    // selects a node, and that node's inner text is overwritten.
                                    pXpath = _parameter;
                                    pAttributeName = string.Empty;
                                }

                                var pNode = doc.SelectSingleNode(pXpath);
                                if (pNode != null)
                                {
                                    if (!string.IsNullOrEmpty(pAttributeName))
                                    {
                                        try
                                        {
                                            // A missing attribute makes the indexer return null,
                                            // so this assignment throws and is only traced. The
                                            // document is still saved below, unchanged in that
                                            // case.
                                            pNode.Attributes[pAttributeName].Value = cultureName;
                                            SC_Trace.Write("Updated {0} attribute with culture", pAttributeName);
                                        }
                                        catch (Exception ex)
                                        {
                                            SC_Trace.Write("Could not update attribute {0}, Exception {1}", pAttributeName, ex);
                                        }
                                    }
                                    else //we want to update the text of the node.
                                    {
                                        pNode.InnerText = cultureName;
                                        SC_Trace.Write("Updated {0} node with culture", pNode.Name);
                                    }
                                    doc.Save(_fileName);
                                }
                                else
                                {
                                    SC_Trace.Write("Could not update node, node not found");
                                }
                            }
                            else
                            {
                                SC_Trace.Write("Current culture not on list of acceptable cultures");
                            }
                            break;
                    }
                }
                else
                {
                    SC_Trace.Write("Could not resolve file, file does not exist: {0}", _fileName);
                }
            }
            catch (Exception ex)
            {
                SC_Trace.Write("Error updating localization for file: {0}, Exception {1}", _fileName, ex);
            }

            SC_Trace.WriteUnindent("End resolve localize file");
        }
    }
}
