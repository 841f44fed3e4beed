/*
 * Builds execution plans for reading SharePoint sites, sub-sites and recycle-bin items from a
 * shared client context and the caller's input properties. Each site plan method writes its
 * settings onto the context's PlanData and then creates an SPExecutionPlan over that same context,
 * holding one command from ReadCommands. PlanData is filled in before the command is created.
 * Every method changes the same context, so flags set by one call, such as
 * ReturnActivatedSitesOnly or IgnoreMissingSubSite, stay on PlanData for any later plan built from
 * it. Recycle-bin reads are handed to a separate plan index.
 */
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.System.GenericsExtensions;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.SharePoint.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSite.Plans
{
    public class ReadPlanIndex
    {
        #region Private Variables
        /// <summary>
        /// Input properties from the caller. They are read for boolean flags and turned into search
        /// query fields.
        /// </summary>
        private IList<Property> _inputProperties;
        /// <summary>
        /// Context shared by every plan this instance builds. Each method writes to its PlanData in
        /// place.
        /// </summary>
        private ClientExecutionPlanContext _clientExecutionPlanContext;
        #endregion Private Variables

        #region Constructors
        public ReadPlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            _inputProperties = inputProperties;
            _clientExecutionPlanContext = clientExecutionPlanContext;
        }
        #endregion Constructors

        #region Public Methods

        public IExecutionPlan GetSubSitesExecutionPlan()
        {
            // Initialize properties
            var returnActivatedSitesOnly = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.ReturnActivatedSitesOnly.Name, _inputProperties, false);
            // Query fields come from the search properties. Unlike the single sub-site plan, this
            // method does not check for an empty result.
            var searchPropertiesTuple = _inputProperties.GetQueryFieldsFromSearchProperties();
            // Construct the plan
            var executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);
            {
                // Load methods and properties
                _clientExecutionPlanContext.PlanData.WebRetrievals = PropertyRetrievals.GetDefaultWebRetrievals();
                // Stored on the plan data before the sub-sites command is created; that command is
                // given this same context. If the input does not supply a value, false is passed
                // as the default.
                _clientExecutionPlanContext.PlanData.ReturnActivatedSitesOnly = returnActivatedSitesOnly;
                _clientExecutionPlanContext.PlanData.ForceCaseSensitivityRerun = true;
                var command = ReadCommands.GetSubSitesCommand(_clientExecutionPlanContext, searchPropertiesTuple, true);
                // Finalize the plan
                executionPlan.Commands.Add(command);
                executionPlan.ClientExecutionPlanContext = _clientExecutionPlanContext;
            }
            // Return the constructed plan
            return executionPlan;
        }

        public IExecutionPlan GetWebExecutionPlan()
        {
            // Initialize properties
            ClientExecutionPlanContext executionPlanContext = _clientExecutionPlanContext;
            // PlanData is typed dynamic here, so the WebRetrievals assignment below is bound at
            // run time.
            dynamic executionPlanData = executionPlanContext.PlanData;
            // Construct the plan
            executionPlanData.WebRetrievals = PropertyRetrievals.GetDefaultWebRetrievals();
            SPExecutionPlan executionPlan = new SPExecutionPlan(executionPlanContext);
            executionPlan.Commands.Add(ReadCommands.GetSiteCommand(_clientExecutionPlanContext, false, true));
            // Return the constructed plan
            return executionPlan;
        }

        public IExecutionPlan GetWebsExecutionPlan()
        {
            // Initialize properties
            ClientExecutionPlanContext executionPlanContext = _clientExecutionPlanContext;
            dynamic executionPlanData = executionPlanContext.PlanData;
            // Construct the plan
            executionPlanData.WebRetrievals = PropertyRetrievals.GetDefaultWebsRetrievals();
            SPExecutionPlan executionPlan = new SPExecutionPlan(executionPlanContext);
            executionPlan.Commands.Add(ReadCommands.GetSitesCommand(_clientExecutionPlanContext, false, true));
            // Return the constructed plan
            return executionPlan;
        }

        public IExecutionPlan GetSubSiteExecutionPlan()
        {
            // Initialize properties
            var ignoreMissingSubSite = ServiceObjectHelper.GetPropertyValue(PropertyDefinitions.IgnoreMissingSubSite.Name, _inputProperties, false);
            List<QueryField> queryFields = _inputProperties.GetQueryFieldsFromSearchProperties();

            // Looking up one sub-site needs at least one search value. With none, an
            // ArgumentException is thrown before the context's PlanData is changed.
            if (!queryFields.Any())
            {
                throw new System.ArgumentException(Resources.error_SpecifyAtLeastOne);
            }

            // Construct the plan
            var executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);
            {
                // Load methods and properties
                var executionPlanData = _clientExecutionPlanContext.PlanData;
                executionPlanData.WebRetrievals = PropertyRetrievals.GetDefaultWebRetrievals();
                // Kept on PlanData for the command built below, which is given this same context.
                // False is the default when the input does not set it.
                executionPlanData.IgnoreMissingSubSite = ignoreMissingSubSite;
                executionPlanData.ForceCaseSensitivityRerun = true;
                var command = ReadCommands.GetSubSitesCommand(_clientExecutionPlanContext, queryFields, true);
                // Finalize the plan
                executionPlan.Commands.Add(command);
                executionPlan.ClientExecutionPlanContext = _clientExecutionPlanContext;
            }
            // Return the constructed plan
            return executionPlan;
        }

        public IExecutionPlan GetRecycleBinItemsExecutionPlan()
        {
            // Delegates to the recycle-bin plan index with the same context and inputs. Its plan
            // therefore works on this instance's PlanData.
            var plan = new SPRecycleBin.Plans.ReadPlanIndex(_clientExecutionPlanContext, _inputProperties);

            return plan.GetRecycleBinItemsExecutionPlan();
        }
        #endregion Public Methods
    }
}
