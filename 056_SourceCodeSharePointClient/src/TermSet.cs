using System;

namespace SourceCode.SharePoint.Client
{
    /// <summary>
    /// A term set as the taxonomy web service describes it.
    /// </summary>
    public struct TermSet
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// "Open" or "Closed".
        /// </summary>
        public string SubmissionPolicy { get; set; }

        public string Contact { get; set; }

        public bool AvailableForTagging { get; set; }
    }
}
