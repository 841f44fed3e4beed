/*
 * Answers read-only questions about XML, either by loading a file by name or by taking a loaded
 * XDocument: whether an XPath matches anything, how many direct children of the root have a given
 * name, an attribute's value, or a single element. Most members carry AvailableAsVariable, some
 * under an alias. Errors raised while evaluating are logged and turned into a default result. In
 * ElementCountFromFile and ElementCountLargerThanFromFile, however, the file is loaded outside any
 * try, so load errors reach the caller.
 */
using SourceCode.Install.Logging;
using static SourceCode.Install.Logging.CommonAttribute;
using System;
using System.Collections;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SourceCode.Install.Xml
{
    public static class Helper
    {

        [AvailableAsVariable()]
        public static bool XPathExists(string filename, string xPath)
        {
            Log.Write("Start");
            Log.Write($"Filename: {filename}");
            Log.Write($"XPath: {xPath}");

            bool exists = false;
            try
            {
                // A node-set result is enumerated and true means at least one match. A scalar
                // XPath result such as count(...) is not IEnumerable, so the cast throws and the
                // method logs the error and returns false.
                exists = ((IEnumerable)XDocument.Load(filename).Root?.XPathEvaluate(xPath))?.Cast<object>().Any() ?? false;
            }
            catch (Exception ex)
            {
                Log.Write($"Could not determine if the file contains the specified XPath. Exception : {ex.Message}");
            }

            Log.Write($"Done. Exists: {exists}");
            return exists;
        }

        [AvailableAsVariable("XmlElementCountLargerThan")]
        public static bool ElementCountLargerThanFromFile(string filename, string elementName, int comparer)
        {
            Log.Write($"Start. Comparer: {comparer}");
            // Counts only direct children of the root. For example, with three matching children
            // and comparer 2, 3 > 2 gives true.
            return ElementCountFromFile(filename, elementName) > comparer;
        }

        [AvailableAsVariable()]
        public static bool ElementCountLargerThan(XDocument xDoc, string elementName, int comparer)
        {
            Log.Write($"Start. Comparer: {comparer}");
            return ElementCount(xDoc, elementName) > comparer;
        }

        [AvailableAsVariable()]
        public static int ElementCount(XDocument xDoc, string elementName)
        {
            Log.Write($"Element: {elementName}");
            int count = 0;
            try
            {
                // The string converts to an XName with no namespace, so children in a default
                // namespace are not counted. A document without a root yields 0.
                count = xDoc.Root?.Elements(elementName)?.Count() ?? 0;
            }
            catch (Exception ex)
            {
                Log.Write($"Could not check if node attribute has a value : {ex.Message}");
            }

            Log.Write($"Done. Count: {count}");
            return count;
        }

        [AvailableAsVariable()]
        public static int ElementCountFromFile(string filename, string elementName)
        {
            Log.Write($"Start. Filename: {filename}");
            return ElementCount(XDocument.Load(filename), elementName);
        }

        [AvailableAsVariable("GetXmlAttributeValue")]
        public static string GetAttributeValue(string filename, string xPath)
        {
            Log.Write("Start.");

            string value = string.Empty;
            try
            {
                // When nothing matches, FirstOrDefault gives null, so null is returned. If the
                // first match is not an attribute, the cast throws before assignment and
                // string.Empty is returned.
                value = ((IEnumerable)XDocument.Load(filename).Root?.XPathEvaluate(xPath))?.Cast<XAttribute>().FirstOrDefault()?.Value;
            }
            catch (Exception ex)
            {
                Log.Write($"Could not get attribute value : {ex.Message}");
            }

            Log.Write($"Done. Return: {value}");
            return value;
        }

        public static XElement GetXElement(string filename, string xPath)
        {
            XElement el = null;

            Log.Write($"Start.");

            try
            {
                // Only the first matching element is returned, or null if none match.
                el = XDocument.Load(filename).Root?.XPathSelectElement(xPath);
            }
            catch (Exception ex)
            {
                Log.Write($"Could not get XElement for specified path. Exception: {ex.Message}");
            }

            Log.Write($"Returned: {el}");
            return el;
        }
    }
}
