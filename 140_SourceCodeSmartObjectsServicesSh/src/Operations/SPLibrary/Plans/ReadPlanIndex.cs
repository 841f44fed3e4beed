using System.Collections.Generic;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPLibrary.Plans
{
    /// <summary>
    /// Read facade for libraries; several methods swap in library-specific retrievals before
    /// delegating to the list read plans.
    /// </summary>
    public class ReadPlanIndex
    {
        private readonly IList<Property> _inputProperties;
        private readonly ClientExecutionPlanContext _clientExecutionPlanContext;

        public ReadPlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            _inputProperties = inputProperties;
            _clientExecutionPlanContext = clientExecutionPlanContext;
        }
        /// <summary>
        /// This Service method Retrieves all the Document Libraries
        /// </summary>
        /// <returns>
        /// <para>This Service method Retrieves all the Document Libraries</para>
        /// </returns>
        public IExecutionPlan GetLibrariesExecutionPlan()
        {
            // Setting the library retrievals on the shared plan data before delegating makes the
            // list plan load library fields instead of its own defaults.
            _clientExecutionPlanContext.PlanData.ListRetrievals = PropertyRetrievals.GetDefaultLibraryRetrievals();
            // The true argument is passed to the list plan here and in the P and D read; its
            // meaning is defined by the list plan index.
            return new SPList.Plans.ReadPlanIndex(_clientExecutionPlanContext, _inputProperties).GetListsExecutionPlan(true);
        }

        /// <summary>
        ///<para> This Service method Retrieves all the Document Libraries for Performance and Dashboard
        ///</para>
        /// </summary>
        /// <returns>
        /// <para>This Service method Retrieves all the Document Libraries for Performance and Dashboard</para>
        /// </returns>
        public IExecutionPlan GetLibrariesForPAndDExecutionPlan()
        {
            _clientExecutionPlanContext.PlanData.ListRetrievals = PropertyRetrievals.GetDefaultLibraryRetrievals();
            return new SPList.Plans.ReadPlanIndex(_clientExecutionPlanContext, _inputProperties).GetListsForPAndDExecutionPlan(true);
        }

        /// <summary>
        ///<para>
        ///This Service method retrieves the content type through library id
        ///</para>
        /// </summary>
        /// <returns>
        /// <para>This Service method retrieves the content type through library id</para>
        /// </returns>
        public IExecutionPlan GetContentTypesByLibraryIdExecutionPlan()
        {
            // Content type reads leave the retrievals as they are, so they rely on whatever the
            // list plan selects.
            return new SPList.Plans.ReadPlanIndex(_clientExecutionPlanContext, _inputProperties).GetContentTypesByListIdExecutionPlan();
        }

        /// <summary>
        ///<para>
        ///This Service method retrieves the content type through library title
        ///</para>
        /// </summary>
        /// <returns>
        /// <para>This Service method retrieves the content type through library title</para>
        /// </returns>
        public IExecutionPlan GetContentTypesByLibraryTitleExecutionPlan()
        {
            return new SPList.Plans.ReadPlanIndex(_clientExecutionPlanContext, _inputProperties).GetContentTypesByListTitleExecutionPlan();
        }

        /// <summary>
        /// <para>This Service method retrieves if the library is supported or not</para>
        /// </summary>
        /// <returns>
        /// <para>This Service method retrieves if the library is supported or not</para>
        /// </returns>
        public IExecutionPlan IsLibrarySupportedExecutionPlan()
        {
            // No retrievals are set here, so the support check runs with the plan data as it came
            // in.
            return new SPList.Plans.ReadPlanIndex(_clientExecutionPlanContext, _inputProperties).GetIsListSupportedExecutionPlan();
        }

        /// <summary>
        /// This Service method Retrieves the Selected Document Library via Library Id
        /// </summary>
        /// <returns>
        /// <para>This Service method Retrieves the Selected Document Library via Library Id</para>
        /// </returns>
        public IExecutionPlan GetLibraryByIdExecutionPlan()
        {
            // The by-id, by-name and by-title reads all assign the same library retrievals,
            // keeping the returned fields consistent across lookups.
            _clientExecutionPlanContext.PlanData.ListRetrievals = PropertyRetrievals.GetDefaultLibraryRetrievals();
            return new SPList.Plans.ReadPlanIndex(_clientExecutionPlanContext, _inputProperties).GetListByIdExecutionPlan();
        }

        /// <summary>
        ///<para> This Service method Retrieves the Selected Document Library via Library Name
        ///</para>
        /// </summary>
        /// <returns>
        /// <para>This Service method Retrieves the Selected Document Library via Library Name</para>
        /// </returns>
        public IExecutionPlan GetLibraryByNameExecutionPlan()
        {
            _clientExecutionPlanContext.PlanData.ListRetrievals = PropertyRetrievals.GetDefaultLibraryRetrievals();
            return new SPList.Plans.ReadPlanIndex(_clientExecutionPlanContext, _inputProperties).GetListByNameExecutionPlan();
        }

        /// <summary>
        ///<para>
        ///This Service method Retrieves the Selected Document Library via Library Title
        ///</para>
        /// </summary>
        /// <returns>
        /// <para>This Service method Retrieves the Selected Document Library via Library Title</para>
        /// </returns>
        public IExecutionPlan GetLibraryByTitleExecutionPlan()
        {
            _clientExecutionPlanContext.PlanData.ListRetrievals = PropertyRetrievals.GetDefaultLibraryRetrievals();
            return new SPList.Plans.ReadPlanIndex(_clientExecutionPlanContext, _inputProperties).GetListByTitleExecutionPlan();
        }

        /// <summary>
        /// This Service method checks if the Document library exists using its Id
        /// <para>CheckIfLibraryExistsById</para>
        /// </summary>
        public IExecutionPlan CheckIfLibraryExistsByIdMethodExecutionPlan()
        {
            // The existence check does not set retrievals, unlike the library reads above.
            return new SPList.Plans.ReadPlanIndex(_clientExecutionPlanContext, _inputProperties).CheckListExistsByIdExecutionPlan();
        }
    }
}
