/*
 * Represents a saved process template: an id, name, description, timestamp and XML body. The
 * element constructor reads a template element whose four attributes are required and whose body
 * is HTML-decoded. GetXml writes that same shape back with encoding, so the two round-trip. Update
 * refreshes the values from an element with different attribute names and then raises Updated.
 */
using System;
using System.Xml.Linq;
using System.Linq;
using System.Text;
using System.Windows.Browser;

namespace Sourcecode.WebDesigner.Designer.MVC
{
	public class ProcessTemplate
	{
		private int _id;
		private string _name;
		private string _description;
		private string _xml;
		private DateTime _timeStamp;

		public event System.EventHandler Updated;

		public ProcessTemplate(DateTime timeStamp, int id, string name, string description, string xml)
		{
			_timeStamp = timeStamp;
			_id = id;
			_name = name;
			_description = description;
			_xml = xml;
		}

		public ProcessTemplate(XElement element)
		{
			// int.Parse and DateTime.Parse throw on malformed values; DateTime.Parse reads the
			// same current-culture text that TimeStamp.ToString() writes in GetXml.
			_id = int.Parse(element.Attributes().Single(tmp => tmp.Name == "id").Value);
			_name = element.Attributes().Single(tmp => tmp.Name == "name").Value;
			_description = element.Attributes().Single(tmp => tmp.Name == "description").Value;
			_timeStamp = DateTime.Parse(element.Attributes().Single(tmp => tmp.Name == "timeStamp").Value);
			// The body is stored encoded inside the element and is decoded here; element.Value
			// joins all descendant text.
			_xml = HttpUtility.HtmlDecode(element.Value);
		}

		public DateTime TimeStamp
		{
			get { return _timeStamp; }
		}

		public string Name
		{
			get { return _name; }
		}

		public string Description
		{
			get { return _description; }
		}

		public string Xml
		{
			get { return _xml; }
		}

		public int Id
		{
			get { return _id; }
		}

		internal string GetXml()
		{
			StringBuilder strb = new StringBuilder();
			// Name and description are encoded so that quotes and markup characters stay
			// inside their attribute values.
			strb.Append("<template id=\"" + Id + "\" name=\"" + HttpUtility.HtmlEncode(Name) + "\" description=\"" + HttpUtility.HtmlEncode(Description) + "\" timeStamp=\"" + TimeStamp.ToString() + "\">" + HttpUtility.HtmlEncode(Xml) + "</template>");
			return strb.ToString();
		}

		internal void Update(XElement element, string xml)
		{
			// Attribute names here (TemplateId, TemplateName, Description) differ from the
			// constructor's; the timestamp is not changed.
			_id = int.Parse(element.Attributes().Single(tmp => tmp.Name == "TemplateId").Value);
			_name = element.Attributes().Single(tmp => tmp.Name == "TemplateName").Value;
			_description = element.Attributes().Single(tmp => tmp.Name == "Description").Value;
			_xml = xml;
			// Updated fires only after all fields are replaced, so handlers see the new values.
			if (Updated != null)
			{
				Updated(this, EventArgs.Empty);
			}
		}
	}
}
