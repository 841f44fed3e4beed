/*
 * Models an association between two smart objects, filled either from XML through ReadXml or from
 * database rows through Read and ReadProperties. The XML path reads the association's attributes,
 * metadata, service extend object and property mappings. The database path also sets
 * SmartObjectGuid, SmartObjectName, SmartObjectID and CompositeId, which the XML never sets.
 * Property mappings live in Properties, which starts as an empty list: ReadXml replaces it, while
 * ReadProperties appends one item per remaining row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
using SourceCode.SmartObjects.ServiceBrokerStore.Tools;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    public class SmartObjectAssociation : IBaseXmlSerializable
    {
        public string AssociationName { get; set; }

        public AssociationType AssociationType { get; internal set; }

        public string CompositeAssociation { get; internal set; }

        public long CompositeId { get; internal set; }

        public Guid CompositeSmartObjectGuid { get; internal set; }

        public string CompositeSmartObjectName { get; internal set; }

        public string Description { get; internal set; }

        public string DisplayName { get; internal set; }

        public Guid RefSmartObjectGuid { get; internal set; }

        public string RefSmartObjectName { get; internal set; }

        public string ServiceExtendObjectName { get; set; }

        public Guid? ServiceExtendObjectServiceInstanceGuid { get; set; }

        public Guid SmartObjectGuid { get; internal set; }

        public string SmartObjectName { get; internal set; }

        public int SmartObjectID { get; internal set; }

        #region IBaseXmlSerializable Implementation

        /// <summary>
        /// Unlike the other readers, this one first calls MoveToContent, so it can start on
        /// whitespace or a declaration before the element. The guid attribute fills
        /// RefSmartObjectGuid, not SmartObjectGuid.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.ThrowIfNull(nameof(reader));
            reader.MoveToContent();

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "name":
                            AssociationName = reader.Value;
                            break;

                        case "compositeobject":
                            CompositeSmartObjectName = reader.Value;
                            break;

                        case "soname":
                            RefSmartObjectName = reader.Value;
                            break;

                        case "associationtype":
                            AssociationType = EnumLookupCache<AssociationType>.Parse(reader.Value);
                            break;

                        case "guid":
                            RefSmartObjectGuid = XmlConvert.ToGuid(reader.Value);
                            break;

                        case "compositeguid":
                            CompositeSmartObjectGuid = XmlConvert.ToGuid(reader.Value);
                            break;
                    }
                } while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }

            var name = reader.Name;
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();
            }
            else
            {
                reader.ReadStartElement();
                while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == name))
                {
                    switch (reader.Name)
                    {
                        case "serviceextend":
                            ReadServiceExtend(reader);
                            break;

                        case "metadata":
                            ReadMetadata(reader);
                            break;

                        case "properties":
                            // Replaces the initial list, discarding anything already added to it.
                            Properties = reader.ReadCollection<SmartObjectAssociationProperty>("property");
                            break;

                        default:
                            reader.Skip();
                            break;
                    }
                }
                reader.ReadEndElement();
            }
        }

        #endregion

        /// <summary>
        /// Starts as an empty list so ReadProperties can add to it directly. The setter is private,
        /// so only this class can swap in a new collection, as ReadXml does.
        /// </summary>
        public ICollection<SmartObjectAssociationProperty> Properties { get; private set; } = new List<SmartObjectAssociationProperty>();

        /// <summary>
        /// Returns the guid of the association's other end relative to smartObjectGuid. With
        /// SmartObjectGuid A and RefSmartObjectGuid B, passing A gives B and passing B gives A.
        /// Passing an unrelated C also gives A, because any guid other than SmartObjectGuid selects
        /// SmartObjectGuid.
        /// </summary>
        internal Guid GetReferencedSmartObjectGuid(Guid smartObjectGuid)
        {
            return SmartObjectGuid != smartObjectGuid
                ? SmartObjectGuid
                : RefSmartObjectGuid;
        }

        /// <summary>
        /// Fills the association from the current row and returns its ID column as the result
        /// instead of storing it, or 0 when that column is null. Null guid columns become
        /// Guid.Empty, and a null CompositeID becomes 0.
        /// </summary>
        internal long Read(IDataReader dataReader)
        {
            var result = dataReader.GetInt64("ID") ?? default;
            SmartObjectID = dataReader.GetInt32(nameof(SmartObjectID)) ?? default;
            AssociationName = dataReader.GetString("AssociationName");
            // The type text is trimmed before parsing, so leading or trailing spaces in the column
            // never reach the parser.
            AssociationType = EnumLookupCache<AssociationType>.Parse(dataReader.GetString("AssociationType").Trim());
            SmartObjectGuid = dataReader.GetGuid("SmartObjectGUID") ?? default;
            SmartObjectName = dataReader.GetString("SmartObjectName");
            RefSmartObjectGuid = dataReader.GetGuid("RefSmartObjectGUID") ?? default;
            RefSmartObjectName = dataReader.GetString("RefSmartObjectName");
            DisplayName = dataReader.GetString("DisplayName");
            Description = dataReader.GetString("Description");
            CompositeSmartObjectName = dataReader.GetString("CompositeName");
            CompositeSmartObjectGuid = dataReader.GetGuid("CompositeGUID") ?? default;
            CompositeId = dataReader.GetInt64("CompositeID") ?? default;
            return result;
        }

        /// <summary>
        /// Advances the data reader through its remaining rows and appends one property per row to
        /// Properties. It does not clear the list first, and an exhausted reader adds nothing.
        /// </summary>
        internal void ReadProperties(IDataReader dataReader)
        {
            while (dataReader.Read())
            {
                var property = new SmartObjectAssociationProperty();
                property.Read(dataReader);
                Properties.Add(property);
            }
        }

        /// <summary>
        /// Reads displayname and description either directly under metadata or inside a display
        /// wrapper. The display case steps into the wrapper on its start tag and consumes its end
        /// tag later, so nested children reach the loop's other cases. For example, metadata
        /// containing display containing displayname X sets DisplayName to X.
        /// </summary>
        private void ReadMetadata(XmlReader reader)
        {
            reader.ThrowIfNull(nameof(reader));

            var name = reader.Name;
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();
            }
            else
            {
                reader.ReadStartElement();
                while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == name))
                {
                    switch (reader.Name)
                    {
                        case "displayname":
                            DisplayName = reader.ReadElementString();
                            break;

                        case "description":
                            Description = reader.ReadElementString();
                            break;

                        case "display":
                            // Inside the wrapper the reader can rest on the display end tag. The
                            // loop condition does not stop there, because that name differs from
                            // metadata.
                            if (reader.NodeType == XmlNodeType.EndElement)
                            {
                                reader.ReadEndElement();
                                reader.MoveToContent();
                            }
                            else
                            {
                                reader.ReadStartElement();
                                reader.MoveToContent();
                            }
                            break;

                        default:
                            reader.Skip();
                            // MoveToContent after skipping keeps the reader off whitespace, so the
                            // next switch sees an element name or end tag.
                            reader.MoveToContent();
                            break;
                    }
                }
                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Descends into the objects child; everything else under serviceextend is skipped.
        /// </summary>
        private void ReadServiceExtend(XmlReader reader)
        {
            reader.ThrowIfNull(nameof(reader));

            var name = reader.Name;
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();
            }
            else
            {
                reader.ReadStartElement();
                while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == name))
                {
                    switch (reader.Name)
                    {
                        case "objects":
                            ReadServiceExtendObjects(reader);
                            break;

                        default:
                            reader.Skip();
                            break;
                    }
                }
                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Sets the extend object's name and service instance guid from attributes, then skips the
        /// element and its children. When several objectdata elements appear, each overwrites these
        /// properties, so the last one wins. A missing guid attribute leaves
        /// ServiceExtendObjectServiceInstanceGuid at its previous value, which is null on a new
        /// instance.
        /// </summary>
        private void ReadServiceExtendObject(XmlReader reader)
        {
            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "name":
                            ServiceExtendObjectName = reader.Value;
                            break;

                        case "serviceinstanceguid":
                            ServiceExtendObjectServiceInstanceGuid = XmlConvert.ToGuid(reader.Value);
                            break;
                    }
                } while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }
            reader.Skip();
        }

        private void ReadServiceExtendObjects(XmlReader reader)
        {
            reader.ThrowIfNull(nameof(reader));

            var name = reader.Name;
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();
            }
            else
            {
                reader.ReadStartElement();
                while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == name))
                {
                    switch (reader.Name)
                    {
                        case "objectdata":
                            ReadServiceExtendObject(reader);
                            break;

                        default:
                            reader.Skip();
                            break;
                    }
                }
                reader.ReadEndElement();
            }
        }
    }
}
