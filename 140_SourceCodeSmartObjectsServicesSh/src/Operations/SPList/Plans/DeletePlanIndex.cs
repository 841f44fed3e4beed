using Microsoft.CSharp;
namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans
{
    using System;
    using System.Collections.Generic;
    using ServiceSDK.Objects;
    using SourceCode.SharePoint15.Client;
    using SourceCode.SmartObjects.Services.SharePoint.Properties;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

    /// <summary>
    /// Class that will create an SharePoint execution plan for deleting a list.
    /// </summary>
    public class DeletePlanIndex
    {
        /// <summary>
        /// The input properties
        /// </summary>
        private IList<Property> _inputProperties;

        /// <summary>
        /// The clientContext execution plan context
        /// </summary>
        private ClientExecutionPlanContext _clientExecutionPlanContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeletePlanIndex"/> class.
        /// </summary>
        /// <param name="clientExecutionPlanContext">clientContext execution plan context</param>
        /// <param name="inputProperties">input properties</param>
        public DeletePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            _inputProperties = inputProperties;
            _clientExecutionPlanContext = clientExecutionPlanContext;
        }

        /// <summary>
        /// Create the execution plan to delete the list by id.
        /// </summary>
        /// <returns>List delete execution plan</returns>
        public IExecutionPlan DeleteListByIdExecutionPlan()
        {
            // Id is required and must parse as a Guid; an empty value and a malformed value raise
            // different exceptions.
            var id = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Id.Name);
            if (string.IsNullOrEmpty(id))
            {
                throw new System.ArgumentNullException(PropertyDefinitions.Id.Name);
            }

            // Accepts the standard Guid text forms, with or without braces or hyphens.
            if (!Guid.TryParse(id, out Guid idGuid))
            {
                throw new System.ArgumentException(
                    string.Format(
                        Resources.error_InvalidRequiredInputProperty,
                        PropertyDefinitions.Id.DisplayName
                    )
                );
            }

            dynamic planData = _clientExecutionPlanContext.PlanData;
            // With IgnoreMissingList false, a list that cannot be found is not skipped silently.
            planData.IgnoreMissingList = false;
            // list retrievals for the plan
            var listRetrievals = PropertyRetrievals.GetMinimalListRetrievals();
            // Retrievals are stored in plan data before the read command is created, so the lookup
            // loads only these minimal properties.
            planData.ListRetrievals = listRetrievals;

            var listCommand = ReadCommands.GetListByIdCommand(_clientExecutionPlanContext, idGuid, false, false);
            var deleteCommand = DeleteCommands.DeleteListCommand(_clientExecutionPlanContext, true);

            // Order matters: the read command locates the list and the delete command acts on it,
            // so swapping them leaves nothing to delete.
            var deletePlan = new SPExecutionPlan(_clientExecutionPlanContext)
            {
                Commands =
                {
                    listCommand,
                    deleteCommand
                }
            };

            return deletePlan;
        }

        /// <summary>
        /// Create the execution plan to delete the list.
        /// </summary>
        /// <returns>List delete execution plan</returns>
        public IExecutionPlan DeleteListExecutionPlan()
        {
            var title = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Title.Name);
            // Unlike the by-id path, a missing title raises ArgumentException with a formatted
            // message instead of ArgumentNullException.
            if (string.IsNullOrEmpty(title))
            {
                throw new System.ArgumentException(
                    string.Format(
                        Resources.error_FieldNullorEmpty,
                        PropertyDefinitions.Title.DisplayName
                    )
                );
            }

            dynamic planData = _clientExecutionPlanContext.PlanData;
            // Same rule as the by-id plan: a missing list is not ignored.
            planData.IgnoreMissingList = false;
            // list retrievals for the plan
            var listRetrievals = PropertyRetrievals.GetMinimalListRetrievals();
            planData.ListRetrievals = listRetrievals;

            // Lookup is by title rather than id; the rest of the plan matches
            // DeleteListByIdExecutionPlan.
            var listCommand = ReadCommands.GetListByTitleCommand(_clientExecutionPlanContext, title, false, false);
            var deleteCommand = DeleteCommands.DeleteListCommand(_clientExecutionPlanContext, true);

            var deletePlan = new SPExecutionPlan(_clientExecutionPlanContext)
            {
                Commands =
                {
                    listCommand,
                    deleteCommand
                }
            };

            return deletePlan;
        }
    }
}
