/*
 * Reads a publish document that holds many SmartObject definitions and orders them for saving.
 * ReadXml accepts an optional <smartobjectdefinitionspublish> wrapper and reads any one of three
 * collection element names into SmartObjects. It passes over any other element in that position,
 * and over an associationspublish section. Create then moves every definition of the Custom type
 * to the end of the collection, keeping their relative order.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.SmartObjects.ServiceBrokerStore;

namespace SourceCode.SmartObjects.Runtime
{
    public class SmartObjectDefinitionsPublish : ContainerXmlTextSerializable
    {
        private SmartObjectDefinitionCollection _smartObjects;

        public SmartObjectDefinitionsPublish()
        {
            _smartObjects = new SmartObjectDefinitionCollection(this);
        }

        public SmartObjectDefinitionCollection SmartObjects { get => _smartObjects; protected set => _smartObjects = value; }

        public override void ReadXml(XmlTextReader reader)
        {
            reader.MoveToContent();

            // A self-closing root means no definitions, so the collection stays empty.
            if (reader.IsEmptyElement)
            {
                reader.Skip();
                return;
            }

            //  ReadStartElement
            if (reader.Name == "smartobjectdefinitionspublish")
            {
                reader.ReadStartElement("smartobjectdefinitionspublish");
            }

            if (reader.Name == "smartobjectdefinitions" || reader.Name == "smartobjectspublish" || reader.Name == "smartobjects")
            {
                SmartObjects.ReadXml(reader);
            }
            else
            {
                // Any other element in this position is passed over, leaving SmartObjects empty.
                reader.Skip();
            }

            if (reader.Name == "associationspublish")
            {
                reader.Skip();
            }

            // ReadEndElement
            if (reader.Name == "smartobjectdefinitionspublish")
            {
                reader.ReadEndElement();
            }
        }

        public static SmartObjectDefinitionsPublish Create(string XmlString)
        {
            var publish = new SmartObjectDefinitionsPublish();
            publish.FromXml(XmlString);

            // SMARTAPPS-2768 Move custom SmartObjects to the end of the collection
            // Because Custom SmartObjects can have dependencies on the other definitions we need to save those first and so SPRrequest only delete the ones that are not used.
            foreach (var smartObject in publish.SmartObjects.ToArray())
            {
                if (smartObject.Types.Contains(SmartObjectType.Custom))
                {
                    publish.SmartObjects.Remove(smartObject);
                    publish.SmartObjects.Add(smartObject);
                }
            }

            return publish;
        }
    }
}
