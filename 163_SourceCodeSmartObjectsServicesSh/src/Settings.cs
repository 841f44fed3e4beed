using System;
using System.Security;

namespace SourceCode.SmartObjects.Services.SharePoint.Content
{
    /// <summary>
    /// The settings of a content service instance, read from its service configuration (site,
    /// sign-in, throttles and how fields are named) and filled in from the site it describes.
    /// </summary>
    public class Settings
    {
        public string SiteUrl { get; set; }

        public string SiteTitle { get; set; }

        public string Version { get; set; }

        public bool Dynamic { get; set; }

        public bool Office365 { get; set; }

        public int ServiceTimeOut { get; set; }

        public bool IncludeHiddenLists { get; set; }

        public bool IncludeHiddenLibraries { get; set; }

        public bool IncludeHiddenListFields { get; set; }

        public bool IncludeHiddenLibraryFields { get; set; }

        public int DocumentsThrottle { get; set; }

        public int ListItemsThrottle { get; set; }

        public bool UseInternalFieldNames { get; set; }

        public bool ParseLookupFieldValues { get; set; }

        public Guid TermStoreId { get; set; }

        public int LocaleId { get; set; }

        public string Username { get; set; }

        public SecureString Password { get; set; }
    }
}
