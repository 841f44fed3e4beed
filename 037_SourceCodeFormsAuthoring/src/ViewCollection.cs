using System;
using System.IO;
using System.Text;
using System.Xml;
using SourceCode.Forms.Authoring.Properties;

namespace SourceCode.Forms.Authoring
{
	/// <summary>
	/// Represents a collection of <see cref="View"/>
	/// </summary>
	public sealed class ViewCollection : BaseList<View>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ViewCollection"/> class.
		/// </summary>
		public ViewCollection() { }

		/// <summary>
		/// Reads the XML string back into the current view collection.
		/// </summary>
		/// <param name="xml">The XML string to read from.</param>
		/// <exception cref="ObjectDisposedException">Occurs if the instance has been disposed.</exception>
		/// <exception cref="ArgumentNullException">Occurs if <paramref name="xml"/> is null.</exception>
		/// <exception cref="FormatException">
		/// Occurs if any of the properties of <see cref="View"/> that form part of this collection 
		/// failed to parse with a valid format.
		/// </exception>
		public void FromXml(string xml)
		{
			int unused;
			// The public overload never reads a version header, so the version output is
			// discarded.
			FromXml(xml, false, out unused);
		}

		internal void FromXml(string xml, bool readVersion, out int version)
		{
			if (this.IsDisposed)
				throw new ObjectDisposedException(this.GetType().Name, Resources.ErrorObjectDisposed);

			if (xml == null)
				throw new ArgumentNullException("xml");

			using (var stringReader = new StringReader(xml))
				using (var reader = XmlHelper.CreateXmlReader(stringReader))
				{
					// When readVersion is false, version is set to 0 so the out parameter is
					// always assigned.
					if (readVersion)
						Global.ReadVersion(reader, out version);
					else
						version = 0;

					// Goto views node
					if (!string.Equals(reader.Name, "Views"))
						if (!reader.ReadToFollowing("Views"))
							return;

					// Read views
					ReadXml(reader);
				}
		}

		/// <summary>
		/// Writes the current view collection as an XML string.
		/// </summary>
		/// <returns>A string of current view collection as an XML string.</returns>
		public string ToXml()
		{
			var xml = new StringBuilder();
			// The layout is <SourceCode.Forms
			// Version="..."><Views><View>...</View></Views></SourceCode.Forms>. FromXml finds the
			// Views element with ReadToFollowing.
			using (var writer = XmlHelper.CreateXmlWriter(xml))
			{
				writer.WriteStartElement("SourceCode.Forms");
				// The "0.#" format gives "1" for a version of 1.0 and "1.5" for 1.5.
				writer.WriteAttributeString("Version", Global.VERSION.ToString("0.#"));

				// Views node
				writer.WriteStartElement("Views");

				WriteXml(writer);

				writer.WriteEndElement();

				// SourceCode.Forms node
				writer.WriteEndElement();
			}

			return xml.ToString();
		}

		/// <summary>
		/// Reads the XML string back into the current view list.
		/// </summary>
		/// <param name="reader">The <see cref="XmlReader"/> to read from.</param>
		/// <exception cref="ArgumentNullException">Occurs if <paramref name="reader"/> is null.</exception>
		internal void ReadXml(XmlReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			//Clear the current view list
			Clear();

			//end of the parent node element
			bool isEmptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();

			if (isEmptyElement)
				return;

			// Any end tag stops the loop. Each View and each skipped node must consume its own end
			// tag, or the loop stops early.
			while (reader.NodeType != XmlNodeType.EndElement)
			{
				if (reader.Name.Equals("View"))
				{
					View view = new View();
					view.ReadXml(reader);

					// The view is added only after it has been fully read, so if ReadXml throws,
					// no partly read view ends up in the collection.
					this.Add(view);
				}
				else
				{
					reader.Skip();
				}
			}

			reader.ReadEndElement();
		}

		/// <summary>
		/// Writes the current <see cref="View"/> list as an XML string.
		/// </summary>
		/// <param name="writer">The <see cref="XmlWriter"/> to write from.</param>
		/// <exception cref="ArgumentNullException">Occurs if <paramref name="writer"/> is null.</exception>
		internal void WriteXml(XmlWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			foreach (View view in this)
			{
				// The item element is written here and the view writes its attributes and content
				// inside it. The reader side expects the same nesting.
				writer.WriteStartElement("View");
				view.WriteXml(writer);
				writer.WriteEndElement();
			}
		}
	}
}
