namespace SourceCode.SharePoint15.Client.Shared.REST.JsonData
{
    /// <summary>
    /// A list item as a REST query of Id, FileDirRef, FileSystemObjectType and ContentTypeId
    /// answers it.
    /// </summary>
    public class ListItem
    {
        public uint Id { get; set; }

        public string FileDirRef { get; set; }

        public int FileSystemObjectType { get; set; }

        public string ContentTypeId { get; set; }
    }
}
