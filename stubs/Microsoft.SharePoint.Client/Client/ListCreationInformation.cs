// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Plain settable values handed to ListCollection.Add.
    /// </summary>
    public class ListCreationInformation : ClientValue
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public int TemplateType { get; set; }
        public Guid TemplateFeatureId { get; set; }
        public string Url { get; set; }
        public QuickLaunchOptions QuickLaunchOption { get; set; }
        public int DocumentTemplateType { get; set; }
    }
}
