/*
 * Supplies the lambda expressions that tell a SharePoint client load which list template
 * properties to fetch. There is one full set for a single template and one trimmed set applied to
 * each template in a collection.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Linq.Expressions;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListTemplate.Plans
{
    public static class PropertyRetrievals
    {
        /// <summary>
        /// Covers every template property the list-template row writer copies; the two derived
        /// flags, Creatable and IsLibraryTemplate, are not loaded.
        /// </summary>
        public static Expression<Func<ListTemplate, object>>[] GetDefaultListTemplateRetrievals()
        {
            return new Expression<Func<ListTemplate, object>>[]
            {
                (lt => lt.AllowsFolderCreation),
                (lt => lt.BaseType),
                (lt => lt.Description),
                (lt => lt.FeatureId),
                (lt => lt.ImageUrl),
                (lt => lt.Hidden),
                (lt => lt.IsCustomTemplate),
                (lt => lt.OnQuickLaunch),
                (lt => lt.ListTemplateTypeKind),
                (lt => lt.Name),
                (lt => lt.IsCustomTemplate),
                (lt => lt.InternalName),
                (lt => lt.Unique),
            };
        }
    

        /// <summary>
        /// Gets the template values a list is created or matched by.
        /// </summary>
        public static Expression<Func<ListTemplateCollection, object>>[] GetMinimalListTemplateCollectionRetrievals()
        {
            // Include applies to each template in the collection, so Description, ImageUrl and the
            // other display properties are not loaded through this set.
            return new Expression<Func<ListTemplateCollection, object>>[]
            {
                c => c.Include(lt => lt.Name, lt => lt.InternalName, lt => lt.ListTemplateTypeKind, lt => lt.BaseType, lt => lt.FeatureId, lt => lt.IsCustomTemplate)
            };
        }
    }
}
