/*
 * Builds the shared plan data for SharePoint list item operations by resolving the target list's
 * id, site-relative URL, name, base type, content type and folder, and writing each onto the
 * context's dynamic PlanData object. A list id passed as a dynamic method parameter takes
 * precedence over the service's configured ListId, and only then is the list looked up to read its
 * name. Folder input becomes a server-relative folder URL whose shape depends on whether the list
 * is a document library. Derived plans share the protected fields and can override how the list
 * name is read.
 */
namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans
{
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using Microsoft.SharePoint.Client;
    using SourceCode.SharePoint15.Client;
    using SourceCode.SharePoint15.Client.CSOMFunctions;
    using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
    using ListFunctions = SourceCode.SharePoint15.Client.CSOMFunctions.ListFunctions;

    public abstract class SPListItemPlanBase
    {
        protected Service ServiceProperties;
        protected IList<Property> InputProperties;
        protected ClientExecutionPlanContext ClientExecutionPlanContext;
        protected IList<MethodParameter> Parameters;

        protected SPListItemPlanBase(ClientExecutionPlanContext clientExecutionPlanContext, Service serviceProperties, IList<Property> inputProperties, IList<MethodParameter> parameters)
            : this(clientExecutionPlanContext, serviceProperties, inputProperties, parameters, null)
        {
        }

        /// <summary>
        /// The listFunctions argument allows a list lookup to be supplied; when null, one built on
        /// the context's client context is created, and only if the list id is dynamic.
        /// </summary>
        protected SPListItemPlanBase(ClientExecutionPlanContext clientExecutionPlanContext, Service serviceProperties, IList<Property> inputProperties, IList<MethodParameter> parameters, IListFunctions listFunctions)
        {
            this.ServiceProperties = serviceProperties;
            this.InputProperties = inputProperties;
            this.ClientExecutionPlanContext = clientExecutionPlanContext;
            this.Parameters = parameters;

            dynamic planContext = this.ClientExecutionPlanContext.PlanData;

            // 1. Gather necessary variables and initialize overrides

            // 1.1. ListId
            Guid listId = RuntimeHelper.GetDynamicParameterListId(this.Parameters);

            // An empty GUID from the parameters means no dynamic list was requested, so the
            // service's configured ListId is used instead.
            var isDynamic = listId != Guid.Empty;
            if (!isDynamic)
            {
                var serviceListId = this.ServiceProperties["ListId"];
                if (serviceListId != null)
                {
                    Guid.TryParse(serviceListId.ToString(), out listId);
                }
                else
                {
                    // A missing configured ListId is fatal because every later step needs a list
                    // to target.
                    throw new ArgumentException("ListId");
                }
            }

            planContext.ListId = listId;

            // 1.2.1. RelativeSiteUrl
            var dynSiteUrl = RuntimeHelper.GetDynamicParameterSiteUrl(this.Parameters);
            if (!string.IsNullOrWhiteSpace(dynSiteUrl))
            {
                var url = new Uri(dynSiteUrl);
                planContext.RelativeSiteUrl = Uri.UnescapeDataString(url.AbsolutePath);
            }
            else
            {
                var relativeSiteUrl = this.ServiceProperties["RelativeSiteUrl"].ToString();
                planContext.RelativeSiteUrl = relativeSiteUrl;
            }

            // 1.2.2. ListName
            // 1.2.3. IsDynamicListId
            if (isDynamic)
            {
                if (listFunctions == null)
                {
                    listFunctions = new ListFunctions(this.ClientExecutionPlanContext.Context);
                }

                List list = listFunctions.GetListById(listId);
                // For a dynamic list the name comes from its root folder, which is the URL segment
                // used in the folder paths built below; a null list or root folder yields a null
                // name.
                planContext.ListName = this.GetListName(list);
                planContext.IsDynamicListId = true;
            }
            else
            {
                planContext.ListName = this.ServiceProperties["ListName"];
                planContext.IsDynamicListId = false;
            }

            // 1.3. BaseType
            var serviceBaseType = this.ServiceProperties["BaseType"];
            var baseType = BaseType.None;
            // ListBaseType is set only when the configured value parses as a BaseType; the local
            // baseType still drives the folder branch below.
            if (serviceBaseType != null && Enum.TryParse(serviceBaseType.ToString(), out baseType))
            {
                planContext.ListBaseType = baseType;
            }

            // 1.4. ContentTypeId
            var contentTypeId = this.ServiceProperties["ContentTypeId"];
            // A null or empty content type id leaves ContentTypeId unset on the plan data.
            if (!string.IsNullOrEmpty(contentTypeId == null ? string.Empty : contentTypeId.ToString()))
            {
                planContext.ContentTypeId = contentTypeId;
            }

            // 1.5. Folder
            this.ClientExecutionPlanContext.PlanData = (ExpandoObject)planContext;
            string folder = this.InputProperties.GetFolderValue();

            // http://{siteurl}/sites/testdemo/lists/ATLib/My%20Folder%202
            planContext.Folder = folder;

            if (!string.IsNullOrEmpty(folder))
            {
                // CSOM version does not include "/"
                if (folder.StartsWith("/"))
                {
                    // TrimStart removes every leading slash, so "//My Folder" becomes "My Folder"
                    // before it is joined into a path.
                    folder = folder.TrimStart('/');
                }

                // For example, RelativeSiteUrl "/", ListName "ATLib" and folder "A/B" give
                // "/ATLib/A/B", since a root site URL is replaced by an empty string to avoid a
                // double slash.
                if (baseType == BaseType.DocumentLibrary)
                {
                    // Change Folder value for Document Libraries to a full folder path because we should be able to create subfolders
                    //  RELATIVE
                    //  RelativeSiteUrl  = /sites/testdemo
                    //  ListName         = ATLib
                    //  Folder           = MyFolder
                    //  FolderUrlCombined= /sites/testdemo/ATLib/MyFolder
                    string relativeSiteUrl = planContext.RelativeSiteUrl == "/" ? string.Empty : planContext.RelativeSiteUrl;
                    string folderUrlCombined = $"{relativeSiteUrl}/{planContext.ListName}/{folder}";
                    planContext.FolderServerRelativeUrl = folderUrlCombined;
                }
                else
                {
                    // BaseType.GenericList
                    // Lists are stored below the "lists" folder of the site
                    string relativeSiteUrl = planContext.RelativeSiteUrl == "/" ? string.Empty : planContext.RelativeSiteUrl;
                    // Any base type other than a document library takes this path, e.g.
                    // "/sites/testdemo" with list "Tasks" and folder "F1" gives
                    // "/sites/testdemo/lists/Tasks/F1".
                    string folderUrlCombined = $"{relativeSiteUrl}/{"lists"}/{planContext.ListName}/{folder}";
                    planContext.FolderServerRelativeUrl = folderUrlCombined;
                }
            }
            else
            {
                // An empty string here signals that no folder was given, so the item targets the
                // list itself.
                planContext.FolderServerRelativeUrl = string.Empty;
            }
        }

        /// <summary>
        /// Derived plans can override this to take the list name from another property of the list.
        /// </summary>
        protected virtual string GetListName(List list)
        {
            return list?.RootFolder?.Name;
        }
    }
}
