/*
 * Keeps a service object method's parameters and converts them to and from XML inside a
 * "parameters" element. Unlike the generic reader, it looks at each "parameter" element's "sotype"
 * attribute to choose the item class. XML-typed parameters become XmlServiceObjectMethodParameter,
 * and every other type becomes a plain ServiceObjectMethodParameter.
 */
using System;
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects;

public class ServiceObjectMethodParameterCollection : CollectionBaseXmlTextSerializable<ServiceObjectMethodParameter, ServiceObjectMethod>
{
    internal ServiceObjectMethodParameterCollection(ServiceObjectMethod serviceObjectMethod) : base(serviceObjectMethod)
    {
    }

    public override void ReadXml(XmlTextReader reader)
    {
        // If the reader is not on "parameters", nothing is read and the reader does not move. This
        // lets a caller try this read on any element.
        if (reader.IsStartElement("parameters"))
        {
            if (!reader.IsEmptyElement)
            {
                reader.ReadStartElement("parameters");

                // Each parameter's ReadXml must consume its element. Otherwise this loop keeps
                // finding the same "parameter" start tag.
                while (reader.IsStartElement("parameter"))
                {
                    // A missing "sotype" counts as Text, so such a parameter becomes a plain
                    // ServiceObjectMethodParameter.
                    PropertyDefinitionType v = PropertyDefinitionType.Text;
                    if (reader.GetAttribute("sotype") != null)
                    {
                        // The parse ignores case, so "xml" and "XML" both select the XML type. A
                        // name that is not in the enum makes Enum.Parse throw.
                        v = (PropertyDefinitionType)Enum.Parse(typeof(PropertyDefinitionType), reader.GetAttribute("sotype"), true);
                    }

                    if (v == PropertyDefinitionType.XML)
                    {
                        XmlServiceObjectMethodParameter parameterDefinition = new();
                        // Add runs before ReadXml, so InsertItem has set the parameter's Container
                        // before it reads its own element.
                        Add(parameterDefinition);
                        parameterDefinition.ReadXml(reader);
                    }
                    else
                    {
                        ServiceObjectMethodParameter parameterDefinition = new();
                        Add(parameterDefinition);
                        parameterDefinition.ReadXml(reader);
                    }
                }

                if (reader.IsStartElement("parameters"))
                {
                    reader.ReadEndElement();
                }
            }
            else
            {
                // An empty "<parameters/>" is skipped and leaves the collection unchanged.
                reader.Skip();
            }
        }
    }

    public override void WriteXml(XmlTextWriter writer)
    {
        writer.WriteStartElement("parameters");

        foreach (ServiceObjectMethodParameter parameter in this)
        {
            parameter.WriteXml(writer);
        }

        writer.WriteEndElement();
    }
}
