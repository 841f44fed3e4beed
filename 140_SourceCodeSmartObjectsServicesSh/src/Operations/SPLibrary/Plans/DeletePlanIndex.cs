using System.Collections.Generic;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPLibrary.Plans
{
    /// <summary>
    /// Library delete operations map one-to-one onto the list delete plans; a library is handled as
    /// a list.
    /// </summary>
    public class DeletePlanIndex
    {
        private readonly IList<Property> _inputProperties;
        private readonly ClientExecutionPlanContext _clientExecutionPlanContext;

        public DeletePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            _inputProperties = inputProperties;
            _clientExecutionPlanContext = clientExecutionPlanContext;
        }

        ///<summary>
        ///<para>
        ///Deletes Library By Title Execution Plan
        ///</para>
        /// </summary>
        /// <returns>
        /// <para>Deletes Library By Title Execution Plan</para>
        /// </returns>
        public IExecutionPlan DeleteLibraryByTitleExecutionPlan()
        {
            // Deletion by title shares the generic list delete plan, so title matching follows the
            // list implementation.
            return new SPList.Plans.DeletePlanIndex(_clientExecutionPlanContext, _inputProperties).DeleteListExecutionPlan();
        }

        /// <summary>
        ///<para>
        ///This Service method Deletes a Document Library via Library Id
        ///</para>
        /// </summary>
        /// <returns>
        /// <para>This Service method Deletes a Document Library via Library Id</para>
        /// </returns>
        public IExecutionPlan DeleteLibraryByIdExecutionPlan()
        {
            return new SPList.Plans.DeletePlanIndex(_clientExecutionPlanContext, _inputProperties).DeleteListByIdExecutionPlan();
        }
    }
}
