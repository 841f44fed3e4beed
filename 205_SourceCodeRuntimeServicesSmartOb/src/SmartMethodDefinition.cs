/*
 * Defines one method of a smart object and reads and writes it as a "method" XML element. The
 * element holds name, type, transaction and last execution block number, then metadata, execution
 * blocks, optional service join details and parameters, written and read in that order. From the
 * execution blocks it exposes flattened, lazily evaluated views of the service objects used and
 * their methods. GetReturnProperties and GetInputProperties collect the smart property names that
 * those methods map to. They then look the names up in the containing SmartObjectDefinition, so
 * both need the container to be a SmartObjectDefinition. CleanName is applied to the name on read,
 * so names coming from XML contain only word characters.
 */
using System;
using System.Web.Services.Description;
using System.Xml;
using System.Xml.Schema;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Runtime.WebServices;
using SourceCode.SmartObjects.Runtime;
using SourceCode.SmartObjects.Services;
using SourceCode.Soap.XmlSchema;
using System.Collections.Generic;
using SourceCode.SmartObjects.ServiceBrokerStore;
using SourceCode.SmartObjects.ServiceBroker;
using SourceCode.Runtime.SmartObjects.Definitions;

namespace SourceCode.Runtime.Services.SmartObjects {
    using System.Linq;

    using SourceCode.Hosting.Client.BaseAPI;
    using SourceCode.SmartObjects.Configuration;
    using SourceCode.SmartObjects.ServiceBrokerStore;

    /// <summary>{SmartObjectDefinition.ClassSummary}</summary>
    public class SmartMethodDefinition : ContainerXmlTextSerializable, IMetadata, ISmartMethodDefinition {
        #region Fields (7) 
        private ExecutionBlockCollection _executionBlocks;
        private ServiceJoinDetails _joinDetails;
        /// <summary>
        /// Starts at -1. ReadXml overwrites it from execblockno, and WriteXml writes it back out.
        /// </summary>
        private int _lastExecutionBlockNumber = -1;
        private MetaDataDefinition _metadata = new MetaDataDefinition();
        private SmartMethodParameterDefinitionCollection _parameters;
        private TransactionType _transaction;
        private MethodDefinitionType _type;
        #endregion Fields 

        /// <summary>
        /// constructor
        /// </summary>
        public SmartMethodDefinition() {
            // Both collections are created with this method as their owner, so their items can
            // reach it.
            _executionBlocks = new ExecutionBlockCollection(this);
            _parameters = new SmartMethodParameterDefinitionCollection(this);
        }

        #region Properties (12) 
        ///<summary>{SmartObjectDefinition.Properties.ExecutionBlocks}</summary>
        public ExecutionBlockCollection ExecutionBlocks {
            get { return _executionBlocks; }
            protected set { _executionBlocks = value; }
        }

        ///<summary>{SmartObjectDefinition.Properties.JoinDetails}</summary>
        public ServiceJoinDetails JoinDetails {
            get { return _joinDetails; }
            set { _joinDetails = value; }
        }

        ///<summary>{SmartObjectDefinition.Properties.LastExecutionBlockNumber}</summary>
        public int LastExecutionBlockNumber {
            get { return _lastExecutionBlockNumber; }
            set { _lastExecutionBlockNumber = value; }
        }

        ///<summary>{SmartObjectDefinition.Properties.Metadata}</summary>
        public MetaDataDefinition Metadata {
            get { return _metadata; }
            set { _metadata = value; }
        }

        ///<summary>{SmartObjectDefinition.Properties.Parameters}</summary>
        public SmartMethodParameterDefinitionCollection Parameters {
            get { return _parameters; }
            set { _parameters = value; }
        }

        /// <summary>
        /// Service Object Methods used by the Smart Object method
        /// </summary>
        /// <value>The service object methods.</value>
        public IEnumerable<ServiceObjectMethod> ServiceObjectMethods {
            // Lazy. Every enumeration walks the execution blocks and their service objects again,
            // so changes to the blocks show up on the next read.
            get { return ServiceObjects.SelectMany( s => s.Methods, ( s, m ) => m ); }
        }

        /// <summary>
        /// The Service Objects used by this method.
        /// </summary>
        /// <value>The service objects.</value>
        public IEnumerable<ServiceObject> ServiceObjects {
            get { return ExecutionBlocks.SelectMany( e => e.ServiceObjects, ( e, s ) => s ); }
        }

