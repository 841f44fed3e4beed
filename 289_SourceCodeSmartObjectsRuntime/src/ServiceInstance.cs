/*
 * Models one service instance and parses it from one of two XML formats, chosen by the instance's
 * owner. When owned by a Service, or when it has no owner as after Create, it reads the
 * service-explorer format. In that format the children of a serviceinstance element (metadata,
 * serviceobject, servicefolder, serviceextend, serviceconfig) are gathered in a loop that accepts
 * them in any order. When owned by an ExecutionBlock, it reads the SmartObject format, which holds
 * only metadata and an objects list. Before an extender is read it is seeded with this instance's
 * name, guid, type and metadata, and IsExendible records whether any extend objects came back.
 */
using System;
using System.Xml;

namespace SourceCode.SmartObjects.Runtime
{
    public class ServiceInstance : ContainerXmlTextSerializable, IMetadata
    {
        private ServiceObjectCollection _serviceObjects;
        private FolderCollection _folders;
        private bool _isExendible;
        private string _serviceType = string.Empty;
        private MetaDataDefinition _metadata = new MetaDataDefinition();
        /// <summary>
        /// Created together with the instance, so Extender has a value even when no serviceextend
        /// element is read.
        /// </summary>
        private ServiceExtender _extender = new ServiceExtender();

        internal ServiceInstance()
        {
            _serviceObjects = new ServiceObjectCollection(this);
            _folders = new FolderCollection(this);
        }

        public string ServiceType
        {
            get { return _serviceType; }
            internal set { _serviceType = value; }
        }

        public MetaDataDefinition Metadata
        {
            get { return _metadata; }
            internal set { _metadata = value; }
        }

        public ServiceObjectCollection ServiceObjects
        {
            get { return _serviceObjects; }
            protected set { _serviceObjects = value; }
        }

        public FolderCollection Folders
        {
            get { return _folders; }
            protected set { _folders = value; }
        }

        /// <summary>
        /// Null unless this instance belongs to an ExecutionBlock. ServiceJoin uses it to find the
        /// block name of a service object.
        /// </summary>
        internal ExecutionBlock ExecutionBlock
        {
            get { return this.Container as ExecutionBlock; }
        }

        public bool IsExendible
        {
            get { return _isExendible; }
            internal set { _isExendible = value; }
        }

        public ServiceExtender Extender
        {
            get { return _extender; }
            protected set { _extender = value; }
        }       

        /// <summary>
        /// The new instance gets no container here, so ReadXml takes the service-explorer path.
        /// </summary>
        public static ServiceInstance Create(string XmlString)
        {
            ServiceInstance si = new ServiceInstance();
            si.FromXml(XmlString);
            return si;
        }


        /// <summary>
        /// If the owner is of any other type, this call does nothing and leaves the reader where it
        /// is.
        /// </summary>
        public override void ReadXml(XmlTextReader reader)
        {
            // For reading from ServiceExplorer
            if (this.Container is Service || this.Container == null)
            {
                ReadServiceExplorerServiceInstance(reader);
                return;
            }
            // For reading from SmartObject
            else if (this.Container is ExecutionBlock)
            {
                ReadSmartObjectServiceInstance(reader);
            }
        }

