/*
 * Describes one join between the service objects of two execution blocks of a
 * SmartMethodDefinition, read from a join element and its table child. For its From and To sides
 * the join keeps only execution block names. The getters resolve those names through the parent
 * ServiceJoinDetails to the block's service instance each time they are read. ReadXml therefore
 * needs the parent method's execution blocks to be loaded first, because it looks up the blocks
 * named by execblock attributes while parsing.
 */
using System;
using System.Xml;

namespace SourceCode.SmartObjects.Runtime
{
    public class ServiceJoin : ContainerXmlTextSerializable
    {
        private ServiceBrokerStore.ServiceJoinType _joinType;
        private ServiceBrokerStore.ServiceJoinScope _joinScope;
        private ServiceJoinConditionCollection _conditions;
        private ServiceObject _from = new ServiceObject();
        private ServiceObject _to = new ServiceObject();
        private string _fromResultName = string.Empty;
        private string _toResultName = string.Empty;
        private string _toExecutionBlockNo = string.Empty;
        private string _fromExecutionBlockNo = string.Empty;

        #region Constructor
        public ServiceJoin()
        {
            _conditions = new ServiceJoinConditionCollection(this);
        }
        #endregion Constructor

        /// <summary>
        /// Returns the first service object of the named block's instance, which is not necessarily
        /// the object that was assigned. For example, assigning ServiceObjects[2] of block B and
        /// reading back yields ServiceObjects[0] of block B. Returns null when there is no parent
        /// method, no block name, or no block with that name.
        /// </summary>
        public ServiceObject From
        {
            get
            {                
                if(this.ServiceJoinDetails.ParentMethodDefinition != null && !string.IsNullOrEmpty(FromExecutionBlockNo))
                {
                    if(this.ServiceJoinDetails.ParentMethodDefinition.ExecutionBlocks.ContainsName(FromExecutionBlockNo))
                    {
                        return this.ServiceJoinDetails.ParentMethodDefinition.ExecutionBlocks[FromExecutionBlockNo].ServiceInstance.ServiceObjects[0];
                    }
                    else return null;
                }
                else return null;
            }
            // Records only the name of the owning execution block. A value that cannot be traced
            // through ServiceInstance to an ExecutionBlock is ignored, and the previous name is
            // kept.
            set
            {
                if(value != null && value.ServiceInstance != null && value.ServiceInstance.ExecutionBlock != null)
                {
                    this.FromExecutionBlockNo = value.ServiceInstance.ExecutionBlock.Name;
                }

            }
        }

        /// <summary>
        /// Resolves the same way as From, but uses ToExecutionBlockNo.
        /// </summary>
        public ServiceObject To
        {
            get
            {                
                if(this.ServiceJoinDetails.ParentMethodDefinition != null && !string.IsNullOrEmpty(ToExecutionBlockNo))
                {
                    if(this.ServiceJoinDetails.ParentMethodDefinition.ExecutionBlocks.ContainsName(ToExecutionBlockNo))
                    {
                        return this.ServiceJoinDetails.ParentMethodDefinition.ExecutionBlocks[ToExecutionBlockNo].ServiceInstance.ServiceObjects[0];
                    }
                    else return null;
                }
                else return null;
            }
            set
            {
                if(value != null && value.ServiceInstance != null && value.ServiceInstance.ExecutionBlock != null)
                {
                    this.ToExecutionBlockNo = value.ServiceInstance.ExecutionBlock.Name;
                }

            }
        }

        public string FromResultName
        {
            get { return _fromResultName; }
            set { _fromResultName = value; }
        }

        public string ToResultName
        {
            get { return _toResultName; }
            set { _toResultName = value; }
        }     
        
        public ServiceBrokerStore.ServiceJoinType JoinType
        {
            get { return _joinType; }
            set { _joinType = value; }
        }

        public ServiceBrokerStore.ServiceJoinScope JoinScope
        {
            get { return _joinScope; }
            set { _joinScope = value; }
        }

        public ServiceJoinConditionCollection Conditions
        {
            get { return _conditions; }
            protected set { _conditions = value; }
        }

        /// <summary>
        /// Null unless this join's container is a ServiceJoinDetails.
        /// </summary>
        public ServiceJoinDetails ServiceJoinDetails
        {
            get { return this.Container as ServiceJoinDetails; }
        }

