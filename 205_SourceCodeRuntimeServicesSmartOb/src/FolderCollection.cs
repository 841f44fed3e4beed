using System.Xml;

namespace SourceCode.Runtime.Services.SmartObjects
{
    /// <summary>
    /// Collection of Folders.
    /// </summary>
    public class FolderCollection : CollectionBaseXmlTextSerializable<Folder, ContainerXmlTextSerializable>
    {
        #region Constructors
        /// <summary>
        /// Creates a new instance of the FolderCollection class with a reference to the owning ServiceExplorer.
        /// </summary>
        /// <param name="parentObject">ServiceExplorer that owns the collection of ServiceFolders.</param>
        internal FolderCollection(ContainerXmlTextSerializable parentObject)
            : base(parentObject)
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
            bool hasServiceFolder = false;
            // An optional servicefolder wrapper may surround the folders element. Its end tag is
            // consumed only when its start tag was read.
            if (reader.IsStartElement("servicefolder"))
            {
                reader.ReadStartElement();
                hasServiceFolder = true;
            }

            XMLHelper.ReadCollectionXml("folders", "folder", reader, this, this.GetItemType());

            if (hasServiceFolder)
            {
                reader.ReadEndElement();
            }
        }
        #endregion

        #region WriteXml
        /// <summary>
        /// Xml writing method
        /// </summary>
        /// <param name="writer">XmlTextWriter object</param>
        public override void WriteXml(XmlTextWriter writer)
        {
            // The servicefolder wrapper is never written, so output always starts directly with
            // folders.
            writer.WriteStartElement("folders");
            foreach (Folder folder in this)
            {
                folder.WriteXml(writer);
            }
            writer.WriteEndElement();
        }
        #endregion
    }
}
