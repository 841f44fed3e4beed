/*
 * Builds arrays of property expressions in the form that the SharePoint client object model's Load
 * method takes as retrievals, so that only the named values are requested. Each call returns a new
 * array, so a caller can add to or change its copy without affecting other callers.
 */
using System;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.K2App.Plans
{
    public static class PropertyRetrievals
    {
        /// <summary>
        /// Includes the new, edit and display form URLs in both desktop and mobile forms, along
        /// with the content type's names, flags and both forms of its id.
        /// </summary>
        public static Expression<Func<ContentType, object>>[] GetK2AppContentTypeRetrievals()
        {
            return new Expression<Func<ContentType, object>>[]
            {
                ct => ct.NewFormUrl,
                ct => ct.EditFormUrl,
                ct => ct.DisplayFormUrl,
                ct => ct.ReadOnly,
                ct => ct.Name,
                ct => ct.Description,
                ct => ct.Hidden,
                ct => ct.Id,
                ct => ct.StringId,
                ct => ct.MobileDisplayFormUrl,
                ct => ct.MobileEditFormUrl,
                ct => ct.MobileNewFormUrl
            };
        }
    

        /// <summary>
        /// The list values the app methods read: its identity and web, settings, content types in
        /// their order and fields.
        /// </summary>
        public static Expression<Func<List, object>>[] GetK2AppListRetrievals()
        {
            // Paths such as l.ParentWeb.Title and l.RootFolder.ServerRelativeUrl load single
            // values of related objects. ContentTypes and Fields are requested as whole
            // collections, without narrowing which of their members' properties are returned.
            return new Expression<Func<List, object>>[]
            {
                l => l.Id,
                l => l.Title,
                l => l.BaseType,
                l => l.BaseTemplate,
                l => l.ContentTypesEnabled,
                l => l.EnableAttachments,
                l => l.EntityTypeName,
                l => l.ParentWeb.Title,
                l => l.RootFolder.Name,
                l => l.RootFolder.ServerRelativeUrl,
                l => l.RootFolder.ContentTypeOrder,
                l => l.ContentTypes,
                l => l.Fields
            };
        }
    }
}
