/*
 * Collects views and forms and writes them as one XML string. Each collection is created on first
 * use through its property, Add rejects null and appends, and ToXml reads the fields directly so
 * that writing never creates a collection.
 */
using System;
using System.Text;
using System.Xml;

namespace SourceCode.Forms.Authoring
{
	/// <summary>
	/// A set of views and forms deployed together: written as one SourceCode.Forms document, views
	/// before forms, the layout the forms server's Deploy reads.
	/// </summary>
	public sealed class Definitions
	{
		private ViewCollection _views;
		private FormCollection _forms;

		public ViewCollection Views
		{
			get { return _views ?? (_views = new ViewCollection()); }
		}

		public FormCollection Forms
		{
			get { return _forms ?? (_forms = new FormCollection()); }
		}

		public void Add(View view)
		{
			if (view == null)
				throw new ArgumentNullException("view");

			Views.Add(view);
		}

		public void Add(Form form)
		{
			if (form == null)
				throw new ArgumentNullException("form");

			Forms.Add(form);
		}

		public string ToXml()
		{
			StringBuilder buffer = new StringBuilder();
			using (XmlWriter writer = XmlHelper.CreateXmlWriter(buffer))
			{
				writer.WriteStartElement("SourceCode.Forms");
				// The "0.#" format keeps at most one decimal digit and drops a zero, so 4.0 is
				// written as "4" and 4.5 as "4.5".
				writer.WriteAttributeString("Version", Global.VERSION.ToString("0.#"));
				// A null or empty collection is left out entirely rather than written as an empty
				// element.
				if (_views != null && _views.Count > 0)
				{
					writer.WriteStartElement(View.COLLECTION_NODE_NAME);
					_views.WriteXml(writer);
					writer.WriteEndElement();
				}
				if (_forms != null && _forms.Count > 0)
				{
					writer.WriteStartElement(Form.COLLECTION_NODE_NAME);
					_forms.WriteXml(writer);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			// Read after the using block, once disposing the writer has flushed everything into
			// the buffer.
			return buffer.ToString();
		}
	}
}
