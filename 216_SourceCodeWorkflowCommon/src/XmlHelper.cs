/*
 * Static XML helpers: parsing strings into XmlDocument objects with DTDs refused and whitespace
 * handling chosen by the caller, reading one value by XPath, managing namespace declarations on a
 * document's root, and blanking element text and attribute values. GetDocumentElementNamespaces
 * builds the namespace manager that GetXPathValue uses to resolve prefixes.
 * AddNamespaceToDocumentElement both writes a declaration and registers it in the caller's
 * manager, so later queries can use the new prefix. GetXPathValue turns every parse, compile or
 * no-match failure into an empty string instead of an exception, and the cleaning methods empty
 * values recursively while keeping the node structure.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

namespace SourceCode.Workflow.Common
{
	public class XmlHelper
	{
		/// <summary>
		/// The namespace for dynamic namespace prefixes
		/// </summary>
		public static string XmlnsNamespaceUri = "http://www.w3.org/2000/xmlns/";

		/// <summary>
		/// The Attribute prefix of xmlns
		/// </summary>
		public static string XmlnsNamespacePrefix = "xmlns";

		/// <summary>
		/// Adds a namespace declaration to a XmlDocument element
		/// </summary>
		/// <param name="xmlDocument">The source XML document.</param>
		/// <param name="namespaces">The current namespace manager (XmlNamespaceManager) context.</param>
		/// <param name="preferredPrefix">The namespace prefix to set the namespace of.</param>
		/// <param name="namespaceUri">The namespace Uri to set for the specified namespace prefix.</param>
		public static void AddNamespaceToDocumentElement(XmlDocument xmlDocument, XmlNamespaceManager namespaces, string preferredPrefix, string namespaceUri)
		{
			if (xmlDocument == null)
				throw new ArgumentNullException("xmlDocument");
			if (namespaces == null)
				throw new ArgumentNullException("namespaces");
			// An empty prefix or URI is rejected with ArgumentNullException, the same as null.
			if (string.IsNullOrEmpty(preferredPrefix)) throw new ArgumentNullException("preferredPrefix");
			if (string.IsNullOrEmpty(namespaceUri)) throw new ArgumentNullException("namespaceUri");

			// A document without a root element is left unchanged.
			if (xmlDocument.DocumentElement == null) return;

			XmlAttribute namespaceDeclaration = null;
			// If the URI is already bound to any prefix in the manager, no declaration is added,
			// even when that prefix differs from preferredPrefix.
			bool namespaceUriExists = namespaces.LookupPrefix(namespaceUri) != null;

			if (!namespaceUriExists)
			{
				string newNamespacePrefix = GetUniqueNamespacePrefix(namespaces, preferredPrefix);
				namespaceDeclaration = xmlDocument.CreateAttribute(XmlnsNamespacePrefix, newNamespacePrefix, XmlnsNamespaceUri);
				namespaceDeclaration.Value = namespaceUri;
				xmlDocument.DocumentElement.Attributes.Append(namespaceDeclaration);
				// Registering it in the manager keeps the manager in step with the root, so later
				// XPath queries and uniqueness checks see the new prefix.
				namespaces.AddNamespace(newNamespacePrefix, namespaceUri);
			}
		}

		public static XmlNamespaceManager GetDocumentElementNamespaces(XmlDocument xmlDocument)
		{
			if (xmlDocument == null)
				throw new ArgumentNullException("xmlDocument");

			// Built on the document's name table so prefixes and names are shared with the
			// document.
			XmlNamespaceManager namespaces = new XmlNamespaceManager(xmlDocument.NameTable);
			if (xmlDocument.DocumentElement == null) return namespaces;

			// The All scope also returns the built-in xml prefix; prefixes the manager already
			// holds are skipped rather than added twice.
			IDictionary<string, string> rootNamespaces = xmlDocument.DocumentElement.CreateNavigator().GetNamespacesInScope(XmlNamespaceScope.All);
			if (rootNamespaces == null) return namespaces;
			foreach (string prefix in rootNamespaces.Keys)
			{
				if (!namespaces.HasNamespace(prefix))
					namespaces.AddNamespace(prefix, rootNamespaces[prefix]);
			}

			return namespaces;
		}

		public static string GetXPathValue(string xml, string xpath)
		{
			if (string.IsNullOrEmpty(xml)) return string.Empty;

			XmlDocument doc;
			try
			{
				// Whitespace is preserved so InnerText keeps the spacing of the source; any parse
				// error yields an empty string.
				doc = CreateXmlDocument(xml, true);
			}
			catch
			{
				return string.Empty;
			}

			return GetXPathValue(doc, xpath);
		}

		public static string GetXPathValue(XmlDocument xml, string xpath)
		{
			bool bypass = xml == null || String.IsNullOrEmpty(xpath);
			if (bypass) return string.Empty;

			XmlNamespaceManager namespaces = GetDocumentElementNamespaces(xml);
			try
			{
				// Compiling first turns a malformed expression or an undeclared prefix into an
				// empty result instead of an exception from SelectSingleNode.
				XPathExpression.Compile(xpath, namespaces);
			}
			catch
			{
				return string.Empty;
			}

			bool selectNode = xml.SelectSingleNode(xpath, namespaces) != null;
			if (!selectNode) return string.Empty;

			// Example: for <a><b>1</b></a> and /a/b the result is "1"; only the first match is
			// read.
			return xml.SelectSingleNode(xpath, namespaces).InnerText;
		}

		#region Private Methods

		private static string GetUniqueNamespacePrefix(XmlNamespaceManager namespaces, string preferredName)
		{
			// A prefix counts as free when it maps to null or to an empty namespace.
			bool isNewNamespace = string.IsNullOrEmpty(namespaces.LookupNamespace(preferredName));
			if (isNewNamespace) return preferredName;

			bool valid = false;
			string newName = preferredName;
			while (!valid)
			{
				// General.GetNewName receives the preferred name and the last candidate each time,
				// and the loop runs until a candidate with no bound namespace comes back.
				newName = General.GetNewName(preferredName, newName);
				valid = string.IsNullOrEmpty(namespaces.LookupNamespace(newName));
			}

			return newName;
		}

		#endregion

		public static XmlDocument CreateXmlDocument(string xml, bool preserveWhitespace = false, XmlNameTable nameTable = null)
		{
			// Passing a name table lets the new document share atomized names with other objects
			// built on the same table.
			XmlDocument doc = nameTable == null
				? new XmlDocument()
				: new XmlDocument(nameTable);

			var xrs = new XmlReaderSettings();
			// With ProhibitDtd set, input containing a DTD throws XmlException during Load.
			xrs.ProhibitDtd = true;
			// The reader setting and the document's PreserveWhitespace flag are set together, so
			// insignificant whitespace is either dropped by both or kept by both.
			xrs.IgnoreWhitespace = !preserveWhitespace;

			doc.PreserveWhitespace = preserveWhitespace;

			using (var sr = new System.IO.StringReader(xml))
			using (var xr = XmlReader.Create(sr, xrs))
				doc.Load(xr);

			return doc;
		}

		/// <summary>
		/// Replaces the whole content of the document with the xml, read as CreateXmlDocument reads it.
		/// </summary>
		public static void UpdateXmlDocument(XmlDocument doc, string xml, bool preserveWhitespace = false)
		{
			// Same reader settings as CreateXmlDocument, but the existing document and its name
			// table are reused.
			var xrs = new XmlReaderSettings();
			xrs.ProhibitDtd = true;
			xrs.IgnoreWhitespace = !preserveWhitespace;
			doc.PreserveWhitespace = preserveWhitespace;

			using (var sr = new System.IO.StringReader(xml))
			using (var xr = XmlReader.Create(sr, xrs))
				doc.Load(xr);
		}

		/// <summary>
		/// This method will clean the contents of any XML Tags and associatd properties
		/// The XML passed could be a SOAP request or a meta data node that requires cleaning 
		/// </summary>
		public static void CleanXMLNode(XmlNode newNode)
		{
			// Attributes of newNode itself are kept; attributes of every descendant element and
			// all leaf text are emptied.
			CleanNextNode(newNode);
		}

		public static void CleanXMLNodeExcludingAttributes(XmlNode node)
		{
			// Only direct children keep their attributes: for <P a="1"><Q b="2">x</Q></P> under
			// node, P keeps a="1" while Q's b and the text x become empty.
			var xnl = node.ChildNodes;
			foreach (XmlNode xn in xnl)
			{
				var cnl = xn.ChildNodes;
				if (cnl.Count > 0)
					CleanNextNode(xn);
				else
					xn.InnerText = "";
			}
		}

		private static void CleanNextNode(XmlNode node)
		{
			var cnl = node.ChildNodes;
			foreach (XmlNode cn in cnl)
			{
				// Text nodes have no children, so they reach the leaf branch, where setting
				// InnerText empties their value; for example <Name lang="en">Bob</Name> ends with
				// lang empty and no text.
				var c = cn.ChildNodes.Count;
				if (c > 0)
				{
					CleanAttributes(cn);
					CleanNextNode(cn);
				}
				else
				{
					cn.InnerText = "";
					CleanAttributes(cn);
				}
			}
		}

		private static void CleanAttributes(XmlNode node)
		{
			var attributes = node.Attributes;
			// Non-element nodes such as text have no attribute collection and are skipped.
			if (attributes == null) return;
			foreach (XmlAttribute attribute in attributes)
				attribute.Value = "";
		}
	}
}
