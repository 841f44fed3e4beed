using SourceCode.SharePoint15.Client.CSOMFunctions;
using System;
using System.Linq.Expressions;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPTaxonomyField.Plans
{
    /// <summary>
    /// Contains class used to create property retrievals for http requests
    /// </summary>
    public static class PropertyRetrievals
    {
        /// <summary>
        /// Gets the default term retrievals.
        /// </summary>
        public static Expression<Func<Term, object>>[] GetDefaultTermRetrievals()
        {
            // Each call returns a new array, so a caller changing it does not change later calls.
            // These are the same eleven fields written to each result row, so a field removed here
            // leaves its column unloaded.
            return new Expression<Func<Term, object>>[]
            {
                //General
                t => t.Id,
                t => t.Label,
                t => t.ParentTermId,
                t => t.Path,
                t => t.ParentTermLabel,
                t => t.TermStoreId,
                t => t.TermStoreName,
                t => t.TermSetId,
                t => t.TermSetName,
                t => t.HasChildTerms,
                t => t.DefaultTerm
            };
        }
    }
}
