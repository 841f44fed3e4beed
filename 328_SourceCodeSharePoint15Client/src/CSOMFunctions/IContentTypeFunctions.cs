namespace SourceCode.SharePoint15.Client.CSOMFunctions
{
    #region SourceCode.SharePoint15.Client.CSOMFunctions.CSOMFunction.IContentTypeFunctions

    using Microsoft.SharePoint.Client;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    /// <summary>
    /// Defines a set of method for manipulating <see cref="ContentType"/> object.
    /// </summary>
    public interface IContentTypeFunctions
    {
        /// <summary>
        /// This is the context the functions run against. CSOM objects such as a List belong to the
        /// context that loaded them, so those passed in should come from this one.
        /// </summary>
        Context Context { get; }

        /// <summary>
        /// Like the other overloads that take the plan context, this reads its inputs from the plan
        /// context instead of from parameters. The values it needs must be set there before the
        /// call.
        /// </summary>
        ContentTypeCollection GetAvailableContentTypes(IClientExecutionPlanContext clientExecutionPlanContext);

        /// <summary>
        /// Gets the content type by id.
        /// </summary>
        /// <param name="executionPlanContext">The execution plan context.</param>
        ContentType GetContentTypeById(IClientExecutionPlanContext executionPlanContext);
        /// <summary>
        /// This is the list-scoped form of the lookup. A content type added to a list gets an id
        /// derived from its site parent, so pass the id as the list holds it.
        /// </summary>
        ContentType GetContentTypeById(List list, string contentTypeId);
        /// <summary>
        /// Gets the content type by id.
        /// </summary>
        /// <param name="contentTypeId">The content type id.</param>
        ContentType GetContentTypeById(string contentTypeId);

        /// <summary>
        /// Gets the content type by id for form urls.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="contentTypeId">The content type id.</param>
        ContentType GetContentTypeByIdForFormUrls(List list, string contentTypeId);

        /// <summary>
        /// Gets the content type by name.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        ContentType GetContentTypeByName(IClientExecutionPlanContext clientExecutionPlanContext);

        /// <summary>
        /// throwException defaults to true. Callers that omit it get an exception for a name the
        /// list does not have, unless they pass false.
        /// </summary>
        ContentType GetContentTypeByName(List list, string contentTypeName, bool throwException = true);

        /// <summary>
        /// Gets the content type by name.
        /// </summary>
        /// <param name="contentTypeName">Name of the content type.</param>
        ContentType GetContentTypeByName(string contentTypeName);

        /// <summary>
        /// Gets the content type by name for form urls.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="contentTypeName">Name of the content type.</param>
        ContentType GetContentTypeByNameForFormUrls(List list, string contentTypeName);

        /// <summary>
        /// Gets the content type by name from loaded list.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="contentTypeName">Name of the content type.</param>
        ContentType GetContentTypeByNameFromLoadedList(List list, string contentTypeName);

        /// <summary>
        /// Gets the content type by name or id.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="contentTypeNameOrId">The content type name or id.</param>
        ContentType GetContentTypeByNameOrId(List list, string contentTypeNameOrId);

        /// <summary>
        /// Gets the content type by name or id.
        /// </summary>
        /// <param name="contentTypeNameOrId">The content type name or id.</param>
        ContentType GetContentTypeByNameOrId(string contentTypeNameOrId);

        /// <summary>
        /// Gets the default content type.
        /// </summary>
        /// <param name="listId">The list id.</param>
        ContentType GetDefaultContentType(Guid listId);
        /// <summary>
        /// This is the list-based form. Compared with the Guid overload, the caller has already
        /// resolved the list.
        /// </summary>
        ContentType GetDefaultContentType(List list);
        /// <summary>
        /// Each retrieval names a ContentType property to load, in the usual CSOM Load expression
        /// form. The params array may be empty.
        /// </summary>
        ContentType GetDefaultContentType(List list, params Expression<Func<ContentType, object>>[] retrievals);

        /// <summary>
        /// Gets the default content type for form urls.
        /// </summary>
        /// <param name="list">The list.</param>
        ContentType GetDefaultContentTypeForFormUrls(List list);

        /// <summary>
        /// Gets the default content type from loaded list.
        /// </summary>
        /// <param name="list">The list.</param>
        ContentType GetDefaultContentTypeFromLoadedList(List list);

        /// <summary>
        /// Gets the field of a content type by <paramref name="titleOrInternalName"/>
        /// </summary>
        /// <param name="contentType">Type of the content.</param>
        /// <param name="titleOrInternalName">Name of the title or internal.</param>
        Field GetField(ContentType contentType, string titleOrInternalName);

        /// <summary>
        /// Gets a field collection of a content type.
        /// </summary>
        /// <param name="contentType">The content type.</param>
        FieldCollection GetFields(ContentType contentType);

        /// <summary>
        /// Gets the form urls of a content type.
        /// </summary>
        Dictionary<string, string> GetFormUrls(ContentType contentType);

        /// <summary>
        /// Gets the list content type by using the content type Id that is in the ExecutionPlanContext dictionary
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        ContentType GetListContentTypeById(IClientExecutionPlanContext clientExecutionPlanContext);

        /// <summary>
        /// Gets the list content type by using the content type Name that is in the ExecutionPlanContext dictionary
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        ContentType GetListContentTypeByName(IClientExecutionPlanContext clientExecutionPlanContext);

        /// <summary>
        /// Gets the list default content type.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        ContentType GetListDefaultContentType(IClientExecutionPlanContext clientExecutionPlanContext);

        /// <summary>
        /// Resets the form URL.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <param name="settingsListTitle">The settings list title.</param>
        void ResetFormUrl(List list, string settingsListTitle);

        /// <summary>
        /// Resets the form urls.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        void ResetFormUrls(IClientExecutionPlanContext clientExecutionPlanContext);

        /// <summary>
        /// Sets the display form URL.
        /// </summary>
        /// <param name="contentType">Type of the content.</param>
        /// <param name="targetFormUrl">The target form URL.</param>
        void SetDisplayFormUrl(ContentType contentType, string targetFormUrl);

        /// <summary>
        /// Sets the edit form URL.
        /// </summary>
        /// <param name="contentType">Type of the content.</param>
        /// <param name="targetFormUrl">The target form URL.</param>
        void SetEditFormUrl(ContentType contentType, string targetFormUrl);

        /// <summary>
        /// Sets the forms URL.
        /// </summary>
        /// <param name="contentType">Type of the content.</param>
        /// <param name="newFormUrl">The new form URL.</param>
        /// <param name="editFormUrl">The edit form URL.</param>
        /// <param name="displayFormUrl">The display form URL.</param>
        /// <param name="baseFormUrl">The base form URL.</param>
        void SetFormsUrl(ContentType contentType, string newFormUrl, string editFormUrl, string displayFormUrl, string baseFormUrl);

        /// <summary>
        /// Sets the new form, edit form and display form urls.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        void SetFormsUrl(IClientExecutionPlanContext clientExecutionPlanContext);

        /// <summary>
        /// The URLs arrive as one XML string rather than as separate arguments. settingsListTitle
        /// has the same role as in ResetFormUrl.
        /// </summary>
        void SetFormsUrl(List list, string formsUrlXml, string settingsListTitle);

        /// <summary>
        /// Sets the form URLS from XML input.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        void SetFormUrlsFromXml(IClientExecutionPlanContext clientExecutionPlanContext);

        /// <summary>
        /// Sets the new form URL.
        /// </summary>
        /// <param name="contentType">Type of the content.</param>
        /// <param name="targetFormUrl">The target form URL.</param>
        void SetNewFormUrl(ContentType contentType, string targetFormUrl);

        /// <summary>
        /// Updates the content type of a list item.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        ContentType UpdateContentType(IClientExecutionPlanContext clientExecutionPlanContext);
        #endregion
    }
}
