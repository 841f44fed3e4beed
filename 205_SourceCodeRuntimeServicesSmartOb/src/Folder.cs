/*
 * Represents one node in a tree of folders that groups service objects, and turns it into or out
 * of a "folder" XML element. ReadXml reads the folder name and passes the metadata block to
 * MetaDataDefinition. It then resolves each listed object name against the owning
 * ServiceInstance's ServiceObjects, and hands any nested "folders" element to the
 * FolderCollection. WriteXml emits the same order: name attribute, metadata, objects, then child
 * folders. The owning ServiceInstance is found by climbing Container links through parent folders,
 * so a folder must already sit under its container when ReadXml resolves object names.
 */
#region

using System.Collections.Generic;
using System.Xml;

#endregion

namespace SourceCode.Runtime.Services.SmartObjects
{
    public class Folder : ContainerXmlTextSerializable, IMetadata
    {
        #region Fields (4)

        /// <summary>
        /// Built in the constructor with this folder passed in, and replaceable only from this
        /// class or a subclass.
        /// </summary>
        private FolderCollection _folders;
        private MetaDataDefinition _metadata = new MetaDataDefinition();
        /// <summary>
        /// Gets every name read from the "objects" element, including names that did not resolve to
        /// a ServiceObject, so it can hold more entries than ServiceObjects.
        /// </summary>
        private List<string> _objectNames = new List<string>();
        /// <summary>
        /// Holds only the objects whose names resolved against the ServiceInstance; this is the
        /// list WriteXml writes back.
        /// </summary>
        private List<ServiceObject> _serviceObjects = new List<ServiceObject>();

        #endregion Fields

        #region Constructors (1)

        public Folder()
        {
            _folders = new FolderCollection(this);
        }

        #endregion Constructors

        #region Properties (6)

        public FolderCollection Folders
        {
            get { return _folders; }
            protected set { _folders = value; }
        }

        public MetaDataDefinition Metadata
        {
            get { return _metadata; }
            internal set { _metadata = value; }
        }

        public List<string> ObjectNames
        {
            get { return _objectNames; }
            set { _objectNames = value; }
        }

        public Folder ParentFolder
        {
            // Null whenever the container is not a Folder, for example when the folder sits
            // directly under a ServiceInstance.
            get { return Container as Folder; }
        }

        public ServiceInstance ServiceInstance
        {
            get
            {
                // Walks up the Container chain. A direct ServiceInstance container is returned at
                // once; otherwise each Folder ancestor is visited until one is held by a
                // ServiceInstance. With ServiceInstance > A > B, calling this on B moves to A,
                // sees that A's container is the ServiceInstance and returns it. Any other
                // container type ends the walk with null.
                Folder path = null;
                if (Container is Folder)
                {
                    path = (Folder) Container;
                }
                else if (Container is ServiceInstance)
                {
                    return Container as ServiceInstance;
                }

                while (path != null)
                {
                    if (path.Container is Folder)
                    {
                        path = (Folder) path.Container;
                    }
                    else if (path.Container is ServiceInstance)
                    {
                        return path.Container as ServiceInstance;
                    }
                    else
                    {
                        path = null;
                    }
                }

                return null;
            }
        }

        public List<ServiceObject> ServiceObjects
        {
            get { return _serviceObjects; }
            protected set { _serviceObjects = value; }
        }

        #endregion Properties

        #region Methods (2)

        // Public Methods (2) 

        public override void ReadXml(XmlTextReader reader)
        {
            // Reads nothing unless the reader is on a "folder" start tag; an empty folder element
            // is skipped without reading its name.
            if (reader.IsStartElement("folder"))
            {
                if (!reader.IsEmptyElement)
                {
                    // The name attribute must be taken before ReadStartElement moves the reader
                    // off the start tag.
                    Name = reader.GetAttribute("name");
                    reader.ReadStartElement("folder");
                    // Metadata comes first inside the folder, then objects, then child folders,
                    // the same order WriteXml uses.
                    Metadata.ReadXml(reader);
                    if (reader.IsStartElement("objects"))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement("objects");
                            while (reader.IsStartElement("object"))
                            {
                                string objectName = reader.GetAttribute("name");
                                // When this lookup yields null the object is not added, but its
                                // name is still recorded in ObjectNames below.
                                ServiceObject serviceObject = ServiceInstance.ServiceObjects[objectName];
                                if (serviceObject != null)
                                {
                                    ServiceObjects.Add(serviceObject);
                                }

                                ObjectNames.Add(objectName);
                                // Skip moves past the whole object element, including any
                                // children, to the next sibling.
                                reader.Skip();
                            }
                            reader.ReadEndElement();
                        }
                        else
                        {
                            reader.Skip();
                        }
                    }
                    if (reader.IsStartElement("folders"))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            Folders.ReadXml(reader);
                        }
                        else
                        {
                            reader.Skip();
                        }
                    }
                    // Consumes the closing folder tag so the caller's reader sits after this
                    // folder.
                    reader.ReadEndElement();
                }
                else
                {
                    reader.Skip();
                }
            }            
        }

        public override void WriteXml(XmlTextWriter writer)
        {
            writer.WriteStartElement("folder");
            writer.WriteAttributeString("name", Name);
            Metadata.WriteXml(writer);

            // Written only when ServiceObjects is non-empty; names kept only in ObjectNames are
            // not written back. "objects" comes before child folders, as ReadXml expects.
            if (ServiceObjects.Count > 0)
            {
                writer.WriteStartElement("objects");
                foreach (ServiceObject item in ServiceObjects)
                {
                   item.WriteXml(writer);
                }
                writer.WriteEndElement();
            }

            // An empty child list writes no "folders" element; ReadXml treats a missing element as
            // no children.
            if (Folders.Count > 0)
            {
                Folders.WriteXml(writer);
            }
            writer.WriteEndElement();
        }

        #endregion Methods
    }
}
