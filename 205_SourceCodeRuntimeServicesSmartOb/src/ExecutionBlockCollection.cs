using System;
using System.Xml;
using System.Collections.ObjectModel;

namespace SourceCode.Runtime.Services.SmartObjects
{
    /// <summary>
    /// Collection of ExecutionBlocks.
    /// </summary>
    public class ExecutionBlockCollection : CollectionBaseXmlTextSerializable<ExecutionBlock, SmartMethodDefinition>
    {
        #region Constructors
        /// <summary>
        /// Creates a new instance of the ExecutionBlockCollection class with a reference to the owning SmartMethodDefinition.
        /// </summary>
        /// <param name="smartMethodDefinition">SmartMethodDefinition that owns the collection of ExecutionBlocks.</param>
        internal ExecutionBlockCollection(SmartMethodDefinition smartMethodDefinition)
            : base(smartMethodDefinition)
        {
        }
        #endregion

        #region ReadXml
        /// <summary>
        /// Xml reading method
        /// </summary>
        /// <param name="reader">XmlTextReader object</param>
        public override void ReadXml(XmlTextReader reader)
        {
            // Execution blocks are stored as serviceinstance elements inside a serviceinstances
            // element.
            XMLHelper.ReadCollectionXml("serviceinstances", "serviceinstance", reader, this, this.GetItemType());
        }
        #endregion

        #region WriteXml
        /// <summary>
        /// Xml writing method
        /// </summary>
        /// <param name="writer">XmlTextWriter</param>
        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("serviceinstances");
            foreach (ExecutionBlock executionBlock in this)
            {
                executionBlock.WriteXml(writer);
            }
            writer.WriteEndElement();
        }
        #endregion

        #region GetServiceInstanceByGuid
        /// <summary>
        /// Gets the service instance by the giving service instance guid and service object name contained in the collection.
        /// </summary>
        /// <param name="serviceInstanceGuid">ServiceInstance guid to get.</param>
        /// <param name="serviceObjectName">ServiceObject name with mapping to an item in execution plan.</param>
        /// <returns>ServiceInstance with a matching guid, null if no instance has a matching guid.</returns>
        internal ServiceInstance GetServiceInstanceByGuidandName(Guid serviceInstanceGuid, string serviceObjectName)
        {
            //find the matching serviceinstance and serviceobject name to map
            foreach (ExecutionBlock executionBlock in this)
            {
                // Only the first service object of each instance is compared. An instance with no
                // service objects throws here.
                if (executionBlock.ServiceInstance.Guid == serviceInstanceGuid && executionBlock.ServiceInstance.ServiceObjects[0].Name == serviceObjectName)
                {
                    return executionBlock.ServiceInstance;
                }
            }
            // Null means that no block matches both the guid and the service object name.
            return null;
        }
        #endregion
    }
}