        /// <summary>
        /// Gets the Smart Object Definition that this method is a part of.
        /// </summary>
        /// <value>The smart object definition.</value>
        public SmartObjectDefinition SmartObjectDefinition {
            // Null when the container is not a SmartObjectDefinition. Both property-gathering
            // methods dereference it.
            get { return Container as SmartObjectDefinition; }
        }

        ///<summary>{SmartObjectDefinition.Properties.Transaction}</summary>
        public TransactionType Transaction {
            get { return _transaction; }
            set { _transaction = value; }
        }

        ///<summary>{SmartObjectDefinition.Properties.Type}</summary>
        public MethodDefinitionType Type {
            get { return _type; }
            set { _type = value; }
        }
        #endregion Properties 

        #region ISmartMethodDefinition Members
        /// <summary>
        /// Set only from inside the assembly; the XML read and write here never touch it.
        /// </summary>
        public string SmartObjectName {
            get;
            internal set;
        }
        #endregion

        #region Methods (6) 

        /// <summary>
        /// Gets the additional properties that are used by this method's service object methods.
        /// </summary>
        /// <returns>
        /// SmartProperties that are used by this method.
        /// </returns>
        public IEnumerable<SmartPropertyDefinition> GetReturnProperties() {
            // A plain (non-XML) return property contributes its single Map.Name when HasMapping is
            // true.
            var mapsFromAsProperties = ServiceObjectMethods
                .SelectMany( m => m.ReturnProperties, ( m, p ) => new { m, p } )
                .Where( a => !( a.p is XmlServiceObjectProperty ) && a.p.HasMapping )
                .Select( a => a.p.Map.Name )
                .ToList();

            // An XML return property contributes the name of each entry in its Mappings
            // collection.
            var mapsFromAsMappings = ServiceObjectMethods.SelectMany( m => m.ReturnProperties.OfType<XmlServiceObjectProperty>(), ( m, p ) => new { m, p } )
                .Where( a => a.p.HasMapping )
                .SelectMany( a => a.p.Mappings.Cast<Mapping>(), ( a, x ) => x.Name )
                .ToList();

            var props = new List<SmartPropertyDefinition>();
            // Union drops duplicates and keeps first-seen order, plain names before XML names.
            // Example: plain gives [A, B] and XML gives [B, C], so the lookup runs for A, B, C.
            foreach( var name in mapsFromAsProperties.Union( mapsFromAsMappings ) ) {
                // A name with no matching smart property (a null lookup) is skipped.
                var p = SmartObjectDefinition.Properties[name];
                if( p != null )
                    props.Add( p );
            }

            return props;
        }

        /// <summary>
        /// Gets the additional properties that are used by this method's service object methods.
        /// </summary>
        /// <returns>Smart Properties that are used by this method.</returns>
        /// <exception cref="System.Xml.XmlException"><c>XmlException</c>.</exception>
        public IEnumerable<SmartPropertyDefinition> GetInputProperties() {
            // Materialised once so that the loop below walks the input properties a single time.
            var methodPropertiesQuery =
                ( from m in ServiceObjectMethods from p in m.InputProperties select p ).ToList();

            // The set removes duplicate names gathered from input properties and from parameters.
            var inputPropertyNames = new System.Collections.Generic.HashSet<string>();

            foreach( var m in methodPropertiesQuery ) {
                // XML properties add all their mapping names; other properties add Map.Name only
                // when Map is non-null.
                if( m.HasMapping ) {
                    var p = m as XmlServiceObjectProperty;
                    if( p != null )
                        p.Mappings.Select( x => x.Name ).ToList().ForEach( x => inputPropertyNames.Add( x ) );
                    else {
                        if( m.Map != null )
                            inputPropertyNames.Add( m.Map.Name );
                    }
                }
            }

            // A parameter counts only when it is mapped to a smart property (mapping type
            // Property); other mapping types are ignored.
            var mapsFromParams =
                from m in ServiceObjectMethods from p in m.Parameters where p.HasMapping && p.Map != null &&
                p.Map.MappingType == PropertyMappingType.Property select p;

            mapsFromParams.Select( x => x.Map.Name ).ToList().ForEach( x => inputPropertyNames.Add( x ) );

            var props = new List<SmartPropertyDefinition>();
            foreach( var name in inputPropertyNames ) {
                // Null or empty names, which can come from an unnamed Map, are skipped before the
                // lookup.
                if( !string.IsNullOrEmpty( name ) ) {
                    var p = SmartObjectDefinition.Properties[name];
                    if( p != null )
                        props.Add( p );
                }
            }
            // The result follows HashSet enumeration order, which is not guaranteed to match the
            // order in which names were found.
            return props;
        }

