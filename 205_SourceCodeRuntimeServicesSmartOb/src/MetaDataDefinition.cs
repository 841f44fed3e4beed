/*
 * Stores a display name, a description and a set of named service elements for the object that
 * holds it, and reads and writes them as a "metadata" element. DisplayName and Description pass
 * straight through to the Display object, so replacing Display changes what both return. Service
 * elements are name and value pairs kept in a collection built with this definition passed in.
 * AddServiceElement updates an existing entry rather than adding a second one with the same name.
 * ReadXml accepts missing or empty display parts and skips associations and a repeated metadata
 * element.
 */
#region

using System;
using System.Collections.Generic;
using System.Xml;

#endregion

namespace SourceCode.Runtime.Services.SmartObjects
{
    /// <summary>
    /// This class represents the SmartObjects meta data. The meta data is used to provide information about the SmartObjects and the Methods belonging to the SmartObjects. 
    /// </summary>
    public class MetaDataDefinition : ContainerXmlTextSerializable, IMetaDataDefinition
    {

        #region Fields (2)

        private ServiceElementDefinitionCollection _serviceElements;
        /// <summary>
        /// Created up front so DisplayName and Description can be read or set without first
        /// assigning a Display.
        /// </summary>
        private Display _display = new Display();
        #endregion Fields

        #region Constructors (1)

        public MetaDataDefinition()
        {
            _serviceElements = new ServiceElementDefinitionCollection(this);
        }

        #endregion Constructors

        #region Properties (5)

        public string Description
        {
            get { return Display.Description; }
            set { Display.Description = value; }
        }

        public Display Display
        {
            get { return _display; }
            set { _display = value; }
        }

        public string DisplayName
        {
            get { return Display.DisplayName; }
            set { Display.DisplayName = value; }
        }

        public ServiceElementDefinitionCollection ServiceElements
        {
            get { return _serviceElements; }
            set { _serviceElements = value; }
        }

        /// <summary>
        /// Explicit interface view that returns the same collection, typed as
        /// IServiceElementDefinition items.
        /// </summary>
        IEnumerable<IServiceElementDefinition> IMetaDataDefinition.ServiceElements
        {
            get { return _serviceElements; }
        }

        #endregion Properties

        #region Methods (4)

        // Public Methods (4) 

        /// <summary>
        /// This method will either add the ServiceElement or change the Value if the ServiceElement already exist in the SmartObjects existing ServiceElements collection.
        /// </summary>
        /// <param name="name">the key</param>
        /// <param name="value">The value</param>
        public void AddServiceElement(string name, string value)
        {
            // Looks the name up first; only a null result adds a new element. Adding "x" with "1"
            // and then "x" with "2" leaves one element whose Value is "2".
            ServiceElementDefinition serviceElement = ServiceElements[name];
            if (serviceElement == null)
            {
                var item = new ServiceElementDefinition();
                item.Name = name;
                item.Value = value;
                ServiceElements.Add(item);
            }
            else
            {
                serviceElement.Value = value;
            }
        }

        public override void ReadXml(XmlTextReader reader)
        {
            // Reads nothing unless positioned on "metadata"; an empty metadata element is skipped.
            if (reader.IsStartElement("metadata"))
            {
                if (!reader.IsEmptyElement)
                {
                    reader.ReadStartElement("metadata");
                    if (reader.IsStartElement("display"))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement("display");
                            // Display name and description are each optional, but when both appear
                            // the display name must come first.
                            if (reader.IsStartElement("displayname"))
                            {
                                if (!reader.IsEmptyElement)
                                {
                                    reader.ReadStartElement("displayname");
                                    // Assigning DisplayName writes through to the Display object.
                                    DisplayName = reader.ReadContentAsString();
                                    reader.ReadEndElement();
                                }
                                else
                                {
                                    reader.Skip();
                                }
                            }
                            if (reader.IsStartElement("description"))
                            {
                                if (!reader.IsEmptyElement)
                                {
                                    reader.ReadStartElement("description");
                                    Description = reader.ReadContentAsString();
                                    reader.ReadEndElement();
                                }
                                else
                                {
                                    reader.Skip();
                                }
                            }
                            reader.ReadEndElement();
                        }
                    }
                    // Service elements follow the display block; the collection's own ReadXml
                    // reads their element.
                    ServiceElements.ReadXml(reader);
                    // Associations are not kept in this class and are skipped as a whole.
                    if (reader.IsStartElement("associations"))
                    {
                        reader.Skip();
                    }
                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }

            // A second metadata element directly after the first is skipped, so the caller's
            // reader lands past it.
            if (reader.IsStartElement("metadata"))
            {
                reader.Skip();
            }
        }

        public void RemoveServiceElement(ServiceElementDefinition serviceElementDefinition)
        {
            // Removing an element that is not in the collection does nothing.
            if (ServiceElements.Contains(serviceElementDefinition))
            {
                ServiceElements.Remove(serviceElementDefinition);
            }
        }

        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("metadata");
            // The display, displayname and description elements are always written, even when
            // their values are empty.
            writer.WriteStartElement("display");
            writer.WriteStartElement("displayname");
            writer.WriteValue(DisplayName);
            writer.WriteEndElement();
            writer.WriteStartElement("description");
            writer.WriteValue(Description);
            writer.WriteEndElement();
            writer.WriteEndElement();
            // The service elements block is left out when the collection is empty.
            if (ServiceElements.Count > 0)
            {
                ServiceElements.WriteXml(writer);
            }
            writer.WriteEndElement();
        }

        #endregion Methods
    }
}
