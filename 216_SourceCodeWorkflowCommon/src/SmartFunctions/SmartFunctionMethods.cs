using System;
using System.Collections.Generic;
using SourceCode.Framework.Data;

namespace SourceCode.Workflow.Common.SmartFunctions
{
    /// <summary>
    /// This code is reusable code
    /// </summary>
    public static class SmartFunctionMethods
    {
        /// <summary>
        /// Sets the resolver values for any differences between the two XML strings.
        /// </summary>
        /// <param name="resolverManager">The resolver manager that sets the values.</param>
        /// <param name="originalContext">The original XML context.</param>
        /// <param name="modifiedContext">The modified XML context.</param>
        public static bool UpdateK2Context(string originalContext, string modifiedContext, ResolverManager resolverManager)
        {
            // If either of the parameters are an empty string, return
            if (String.IsNullOrEmpty(originalContext) || String.IsNullOrEmpty(modifiedContext)) return true;
            // If both of the parameters are the same, return
            if (String.Compare(originalContext, modifiedContext, StringComparison.InvariantCulture) == 0) return true;

            // Build the XML documents
            System.Xml.XmlDocument xml = XmlHelper.CreateXmlDocument(originalContext);
            // Both documents are parsed before any value is set, so malformed XML in either string
            // throws here and nothing reaches the resolver manager.
            System.Xml.XmlDocument souce = XmlHelper.CreateXmlDocument(modifiedContext);

            // Set the context process
            System.Xml.XmlNode[] nodes = null;
            // The same resolver template serves process, activity and instance data fields; only
            // the scope word in the first slot differs.
            string datafieldResolver = "<Resolver id=\"A6A4C4F4-180F-4c11-8D9E-D9CE81EFEFC2\">{0},{1}</Resolver>";
            // Each section diffs the two documents at one XPath, and only nodes whose text changed
            // are pushed back. Every changed node must carry a "name" attribute, or the lookup
            // below throws.
            nodes = GetModifiedNodes(xml, souce, "Context/Process/DataFields/DataField");
            foreach (System.Xml.XmlNode node in nodes)
            {
                resolverManager.SetValue(String.Format(datafieldResolver, "Process", node.Attributes["name"].Value), node.InnerText);
            }

            // Set the context activity
            nodes = GetModifiedNodes(xml, souce, "Context/Activity/DataFields/DataField");
            foreach (System.Xml.XmlNode node in nodes)
            {
                resolverManager.SetValue(String.Format(datafieldResolver, "Activity", node.Attributes["name"].Value), node.InnerText);
            }

            // Set the context destination
            nodes = GetModifiedNodes(xml, souce, "Context/ActivityInstance/DataFields/DataField");
            foreach (System.Xml.XmlNode node in nodes)
            {
                // Nodes under ActivityInstance are sent with the scope word "Destination", not
                // "ActivityInstance".
                resolverManager.SetValue(String.Format(datafieldResolver, "Destination", node.Attributes["name"].Value), node.InnerText);
            }

            // Set the context process
            string xmlfieldResolver = "<Resolver id=\"39F80EC4-3609-4a43-A995-41F3EC4D042D\">{0},{1}</Resolver>"; // 39F80EC4-3609-4a43-A995-41F3EC4D042D
            // XML fields use a second resolver and pass InnerXml, so child markup is kept; data
            // fields above pass InnerText only.
            nodes = GetModifiedNodes(xml, souce, "Context/Process/XmlFields/XmlField");
            foreach (System.Xml.XmlNode node in nodes)
            {
                resolverManager.SetValue(String.Format(xmlfieldResolver, "Process", node.Attributes["name"].Value), node.InnerXml);
            }

            // Set the context activity
            nodes = GetModifiedNodes(xml, souce, "Context/Activity/XmlFields/XmlField");
            foreach (System.Xml.XmlNode node in nodes)
            {
                resolverManager.SetValue(String.Format(xmlfieldResolver, "Activity", node.Attributes["name"].Value), node.InnerXml);
            }

            // Set the context destination
            nodes = GetModifiedNodes(xml, souce, "Context/ActivityInstance/XmlFields/XmlField");
            foreach (System.Xml.XmlNode node in nodes)
            {
                resolverManager.SetValue(String.Format(xmlfieldResolver, "Destination", node.Attributes["name"].Value), node.InnerXml);
            }

            // Commit the changes
            resolverManager.Commit();

            // Every path returns true, including the early exits for empty or identical input, so
            // the result says nothing about whether any value was set.
            return true;
        }

        /// <summary>
        /// Compares two documents and gets the modified nodes.
        /// </summary>
        /// <param name="xmldoc1">The xml doc1.</param>
        /// <param name="xmldoc2">The xml doc2.</param>
        /// <param name="xpath">The xpath.</param>
        /// <returns></returns>
        public static System.Xml.XmlNode[] GetModifiedNodes(System.Xml.XmlDocument xmldoc1, System.Xml.XmlDocument xmldoc2, string xpath)
        {
            // Nodes are paired by position, not by name: the two documents must list the same
            // fields in the same order. Original nodes with no counterpart are skipped, and extra
            // nodes in the modified document are reported as modified.
            System.Xml.XmlNodeList orignalNodes = xmldoc1.SelectNodes(xpath);
            System.Xml.XmlNodeList modifiedNodes = xmldoc2.SelectNodes(xpath);
            List<System.Xml.XmlNode> nodes = new List<System.Xml.XmlNode>();
            for (int x = 0; x < modifiedNodes.Count; x++)
            {
                // The comparison ignores case, so a change that only alters letter case, such as
                // "Yes" to "yes", is not reported.
                if (x >= orignalNodes.Count || String.Compare(orignalNodes.Item(x).InnerText, modifiedNodes.Item(x).InnerText, StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    nodes.Add(modifiedNodes.Item(x));
                }
            }
            return nodes.ToArray();
        }
    }
}
