/*
 * Builds a namespace manager that binds the given prefix to the root element's namespace, so XPath
 * can address default-namespace elements.
 */
using System.Xml;

namespace SourceCode.Install.Common.Classes
{
	/// <summary>
	/// General xml functions :) 
	/// </summary>
	public static class XmlGeneral
	{
		public static XmlNamespaceManager GetNameSpaceManager(XmlDocument xDoc, string prefix)
		{
			XmlNamespaceManager xnm = new XmlNamespaceManager(xDoc.NameTable);
			xnm.AddNamespace(prefix, xDoc.DocumentElement.NamespaceURI);

			return xnm;
		}
	}
}