        private void ReadServiceExplorerServiceInstance(XmlTextReader reader)
        {
            if (reader.IsStartElement("serviceinstance"))
            {
                if (reader.IsEmptyElement == false)
                {
                    Name = reader.GetAttribute("name");
                    Guid = new Guid(reader.GetAttribute("guid"));
                    ServiceType = reader.GetAttribute("type");

                    reader.ReadStartElement("serviceinstance");  //moves to the next element after instance tag

                    //Doing Loop as ByPass so that Reader Move at least 1 Element
                    while (reader.Name != "serviceinstance")
                    {
                        // Each pass tries every known child once, in a fixed order. Children that
                        // arrive in a different order are picked up on a later pass. The loop ends
                        // when the reader reaches the serviceinstance end tag, whose Name is
                        // serviceinstance.
                        int readerLine = reader.LineNumber;
                        int readerPosition = reader.LinePosition; //To avoid Infinite loop 
                        //problem    due to not moving to next element when "serviceObject" ,"folder" and "extend" is not read. 

                        //read meta data Element
                        Metadata.ReadXml(reader);

                        //read the serviceObjects
                        if (reader.IsStartElement("serviceobject"))
                        {
                            if (reader.IsEmptyElement == false)
                            {
                                reader.ReadStartElement("serviceobject");
                                // Reads the objects from inside serviceobject. The extra cached
                                // objects element and the closing tag are handled just below.
                                ServiceObjects.ReadXml(reader);
                                //To skip additional 'objects' tag read from Cache
                                if (reader.IsStartElement("objects"))
                                {
                                    reader.Skip();
                                }
                                reader.ReadEndElement();//Must have to handle - otherwise Reader does not move to next element. 
                            }
                            else
                            {
                                reader.Skip();
                            }
                        }

                        //read the folders
                        if (reader.IsStartElement("servicefolder"))
                        {
                            if (reader.IsEmptyElement == false)
                            {
                                reader.ReadStartElement("servicefolder");
                                // An empty first child of servicefolder is skipped instead of
                                // being passed to Folders.
                                if (reader.IsEmptyElement == false)
                                {
                                    Folders.ReadXml(reader);
                                }
                                else
                                {
                                    reader.Skip();
                                }
                                reader.ReadEndElement(); //Must have to handle - otherwise Reader does not move to next element.               
                            }
                            else
                            {
                                reader.Skip();
                            }
                        }

                        //read the extenders
                        if (reader.IsStartElement("serviceextend"))
                        {
                            if (reader.IsEmptyElement == false)
                            {
                                // The identity is copied in before reading, so the extender holds
                                // it even when serviceextend has no servicename or serviceguid
                                // attribute.
                                Extender.ServiceName = Name;
                                Extender.ServiceGuid = Guid;
                                Extender.ServiceInstanceType = ServiceType;
                                Extender.ServiceMetaData = Metadata;
                                Extender.CanExtend = false;
                                Extender.ReadXml(reader);
                                // When no extend objects were read, the extender is reset to blank
                                // values, so a non-extendible instance carries no copied identity.
                                if (Extender.ExtendObjects.Count > 0)
                                {
                                    IsExendible = true;
                                }
                                else
                                {
                                    IsExendible = false;
                                    Extender.ServiceName = "";
                                    Extender.ServiceGuid = Guid.Empty;
                                    Extender.ServiceInstanceType = "";
                                    Extender.ServiceMetaData = new MetaDataDefinition();
                                    Extender.CanExtend = false;
                                }
                            }
                            else
                            {
                                // An empty serviceextend marks the instance as not extendible but
                                // leaves the extender's existing values in place.
                                IsExendible = false;
                                reader.Skip();
                            }
                        }

                        // Service configuration is not kept.
                        if (reader.IsStartElement("serviceconfig"))
                        {
                            reader.Skip();
                        }

                        // Compares the line and position captured at the top of the pass. If no
                        // branch consumed anything, the next pass would repeat forever, so the
                        // method throws instead; this happens when no branch recognizes the
                        // current node.
                        if(readerPosition== reader.LinePosition && readerLine == reader.LineNumber)  //NOTE:Reader does not move then Break.
                        {
                            throw new Exception(string.Format("Error intenal loop",Name)); ;
                        }
                    }
                    // Consumes the serviceinstance end tag, where the loop stopped.
                    reader.ReadEndElement();                  
                }
                else
                {
                    reader.Skip();
                }
            }
        }

        /// <summary>
        /// Reads the SmartObject format: no folders, extenders or config, and the objects element
        /// goes straight to ServiceObjects without a serviceobject wrapper.
        /// </summary>
        private void ReadSmartObjectServiceInstance(XmlTextReader reader)
        {
            //For Data coming from ExecutionBlock

            if (reader.IsStartElement("serviceinstance"))
            {
                if (reader.IsEmptyElement == false)
                {
                    Name = reader.GetAttribute("name");
                    Guid = new Guid(reader.GetAttribute("guid"));
                    ServiceType = reader.GetAttribute("type");

                    reader.ReadStartElement("serviceinstance");  //moves to the next element after instance tag

                    //Serialize Serviceobject

                    Metadata.ReadXml(reader);

                    // Without an objects element the instance gets no service objects, and
                    // ReadEndElement expects the serviceinstance end tag next.
                    if (reader.IsStartElement("objects"))
                    {
                        ServiceObjects.ReadXml(reader);
                    }
                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }
        }
    }
}
