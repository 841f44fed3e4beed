/*
 * Builds client commands that read SharePoint content type data through the CSOM content type
 * functions. Each method creates a RunResultQuery delegate and wraps it in an SPClientCommand,
 * together with the shared execution plan context and the isTerminal flag. The single-content-type
 * lookup writes the list ID, the field retrievals and either an ID or a name into the plan's
 * dynamic data, and the chosen function reads them from there.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint.Properties.Parsers;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Enumerations;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceObjects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using CSOMReadCommands = SourceCode.SmartObjects.Services.SharePoint.Operations.Client.SPLists.Plans.ReadCommands;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPContentTypes.Plans
{
    public static class ReadCommands
    {
        public static SPClientCommand GetContentTypeByNameOrId(ClientExecutionPlanContext clientExecutionPlanContext, string contentTypeNameOrId, Guid listId, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            // The list ID is stored on the plan data before any query runs, so the lookup
            // functions can find the list that owns the content type.
            planData.ListId = listId;

            // Get default Content Type Retrievals
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ContentTypeRetrievals"))
            {
                Expression<Func<Microsoft.SharePoint.Client.ContentType, object>>[] contentTypeRetrievals = PropertyRetrievals.GetDefaultContentTypetRetrievals();
                planData.ContentTypeRetrievals = contentTypeRetrievals;
            }

            ContentTypeFunctions contentTypeFunctions = new ContentTypeFunctions();
            Delegate deg;

            // SharePoint content type IDs for item-based types begin with 0x01, so such strings
            // are looked up by ID, ignoring case. For example, "0x0101…" is used as an ID and
            // "Document" as a name. A null or empty value takes the name branch and is stored as
            // the name.
            if (!string.IsNullOrEmpty(contentTypeNameOrId) && contentTypeNameOrId.StartsWith("0x01", StringComparison.OrdinalIgnoreCase))
            {
                planData.ContentTypeId = contentTypeNameOrId;
                deg = new RunResultQuery<Microsoft.SharePoint.Client.ContentType>(contentTypeFunctions.GetContentTypeById);
            }
            else
            {
                planData.ContentTypeName = contentTypeNameOrId;
                deg = new RunResultQuery<Microsoft.SharePoint.Client.ContentType>(contentTypeFunctions.GetContentTypeByName);
            }

            // Only one of ContentTypeId or ContentTypeName is set by this call, and it matches the
            // function the delegate points to.
            return new SPClientCommand(isTerminal, deg, clientExecutionPlanContext);
        }

        internal static SPClientCommand GetClientSideComponentProperties(SourceCode.SharePoint15.Client.ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            var planData = clientExecutionPlanContext.PlanData;
            RunResultQuery<Dictionary<string, string>> csomQuery;

            ContentTypeFunctions contentTypeFunctions = new ContentTypeFunctions();
            // The query returns a string-to-string dictionary and gets no parameters from this
            // method. Whatever it needs must already be in the plan context when the command runs.
            csomQuery = new RunResultQuery<Dictionary<string, string>>(contentTypeFunctions.GetClientSideComponentProperties);

            return new SPClientCommand(isTerminal, csomQuery, clientExecutionPlanContext);

        }
    }
}
