/*
 * Maps one property of a smart object association to a property on the referenced object, filled
 * from XML through ReadXml or from a database row through Read. The XML path sets only the
 * property names, so both guids stay Guid.Empty unless Read fills them.
 */
using System;
using System.Data;
using System.Xml;
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    public class SmartObjectAssociationProperty : IBaseXmlSerializable
    {
        public string From { get; internal set; }

        public Guid SmartObjectGuid { get; internal set; }

        public string To { get; internal set; }

        public string CompositeProperty { get; internal set; }

        public Guid RefSmartObjectGuid { get; internal set; }

        #region IBaseXmlSerializable Implementation

        /// <summary>
        /// The name attribute fills From and mapto fills To. Skip then consumes the element and any
        /// children, leaving the reader on the next node.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.ThrowIfNull(nameof(reader));

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "mapto":
                            To = reader.Value;
                            break;

                        case "name":
                            From = reader.Value;
                            break;

                        case "compositeproperty":
                            CompositeProperty = reader.Value;
                            break;
                    }
                } while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }

            reader.Skip();
        }

        #endregion

        /// <summary>
        /// The Property column fills From and RefProperty fills To; null guid columns become
        /// Guid.Empty.
        /// </summary>
        internal void Read(IDataReader dataReader)
        {
            To = dataReader.GetString("RefProperty");
            From = dataReader.GetString("Property");
            CompositeProperty = dataReader.GetString("CompositeProperty");
            SmartObjectGuid = dataReader.GetGuid("SmartObjectGUID") ?? default;
            RefSmartObjectGuid = dataReader.GetGuid("RefSmartObjectGUID") ?? default;
        }
    }
}
