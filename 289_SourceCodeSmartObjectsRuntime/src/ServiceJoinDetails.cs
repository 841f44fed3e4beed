/*
 * Holds the joins of one SmartMethodDefinition, read from a servicejoindetails element. Its from
 * child names the source service object and contains the individual join elements. Like
 * ServiceJoin, it stores only the source execution block name and resolves the service object from
 * the parent method each time From is read. The constructor ties it to its method so that these
 * lookups work while parsing.
 */
using System;
using System.Xml;

namespace SourceCode.SmartObjects.Runtime
{
    public class ServiceJoinDetails : ContainerXmlTextSerializable
    {
        private ServiceJoinCollection _serviceJoins;
        private string _fromExecutionBlockNo = string.Empty;

        public ServiceJoinDetails(SmartMethodDefinition method)
        {
            _serviceJoins = new ServiceJoinCollection(this);
            // Set before any read, so ParentMethodDefinition is available to ReadXml and to each
            // ServiceJoin.
            Container = method;
        }

        public ServiceObject From
        {
            get
            {                
                if(ParentMethodDefinition != null && !string.IsNullOrEmpty(FromExecutionBlockNo))
                {
                    // Looks up ExecutionBlocks by the stored name and returns the first service
                    // object of that block's instance. For example, an object assigned from
                    // ServiceObjects[3] reads back as ServiceObjects[0].
                    return ParentMethodDefinition.ExecutionBlocks[FromExecutionBlockNo].ServiceInstance.ServiceObjects[0];
                }
                else return null;
            }
            set
            {
                if(value != null && value.ServiceInstance != null && value.ServiceInstance.ExecutionBlock != null)
                {
                    this.FromExecutionBlockNo = value.ServiceInstance.ExecutionBlock.Name;
                }
            }
        }

        public override void ReadXml(XmlTextReader reader)
        {
            if (reader.IsStartElement("servicejoindetails"))
            {
                // Captured before ReadStartElement, because that call moves the reader off the
                // element and IsEmptyElement would then describe the next node.
                bool isEmptyDetails = reader.IsEmptyElement;
                reader.ReadStartElement("servicejoindetails");
                if (!isEmptyDetails && reader.IsStartElement("from"))
                {
                    if (reader.IsEmptyElement == false)
                    {
                        // name takes precedence and resultname is the fallback. For example, a
                        // from element with only resultname r gives Name r, while adding name n
                        // gives n. With neither attribute, Name is unchanged.
                        if (String.IsNullOrEmpty(reader.GetAttribute("name")))
                        {
                            if (reader.GetAttribute("resultname") != null)
                            {
                                this.Name = reader.GetAttribute("resultname");
                            }
                        }
                        else
                        {
                            this.Name = reader.GetAttribute("name");
                        }

                        string fromServiceName = reader.GetAttribute("servicename");
                        // new Guid throws if serviceguid is missing or malformed.
                        Guid fromServiceGuid = new Guid(reader.GetAttribute("serviceguid"));
                        string serviceObjectAttribute = reader.GetAttribute("serviceobject");
                        string execBlockNoAttribute = reader.GetAttribute("execblock");
                        // execblock must name a block that is already loaded into the parent
                        // method.
                        ServiceInstance serviceInstance = ParentMethodDefinition.ExecutionBlocks[execBlockNoAttribute].ServiceInstance;
                        if (serviceInstance != null)
                        {
                            int serviceObjIndex = serviceInstance.ServiceObjects.GetItemIndex(serviceObjectAttribute);
                            if(serviceObjIndex != -1)
                            {
                                this.From = serviceInstance.ServiceObjects[serviceObjIndex];
                            }

                            // The from element is opened only when the instance was found, and its
                            // content goes to ServiceJoins.
                            reader.ReadStartElement("from");
                            ServiceJoins.ReadXml(reader);
                            reader.ReadEndElement();
                        }
                        else
                        {
                            // Without an instance, the whole from element is skipped, including
                            // its joins.
                            reader.Skip();
                        }
                    }
                    else
                    {
                        reader.Skip();
                    }
                }
                // Closes "servicejoindetails", passing over any content other than "from".
                if (!isEmptyDetails)
                {
                    // MoveToContent passes over whitespace and comments, and each remaining
                    // sibling is skipped whole. The loop therefore stops on the servicejoindetails
                    // end tag or at the end of input.
                    while (!reader.EOF && reader.MoveToContent() != XmlNodeType.EndElement)
                    {
                        reader.Skip();
                    }
                    reader.ReadEndElement();
                }
            }
        }

        public ServiceJoinCollection ServiceJoins
        {
            get { return _serviceJoins; }
            protected set { _serviceJoins = value; }
        }

        internal string FromExecutionBlockNo
        {
            get { return _fromExecutionBlockNo; }
            set { _fromExecutionBlockNo = value; }
        }

        internal SmartMethodDefinition ParentMethodDefinition
        {
            get
            {
                if (this.Container != null)
                {
                    // Null when the container is not a SmartMethodDefinition.
                    return this.Container as SmartMethodDefinition;
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
