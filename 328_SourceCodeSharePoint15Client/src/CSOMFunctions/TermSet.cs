/*
 * Holds one taxonomy term set as an immutable value: its id and name, the term store it belongs
 * to, its descriptive metadata and its tagging flag. It follows the same value-equality pattern as
 * Term, with Equals over all nine properties, an XOR of their hashes, and operators that call
 * Equals.
 */
using System;

namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    public struct TermSet : IEquatable<TermSet>
    {
        public Guid Id { get; }
        public string Name { get; }
        public Guid TermStoreId { get; }
        public string TermStoreName { get; }
        public string Description { get; }
        public string Owner { get; }
        public string Contact { get; }
        public string SubmissionPolicy { get; }
        public bool AvailableForTagging { get; }

        /// <summary>
        /// Stores each argument unchanged and checks none of them for null.
        /// </summary>
        public TermSet(Guid id, string name, Guid termStoreId, string termStoreName, string description, string owner, string contact, string submissionPolicy, bool availableForTagging)
        {
            Id = id;
            Name = name;
            TermStoreId = termStoreId;
            TermStoreName = termStoreName;
            Description = description;
            Owner = owner;
            Contact = contact;
            SubmissionPolicy = submissionPolicy;
            AvailableForTagging = availableForTagging;
        }

        public override int GetHashCode()
        {
            // Throws NullReferenceException when Name, TermStoreName, Description, Owner, Contact
            // or SubmissionPolicy is null, because each of them is hashed directly.
            return Id.GetHashCode() ^ Name.GetHashCode() ^ TermStoreId.GetHashCode() ^ TermStoreName.GetHashCode() ^ Description.GetHashCode() ^ Owner.GetHashCode() ^ Contact.GetHashCode() ^ SubmissionPolicy.GetHashCode() ^ AvailableForTagging.GetHashCode();
        }

        public bool Equals(TermSet other)
        {
            // A null string on this instance throws, while a null string on other only makes that
            // comparison false; string comparisons are ordinal and case-sensitive.
            return Id.ToString().Equals(other.Id.ToString()) && Name.Equals(other.Name) && TermStoreId.ToString().Equals(other.TermStoreId.ToString()) && TermStoreName.Equals(other.TermStoreName) && Description.Equals(other.Description) && Owner.Equals(other.Owner) && Contact.Equals(other.Contact) && SubmissionPolicy.Equals(other.SubmissionPolicy) && AvailableForTagging == other.AvailableForTagging;
        }

        public override bool Equals(object obj)
        {
            return obj is TermSet && Equals((TermSet)obj);
        }

        public static bool operator ==(TermSet termSet1, TermSet termSet2)
        {
            // Both operands are passed by value as structs, so neither side can be a null
            // reference here.
            return termSet1.Equals(termSet2);
        }

        public static bool operator !=(TermSet termSet1, TermSet termSet2)
        {
            return !termSet1.Equals(termSet2);
        }
    }
}
