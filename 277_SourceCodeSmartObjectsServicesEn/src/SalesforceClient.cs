/*
 * Builds a Salesforce client from one config object by creating an Apex, describe, picklist and
 * SObject manager up front and exposing each one through a read-only property.
 */
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Config;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Managers;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce
{
    internal class SalesforceClient
    {
        private readonly SalesforceConfig _salesforceConfig;

        /// <summary>
        /// Initializes a new instance of the SalesforceClient class
        /// </summary>
        /// <param name="salesforceConfig">Config file</param>
        internal SalesforceClient(SalesforceConfig salesforceConfig)
        {
            salesforceConfig.ThrowIfNull("salesforceConfig");

            _salesforceConfig = salesforceConfig;

            // The managers are created once, here, and all four are handed the same config object;
            // their setters are private, so nothing outside this class replaces them afterwards.
            InitManagers();
        }

        internal SalesforceApexManager ApexManager { get; private set; }

        internal SalesforceDescribeManager DescribeManager { get; private set; }

        internal SalesforcePicklistManager PicklistManager { get; private set; }

        internal SalesforceSObjectManager SObjectManager { get; private set; }

        private void InitManagers()
        {
            ApexManager = new SalesforceApexManager(_salesforceConfig);
            DescribeManager = new SalesforceDescribeManager(_salesforceConfig);
            PicklistManager = new SalesforcePicklistManager(_salesforceConfig);
            SObjectManager = new SalesforceSObjectManager(_salesforceConfig);
        }
    }
}
