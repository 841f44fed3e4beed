/*
 * Reads a service object method from a method element. It takes the name and optional type, the
 * metadata, the parameters, and the names listed under validation, input and return, which go into
 * RequiredProperties, InputProperties and ReturnProperties. Metadata must come first. The other
 * children may appear in any order, because a loop keeps trying each kind until the reader reaches
 * the method end tag.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace SourceCode.SmartObjects.Runtime
{
    public class ServiceObjectMethod : ContainerXmlTextSerializable, IMetadata
    {
        private ServiceBrokerStore.MethodType _type;
        private ServiceObjectMethodParameterCollection _parameters;
        private MetaDataDefinition _metadata = new MetaDataDefinition();

        /// <summary>
        /// Holds plain property names in document order; duplicates are kept.
        /// </summary>
        public ICollection<string> InputProperties { get; } = new List<string>();

        public ICollection<string> ReturnProperties { get; } = new List<string>();

        public ICollection<string> RequiredProperties { get; } = new List<string>();

        internal ServiceObjectMethod()
        {
            _parameters = new ServiceObjectMethodParameterCollection(this);
        }

        public ServiceBrokerStore.MethodType Type
        {
            get { return _type; }
            internal set { _type = value; }
        }

        public MetaDataDefinition Metadata
        {
            get { return _metadata; }
            internal set { _metadata = value; }
        }

        public ServiceObjectMethodParameterCollection Parameters
        {
            get
            {
                return _parameters;
            }
        }

        public override void ReadXml(XmlTextReader reader)
        {
            if (reader.IsStartElement("method"))
            {
                // An empty method element is skipped without setting a name or type.
                if (reader.IsEmptyElement == false)
                {
                    this.Name = reader.GetAttribute("name");

                    if (reader.GetAttribute("type") != null)
                    {
                        // Parsed without regard to case. Without a type attribute, Type keeps its
                        // previous value.
                        Type = (SourceCode.SmartObjects.ServiceBrokerStore.MethodType)Enum.Parse(typeof(SourceCode.SmartObjects.ServiceBrokerStore.MethodType), reader.GetAttribute("type"), true);
                    }
                    reader.ReadStartElement("method"); //takes to the next element of method

                    Metadata.ReadXml(reader);  //read metadata

                    // The loop ends on the method end tag, whose Name is method.
                    while (reader.Name != "method")
                    {
                        int readerLine = reader.LineNumber;
                        int readerPosition = reader.LinePosition; //To avoid Infinite loop 

                        if (reader.IsStartElement("validation"))
                        {
                            if (reader.IsStartElement("validation"))
                            {
                                if (reader.IsEmptyElement == false)
                                {
                                    // The element inside validation, such as requiredproperties,
                                    // is passed on whatever its name, and its property names go to
                                    // RequiredProperties.
                                    reader.ReadStartElement("validation");
                                    if (reader.IsEmptyElement == false)
                                    {
                                        this.GetReferenceObjectsXML(reader, RequiredProperties);
                                    }
                                    else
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
                        }

                        //read parameters
                        if (reader.IsStartElement("parameters"))
                        {
                            // The parameters element goes to the parameter collection, which this
                            // method creates with itself as owner.
                            Parameters.ReadXml(reader);
                        }

                        if (reader.IsStartElement("input"))
                        {
                            this.GetReferenceObjectsXML(reader, InputProperties);
                        }

                        if (reader.IsStartElement("return"))
                        {
                            this.GetReferenceObjectsXML(reader, ReturnProperties);
                        }

                        // Reached when no branch consumed anything in this pass, for example on an
                        // unrecognized child element. The loop would then repeat forever, so the
                        // method throws instead.
                        if (readerPosition == reader.LinePosition && readerLine == reader.LineNumber)  //Reader does not move then Break.
                        {
                            throw new Exception(string.Format("Error intenal loop", this.GetType()) ); ;
                        }
                    }
                    reader.ReadEndElement();  //Need it //reader skip end element of method after escaping the Loop
                }
                else
                {
                    reader.Skip();
                }
            }
        }

        /// <summary>
        /// Reads the current element whatever its name and adds the name attribute of each property
        /// child. For example, an input element holding properties A and B adds A, then B. A
        /// property without a name adds null. The first child that is not a property stops the
        /// loop, after which ReadEndElement expects the closing tag.
        /// </summary>
        private void GetReferenceObjectsXML(XmlTextReader reader, ICollection<string> propertyCollection)
        {
            if (reader.IsEmptyElement == false)
            {
                reader.ReadStartElement();
                while (reader.IsStartElement("property"))
                {
                    propertyCollection.Add(reader.GetAttribute("name"));
                    reader.Skip();
                }
                reader.ReadEndElement();
            }
            else
            {
                // An empty list element adds nothing.
                reader.Skip();
            }
        }
    }
}
