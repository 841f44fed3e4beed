using System;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Collections.Generic;

namespace SourceCode.Runtime.Services.SmartObjects
{
    /// <summary>
    /// SO Definitions Publish
    /// </summary>
    internal class SmartObjectDefinitionsPublish : ContainerXmlTextSerializable
    {
        SmartObjectDefinitionCollection _smartObjects;
        public SmartObjectDefinitionsPublish()
        {
            _smartObjects = new SmartObjectDefinitionCollection(this);
        }

        #region Public Properties
        /// <summary>
        /// SmartObject Collection
        /// </summary>
        public SmartObjectDefinitionCollection SmartObjects
        {
            get { return _smartObjects; }
            protected set { _smartObjects = value; }
        }
        #endregion

        /// <summary>
        /// Gets SO publish definition from xml string
        /// </summary>
        /// <param name="XmlString">Xml string to create definition from</param>
        /// <returns></returns>
        public static SmartObjectDefinitionsPublish Create(string XmlString)
        {
            // Parses the whole definition set, then moves every composite object to the end of the
            // collection so that it is deployed after the objects it depends on.
            SmartObjectDefinitionsPublish publish = new SmartObjectDefinitionsPublish();
            publish.FromXml(XmlString);

            //Make sure composites will be handled after dependencies are deployed
            foreach (var so in publish.SmartObjects.ToArray())
            {
                if (so.Types.Contains(SmartObjectDefinitionType.Composite))
                {
                    // Removing and then re-adding keeps the composites in their relative order
                    // behind all non-composite objects. For example, with C1, A, C2, B the result
                    // is A, B, C1, C2.
                    publish.SmartObjects.Remove(so);
                    publish.SmartObjects.Add(so);
                }
            }

            return publish;
        }

        #region ReadXml
        /// <summary>
        /// Xml read
        /// </summary>
        /// <param name="reader">XmlTextReader</param>
        public override void ReadXml(XmlTextReader reader)
        {
            // Move reader to the root element.
            reader.MoveToContent();
            // Don't process the empty element
            if (reader.IsEmptyElement)
            {
                // An empty root leaves the collection unchanged, and Skip moves past the element
                // so the caller's reader stays positioned.
                reader.Skip();
                return;
            }

            // The wrapper element is optional, so a bare collection element is also accepted as
            // the root.
            if (reader.Name == "smartobjectdefinitionspublish")
            {
                reader.ReadStartElement("smartobjectdefinitionspublish");
            }
            // Any of these three element names holds the object definitions. Any other single
            // element at this position is skipped.
            if (reader.Name == "smartobjectdefinitions" || reader.Name == "smartobjectspublish" || reader.Name == "smartobjects")
            {
                SmartObjects.ReadXml(reader);
            }
            else
            {
                // skip any other element.
                reader.Skip();
            }

            // Associations are read as part of each object definition, so a separate associations
            // block is skipped to keep the reader aligned.
            if (reader.Name == "associationspublish")
            {
                // Skip since it is handled by SmartObjects
                reader.Skip();
            }
            //read end element
            if (reader.Name == "smartobjectdefinitionspublish")
            {
                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Method to write the SmartObject definition xml
        /// </summary>
        /// <returns>Returns Xml as string</returns>
        public string ToPublishXml()
        {
            StringWriter stringWriter = null;
            XmlTextWriter writer = null;

            try
            {
                // The string writer is closed in the finally block before the result is read.
                // ToString still returns the buffered text after Close.
                stringWriter = new StringWriter();
                writer = new XmlTextWriter(stringWriter);

                WritePublishXml(writer);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (stringWriter != null)
                    stringWriter.Close();
                if (writer != null)
                {
                    // Flush runs after the string writer has already been closed, so the order of
                    // these two blocks matters if the writer ever buffers output.
                    writer.Flush();
                    writer.Close();
                }
            }

            return stringWriter.ToString();

        }

        /// <summary>
        /// Called to writes the definition as xml to the xml writer
        /// </summary>
        /// <param name="writer">XML writer</param>
        public void WritePublishXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("smartobjectdefinitionspublish");
            //Smartobjects
            SmartObjects.WritePublishXml(writer);
            writer.WriteEndElement();
        }
        #endregion

        #region WriteXml
        /// <summary>
        /// Write definition to XML
        /// </summary>
        /// <param name="writer">XML Writer</param>
        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("smartobjectdefinitionspublish");
            //Smartobjects
            SmartObjects.WriteXml(writer);
            writer.WriteEndElement();
        }
        #endregion
    }
}
