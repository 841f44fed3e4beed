/*
 * Copies SharePoint workflow values into a caller-supplied parameter dictionary: one method reads
 * the workflow start type from the input data, the other reads the setting id and SP user from the
 * page query string and the event receiver URL from application settings.
 */
using System.Collections.Generic;
using System.Security.Principal;
using System.Web;
using System.Web.UI;

namespace SourceCode.WebDesigner.Framework.Forms.SharePoint15
{
    using System.Configuration;

    internal static class Methods
    {
        /// <summary>
        /// Dictionary.Add throws if WorkflowStartType is already a key, so call this once per
        /// parameters dictionary.
        /// </summary>
        internal static void CollectDesignerAddinsForSharePoint(Page page, Dictionary<string, string> parameters, string inputData)
        {
            string workflowStartType = Helpers.ReadInputData(inputData, "WorkflowStartType");
            if (!string.IsNullOrEmpty(workflowStartType))
            {
                parameters.Add("WorkflowStartType", workflowStartType);
            }
        }

        internal static void CollectDesignerDataForSharePoint(Page page, Dictionary<string, string> parameters, string hostServerConnectionString)
        {
            const string queryParameterSettingID = "SettingId";
            const string queryParameterSPUser = "SPUser";

            string sharePointWorkflowSettingsId = page.Request.QueryString[queryParameterSettingID];
            if (!string.IsNullOrEmpty(sharePointWorkflowSettingsId))
            {
                parameters.Add("SharePointWorkflowSettingsId", sharePointWorkflowSettingsId);
            }

            // pass event receiver URL from the app settings
            string sharePointEventReceiverURL = ConfigurationManager.AppSettings["SharePointEventReceiverURL"];
            // Only null is skipped here, so an empty app setting is still passed on, unlike the
            // setting id, where empty strings are also skipped.
            if (sharePointEventReceiverURL != null)
            {
                parameters.Add("SharePointEventReceiverURL", sharePointEventReceiverURL);
            }

            // pass SPUser from the query string
            string spUser = page.Request.QueryString[queryParameterSPUser];
            // An empty SPUser query value is likewise added; only a missing one is skipped.
            if (spUser != null)
            {
                parameters.Add("SPUser", spUser);
            }
        }
    }
}
