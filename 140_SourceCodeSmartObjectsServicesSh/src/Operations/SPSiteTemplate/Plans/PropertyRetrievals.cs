using System.Linq.Expressions;
using Microsoft.SharePoint.Client;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSiteTemplate.Plans
{
    /// <summary>
    /// This class encapsulates logic on how to retrieve CSOM properties.
    /// </summary>
    public static class PropertyRetrievals
    {
        /// <summary>
        /// Gets default property retrievals for web templates.
        /// </summary>
        /// <returns>Default property retrievals for web templates.</returns>
        public static Expression<System.Func<WebTemplate, object>>[] GetDefaultWebTemplateRetrievals()
        {
            // These are the properties loaded for each template. Every WebTemplate property read
            // when building a result row must be listed here, or reading it fails because it was
            // not loaded.
            var defaultRetrievals = new Expression<System.Func<WebTemplate, object>>[]
            {
                w => w.Title,
                w => w.Name,
                w => w.Description,
                w => w.DisplayCategory,
                w => w.Id,
                w => w.ImageUrl,
                w => w.IsHidden,
                w => w.IsRootWebOnly,
                w => w.IsSubWebOnly,
            };

            return defaultRetrievals;
        }
    }
}
