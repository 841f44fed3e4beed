/*
 * Converts one service-instance, object and method reference to and from XML. GetAsXmlElement
 * builds a serviceinstance element holding a single objects/object/methods/method chain, and
 * CreateFromXml reads that same shape back.
 */
#region Namespaces

using System;
using System.Xml;
using System.Xml.XPath;

#endregion

namespace SourceCode.SmartObjects.Management
{
	public class ExecutionBlockInfo
	{
		public Guid ServiceInstanceGuid { get; set; }
		public string ServiceInstanceName { get; set; }
		public string ServiceObjectName { get; set; }
		public string Method { get; set; }

		/// <summary>
		/// The element is created by doc but not attached to it, so the caller must append it. The
		/// GUID is written in "D" form (32 hex digits with hyphens).
		/// </summary>
		public XmlElement GetAsXmlElement(XmlDocument doc)
		{
			XmlElement si = doc.CreateElement("serviceinstance");
			si.SetAttribute("name", ServiceInstanceName);
			si.SetAttribute("guid", ServiceInstanceGuid.ToString("D"));

			XmlElement objects = doc.CreateElement("objects");
			si.AppendChild(objects);

			XmlElement o = doc.CreateElement("object");
			o.SetAttribute("name", ServiceObjectName);
			objects.AppendChild(o);

			XmlElement methods = doc.CreateElement("methods");
			o.AppendChild(methods);

			XmlElement m = doc.CreateElement("method");
			m.SetAttribute("name", Method);
			methods.AppendChild(m);
			return si;
		}

		/// <summary>
		/// nav must be on the serviceinstance element. A missing or malformed guid attribute makes
		/// the Guid constructor throw. A missing object or method node makes SelectSingleNode
		/// return null, so the following GetAttribute call fails.
		/// </summary>
		public static ExecutionBlockInfo CreateFromXml(XPathNavigator nav)
		{
			var ebi = new ExecutionBlockInfo
			          	{
			          		ServiceInstanceName = nav.GetAttribute("name", string.Empty),
			          		ServiceInstanceGuid = new Guid(nav.GetAttribute("guid", string.Empty)),
			          		ServiceObjectName = nav.SelectSingleNode("objects/object").GetAttribute("name", string.Empty),
			          		Method = nav.SelectSingleNode("objects/object/methods/method").GetAttribute("name", string.Empty)
			          	};

			return ebi;
		}
	}
}
