/*
 * Base for executers. It holds the broker and creates one ExecuteHelper per executer, wired to a
 * Salesforce value converter, the first time ExecuteHelper is read.
 */
using System;
using System.Data;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Converters;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Extensions;
using SourceCode.SmartObjects.Services.Helpers.Execute;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.ServiceObjects.Executers
{
    internal abstract class ResourceExecuter
    {
        private readonly Lazy<ExecuteHelper> _executeHelper;
        private readonly Broker _salesforceBroker;

        internal abstract DataTable Execute();

        internal ResourceExecuter(Broker salesforceBroker)
        {
            _salesforceBroker = salesforceBroker;
            // Deferring creation means an executer that never touches results never builds a
            // helper; once it is built, the same helper and its result table are reused.
            _executeHelper = new Lazy<ExecuteHelper>(() => new ExecuteHelper(_salesforceBroker, new SalesforceValueConverter()));
        }

        internal ExecuteHelper ExecuteHelper => _executeHelper.Value;
        internal Broker SalesforceBroker => _salesforceBroker;
        /// <summary>
        /// Fetched from the broker's service on every access rather than cached, so it reflects
        /// whichever service object is being executed at that moment.
        /// </summary>
        internal ServiceObject ServiceObject => SalesforceBroker.Service.GetExecuteServiceObject();
    }
}
