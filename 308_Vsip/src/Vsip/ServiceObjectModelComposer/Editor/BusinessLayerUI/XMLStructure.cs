/*
 * Holds an XmlSchema and an XmlDocument side by side as two settable properties, with no checks or
 * link between them.
 */
using System.Xml;
using System.Xml.Schema;

namespace Vsip.ServiceObjectModelComposer.Editor.BusinessLayerUI
{
	public class XMLStructure
	{
		private XmlSchema _schema;
		private XmlDocument _doc;

		public XMLStructure()
		{
		}

		public XmlSchema Schema
		{
			get { return _schema; }
			set { _schema = value; }
		}

		public XmlDocument Document
		{
			get { return _doc; }
			set { _doc = value; }
		}
	}
}
