using System.Collections.Generic;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPLibrary.Plans
{
    /// <summary>
    /// Update facade: every permission, update, content type, recycle and restore operation
    /// delegates unchanged to the list update plans.
    /// </summary>
    public class UpdatePlanIndex
    {
        private readonly IList<Property> _inputProperties;
        private readonly ClientExecutionPlanContext _clientExecutionPlanContext;

        public UpdatePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            _clientExecutionPlanContext = clientExecutionPlanContext;
            _inputProperties = inputProperties;
        }

        /// <summary>
        ///<para>
        ///This Service method Add Permissions to Library by using LibraryId
        ///</para>
        /// </summary>
        /// <returns>
        /// <para>This Service method Add Permissions to Library by using LibraryId</para>
        /// </returns>
        public IExecutionPlan AddUserOrGroupPermissionToLibraryByIdExecutionPlan()
        {
            // Inputs go through as given; the list plan decides which properties identify the user
            // or group.
            return new SPList.Plans.UpdatePlanIndex(_clientExecutionPlanContext, _inputProperties).AddUserOrGroupPermissionToListByIdExecutionPlan();
        }

        /// <summary>
        ///<para>
        ///This Service method Removes Permissions from Library by using LibraryId
        ///</para>
        /// </summary>
        /// <returns>
        /// <para>This Service method Removes Permissions from Library by using LibraryId</para>
        /// </returns>
        public IExecutionPlan RemoveGroupOrUserPermissionFromLibraryByIdExecutionPlan()
        {
            return new SPList.Plans.UpdatePlanIndex(_clientExecutionPlanContext, _inputProperties).RemoveUserOrGroupPermissionFromListByIdExecutionPlan();
        }

        /// <summary>
        ///<para>
        ///This Service method Stops Inheriting Permissions from Parent Library by using LibraryId
        ///</para>
        /// </summary>
        /// <returns>
        /// <para>This Service method Stops Inheriting Permissions from Parent Library by using LibraryId</para>
        /// </returns>
        public IExecutionPlan StopInheritingPermissionOnLibraryByIdExecutionPlan()
        {
            return new SPList.Plans.UpdatePlanIndex(_clientExecutionPlanContext, _inputProperties).StopInheritingPermissionsOnListByIdExecutionPlan();
        }

        /// <summary>
        ///<para> 
        ///This Service method Deletes Unique Permission from Library by using LibraryId
        ///</para>
        /// </summary>
        /// <returns>
        /// <para>This Service method Deletes Unique Permission from Library by using LibraryId</para>
        /// </returns>
        public IExecutionPlan DeleteUniquePermissionFromLibraryByIdExecutionPlan()
        {
            return new SPList.Plans.UpdatePlanIndex(_clientExecutionPlanContext, _inputProperties).DeleteUniquePermissionsFromListByIdExecutionPlan();
        }

        ///<summary>
        ///The method updates the Library
        ///</summary>
        /// <returns>
        /// <para>The method updates the Library </para>
        /// </returns>
        public IExecutionPlan UpdateLibraryExecutionPlan()
        {
            // Both this method and the by-id variant below delegate; they differ only in which
            // list plan is used to locate the library.
            return new SPList.Plans.UpdatePlanIndex(_clientExecutionPlanContext, _inputProperties).UpdateListExecutionPlan();
        }

        ///<summary>
        ///This Service method updates a Library via Library Id
        ///</summary>
        /// <returns>
        /// <para>This Service method updates a Library via Library Id</para>
        /// </returns>
        public IExecutionPlan UpdateLibraryByIdExecutionPlan()
        {
            return new SPList.Plans.UpdatePlanIndex(_clientExecutionPlanContext, _inputProperties).UpdateListByIdExecutionPlan();
        }

        /// <summary>
        ///The method adds content types to a Library
        ///</summary>
        /// <returns>
        /// <para>The method adds content types to a Library</para>
        /// </returns>
        public IExecutionPlan AddContentTypesExecutionPlan()
        {
            return new SPList.Plans.UpdatePlanIndex(_clientExecutionPlanContext, _inputProperties).AddContentTypesExecutionPlan();
        }

        /// <summary>
        ///<para>
        ///This Service method Restores a Recycled Library by using title
        ///</para>
        /// </summary>
        /// <returns>
        /// <para>This Service method Restores a Recycled Library by using title</para>
        /// </returns>
        public IExecutionPlan RestoreLibraryExecutionPlan()
        {
            // Restore goes through the list restore plan, so it locates recycled libraries the
            // same way lists are located.
            return new SPList.Plans.UpdatePlanIndex(_clientExecutionPlanContext, _inputProperties).RestoreListExecutionPlan();
        }

        /// <summary>
        /// This Service method Recycles a Document Library via Library Id
        /// </summary>
        /// <returns>
        /// <para>This Service method Recycles a Document Library via Library Id</para>
        /// </returns>
        public IExecutionPlan RecycleLibraryByIdExecutionPlan()
        {
            return new SPList.Plans.UpdatePlanIndex(_clientExecutionPlanContext, _inputProperties).RecycleListByIdExecutionPlan();
        }

        /// <summary>
        ///<para>
        ///This Service method Recycles a Document Library via Library Title
        ///</para>
        /// </summary>
        /// <returns>
        /// <para>This Service method Recycles a Document Library via Library Title</para>
        /// </returns>
        public IExecutionPlan RecycleLibraryByTitleExecutionPlan()
        {
            return new SPList.Plans.UpdatePlanIndex(_clientExecutionPlanContext, _inputProperties).RecycleListByTitleExecutionPlan();
        }
    }
}
