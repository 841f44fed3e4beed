/*
 * Turns a method name into the execution plan for a SharePoint library operation. Create
 * lowercases the name and picks a read, create, update or delete plan index. It builds that index
 * from the client context and input properties held by the base builder, and returns the one plan
 * the index produces for that method. A name with no matching case throws instead of returning a
 * plan.
 */
using System;
using System.Collections.Generic;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPLibrary.Plans;
using ServiceSDKProperties = SourceCode.SmartObjects.Services.SharePoint.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPLibrary.Builders
{
    class LibraryExecutionPlanBuilder : ExecutionPlanBuilderBase, IExecutionPlanBuilder<IExecutionPlan>
    {
        /// <summary>
        /// Parameters and serviceAssemblyBase go only to the base builder. Create uses neither, so
        /// only the client context and input properties reach the plan indexes.
        /// </summary>
        internal LibraryExecutionPlanBuilder(IClientExecutionPlanContext clientExecutionPlanContext, string methodName, IList<Property> inputProperties, IList<MethodParameter> parameters, ServiceSDK.ServiceAssemblyBase serviceAssemblyBase) :
            base(clientExecutionPlanContext, methodName, inputProperties, parameters, serviceAssemblyBase)
        {

        }

        /// <summary>
        /// Each call builds a new plan index object and then asks it for exactly one plan.
        /// </summary>
        public IExecutionPlan Create()
        {
            // Invariant lowercasing makes the match case-insensitive and independent of culture,
            // so "GetLibraryById" and "GETLIBRARYBYID" both become "getlibrarybyid". Any new case
            // label must be all lowercase or it can never match. A null MethodName throws
            // NullReferenceException before any case is tried.
            switch (MethodName.ToLowerInvariant())
            {
                // The lookups by id or title, the listings, the support and existence checks, and
                // the content type reads all go through ReadPlanIndex.
                case "getlibrarybyid":
                    return new Plans.ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetLibraryByIdExecutionPlan();
                case "getlibrarybytitle":
                    return new Plans.ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetLibraryByTitleExecutionPlan();
                case "getlibraries":
                    return new Plans.ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetLibrariesExecutionPlan();
                case "getlibrariesforpandd":
                    return new Plans.ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetLibrariesForPAndDExecutionPlan();
                case "islibrarysupported":
                    return new Plans.ReadPlanIndex(ClientExecutionPlanContext, InputProperties).IsLibrarySupportedExecutionPlan();
                case "checkiflibraryexistsbyidmethod":
                    return new Plans.ReadPlanIndex(ClientExecutionPlanContext, InputProperties).CheckIfLibraryExistsByIdMethodExecutionPlan();     
                // createlibrary is the only case that goes through CreatePlanIndex.
                case "createlibrary":
                    return new Plans.CreatePlanIndex(ClientExecutionPlanContext, InputProperties).CreateLibraryExecutionPlan();
                case "getcontenttypesbylibraryid":
                    return new Plans.ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetContentTypesByLibraryIdExecutionPlan();
                case "getcontenttypesbylibrarytitle":
                    return new Plans.ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetContentTypesByLibraryTitleExecutionPlan();
                // The permission changes, the updates, and restore and recycle all go through the
                // library UpdatePlanIndex.
                case "addgrouporuserpermissiontolibrarybyid":
                    return new Plans.UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).AddUserOrGroupPermissionToLibraryByIdExecutionPlan();
                case "removegrouporuserpermissionfromlibrarybyid":
                    return new Plans.UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).RemoveGroupOrUserPermissionFromLibraryByIdExecutionPlan();
                case "stopinheritingpermissiononlibrarybyid":
                    return new Plans.UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).StopInheritingPermissionOnLibraryByIdExecutionPlan();
                case "deleteuniquepermissionfromlibrarybyid":
                    return new Plans.UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).DeleteUniquePermissionFromLibraryByIdExecutionPlan();
                // This is the only case that uses the list operations' UpdatePlanIndex. It needs
                // the full namespace because the short Plans prefix in this namespace resolves to
                // the library plans.
                case "addcontenttypes":
                    return new SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).AddContentTypesExecutionPlan();
                case "updatelibrary":
                    return new Plans.UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).UpdateLibraryExecutionPlan();
                case "updatelibrarybyid":
                    return new Plans.UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).UpdateLibraryByIdExecutionPlan();
                // Only the two delete cases use DeletePlanIndex. Recycle and restore are handled
                // as updates.
                case "deletelibrarybytitle":
                    return new Plans.DeletePlanIndex(ClientExecutionPlanContext, InputProperties).DeleteLibraryByTitleExecutionPlan();
                case "deletelibrarybyid":
                    return new Plans.DeletePlanIndex(ClientExecutionPlanContext, InputProperties).DeleteLibraryByIdExecutionPlan();
                case "restorelibrary":
                    return new Plans.UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).RestoreLibraryExecutionPlan();
                case "recyclelibrarybyid":
                    return new Plans.UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).RecycleLibraryByIdExecutionPlan();
                case "recyclelibrarybytitle":
                    return new Plans.UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).RecycleLibraryByTitleExecutionPlan();
                // An unrecognised name throws ArgumentException rather than returning null. Its
                // message is the resource format string with MethodName inserted in its original
                // casing.
                default:
                    throw new ArgumentException(string.Format(ServiceSDKProperties.Resources.error_ExecutionPlanNotFoundForMethod, MethodName));
            }
        }
    }
}
