/*
 * Models one method of a SmartObject, filled from a method XML element by ReadXml or from a
 * database row by Parse. ReadXml reads name, type, transaction and execution block number from
 * attributes, then metadata, service instances as execution blocks, service join details and
 * parameters from child elements. Parse reads columns plus optional service join XML, and starts
 * both lists empty. Equals and GetCheckSum cover the same fields, while GetHashCode uses only
 * Name. Description, display name and service keys go through a Metadata that is created on first
 * write.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
using SourceCode.SmartObjects.ServiceBrokerStore.Tools;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
    public class SmartObjectMethod : IBaseXmlSerializable, ICheckSum
    {
        /// <summary>
        /// Comes from the execblockno attribute or the ExecutionBlockNumber column, and stays 0
        /// when the attribute is absent or the column is null.
        /// </summary>
        public int ExecutionBlockNumber { get; internal set; }
        public int ID { get; internal set; }
        /// <summary>
        /// Comes only from the SmartObjectID column. ReadXml never sets it, and Equals ignores it
        /// just as it ignores ID.
        /// </summary>
        public int SmartObjectID { get; internal set; }

        /// <summary>
        /// Setting creates a Metadata when there is none, and that Metadata then counts in Equals
        /// and GetCheckSum.
        /// </summary>
        public string Description
        {
            get => Metadata?.Description;
            set
            {
                if (Metadata == null)
                    Metadata = new Metadata();

                Metadata.Description = value;
            }
        }

        public string DisplayName
        {
            get => Metadata?.DisplayName;
            set
            {
                if (Metadata == null)
                    Metadata = new Metadata();

                Metadata.DisplayName = value;
            }
        }

        public IEnumerable<ServiceKey> ServiceKeys
        {
            get => Metadata?.ServiceKeyCollection;
            internal set
            {
                if (Metadata == null)
                    Metadata = new Metadata();

                Metadata.ReplaceServiceKeys(value);
            }
        }

        public string Name { get; internal set; }
        public IList<SmartObjectMethodParameter> Parameters { get; internal set; }
        public IList<ExecutionBlock> ExecutionBlocks { get; internal set; }
        public ServiceJoinDetailsFrom ServiceJoinDetailsFrom { get; internal set; }
        public TransactionType Transaction { get; internal set; }
        public MethodType Type { get; internal set; }
        internal Metadata Metadata { get; set; }

        /// <summary>
        /// Compares name, type, transaction, block number, metadata, join details, parameters and
        /// execution blocks. ID and SmartObjectID are ignored, so the same method read from rows
        /// with different ids compares equal.
        /// </summary>
        public bool Equals(SmartObjectMethod other) 
        {
            return other != null &&
                Name == other.Name &&
                Type == other.Type &&
                Transaction == other.Transaction &&
                ExecutionBlockNumber == other.ExecutionBlockNumber &&
                Metadata.EqualsWithNullCheck(other.Metadata) &&
                ServiceJoinDetailsFrom.EqualsWithNullCheck(other.ServiceJoinDetailsFrom) &&
                Parameters.SequenceEqualWithNullCheck(other.Parameters) &&
                ExecutionBlocks.SequenceEqualWithNullCheck(other.ExecutionBlocks);
        }

        public override bool Equals(object other)
        {
            return Equals(other as SmartObjectMethod);
        }

        /// <summary>
        /// Chains the same fields in the same order as Equals, with each call folding one value
        /// into a running result seeded with 17.
        /// </summary>
        public int GetCheckSum()
        {
            return 17
                .Hash(Name)
                .Hash(Type)
                .Hash(Transaction)
                .Hash(ExecutionBlockNumber)
                .CheckSum(this.Metadata)
                .CheckSum(ServiceJoinDetailsFrom)
                .CheckSumEnumerable(Parameters)
                .CheckSumEnumerable(ExecutionBlocks);
        }

        /// <summary>
        /// Hashes Name only. Equals requires equal names, so equal methods always share a hash
        /// code.
        /// </summary>
        public override int GetHashCode()
        {
            return 17.Hash(Name);
        }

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
                        case "name":
                            Name = reader.Value;
                            break;
                        case "type":
                            Type = EnumLookupCache<MethodType>.Parse(reader.Value);
                            break;
                        case "transaction":
                            if (!string.IsNullOrEmpty(reader.Value))
                            {
                                // Accepts either an enum name or a boolean, where true maps to
                                // Rollback and false to Continue; a value that is neither is
                                // ignored.
                                if (EnumLookupCache<TransactionType>.TryParse(reader.Value, out var transaction))
                                    Transaction = transaction;
                                else if (bool.TryParse(reader.Value, out var isAtomic))
                                    Transaction = isAtomic ? TransactionType.Rollback : TransactionType.Continue;
                            }
                            break;
                        case "execblockno":
                            // XmlConvert.ToInt32 throws FormatException on text that is not an
                            // integer.
                            ExecutionBlockNumber = XmlConvert.ToInt32(reader.Value);
                            break;
                    }
                } while (reader.MoveToNextAttribute());

                reader.MoveToElement();
            }

            // The name and emptiness are captured before ReadStartElement moves the reader off the
            // element, because afterwards IsEmptyElement would describe the next node.
            var endElementName = reader.Name;
            var isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
                return;

            // The loop stops at this element's own end tag. Each branch must consume its child,
            // and unknown children are skipped whole so every pass advances.
            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != endElementName)
            {
                switch (reader.Name)
                {
                    case "metadata":
                        Metadata = reader.ReadObject<Metadata>();
                        break;
                    case "serviceinstances":
                        // The XML calls these service instances, and each serviceinstance child
                        // becomes one ExecutionBlock.
                        ExecutionBlocks = reader.ReadCollection<ExecutionBlock>("serviceinstance");
                        break;
                    case "servicejoindetails":
                        ReadServiceJoinDetails(reader);
                        break;
                    case "parameters":
                        Parameters = reader.ReadCollection<SmartObjectMethodParameter>("parameter");
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// Only the from child is kept. A second from replaces the first, and any other child is
        /// skipped.
        /// </summary>
        private void ReadServiceJoinDetails(XmlReader reader)
        {
            reader.ThrowIfNull(nameof(reader));
            var endElementName = reader.Name;
            var isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
                return;

            while (reader.NodeType != XmlNodeType.EndElement || reader.Name != endElementName)
            {
                switch (reader.Name)
                {
                    case "from":
                        ServiceJoinDetailsFrom = reader.ReadObject<ServiceJoinDetailsFrom>();
                        break;
                    default:
                        reader.Skip();
                        break;
                }
            }

            reader.ReadEndElement();
        }

        internal void Parse(IDataReader dataReader)
        {
            ID = dataReader.GetInt32(nameof(ID)).GetValueOrDefault();
            SmartObjectID = dataReader.GetInt32(nameof(SmartObjectID)).GetValueOrDefault();
            Name = dataReader.GetString("Name");

            Metadata = new Metadata();
            Metadata.Parse(dataReader);

            ExecutionBlockNumber = dataReader.GetInt32("ExecutionBlockNumber").GetValueOrDefault();
            // Unlike the XML path, the Transaction column goes straight to Parse, with no fallback
            // for boolean text.
            Transaction = EnumLookupCache<TransactionType>.Parse(dataReader.GetString("Transaction"));
            Type = EnumLookupCache<MethodType>.Parse(dataReader.GetString("Type"));

            // Join details are built only from non-empty XML. Otherwise ServiceJoinDetailsFrom
            // keeps its current value, which is null on a new object.
            var serviceJoinDetailsXml = dataReader.GetString("ServiceJoinDetailsXML");
            if (!string.IsNullOrEmpty(serviceJoinDetailsXml))
            {
                ServiceJoinDetailsFrom = new ServiceJoinDetailsFrom();
                XmlHelper.FromXml(ServiceJoinDetailsFrom.ReadXml, serviceJoinDetailsXml);
            }
                

            // Both lists start empty rather than null.
            ExecutionBlocks = new List<ExecutionBlock>();
            Parameters = new List<SmartObjectMethodParameter>();
        }

    }
}
