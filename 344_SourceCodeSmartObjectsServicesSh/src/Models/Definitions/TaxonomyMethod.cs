/*
 * Lists the taxonomy service method names for term stores, term sets and terms. Every value also
 * appears in TaxonomyFieldMethod, which adds the plural GetTerms and GetTermSets.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions
{
    public static class TaxonomyMethod
    {
        // Public defintion methods
        public const string GetTermStores = "GetTermStores";

        public const string GetTermStore = "GetTermStore";

        // GetChildTermsInTermSet
        public const string GetChildTermsInTermSet = "GetChildTermsInTermSet";

        public const string GetAllChildTermsInTermSet = "GetAllChildTermsInTermSet";

        public const string GetTerm = "GetTerm";

        public const string GetChildTermsInTerm = "GetChildTermsInTerm";

        public const string GetTermSet = "GetTermSet";
    }
}
