/*
 * Turns SmartObject execution inputs into Salesforce request models, and service configuration
 * into REST connection settings. Lead conversion and merge requests read their inputs through the
 * ExecuteHelper. Some inputs are looked up by a plain name such as "Id", others by an enum value
 * resolved through service metadata. Merge ids pass through isValidId before they go into the
 * request. The configuration conversion takes the instance URL and API version from the parent's
 * metadata and the OAuth token from the service authentication.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Config;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Extensions;
using SourceCode.SmartObjects.Services.Helpers.Execute;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Converters
{
    internal static class SalesforceItemConverter
    {
        #region Internal Methods

        /// <summary>
        /// Builds a lead conversion request. Optional account, contact and opportunity name inputs
        /// that come back empty are set to null, so the request carries null rather than "".
        /// OwnerId is passed on as read.
        /// </summary>
        internal static LeadConvertRequest ToLeadConvertRequest(this ExecuteHelper executeHelper)
        {
            var leadConvertRequest = new LeadConvertRequest();
            leadConvertRequest.LeadId = executeHelper.GetInputValue<string>("Id");
            leadConvertRequest.LeadId.ThrowIfNullOrWhiteSpace("Id");
            leadConvertRequest.AccountId = executeHelper.GetInputValue<string>(SObjectServiceObject.PropertyType.AccountId);
            if (string.IsNullOrEmpty(leadConvertRequest.AccountId))
            {
                leadConvertRequest.AccountId = null;
            }

            leadConvertRequest.ContactId = executeHelper.GetInputValue<string>(SObjectServiceObject.PropertyType.ContactId);
            if (string.IsNullOrEmpty(leadConvertRequest.ContactId))
            {
                leadConvertRequest.ContactId = null;
            }

            leadConvertRequest.OpportunityName = executeHelper.GetInputValue<string>(SObjectServiceObject.PropertyType.OpportunityName);
            if (string.IsNullOrEmpty(leadConvertRequest.OpportunityName))
            {
                leadConvertRequest.OpportunityName = null;
            }

            // ConvertedStatus is passed on as read, even when empty. In the next step an absent
            // CreateOpportunity input reads as false, so DoNotCreateOpportunity becomes true and
            // no opportunity is requested.
            leadConvertRequest.ConvertedStatus = executeHelper.GetInputValue<string>(SObjectServiceObject.PropertyType.ConvertedStatus);

            // If CreateOpportunity is false we need DoNotCreateOpportunity to be true.
            leadConvertRequest.DoNotCreateOpportunity = !executeHelper.GetInputValue<bool>(SObjectServiceObject.PropertyType.CreateOpportunity);

            leadConvertRequest.OverwriteLeadSource = executeHelper.GetInputValue<bool>(SObjectServiceObject.PropertyType.OverwriteLeadSource);
            leadConvertRequest.OwnerId = executeHelper.GetInputValue<string>("OwnerId");
            leadConvertRequest.SendNotificationEmail = executeHelper.GetInputValue<bool>(SObjectServiceObject.PropertyType.SendNotificationEmail);
            return leadConvertRequest;
        }

        /// <summary>
        /// Builds a merge request from a master id and one or two ids to merge into it. Id and
        /// MergeId1 are always validated. MergeId2 is optional, so MergeIds ends with one entry, or
        /// with two when MergeId2 is non-empty and valid. Any id that fails validation raises an
        /// exception with the InvalidId resource message.
        /// </summary>
        internal static MergeRequest ToMergeRequest(this ExecuteHelper executeHelper)
        {
            var mergeRequest = new MergeRequest();
            mergeRequest.Id = executeHelper.GetInputValue<string>("Id");

            if (!isValidId(mergeRequest.Id))
            {
                throw new Exception(Properties.Resources.InvalidId);
            }

            mergeRequest.MergeIds = new List<string>();
            var mergeId1 = executeHelper.GetInputValue<string>(SObjectServiceObject.PropertyType.MergeId1);
            if (!isValidId(mergeId1))
            {
                throw new Exception(Properties.Resources.InvalidId);
            }

            mergeRequest.MergeIds.Add(mergeId1);
            var mergeId2 = executeHelper.GetInputValue<string>(SObjectServiceObject.PropertyType.MergeId2);
            if (!string.IsNullOrEmpty(mergeId2))
            {
                if (!isValidId(mergeId2))
                {
                    throw new Exception(Properties.Resources.InvalidId);
                }

                mergeRequest.MergeIds.Add(mergeId2);
            }

            return mergeRequest;
        }

        internal static SalesforceConfig ToSalesforceConfig(this ServiceConfiguration serviceConfiguration)
        {
            // GetValue returns null for missing or blank metadata values, so the URL and version
            // can be null here.
            return new SalesforceConfig
            {
                InstanceUrl = Convert.ToString(serviceConfiguration.Parent.MetaData.GetValue<string>("instanceUrl"), CultureInfo.InvariantCulture),
                RestApiVersion = Convert.ToString(serviceConfiguration.Parent.MetaData.GetValue<string>("apiVersion"), CultureInfo.InvariantCulture),
                OAuthToken = serviceConfiguration.ServiceAuthentication.OAuthToken
            };
        }

        /// <summary>
        /// Accepts only ASCII letters and digits: "001ABC" passes and "001-ABC" fails. An empty
        /// string also passes, because the pattern allows zero characters.
        /// </summary>
        internal static bool isValidId(string id)
        {
            var pattern = @"^[a-zA-Z0-9]*$"; // Alphanumeric
            return Regex.IsMatch(id, pattern);
        }
        #endregion
    }
}
