using System;

namespace SourceCode.SharePoint.Client
{
    /// <summary>
    /// A term of a term set as the taxonomy web service describes it: its id, label and place in
    /// the term set.
    /// </summary>
    public struct Term
    {
        public Guid Id { get; set; }

        public string Label { get; set; }

        public Guid TermSetId { get; set; }

        public bool HasChildTerms { get; set; }

        public bool DefaultTerm { get; set; }

        public string ParentTermId { get; set; }

        public string ParentTermLabel { get; set; }

        public string Path { get; set; }
    }
}
