/*
 * Lists the taxonomy field method names. The class holds every value of TaxonomyMethod with
 * identical spelling, plus GetTerms and GetTermSets.
 */
namespace SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions
{
    public static class TaxonomyFieldMethod
    {
        public const string GetTerm = "GetTerm";

        public const string GetTerms = "GetTerms";

        public const string GetTermStores = "GetTermStores";

        // GetChildTermsInTermSet
        public const string GetChildTermsInTermSet = "GetChildTermsInTermSet";

        /// <summary>
        /// GetAllChildTermsInTermSet is a value distinct from GetChildTermsInTermSet above.
        /// </summary>
        public const string GetAllChildTermsInTermSet = "GetAllChildTermsInTermSet";

        public const string GetChildTermsInTerm = "GetChildTermsInTerm";

        public const string GetTermStore = "GetTermStore";

        public const string GetTermSet = "GetTermSet";

        public const string GetTermSets = "GetTermSets";
    }
}
