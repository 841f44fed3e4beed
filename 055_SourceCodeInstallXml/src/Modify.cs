/*
 * Edits an XDocument in place: it removes the elements an XPath selects, appends supplied elements
 * under the first XPath match, and merges same-named root children into the first of them. Nothing
 * is saved here, so the caller must persist the document afterwards. Each method catches and logs
 * its exceptions and then writes "Done", so a failure can leave the document partly changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Logger = SourceCode.Install.Logging.Log;

namespace SourceCode.Install.Xml
{
    public static class Modify
    {
        public static void RemoveNodesFromXDocument(XDocument xdoc, string xPath)
        {
            try
            {
                Logger.Write($"Remove elements from xdoc with xpath: {xPath}");
                // ToList takes a snapshot so the removals in the loop below do not disturb a
                // lazily evaluated selection.
                List<XElement> nodes = xdoc.Root?.XPathSelectElements(xPath).ToList();
                if (nodes == null || nodes.Count == 0)
                {
                    Logger.Write("No elements found to remove.");
                    return;
                }
                foreach (XElement node in nodes)
                {
                    Logger.Write($"Remove: {node}");
                    node.Remove();
                }
            }
            catch (Exception ex)
            {
                Logger.Write($"Could not remove nodes from XDoc. Exception: {ex.Message}");
            }
            Logger.Write("Done.");
        }

        public static void AddElementsToXPath(XDocument xDoc, string xPath, IEnumerable<XElement> metadataNodes)
        {
            try
            {
                Logger.Write("Start.");

                object obj = xDoc.Root?.XPathEvaluate(xPath);
                // Only the first item of the result is used. If that item is an attribute or text
                // node, the as-cast yields null and the method exits as if the XPath were absent.
                XElement parentNode = ((IEnumerable)obj)?.Cast<object>().FirstOrDefault() as XElement;

                // The input is materialised once so that renaming and adding act on the same
                // element instances. Those instances belong to the caller and are changed.
                XElement[] metadataElements = metadataNodes as XElement[] ?? metadataNodes.ToArray();

                if (parentNode == null)
                {
                    Logger.Write("Xpath does not exist.");
                    return;
                }

                Logger.WriteDebug($"Parent node found to add elements to:\n{parentNode}");

                //Check whether the parent node uses a namespace:
                XNamespace ns = parentNode.GetDefaultNamespace();

                Logger.WriteDebug($"Parent node namespace: {ns}");

                //If the parent node does indeed use a namespace, change the namespace of the elements to the be added to the parent so they match:
                if (!string.IsNullOrEmpty(ns.NamespaceName))
                {
                    foreach (XElement node in metadataElements.SelectMany(nodes => nodes.DescendantsAndSelf()))
                    {
                        // Every element in each supplied subtree is moved into the parent's
                        // default namespace, whatever namespace it had before. For example, under
                        // a parent in default namespace urn:x, <Meta><Key/></Meta> becomes
                        // {urn:x}Meta containing {urn:x}Key, so it serialises without a separate
                        // xmlns declaration.
                        node.Name = XName.Get($"{{{ns.NamespaceName}}}{node.Name.LocalName}");
                    }
                }

                foreach (var xElement in metadataElements)
                {
                    Logger.WriteDebug($"Adding:\n{xElement}");
                    parentNode?.Add(xElement);
                }

                Logger.WriteDebug($"Parent node after additions:\n{parentNode}");
            }
            catch (Exception ex)
            {
                Logger.Write($"Could not add elements to specified path. Exception: {ex.Message}");
            }

            Logger.Write("Done.");
        }

        /// <summary>
        /// Merging duplicate elements into one element. It will only merge elements if they have the same name.
        /// </summary>
        /// <param name="xDoc">The XML document to process.</param>
        /// <param name="xName">XML Name</param>
        public static void MergeDuplicateNodes(XDocument xDoc, string xName)
        {
            Logger.Write("Start.");
            try
            {
                // First throws when the root has no child with this name, or when there is no
                // root. The exception is caught and logged, and the document stays unchanged.
                XElement newFilterElement = xDoc.Root.Elements(xName).First();
                // The snapshot allows elements to be removed while looping over them.
                var filterElementsToProcess = xDoc.Root.Elements(xName).ToList();

                foreach (XElement filterElement in filterElementsToProcess)
                {
                    // XElement.Equals is reference equality, so only the first instance is
                    // skipped. With three <Filter> children, the child nodes of the second and
                    // third are appended to the first and those two are removed. Their attributes
                    // are not carried over.
                    if (!filterElement.Equals(newFilterElement))
                    {
                        newFilterElement.Add(filterElement.Nodes());
                        filterElement.Remove();
                    }

                }
            }
            catch (Exception ex)
            {
                Logger.Write($"Could not merge duplicate nodes. Exception: {ex.Message}");
            }
            Logger.Write("Done.");
        }
    }
}
