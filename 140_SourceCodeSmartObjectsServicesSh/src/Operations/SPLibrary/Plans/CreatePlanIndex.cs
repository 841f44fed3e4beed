/*
 * Builds the execution plan that creates a document library by reusing the list creation plan.
 * Before delegating, it copies the optional UseExistingLibrary flag from the input properties into
 * the shared plan data. The list plan then works from that same data.
 */
using System.Collections.Generic;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPLibrary.Plans
{
    public class CreatePlanIndex
    {
        private readonly IList<Property> _inputProperties;
        private readonly ClientExecutionPlanContext _clientExecutionPlanContext;

        public CreatePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            _clientExecutionPlanContext = clientExecutionPlanContext;
            _inputProperties = inputProperties;
        }

        ///<summary>
        ///<para>
        ///Creates Library Execution Plan
        ///</para>
        /// </summary>
        /// <returns>
        /// <para>Creates Library Execution Plan</para>
        /// </returns>
        public IExecutionPlan CreateLibraryExecutionPlan()
        {
            var useExistingLibrary =
                _inputProperties.GetPropertyBoolValue(
                    SharePoint15.Common.Models.Definitions.Properties.PropertyDefinitions.UseExistingLibrary.Name);
            // The flag is copied only when the input yields a value; a null result leaves whatever
            // PlanData already holds.
            if (useExistingLibrary != null)
            {
                _clientExecutionPlanContext.PlanData.UseExistingLibrary = useExistingLibrary;
            }

            // The list CreatePlanIndex gets the same context and input properties, so its plan
            // reads the PlanData value just set.
            return new SPList.Plans.CreatePlanIndex(_clientExecutionPlanContext, _inputProperties).CreateListExecutionPlan();
        }
    }
}
