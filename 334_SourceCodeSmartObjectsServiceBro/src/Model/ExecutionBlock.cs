/*
 * Models one execution block, which is a service instance, service object and method together with
 * an ordered list of mappings. The block is filled either from an XML fragment by ReadXml or from
 * a database row by Parse; Parse leaves Mappings untouched. ReadXml descends from object to method
 * and properties to parameter or property, with one reader method per level. Each level reads its
 * own attributes, walks its children until the reader returns to its own end tag, and then
 * consumes that tag. ReadMapping tags each mapping with the element type and name of its enclosing
 * parameter or property. Equality compares the scalar fields and the mappings in order, while the
 * hash code uses only the block number.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
using SourceCode.SmartObjects.ServiceBrokerStore.Tools;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    public class ExecutionBlock : IBaseXmlSerializable, IEquatable<ExecutionBlock>, ICheckSum
    {
        /// <summary>
        /// Only ReadMapping adds to this list, and ReadXml never clears it, so reading into the
        /// same instance twice accumulates mappings. Order matters because Equals compares the list
        /// as a sequence and MappingDataArray numbers positions by index.
        /// </summary>
        public IList<Mapping> Mappings { get; } = new List<Mapping>();
        public int ExecutionBlockNumber { get; internal set; }
        public int ID { get; internal set; }
        public int SmartObjectMethodID { get; internal set; }
        public string MethodName { get; internal set; }
        public Guid ServiceInstanceGuid { get; internal set; }
        public string ServiceInstanceName { get; internal set; }
        public string ServiceObjectName { get; internal set; }
        public string ServiceObjectVersion { get; internal set; }
        public string ServiceType { get; internal set; }

        /// <summary>
        /// ID and SmartObjectMethodID are not compared, so two blocks loaded from different rows
        /// can be equal. Strings compare ordinally and case-sensitively through ==.
        /// </summary>
        public bool Equals(ExecutionBlock other)
        {
            if (other == null) return false;
            return ExecutionBlockNumber == other.ExecutionBlockNumber && 
                   MethodName == other.MethodName && 
                   ServiceInstanceGuid == other.ServiceInstanceGuid && 
                   ServiceInstanceName == other.ServiceInstanceName && 
                   ServiceObjectName == other.ServiceObjectName && 
                   ServiceObjectVersion == other.ServiceObjectVersion && 
                   ServiceType == other.ServiceType && 
                   Mappings.SequenceEqualWithNullCheck(other.Mappings);
        }

        /// <exclude/>
        public override bool Equals(object other)
        {
            // Any object that is not an ExecutionBlock becomes null here and so compares unequal.
            return Equals(other as ExecutionBlock);
        }

        /// <summary>
        /// The checksum is chained from a seed of 17 and covers fewer fields than Equals.
        /// ServiceInstanceName and ServiceType are left out, so two blocks differing only in those
        /// give the same checksum.
        /// </summary>
        public int GetCheckSum()
        {
            return 17.Hash(ExecutionBlockNumber)
                .Hash(MethodName)
                .Hash(ServiceInstanceGuid)
                .Hash(ServiceObjectName)
                .Hash(ServiceObjectVersion)
                .CheckSumEnumerable(Mappings);
        }

        /// <exclude/>
        public override int GetHashCode()
        {
            // Hashing only the block number stays consistent with Equals, because equal blocks
            // always share that number; blocks with the same number share a bucket.
            return 17.Hash(ExecutionBlockNumber);
        }

        /// <summary>
        /// Expects the reader on the block's element. Unknown attributes are ignored. A guid or
        /// execblock value that XmlConvert cannot parse throws a FormatException.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            reader.ThrowIfNull("reader");

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "name":
                            ServiceInstanceName = reader.Value;
                            break;

                        case "guid":
                            ServiceInstanceGuid = XmlConvert.ToGuid(reader.Value);
                            break;

                        case "type":
                            ServiceType = reader.Value;
                            break;

                        case "execblock":
                            ExecutionBlockNumber = XmlConvert.ToInt32(reader.Value);
                            break;
                    }
                } 
                while (reader.MoveToNextAttribute());
                // Returns the reader from its last attribute to the element, so that Name and
                // IsEmptyElement describe the element again.
                reader.MoveToElement();
            }

            // The loop below stops when it meets this name again, at the element's end tag.
            string outerElementName = reader.Name;
            // This must be captured before ReadStartElement moves past the element. A self-closing
            // element has no end tag, so the method returns without calling ReadEndElement.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            reader.MoveToContent();
            if (isEmpty)
                return;

            // Every branch advances the reader, so the walk moves forward until it reaches the
            // outer end tag.
            while (reader.Name != outerElementName)
            {
                switch (reader.Name)
                {
                    // "objects" is only a wrapper. Its start tag is stepped into and its end tag
                    // stepped over, so its "object" children are handled at this level.
                    case "objects":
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
                    case "object":
                        ReadObject(reader);
                        break;
                    // Unknown elements are skipped whole, including all their descendants.
                    default:
                        reader.Skip();
                        reader.MoveToContent();
                        break;
                }
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// The element name is parsed case-insensitively into ElementType, so "parameter" gives
        /// Parameter and "property" gives Property. A name that is not an enum member throws
        /// KeyNotFoundException from the lookup cache.
        /// </summary>
        private void ReadMapping(XmlReader reader)
        {
            //the reader can be on "parameters -> parameter" or "properties -> property" or "particularParentObject -> mapping"
            //I mimic the "parameter" and "property" object mapping, such the "particularParentObject -> mapping" always maps to the "property" member
            ElementType serviceObjectElementType = EnumLookupCache<ElementType>.Parse(reader.Name);
            string serviceObjectElementName = null;

            reader.ThrowIfNull("reader");

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "name":
                            serviceObjectElementName = reader.Value;
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }
            // A parameter or property without a name attribute is checked here, before any of its
            // mappings are read.
            serviceObjectElementName.ThrowIfNullOrWhiteSpace("serviceObjectElementName");

            var outerElementName = reader.Name;
            var isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            reader.MoveToContent();
            if (isEmpty)
                return;

            while (reader.Name != outerElementName)
            {
                switch (reader.Name)
                {
                    // "mappings" is a wrapper whose start and end tags are stepped over, leaving
                    // the "mapping" children to the case below.
                    case "mappings":
                        if (reader.NodeType == XmlNodeType.EndElement)
                        {
                            reader.ReadEndElement();
                        }
                        else
                        {
                            reader.ReadStartElement();
                        }
                        break;
                    case "mapping":
                        // The element type and name come from the enclosing parameter or property,
                        // not from the mapping XML, and they overwrite whatever ReadObject set on
                        // the mapping.
                        var mapping = reader.ReadObject<Mapping>();
                        mapping.ServiceObjectElementType = serviceObjectElementType;
                        mapping.ServiceObjectElementName = serviceObjectElementName;
                        Mappings.Add(mapping);
                        break;
                    default:
                        reader.Skip();
                        reader.MoveToContent();
                        break;
                }
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Sets MethodName from the "name" attribute; if several method elements appear, the last
        /// one wins. Each parameter goes through ReadMapping and therefore gets the Parameter
        /// element type.
        /// </summary>
        private void ReadMethod(XmlReader reader)
        {
            reader.ThrowIfNull("reader");

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "name":
                            MethodName = reader.Value;
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }

            string outerElementName = reader.Name;
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            reader.MoveToContent();
            if (isEmpty)
                return;

            while (reader.Name != outerElementName)
            {
                switch (reader.Name)
                {
                    case "parameters":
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
                    case "parameter":
                        ReadMapping(reader);
                        break;
                    default:
                        reader.Skip();
                        reader.MoveToContent();
                        break;
                }
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Sets the service object name and version, then hands methods to ReadMethod and
        /// properties to ReadMapping. Property and parameter mappings end up interleaved in one
        /// list in document order.
        /// </summary>
        private void ReadObject(XmlReader reader)
        {
            reader.ThrowIfNull("reader");

            if (reader.HasAttributes)
            {
                reader.MoveToFirstAttribute();
                do
                {
                    switch (reader.Name)
                    {
                        case "name":
                            ServiceObjectName = reader.Value;
                            break;
                        case "version":
                            ServiceObjectVersion = reader.Value;
                            break;
                    }
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }

            string outerElementName = reader.Name;
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            reader.MoveToContent();
            if (isEmpty)
                return;

            while (reader.Name != outerElementName)
            {
                switch (reader.Name)
                {
                    case "methods":
                    case "properties":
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
                    case "method":
                        ReadMethod(reader);
                        break;
                    case "property":
                        ReadMapping(reader);
                        break;
                    default:
                        reader.Skip();
                        reader.MoveToContent();
                        break;
                }
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Columns are read by name. Missing numeric or guid values become 0 or Guid.Empty through
        /// GetValueOrDefault.
        /// </summary>
        internal void Parse(IDataReader dataReader)
        {
            ExecutionBlockNumber = dataReader.GetInt32("ExecutionBlockNumber").GetValueOrDefault();
            ID = dataReader.GetInt32(nameof(ID)).GetValueOrDefault();
            SmartObjectMethodID = dataReader.GetInt32(nameof(SmartObjectMethodID)).GetValueOrDefault();
            MethodName = dataReader.GetString("MethodName");
            ServiceInstanceGuid = dataReader.GetGuid("ServiceInstanceGuid").GetValueOrDefault();
            ServiceInstanceName = dataReader.GetString("ServiceInstanceName");
            ServiceObjectName = dataReader.GetString("ServiceObjectName");
            ServiceObjectVersion = dataReader.GetString("ServiceObjectVersion");
            ServiceType = dataReader.GetString("ServiceType");
        }
    }
}
