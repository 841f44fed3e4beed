/*
 * String-in, string-out XML helpers: SetXmlValue delegates to XMLFieldMod, and GetXmlValue parses
 * the text and returns the inner XML of the first node an XPath selects.
 */
using System;

using System.Xml;
using SourceCode.Workflow.Common.Utilities;
using SourceCode.Workflow.Client;
using System.IO;


namespace SourceCode.Workflow.RuntimeServices.Functions
{
    /// <summary>
    /// Helper class to process HTML and XML 
    /// </summary>
    public static class XmlHelper2
    {

        /// <summary>
        /// Set XML Fields using Xml Path
        /// </summary>
        /// <param name="XmlDocument"></param>
        /// <param name="xPath"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static string SetXmlValue(string XmlDocument, string xPath, string Value)
        {
            return XMLFieldMod.SetXMLValue(XmlDocument, xPath, Value);
        }

        /// <summary>
        /// Gets XML Properties using Xml Path
        /// </summary>
        /// <param name="XmlDocument"></param>
        /// <param name="xPath"></param>
        /// <returns></returns>
        public static string GetXmlValue(string XmlDocument, string xPath)
        {
            try
            {
                XmlDocument xDoc = new XmlDocument();
                // A null resolver stops external entities and DTD references from being fetched
                // while LoadXml runs.
                xDoc.XmlResolver = null;
                xDoc.LoadXml(XmlDocument);
                // InnerXml includes child markup, not just text. When the XPath matches nothing,
                // SelectSingleNode returns null and the dereference throws into the catch, which
                // returns "".
                return xDoc.SelectSingleNode(xPath).InnerXml;
            }
            catch (Exception)
            {
                return "";
            }
        }

    }
}
