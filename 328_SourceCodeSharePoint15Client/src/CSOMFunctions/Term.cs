/*
 * Holds one taxonomy term as an immutable value, together with the ids and names of its term store
 * and term set, its parent's id and label, and its path. Equality covers every property: Equals
 * compares each field, GetHashCode XORs all their hashes, and == and != call Equals, so two terms
 * built from the same data act as the same key in sets and dictionaries.
 */
using System;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    public struct Term : IEquatable<Term>
    {
        public Guid Id { get; }
        public Guid TermStoreId { get; }
        public string TermStoreName { get; }
        public Guid TermSetId { get; }
        public string TermSetName { get; }
        public string Label { get; }
        public bool DefaultTerm { get; }
        public bool HasChildTerms { get; }
        public string ParentTermId { get; }
        public string ParentTermLabel { get; }
        public string Path { get; }

        /// <summary>
        /// Copies each argument into its get-only property without validation, so null strings are
        /// stored as given; the parentTermLabal argument becomes ParentTermLabel.
        /// </summary>
        public Term(Guid id, Guid termStoreId, string termStoreName, Guid termSetId, string termSetName, string label, bool defaultTerm, bool hasChildTerms, string parentTermId, string parentTermLabal, string path)
        {
            Id = id;
            TermStoreId = termStoreId;
            TermStoreName = termStoreName;
            TermSetId = termSetId;
            TermSetName = termSetName;
            Label = label;
            DefaultTerm = defaultTerm;
            HasChildTerms = hasChildTerms;
            ParentTermId = parentTermId;
            ParentTermLabel = parentTermLabal;
            Path = path;
        }

        public override int GetHashCode()
        {
            // Any null string property, including those in default(Term), makes this throw
            // NullReferenceException.
            return Id.GetHashCode() ^ TermStoreId.GetHashCode() ^ TermStoreName.GetHashCode() ^ TermSetId.GetHashCode() ^ TermSetName.GetHashCode() ^ Label.GetHashCode() ^ DefaultTerm.GetHashCode() ^ HasChildTerms.GetHashCode() ^ ParentTermId.GetHashCode() ^ ParentTermLabel.GetHashCode() ^ Path.GetHashCode();
        }

        public bool Equals(Term other)
        {
            // Guids are compared through their string forms, which match exactly when the Guids
            // are equal; strings use ordinal, case-sensitive comparison, so labels that differ
            // only by case are unequal.
            return Id.ToString().Equals(other.Id.ToString()) && TermStoreId.ToString().Equals(other.TermStoreId.ToString()) && TermStoreName.Equals(other.TermStoreName) && TermSetId.ToString().Equals(other.TermSetId.ToString()) && TermSetName.Equals(other.TermSetName) && Label.Equals(other.Label) && DefaultTerm == other.DefaultTerm && HasChildTerms == other.HasChildTerms && ParentTermId.Equals(other.ParentTermId) && ParentTermLabel.Equals(other.ParentTermLabel) && Path.Equals(other.Path);
        }

        public override bool Equals(object obj)
        {
            // Returns false for null or any object that is not a Term, rather than throwing.
            return obj is Term && Equals((Term)obj);
        }

        public static bool operator ==(Term term1, Term term2)
        {
            return term1.Equals(term2);
        }

        public static bool operator !=(Term term1, Term term2)
        {
            return !term1.Equals(term2);
        }
    }
}
