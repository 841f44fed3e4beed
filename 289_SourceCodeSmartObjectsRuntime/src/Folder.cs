/*
 * A node in a folder tree, holding a name, metadata, the names of the service objects in it and
 * its child folders. ReadXml fills all of these from a "folder" element whose children appear in
 * the order metadata, objects, folders, with objects and folders both optional.
 */
namespace SourceCode.SmartObjects.Runtime
{
    using System.Collections.Generic;
    using ServiceBroker = SourceCode.SmartObjects.ServiceBrokerStore;
    
    public class Folder : ContainerXmlTextSerializable, IMetadata
    {
        /// <summary>
        /// The child collection is created in the constructor with this folder as owner.
        /// </summary>
        private FolderCollection _folders;
        private MetaDataDefinition _metadata = new MetaDataDefinition();

        // ReSharper disable once MemberCanBePrivate.Global
        // ReSharper disable once UnusedMember.Global
        public ICollection<string> ServiceObjects { get; } = new List<string>();

        internal Folder()
        {
            this._folders = new FolderCollection(this);
        }

        /// <summary>
        /// Gets the Metadata for the folder.
        /// </summary>
        public MetaDataDefinition Metadata
        {
            get { return this._metadata; }
            internal set { this._metadata = value; }
        }

        /// <summary>
        /// Gets the folders parented by this folder.
        /// </summary>
        public FolderCollection Folders
        {
            get { return this._folders; }
            // ReSharper disable once MemberCanBePrivate.Global
            protected set { this._folders = value; }
        }

        public override void ReadXml(System.Xml.XmlTextReader reader)
        {
            if (reader.IsStartElement("folder"))
            {
                // A self-closing folder is skipped entirely, so even its name is not read.
                if (!reader.IsEmptyElement)
                {
                    this.Name = reader.GetAttribute("name");
                    reader.ReadStartElement("folder");
                    this.Metadata.ReadXml(reader);
                    if (reader.IsStartElement("objects"))
                    {
                        if (!reader.IsEmptyElement)
                        {
                            reader.ReadStartElement("objects");
                            // Collects names until the first element that is not an object
                            // element.
                            while (reader.IsStartElement("object"))
                            {
                                // The "name" attribute is added as is, which is null when the
                                // attribute is missing.
                                this.ServiceObjects.Add(reader.GetAttribute("name"));
                                // Skip moves past the object element and anything inside it.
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
                            // The nested folders element is handed to FolderCollection.ReadXml.
                            this.Folders.ReadXml(reader);
                        }
                        else
                        {
                            reader.Skip();
                        }
                    }
                    // Expects the folder end tag right after the folders section.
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
