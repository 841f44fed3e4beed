using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.System.GenericsExtensions;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPTaxonomyField.Plans
{
    /// <summary>
    /// Generates a plan for any list read.
    /// </summary>
    internal class ReadPlanIndex
    {
        private IList<Property> _inputProperties;
        private ClientExecutionPlanContext _clientExecutionPlanContext;
        private SourceCode.SmartObjects.Services.ServiceSDK.Objects.Service _serviceProperties;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReadPlanIndex" /> class.
        /// </summary>
        /// <param name="clientExecutionPlanContext">The client execution plan context.</param>
        /// <param name="serviceProperties">The service properties.</param>
        /// <param name="inputProperties">The input properties.</param>
        public ReadPlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, SourceCode.SmartObjects.Services.ServiceSDK.Objects.Service serviceProperties, IList<Property> inputProperties)
        {
            _inputProperties = inputProperties;
            _clientExecutionPlanContext = clientExecutionPlanContext;
            _serviceProperties = serviceProperties;
        }

        /// <summary>
        /// Gets all terms in term set plan.
        /// </summary>
        public IExecutionPlan GetAllChildTermsInTermSetPlan()
        {
            // The search properties are read from the inputs first and stored in the plan data
            // below as SearchProps.
            List<QueryField> searchProps = _inputProperties.GetQueryFieldsFromSearchProperties();

            // The term set id is read from the service property named termsetid, with an empty
            // string when it is not set.
            string termstoreid = _serviceProperties.GetServicePropertyValue("termsetid", String.Empty);
            string taxsspid = _serviceProperties.GetServicePropertyValue("SspId", String.Empty);

            Guid termSetId;
            // A value that is not a GUID is skipped quietly and no TermSetId is set; no error is
            // raised here.
            if (Guid.TryParse(termstoreid, out termSetId))
            {
                _clientExecutionPlanContext.PlanData.TermSetId = termSetId;
            }

            Guid sspId;
            // In the same way, an unparseable SspId leaves TermStoreId unset.
            if (Guid.TryParse(taxsspid, out sspId))
            {
                _clientExecutionPlanContext.PlanData.TermStoreId = sspId;
            }


            //Add query params to PlanData
            _clientExecutionPlanContext.PlanData.SearchProps = searchProps;

            // The plan wraps the same context object, so data added to it after this line is still
            // seen when the plan runs.
            var plan = new SPExecutionPlan(_clientExecutionPlanContext);

            //Add default term retrievals to PlanData
            _clientExecutionPlanContext.PlanData.TermsRetrievals = PropertyRetrievals.GetDefaultTermRetrievals();

            //Get all terms in the term set
            var cmd = ReadCommands.GetAllTermsInTermSetCommand(_clientExecutionPlanContext, true);
            // This is the only command, and it is marked terminal.
            plan.Commands.Add(cmd);

            return plan;
        }
    }
}
