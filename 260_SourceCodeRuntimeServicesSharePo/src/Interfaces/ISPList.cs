using System;

namespace SourceCode.Runtime.Services.SharePoint.Interfaces
{
    /// <summary>
    /// A list, or a document library, on a site.
    /// </summary>
    public interface ISPList
    {
        Guid Id { set; get; }
        string Title { set; get; }
        ISPSite Site { set; get; }
        string ListTemplate { set; get; }
        bool IsDocumentLibrary { set; get; }
        string RelativeURL { set; get; }
        string EntityTypeName { set; get; }
        string DefaultContentTypeId { set; get; }
        string ListName { set; get; }
        string ContentTypeId { set; get; }

        /// <summary>
        /// Determines if the Content Types (Required for Document Libraries with Multiple Content Types or Metadata) is enabled
        /// </summary>
        string ContentTypesEnabled { get; set; }

        string BaseType { get; set; }
    }
}
