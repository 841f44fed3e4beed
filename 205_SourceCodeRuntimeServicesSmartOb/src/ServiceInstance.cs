/*
 * Reads and writes a service instance in two XML shapes chosen by its container. The
 * service-explorer shape applies to a Service or no container, and the smart-object shape applies
 * to an ExecutionBlock. ReadXml and WriteXml dispatch on Container. The explorer shape wraps
 * objects and folders in serviceobject and servicefolder elements and adds the extender and
 * configuration. The smart-object shape holds either folders or objects, and on read it flattens
 * folder contents into ServiceObjects. GetItemDefinition returns the explorer shape as a readable
 * stream.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects
{
    public partial class ServiceInstance
    {
        [Obsolete]
        public static ServiceInstance Create(string XmlString)
        {
            // Null or empty input is rejected before any object is built.
            if (String.IsNullOrEmpty(XmlString))
                throw new ArgumentOutOfRangeException("XmlString");

            var serviceInstance = new ServiceInstance();
            serviceInstance.FromXml(XmlString);

            return serviceInstance;
        }

        public Stream GetItemDefinition()
        {
            Stream itemDefinitionStream = new MemoryStream();
            var writer = new XmlTextWriter(itemDefinitionStream, Encoding.UTF8);
            WriteServiceExplorerServiceInstance(writer);
            // Flush pushes buffered output into the stream. The writer is left open because
            // closing an XmlTextWriter also closes the wrapped stream, which the caller still has
            // to read. The Seek then rewinds to position 0 so reading starts at the beginning.
            writer.Flush();
            itemDefinitionStream.Seek(0, SeekOrigin.Begin);

            return itemDefinitionStream;
        }

        public void ReadServiceExplorerServiceInstance(XmlTextReader reader)
        {
            try
            {
                #region ServiceExplorer Read

                if (reader.IsStartElement("serviceinstance"))
                {
                    if (!reader.IsEmptyElement)
                    {
                        // Attributes are read before ReadStartElement, while the reader still sits
                        // on the start tag. guid is required: a missing one makes the Guid
                        // constructor throw. serviceguid is optional and keeps its current value
                        // when absent or empty.
                        this.Name = reader.GetAttribute("name");
                        this.Guid = new Guid(reader.GetAttribute("guid"));
                        this.ServiceType = reader.GetAttribute("type");
                        this.ServiceName = reader.GetAttribute("servicename");
                        var serviceGuid = reader.GetAttribute("serviceguid");
                        if (!string.IsNullOrEmpty(serviceGuid))
                        {
                            this.ServiceGuid = new Guid(serviceGuid);
                        }
                        reader.ReadStartElement("serviceinstance");

                        // Loops until the reader reaches the serviceinstance end tag. Each pass
                        // tries metadata, then serviceobject, servicefolder, serviceextend and
                        // serviceconfig, each only when the reader is on that element. Any child
                        // may be missing, and one that appears out of this order is handled on a
                        // later pass.
                        while (reader.Name != "serviceinstance")
                        {
                            // If a pass leaves the line and position unchanged, it is treated as
                            // having consumed nothing. Throwing here stops an unknown child from
                            // looping forever.
                            int linePosition = reader.LinePosition;
                            int lineNumber = reader.LineNumber;
                            this.Metadata.ReadXml(reader);

                            if (reader.IsStartElement("serviceobject"))
                            {
                                if (!reader.IsEmptyElement)
                                {
                                    reader.ReadStartElement("serviceobject");
                                    this.ServiceObjects.ReadXml(reader);

                                    // An objects element left after the service objects are read
                                    // is skipped, so ReadEndElement lands on the serviceobject end
                                    // tag.
                                    if (reader.IsStartElement("objects"))
                                    {
                                        reader.Skip();
                                    }

                                    reader.ReadEndElement();
                                }
                                else
                                {
                                    reader.Skip();
                                }
                            }

                            if (reader.IsStartElement("servicefolder"))
                            {
                                if (!reader.IsEmptyElement)
                                {
                                    reader.ReadStartElement("servicefolder");

                                    // Looks at the first child inside servicefolder: an empty one
                                    // such as <folders/> is skipped instead of handed to
                                    // FolderCollection.
                                    if (!reader.IsEmptyElement)
                                    {
                                        this.Folders.ReadXml(reader);
                                    }
                                    else
                                    {
                                        reader.Skip();
                                    }

                                    reader.ReadEndElement();
                                }
                                else
                                {
                                    reader.Skip();
                                }
                            }

                            if (reader.IsStartElement("serviceextend"))
                            {
                                if (!reader.IsEmptyElement)
                                {
                                    // The extender is seeded with this instance's name, guid, type
                                    // and metadata before its contents are read. The metadata is
                                    // shared by reference, not copied.
                                    Extender.ServiceName = this.Name;
                                    Extender.ServiceGuid = this.Guid;
                                    Extender.ServiceInstanceType = this.ServiceType;
                                    Extender.ServiceMetaData = this.Metadata;
                                    Extender.CanExtend = false;

                                    Extender.ReadXml(reader);

                                    // An extender that read no extend objects is reset and the
                                    // instance is marked not extendible. For example,
                                    // <serviceextend servicename="s"></serviceextend> ends with
                                    // ServiceName "" and ServiceGuid Guid.Empty.
                                    if (Extender.ExtendObjects.Count != 0)
                                    {
                                        IsExtendible = true;
                                    }
                                    else
                                    {
                                        IsExtendible = false;
                                        this.Extender.ServiceName = "";
                                        Extender.ServiceGuid = Guid.Empty;
                                        Extender.ServiceInstanceType = "";
                                        Extender.ServiceMetaData = new MetaDataDefinition();
                                        Extender.CanExtend = false;
                                    }
                                }
                                else
                                {
                                    IsExtendible = false;
                                    reader.Skip();
                                }
                            }

                            if (reader.IsStartElement("serviceconfig"))
                            {
                                // ServiceConfiguration.ReadXml consumes the whole serviceconfig
                                // element, so the reader moves on without further calls here.
                                this._serviceConfiguration.ReadXml(reader);
                            }

                            if (linePosition == reader.LinePosition && lineNumber == reader.LineNumber)
                            {
                                throw new Exception(string.Format("Error intenal loop", Name));
                            }
                        }

                        // Consumes the serviceinstance end tag that ended the loop.
                        reader.ReadEndElement();
                    }
                    else
                        reader.Skip();
                }

                #endregion ServiceExplorer Read
            }
            catch (XmlException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public override void ReadXml(XmlTextReader reader)
        {
            // A Service parent or no parent selects the explorer shape, and an ExecutionBlock
            // selects the smart-object shape. Any other container reads nothing and leaves the
            // reader in place.
            if (Container is Service || Container == null)
            {
                this.ReadServiceExplorerServiceInstance(reader);
            }
            else if (Container is ExecutionBlock)
            {
                this.ReadSmartObjectServiceInstance(reader);
            }
        }

        public void WriteServiceExplorerServiceInstance(XmlTextWriter writer)
        {
            writer.WriteStartElement("serviceinstance");

            writer.WriteAttributeString("name", this.Name);
            writer.WriteAttributeString("guid", this.Guid.ToString());
            writer.WriteAttributeString("type", this.ServiceType);
            writer.WriteAttributeString("servicename", this.ServiceName);
            // serviceguid is omitted when empty, which the reader treats as unset.
            if (this.ServiceGuid != Guid.Empty)
            {
                writer.WriteAttributeString("serviceguid", this.ServiceGuid.ToString());
            }

            this.Metadata.WriteXml(writer);

            // The wrapper elements let the explorer reader's serviceobject and servicefolder
            // branches find the collections.
            writer.WriteStartElement("serviceobject");
            this.ServiceObjects.WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteStartElement("servicefolder");
            this.Folders.WriteXml(writer);
            writer.WriteEndElement();

            // Extender and configuration are always written, even when empty. Reading back an
            // extender with no objects resets it and clears IsExtendible.
            this.Extender.WriteXml(writer);
            this._serviceConfiguration.WriteXml(writer);

            writer.WriteEndElement();
        }

        public void WriteSmartObjectServiceInstance(XmlTextWriter writer)
        {
            #region Smartobject Instance

            writer.WriteStartElement("serviceinstance");

            writer.WriteAttributeString("name", this.Name);
            writer.WriteAttributeString("guid", this.Guid.ToString());
            writer.WriteAttributeString("type", this.ServiceType);
            writer.WriteAttributeString("servicename", this.ServiceName);

            if (ServiceGuid != Guid.Empty)
                writer.WriteAttributeString("serviceguid", ServiceGuid.ToString());

            if (ExecutionBlockName != null)
                writer.WriteAttributeString("execblock", ExecutionBlockName);

            this.Metadata.WriteXml(writer);

            // The serviceobject wrapper is added only for a Service container. Through WriteXml
            // this method runs only for an ExecutionBlock, so no wrapper is written there.
            if (Container is Service)
                writer.WriteStartElement("serviceobject");

            // Only one of the two is written: the folders when at least one exists, otherwise the
            // flat object list. ReadSmartObjectServiceInstance mirrors this by reading whichever
            // of folders or objects it finds.
            if (this.Folders.Count > 0)
                this.Folders.WriteXml(writer);
            else
                this.ServiceObjects.WriteXml(writer);

            if (Container is Service)
                writer.WriteEndElement(); // serviceobject

            writer.WriteEndElement();

            #endregion Smartobject Instance
        }

        public override void WriteXml(XmlTextWriter writer)
        {
            // A Service container or none selects the explorer shape, and an ExecutionBlock
            // selects the smart-object shape. Any other container writes nothing.
            if (Container != null)
            {
                if (Container is Service)
                {
                    this.WriteServiceExplorerServiceInstance(writer);
                }
                else if (Container is ExecutionBlock)
                {
                    this.WriteSmartObjectServiceInstance(writer);
                }
            }
            else
            {
                this.WriteServiceExplorerServiceInstance(writer);
            }
        }

        private void ReadSmartObjectServiceInstance(XmlTextReader reader)
        {
            if (reader.IsStartElement("serviceinstance"))
            {
                if (!reader.IsEmptyElement)
                {
                    this.Name = reader.GetAttribute("name");
                    this.Guid = new Guid(reader.GetAttribute("guid"));
                    this.ServiceType = reader.GetAttribute("type");
                    this.ServiceName = reader.GetAttribute("servicename");
                    var serviceGuid = reader.GetAttribute("serviceguid");
                    if (!string.IsNullOrEmpty(serviceGuid))
                    {
                        this.ServiceGuid = new Guid(serviceGuid);
                    }

                    reader.ReadStartElement("serviceinstance");

                    // Metadata is read once, then either folders or objects. ReadEndElement
                    // requires the serviceinstance end tag to follow.
                    this.Metadata.ReadXml(reader);

                    if (reader.IsStartElement("folders"))
                    {
                        this.Folders.ReadXml(reader);
                        // Every service object in the folder tree is also added to the flat
                        // ServiceObjects, because the writer stores objects only inside folders
                        // when folders exist.
                        foreach (var folder in this.Folders)
                        {
                            AddServiceObjects(folder, ServiceObjects);
                        }
                    }
                    else if (reader.IsStartElement("objects"))
                    {
                        this.ServiceObjects.ReadXml(reader);
                    }

                    reader.ReadEndElement();
                }
                else
                    reader.Skip();
            }
        }

        /// <summary>
        /// Walks the folder tree depth-first, adding subfolder objects before a folder's own. For
        /// example, folder A holding a1 and subfolder B holding b1 adds b1, then a1.
        /// </summary>
        public void AddServiceObjects(Folder serviceFolder, ServiceObjectCollection serviceObjectCollection)
        {
            foreach (var folder in serviceFolder.Folders)
            {
                AddServiceObjects(folder, serviceObjectCollection);
            }

            foreach (var serviceObject in serviceFolder.ServiceObjects)
            {
                serviceObjectCollection.Add(serviceObject);
            }
        }
    }
}
