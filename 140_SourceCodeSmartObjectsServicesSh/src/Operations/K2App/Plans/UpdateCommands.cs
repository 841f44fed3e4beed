/*
 * Builds SPClientCommand objects for a SharePoint execution plan, each pairing a RunVoidQuery
 * delegate with the shared ClientExecutionPlanContext. The factory methods write their inputs into
 * the context's dynamic PlanData when the command is built. The delegates read and write that same
 * PlanData when they later run, so one command can use values such as ListItems or TargetListItem
 * that an earlier one stored. The web part helpers map the two supported names to a display name
 * and a content link, and throw for any other name.
 */
using System;
using System.Dynamic;
using System.Globalization;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using Microsoft.SharePoint.Client;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Dynamic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.K2App.Plans
{
    public class UpdateCommands
    {
        /// <summary>
        /// DisplayName and ContentLink are computed while the command is built, so an unsupported
        /// name or empty URL throws before any command exists.
        /// </summary>
        internal static SPClientCommand UploadK2WebPartCommand(ClientExecutionPlanContext clientExecutionPlanContext, string name, string k2AppSiteUrl, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            planData.Name = name;
            planData.DisplayName = GetK2WebPartDisplayName(name);
            planData.ContentLink = GetK2WebPartContentLink(clientExecutionPlanContext.Context.SiteUrl, k2AppSiteUrl, name);

            // This branch runs only when PlanData has an IsChained property, and it then also
            // reads ChainPosition and UploadK2WebPartChain from PlanData.
            if (clientExecutionPlanContext.PropertyExistsInPlanData("IsChained"))
            {
                // Wire into chained context for getting UploadK2WebPartChain's new Id
                int chainPosition = planData.ChainPosition;
                SPClientCommandChain chain = planData.UploadK2WebPartChain;
                dynamic planDataPassThroughProperties = ((ExpandoObject)planData).Clone();
                chain.ChainedCommands.Add(chainPosition, planDataPassThroughProperties);
            }

            RunVoidQuery commandFunction = new WebPartFunctions().UploadK2WebPart;
            return new SPClientCommand(isTerminal, commandFunction, clientExecutionPlanContext);
        }

        internal static SPClientCommand GetSpecificListItemCommand(ClientExecutionPlanContext clientExecutionPlanContext, string k2Url, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            RunVoidQuery commandFunction = GetSpecificListItem;

            return new SPClientCommand(isTerminal, commandFunction, clientExecutionPlanContext);

            // This local function captures planData and k2Url and runs only when the command
            // executes, so ListItems must already be in PlanData by then. Its planContext
            // parameter is not used.
            void GetSpecificListItem(IClientExecutionPlanContext planContext)
            {
                var listItems = (ListItemCollection)planData.ListItems;

                // The K2URL text must match exactly with ordinal, case-sensitive comparison. The
                // first matching item wins, and TargetListItem becomes null when no item matches.
                var targetListItem = listItems.FirstOrDefault(li => li["K2URL"].ToString().Equals(k2Url));
                planData.TargetListItem = targetListItem;
            }
        }

        internal static SPClientCommand EnsureDefaultValueCommand(ClientExecutionPlanContext clientExecutionPlanContext, string defaultServer, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            // The lambda parameter is the plan context and is not read; the value used comes from
            // the captured defaultServer string.
            RunVoidQuery commandFunction = DefaultServer =>
            {
                bool ensuredDefaultValue;
                // An empty list forces true. Otherwise defaultServer is parsed: "True" or "false"
                // in any casing parse, while null, empty or other text leave false.
                if (((ListItemCollection)planData.ListItems).Count == 0)
                {
                    ensuredDefaultValue = true;
                }
                else
                {
                    bool.TryParse(defaultServer, out ensuredDefaultValue);
                }

                // When calling a SPCRUD create operation, the create operation
                // will call the GetList operation and that operation will update
                // the EnsuredDefaultValue to the actual value that's present in the SPList,
                // if the creation of an item was a successful.
                ListItem listItem = planData.TargetListItem;
                // When defaultServer is empty and a target item was found, that item's Default
                // column overrides the earlier result. For example, a non-empty list,
                // defaultServer "" and Default "True" give true. An empty list with no target item
                // stays true.
                if (listItem != null && string.IsNullOrEmpty(defaultServer))
                {
                    bool.TryParse(Convert.ToString(listItem["Default"], CultureInfo.InvariantCulture), out ensuredDefaultValue);
                }

                planData.EnsuredDefaultServer = ensuredDefaultValue;
            };

            return new SPClientCommand(isTerminal, commandFunction, clientExecutionPlanContext);
        }

        internal static SPClientCommand CreateOrUpdateK2ListItemCollectionCommand(ClientExecutionPlanContext clientExecutionPlanContext, string listTitle, string identifierField, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            // The list title and identifier field are stored for CreateOrUpdateListItemCollection
            // to read from PlanData when the command runs.
            planData.CreateOrUpdateListTitle = listTitle;
            planData.IdentifierField = identifierField;

            ListItemFunctions listItemFunctions = new ListItemFunctions();
            RunVoidQuery commandFunction = listItemFunctions.CreateOrUpdateListItemCollection;

            return new SPClientCommand(isTerminal, commandFunction, clientExecutionPlanContext);
        }

        private static string GetK2WebPartDisplayName(string name)
        {
            // Null or empty throws ArgumentNullException. Any name other than the two cases throws
            // NotImplementedException with the name in its message.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            switch (name)
            {
                case "K2 Worklist":
                    return Resources.label_K2WorkListWebPartDisplayName;
                case "K2 SmartForms Viewer":
                    return Resources.label_K2FormViewerWebPartDisplayName;
                default:
                    throw new NotImplementedException(string.Format(CultureInfo.InvariantCulture, Resources.error_K2WebPartNotExists, name));
            }
        }

        private static string GetK2WebPartContentLink(string siteUrl, string k2AppSiteUrl, string name)
        {
            if (string.IsNullOrEmpty(siteUrl))
            {
                throw new ArgumentNullException(nameof(siteUrl));
            }

            if (string.IsNullOrEmpty(k2AppSiteUrl))
            {
                throw new ArgumentNullException(nameof(k2AppSiteUrl));
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            // We used to build the web part content link based on display name, but that is problematic because
            // the new K2 web parts appear with some special characters in the display name that are not valid
            // URL encoding (e.g. non-breaking spaces).
            switch (name)
            {
                case "K2 Worklist":
                    // TrimEnd keeps a base URL ending in "/" from producing "//" before "Pages".
                    // siteUrl is inserted as given, the separators are written as "&amp;"
                    // entities, and _WPQ_ and _WPID_ stay as literal tokens in the link.
                    return string.Format(CultureInfo.InvariantCulture, "{0}/{1}?SPSiteURL={2}&amp;WPQ=_WPQ_&amp;WPID=_WPID_", k2AppSiteUrl.TrimEnd('/'), "Pages/WorklistAppPart.aspx", siteUrl);
                case "K2 SmartForms Viewer":
                    // Same pattern as the worklist link, but pointing at the form viewer page.
                    return string.Format(CultureInfo.InvariantCulture, "{0}/{1}?SPSiteURL={2}&amp;WPQ=_WPQ_&amp;WPID=_WPID_", k2AppSiteUrl.TrimEnd('/'), "Pages/FormViewerAppPart.aspx", siteUrl);
                default:
                    throw new NotImplementedException(string.Format(CultureInfo.InvariantCulture, Resources.error_K2WebPartNotExists, name));
            }
        }
    }
}
