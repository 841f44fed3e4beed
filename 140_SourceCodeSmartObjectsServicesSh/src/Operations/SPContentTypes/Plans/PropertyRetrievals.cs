using System;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Factories.Convertor.Out;
using SourceCode.SmartObjects.Services.SharePoint.Locators;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPContentTypes.Plans
{
    /// <summary>
    /// Helpers that list which properties to load for SharePoint client objects.
    /// </summary>
    public static class PropertyRetrievals
    {
        /// <summary>
        /// Gets the property retrievals for the form urls of a content type
        /// </summary>
        /// <returns>A list of expressions for getting properies of a content type</returns>
        public static Expression<Func<ContentType, object>>[] GetContentTypeFormUrlPropertyRetrievals()
        {
            // Id is loaded together with the form urls so that the content type can still be
            // identified after only these properties have been loaded.
            return new Expression<Func<ContentType, object>>[]
            {
                c => c.Id,
                c => c.NewFormUrl,
                c => c.EditFormUrl,
                c => c.DisplayFormUrl
            };
        }
    

        /// <summary>
        /// Gets the content type values returned by the content type methods.
        /// </summary>
        public static Expression<Func<ContentType, object>>[] GetDefaultContentTypetRetrievals()
        {
            return new Expression<Func<ContentType, object>>[]
            {
                c => c.Id,
                c => c.StringId,
                c => c.Name,
                c => c.Description,
                c => c.Group,
                c => c.Hidden,
                c => c.ReadOnly
            };
        }
    }
}