        ///<summary>{SmartObjectDefinition.Methods.ReadXml}</summary>
        ///<param name="reader">{SmartObjectDefinition.Methods.ReadXml.Params.reader}</param>
        public override void ReadXml( XmlTextReader reader ) {
            if( reader.IsStartElement( "method" ) ) {
                Name = CleanName( reader.GetAttribute( "name" ) );
                Type = (MethodDefinitionType)Enum.Parse( typeof( MethodDefinitionType ), reader.GetAttribute( "type" ), true );

                var transactionText = reader.GetAttribute( "transaction" );

                // The literals "true" and "false" map to Rollback and Continue. Any other text is
                // parsed as an enum name ignoring case and throws if missing or unknown. WriteXml
                // always writes the lowercase enum name, never true or false.
                if( transactionText == "true" ) {
                    Transaction = TransactionType.Rollback;
                } else if( transactionText == "false" ) {
                    Transaction = TransactionType.Continue;
                } else {
                    Transaction = (TransactionType)Enum.Parse( typeof( TransactionType ), transactionText, true );
                }


                // Convert.ToInt32 of a missing (null) attribute returns 0, not the -1 start value.
                LastExecutionBlockNumber = Convert.ToInt32( reader.GetAttribute( "execblockno" ) );

                reader.ReadStartElement( "method" );

                // These reads must keep WriteXml's order: metadata, execution blocks, join details
                // if present, then parameters.
                Metadata.ReadXml( reader );
                ExecutionBlocks.ReadXml( reader );

                if( reader.IsStartElement( "servicejoindetails" ) ) {
                    // Created only when the element is present; otherwise JoinDetails keeps
                    // whatever it held before.
                    JoinDetails = new ServiceJoinDetails( this );
                    JoinDetails.ReadXml( reader );
                }

                Parameters.ReadXml( reader );

                // Consumes the closing method tag.
                reader.ReadEndElement();
            }
        }

        ///<summary>{SmartObjectDefinition.Methods.WriteXml}</summary>
        ///<param name="writer">{SmartObjectDefinition.Methods.WriteXml.Params.writer}</param>
        public override void WriteXml( XmlTextWriter writer ) {
            writer.WriteStartElement( "method" );

            writer.WriteAttributeString( "name", Name );
            writer.WriteAttributeString( "type", Type.ToString().ToLower() );
            // The enum name is written lowercase, which ReadXml's case-insensitive parse accepts.
            writer.WriteAttributeString( "transaction", Transaction.ToString().ToLower() );
            writer.WriteAttributeString( "execblockno", LastExecutionBlockNumber.ToString() );

            Metadata.WriteXml( writer );
            ExecutionBlocks.WriteXml( writer );

            // Join details without a From are not written, so they are absent after a round trip.
            if( JoinDetails != null && JoinDetails.From != null )
                JoinDetails.WriteXml( writer );

            // The parameters element is left out entirely when there are no parameters.
            if( Parameters.Count > 0 )
                Parameters.WriteXml( writer );

            writer.WriteEndElement();
        }

        /// <summary>
        /// Cleans the name.
        /// </summary>
        /// <param name="originalName">The original name.</param>
        /// <returns></returns>
        public static string CleanName( string originalName ) {
            // Replaces each character that is not a word character (a letter, digit or underscore,
            // by .NET's \w) with an underscore; the length is unchanged. Example: "Get Item-2"
            // becomes "Get_Item_2".
            var name = new System.Text.StringBuilder( originalName );
            System.Text.RegularExpressions.MatchCollection matches =
                System.Text.RegularExpressions.Regex.Matches( originalName, @"[^\w]" );

            foreach( var match in System.Linq.Enumerable.Reverse( matches.Cast<System.Text.RegularExpressions.Match>() ) ) {
                // Each match is one character, so replacing within a one-character range at
                // match.Index swaps exactly that character.
                name.Replace( match.Value[0], '_', match.Index, 1 );
            }

            return name.ToString();
        }
        #endregion Methods 
    }
}
