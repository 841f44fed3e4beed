using System.Diagnostics;

namespace SourceCode.Sync.Providers.AAD
{
    /// <summary>
    /// A page summary handed to the callbacks and the logger; Count is the total of identity,
    /// property and link instructions.
    /// </summary>
    [DebuggerDisplay("Count = {" + nameof(Count) + "}")]
    public sealed class AadPageInfo
    {
        public int PageIndex { get; }

        /// <summary>
        /// Settable, unlike the other values, so it can be replaced after the page has been built.
        /// </summary>
        public string DeltaLink { get; set; }

        public string NextLink { get; }

        public int IdentityCount { get; }

        public int PropertyCount { get; }

        public int LinkCount { get; }

        public int Count => IdentityCount + PropertyCount + LinkCount;

        /// <summary>
        /// Get or set additional information for this page.
        /// </summary>
        /// <remarks>This property can be used by applications to store additional information about the data returned for this page.</remarks>
        public string AdditionalInfo { get; set; }

        internal AadPageInfo(int pageIndex, string deltaLink, string nextLink, int identityCount, int propertyCount, int linkCount)
        {
            PageIndex = pageIndex;
            DeltaLink = deltaLink;
            NextLink = nextLink;
            IdentityCount = identityCount;
            PropertyCount = propertyCount;
            LinkCount = linkCount;
        }
    }
}