        internal string ToExecutionBlockNo
        {
            get { return _toExecutionBlockNo; }
            set { _toExecutionBlockNo = value; }
        }

        internal string FromExecutionBlockNo
        {
            get { return _fromExecutionBlockNo; }
            set { _fromExecutionBlockNo = value; }
        }
    
        #region Public Methods
        public override void ReadXml(XmlTextReader reader)
        {
            if(reader.IsStartElement("join"))
            {
                #region Parse parent <join> element contents
                // name and fromresultname are optional and keep their previous values when absent.
                if(reader.GetAttribute("name") != null)
                {
                    Name = reader.GetAttribute("name");
                }

                if(reader.GetAttribute("fromresultname") != null)
                {
                    FromResultName = reader.GetAttribute("fromresultname");
                }

                // type and scope are parsed without regard to case. Enum.Parse throws when either
                // attribute is missing or names no member.
                JoinType = (ServiceBrokerStore.ServiceJoinType)Enum.Parse(typeof(ServiceBrokerStore.ServiceJoinType), reader.GetAttribute("type"), true);
                JoinScope = (ServiceBrokerStore.ServiceJoinScope)Enum.Parse(typeof(ServiceBrokerStore.ServiceJoinScope), reader.GetAttribute("scope"), true);
                string fromServiceName = reader.GetAttribute("fromservicename");
                // new Guid throws if fromserviceguid is missing or malformed.
                Guid fromServiceGuid = new Guid(reader.GetAttribute("fromserviceguid"));
                string serviceObjectAttribute = reader.GetAttribute("fromserviceobject");
                string fromexecBlockNoAttribute = reader.GetAttribute("execblock");
                // Looks up the execution block by the execblock attribute, so the block must
                // already exist in the parent method.
                ServiceInstance fromServiceInstance = (this.Container as ServiceJoinDetails).ParentMethodDefinition.ExecutionBlocks[fromexecBlockNoAttribute].ServiceInstance;
                if(fromServiceInstance != null)
                {
                    // The service object is found by name within that block's instance. When no
                    // object matches, From is left unchanged.
                    int fromServiceObjIndex = fromServiceInstance.ServiceObjects.GetItemIndex(serviceObjectAttribute);
                    if(fromServiceObjIndex != -1)
                    {
                        this.From = fromServiceInstance.ServiceObjects[fromServiceObjIndex];
                    }
                }
                reader.ReadStartElement("join");
                #endregion Parse parent <join> element contents
                // The table child describes the To side the way the join attributes describe the
                // From side, and adds the result name and the join conditions.
                if(reader.IsStartElement("table"))
                {
                    string toServiceName = reader.GetAttribute("servicename");
                    // As on the From side, a missing or malformed serviceguid makes new Guid
                    // throw.
                    Guid toServiceGuid = new Guid(reader.GetAttribute("serviceguid"));
                    string toServiceObject = reader.GetAttribute("serviceobject");
                    string toexecBlockNoAttribute = reader.GetAttribute("execblock");
                    ServiceInstance toServiceInstance = (this.Container as ServiceJoinDetails).ParentMethodDefinition.ExecutionBlocks[toexecBlockNoAttribute].ServiceInstance;
                    if(toServiceInstance != null)
                    {
                        int toServiceObjIndex = toServiceInstance.ServiceObjects.GetItemIndex(toServiceObject);
                        if(toServiceObjIndex != -1)
                        {
                            this.To = toServiceInstance.ServiceObjects[toServiceObjIndex];
                        }

                        if(reader.GetAttribute("resultname") != null)
                        {
                            ToResultName = reader.GetAttribute("resultname");
                        }

                        if(reader.IsEmptyElement == false)
                        {
                            reader.ReadStartElement("table");
                            //Serialize Conditions
                            Conditions.ReadXml(reader);
                            // Closes the table element.
                            reader.ReadEndElement();
                        }
                        else
                        {
                            reader.Skip();
                            // Do not read end element it is an empty tag
                        }
                    }
                    else
                    {
                        reader.Skip();
                    }
                }
                reader.ReadEndElement(); //</join>
            }
        }

        #endregion Public Methods
    }
}
