using System;
using System.IO;
using System.Text;
using System.Xml;
using SourceCode.Forms.Authoring.Properties;

namespace SourceCode.Forms.Authoring
{
   /// <summary>
   /// Contains style profile definitions for a style profile collection.
   /// </summary>
   public sealed class StyleProfileCollection : BaseList<StyleProfile>
   {
      #region Constructors

      /// <summary>
      /// Default constructor for a style profile collection.
      /// </summary>
      public StyleProfileCollection() { }
      #endregion

      #region ICustomSerialization Members

      /// <summary>
      /// Reads the contents of the custom serializable object from the provided string.  It is the inverse operation of <see cref="PersistableObject.ToXml"/>.
      /// </summary>
      /// <param name="xml">The Xml version of this object.</param>
      public void FromXml(string xml)
      {
         FromXml(xml, false, out _);
      }

      /// <summary>
      /// Used by the FromXml.
      /// </summary>
      /// <param name="xml"></param>
      /// <param name="readVersion"></param>
      /// <param name="version"></param>
      internal void FromXml(string xml, bool readVersion, out int version)
      {
         if (IsDisposed)
         {
            throw new ObjectDisposedException(GetType().Name, Resources.ErrorObjectDisposed);
         }
         // Unlike StyleProfile.FromXml, an empty string is not rejected here. Only null throws.
         if (xml == null)
         {
            throw new ArgumentNullException(nameof(xml));
         }

         using (StringReader reader = new StringReader(xml))
         using (XmlReader xmlReader = XmlHelper.CreateXmlReader(reader))
         {
            if (readVersion)
            {
               Global.ReadVersion(xmlReader, out version);
            }
            else
            {
               version = 0;
            }
            // Reading starts at the first StyleProfiles element, whether the reader is already on
            // it or has to move forward to it.
            if (string.Equals(xmlReader.Name, StyleProfile.COLLECTION_NODE_NAME) || xmlReader.ReadToFollowing(StyleProfile.COLLECTION_NODE_NAME))
            {
               ReadXml(xmlReader);
            }
         }
      }

      /// <summary>
      /// Converts the PersistableObject object to its Xml format.  It is the inverse operation of <see cref="PersistableObject.FromXml"/>.
      /// </summary>
      /// <returns>A string that represent the Xml version of this object.</returns>
      public string ToXml()
      {
         StringBuilder buffer = new StringBuilder();
         using (XmlWriter writer = XmlHelper.CreateXmlWriter(buffer))
         {
            writer.WriteStartElement("SourceCode.Forms");
            writer.WriteAttributeString("Version", Global.VERSION.ToString("0.#"));

            writer.WriteStartElement(StyleProfile.COLLECTION_NODE_NAME);
            WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteEndElement();
         }
         return buffer.ToString();
      }

      /// <summary>
      /// Reads the contents of the object from the provided Xml reader.  It is the inverse operation of <see cref="WriteXml"/>.
      /// </summary>
      /// <param name="reader">The Xml reader to use when reading the contents of the custom serializable object.</param>
      internal void ReadXml(XmlReader reader)
      {
         if (reader == null)
         {
            throw new ArgumentNullException(nameof(reader));
         }

         // Clear the style profiles
         Clear();

         // IsEmptyElement must be captured before ReadStartElement. An empty StyleProfiles element
         // leaves the collection cleared.
         bool isEmpty = reader.IsEmptyElement;
         reader.ReadStartElement();
         if (isEmpty)
         {
            return;
         }

         // Any end tag stops the loop. Each StyleProfile item reads through its own end tag, so
         // the one left is the collection's.
         while (reader.NodeType != XmlNodeType.EndElement)
         {
            if (reader.Name.Equals(StyleProfile.ITEM_NODE_NAME))
            {
               StyleProfile styleProfile = new StyleProfile();
               styleProfile.ReadXml(reader);
               Add(styleProfile);
            }
            else
            {
               // Nodes other than StyleProfile, such as whitespace or unknown elements, are
               // skipped so the loop keeps moving forward.
               reader.Skip();
            }
         }
         reader.ReadEndElement();
      }

      /// <summary>
      /// Writes the contents of the object to the provided Xml writer.  It is the inverse operation of <see cref="ReadXml"/>.
      /// </summary>
      /// <param name="writer">The Xml writer to use when writing the contents of the custom serializable object.</param>
      internal void WriteXml(XmlWriter writer)
      {
         if (writer == null)
         {
            throw new ArgumentNullException(nameof(writer));
         }

         // write all the style profiles
         foreach (StyleProfile styleProfile in this)
         {
            // The collection writes each item's start and end tag, and StyleProfile.WriteXml
            // writes only the attributes and child elements.
            writer.WriteStartElement(StyleProfile.ITEM_NODE_NAME);
            styleProfile.WriteXml(writer);
            writer.WriteEndElement();
         }
      }
      #endregion ICustomSerialization Members
   }
}
