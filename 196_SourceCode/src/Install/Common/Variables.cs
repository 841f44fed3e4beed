/*
 * Reads and writes per-farm variables stored as XML text. Each variable lives at
 * farm[@value='<farm>']/<name>, where the name is the token with its square brackets removed.
 * SetXmlVariable returns the whole updated XML, which a caller passes back in for later reads or
 * writes. Both methods return an empty string on any failure.
 */
using System;

namespace SourceCode.Install.Common
{
    public class Variables
    {
        public static string GetXmlVariable(string sToken, string sXML, string sXpath)
        {
            try
            {
                var sNode = sToken.Replace("[", "").Replace("]", "");
                var xmlDoc = new System.Xml.XmlDocument();
                // Clearing the resolver means no external entities or DTDs are fetched while the
                // XML loads.
                xmlDoc.XmlResolver = null;

                xmlDoc.LoadXml(sXML);

                return xmlDoc.DocumentElement.SelectSingleNode($"farm[@value='{sXpath}']/{sNode}").InnerText;
            }
            catch
            {
                return string.Empty;
            }
        }

        public static string SetXmlVariable(string sToken, string sValue, string sXML, string sXpath)
        {
            try
            {
                // A null or empty document starts from an empty root, so the first write builds
                // the whole structure.
                if (string.IsNullOrEmpty(sXML))
                {
                    sXML = "<variables></variables>";
                }
                var sNodePath = $"farm[@value='{sXpath}']/{sToken.Replace("[", "").Replace("]", "")}";
                var xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.XmlResolver = null;

                xmlDoc.LoadXml(sXML);

                var docElement = xmlDoc.DocumentElement;
                var xmlNode = docElement.SelectSingleNode(sNodePath);
                // When the node is missing, the path is walked one segment at a time, reusing
                // nodes that exist and creating those that do not. For example, token "[db]",
                // value "x" and farm "prod" on an empty root give <variables><farm
                // value="prod"><db>x</db></farm></variables>.
                if (xmlNode == null)
                {
                    var parentNode = (System.Xml.XmlNode)docElement;
                    foreach (var sNode in sNodePath.Split(new[] {'/'}))
                    {
                        xmlNode = parentNode.SelectSingleNode(sNode);
                        if (xmlNode == null)
                        {
                            // The farm segment holds a predicate, so it cannot be used as an
                            // element name. A plain farm element gets the value attribute instead,
                            // which lets the same XPath find it on the next call.
                            if (sNode.StartsWith("farm"))
                            {
                                var newFarm = xmlDoc.CreateElement("farm");
                                var valueAttribute = xmlDoc.CreateAttribute("value");
                                valueAttribute.Value = sXpath;
                                newFarm.Attributes.Append(valueAttribute);
                                parentNode = parentNode.AppendChild(newFarm);
                            }
                            else
                            {
                                var newNode = xmlDoc.CreateElement(sNode);
                                parentNode = parentNode.AppendChild(newNode);
                            }
                        }
                        else
                        {
                            parentNode = xmlNode;
                        }
                    }
                    // The last node reached or created is the variable itself, so it receives the
                    // value.
                    parentNode.InnerText = sValue;
                }
                else
                {
                    xmlNode.InnerText = sValue;
                }
                return xmlDoc.InnerXml.ToString();
            }
            catch(Exception ex)
            {
                // Failures are traced, and the empty return tells the caller that nothing was
                // written.
                Classes.SC_Trace.Write("Could not set XML variable: {0}", ex.ToString());
                return string.Empty;

            }
        }
    }
}
