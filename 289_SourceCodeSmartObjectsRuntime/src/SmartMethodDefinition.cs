/*
 * Reads a method definition from a <method> element. Attributes supply the name, the method type,
 * the transaction behaviour and the last execution block number. The body is then read in a fixed
 * order: metadata, execution blocks, optional service join details, then parameters. The
 * constructor creates the execution block and parameter collections with this method as their
 * owner, so ReadXml can hand the reader straight to them. Join details are created only when their
 * element is present; otherwise they stay null.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using SourceCode.SmartObjects.ServiceBrokerStore;

namespace SourceCode.SmartObjects.Runtime
{
    public class SmartMethodDefinition : ContainerXmlTextSerializable, IMetadata
    {

        #region Fields

        private MethodType _type;
        private TransactionType _transaction;
        private MetaDataDefinition _metadata = new MetaDataDefinition();
        private ExecutionBlockCollection _executionBlocks;
        private ServiceJoinDetails _joinDetails;
        private SmartMethodParameterDefinitionCollection _parameters;
        /// <summary>
        /// Holds -1 until a read. Convert.ToInt32 turns a missing execblockno attribute into 0, not
        /// -1.
        /// </summary>
        private int _lastExecutionBlockNumber = -1;

        #endregion

        public SmartMethodDefinition()
        {
            _executionBlocks = new ExecutionBlockCollection(this);
            _parameters = new SmartMethodParameterDefinitionCollection(this);
        }

        #region Properties

        public MethodType Type { get => _type; set => _type = value; }

        public TransactionType Transaction { get => _transaction; set => _transaction = value; }

        public MetaDataDefinition Metadata { get => _metadata; set => _metadata = value; }

        public ExecutionBlockCollection ExecutionBlocks { get => _executionBlocks; protected set => _executionBlocks = value; }

        public ServiceJoinDetails JoinDetails { get => _joinDetails; set => _joinDetails = value; }

        public SmartMethodParameterDefinitionCollection Parameters { get => _parameters; set => _parameters = value; }

        internal int LastExecutionBlockNumber { get => _lastExecutionBlockNumber; set => _lastExecutionBlockNumber = value; }
        #endregion

        public override void ReadXml(XmlTextReader reader)
        {
            if (!reader.IsStartElement("method"))
            {
                return;
            }

            Name = reader.GetAttribute("name");
            // The type attribute is required: Enum.Parse throws on null or on an unknown name.
            Type = (MethodType)Enum.Parse(typeof(MethodType), reader.GetAttribute("type"), true);
            string transactionstring = reader.GetAttribute("transaction");
            // Accepts the literal "true"/"false" of older definitions as well as enum names: in a
            // transaction ("true") a failure rolls back, without one ("false") execution continues;
            // other text must name a TransactionType or Enum.Parse throws.
            if (transactionstring == "true")
            {
                Transaction = TransactionType.Rollback;
            }
            else if (transactionstring == "false")
            {
                Transaction = TransactionType.Continue;
            }
            else
            {
                Transaction = (TransactionType)Enum.Parse(typeof(TransactionType), transactionstring, true);
            }

            LastExecutionBlockNumber = Convert.ToInt32(reader.GetAttribute("execblockno"));

            // Note: IsEmptyElement is messed up on this node. So don't bother...
            reader.ReadStartElement("method");
            Metadata.ReadXml(reader);

            // Execution blocks are read with no element check, so they must follow the metadata
            // directly.
            ExecutionBlocks.ReadXml(reader);

            if (reader.IsStartElement("servicejoindetails"))
            {
                // Created with this method as owner only when the element exists, so JoinDetails
                // stays null for methods without a join.
                JoinDetails = new ServiceJoinDetails(this);
                JoinDetails.ReadXml(reader);
            }

            Parameters.ReadXml(reader);

            // Consumes </method>.
            reader.ReadEndElement();
        }
    }
}
