/*
 * Root container that owns a SmartObjectDefinitionCollection, created on first access. It moves
 * that collection between three forms: the serialization content used by OnLoad and OnSave, plain
 * definition XML, and publish XML. Create builds an instance from a stream or from an XML string.
 */
namespace SourceCode.SmartObjects.Authoring
{
	using System;
	using System.IO;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.Serialization;
    using SourceCode.Framework;

	/// <summary>
	///  Any classes need read and write XML must implement IXmlTextSerialization interface.
	/// </summary> 
	public class SmartObjectDefinitionsPublish : PersistableContainerObjectXmlTextSerializable
	{
		public SmartObjectDefinitionsPublish()
		{
		}

		/// <summary>
		/// Returns at once when the object is already disposed. The collection is disposed only on
		/// the disposing path, but the reference is dropped either way.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (this.IsDisposed)
			{
				return;
			}

			if (disposing)
			{
				if (_smartObjects != null) _smartObjects.Dispose();
			}

			_smartObjects = null;

			base.Dispose (disposing);
		}

		private SmartObjectDefinitionCollection _smartObjects;
		public SmartObjectDefinitionCollection SmartObjects
		{
			get
			{
				if (_smartObjects == null)
					_smartObjects = new SmartObjectDefinitionCollection(this);
				return _smartObjects;
			}
		}

		/// <summary>
		/// Loading the list goes through the SmartObjects getter, which creates the collection if
		/// needed. The modified flag is then reset so a freshly loaded object does not look
		/// changed.
		/// </summary>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad (content);

			if (content.HasProperty("SmartObjects"))
			{
				content.GetListProperty("SmartObjects", this.SmartObjects);
			}

			base.SetModified(false);
		}

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave (content);

			// A collection that is empty or was never created writes no SmartObjects property, and
			// OnLoad then leaves the collection empty.
			if (_smartObjects != null && _smartObjects.Count > 0)
			{
				content.SetListProperty("SmartObjects", _smartObjects);
			}

			base.SetModified(false);
		}

		public static SmartObjectDefinitionsPublish Create (Stream persistedStream)
		{
			SmartObjectDefinitionsPublish smartObjectsPublish = new SmartObjectDefinitionsPublish();

			using (SerializationInfoProvider info = new SerializationInfoProvider())
			{
				info.Load(smartObjectsPublish, persistedStream);
			}

			return smartObjectsPublish;
		}

		public static SmartObjectDefinitionsPublish Create(string XmlString)
		{
			SmartObjectDefinitionsPublish smartObjectsPublish = new SmartObjectDefinitionsPublish();
			smartObjectsPublish.FromXml(XmlString);
			return smartObjectsPublish;
		}

        /// <summary>
        /// Accepts either the wrapped root element or a bare smartobjectdefinitions element and
        /// skips any other element. WriteXml always writes the wrapped form.
        /// </summary>
        public override void ReadXml(XmlTextReader reader)
		{
			if (reader.IsStartElement("smartobjectdefinitionspublish"))
			{
				if (!reader.IsEmptyElement)
				{
					reader.ReadStartElement("smartobjectdefinitionspublish");

					this.SmartObjects.ReadXml(reader);

					reader.ReadEndElement();
				}
				else
				{
					reader.Skip();
				}
			}
			else if (reader.IsStartElement("smartobjectdefinitions"))
			{
				if (!reader.IsEmptyElement)
				{
					this.SmartObjects.ReadXml(reader);
				}
			}
			else
			{
				reader.Skip();
			}

		}

		public override void WriteXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("smartobjectdefinitionspublish");

			this.SmartObjects.WriteXml(writer);

			writer.WriteEndElement();
		}

		public void WritePublishXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("smartobjectdefinitionspublish");

			this.SmartObjects.WritePublishXml(writer);

			writer.WriteEndElement();
		}

		public string ToPublishXml()
		{
			StringWriter strWriter = null;
			XmlTextWriter xmlWriter = null;

			using (strWriter = new StringWriter())
			{
				try
				{
					xmlWriter = new XmlTextWriter(strWriter);
					this.WritePublishXml(xmlWriter);
				}
				catch (Exception e)
				{
					throw (e);
				}
				finally
				{
					// The writer is flushed and closed in finally so its buffered output reaches
					// the StringWriter. StringWriter still returns its text after disposal, which
					// the ToString below relies on.
					if (xmlWriter != null)
					{
						xmlWriter.Flush();
						xmlWriter.Close();
					}
				}
			}

			return strWriter.ToString();
		}
	}
}
