/*
 * Chooses the execution plan for a SharePoint site broker method. Create switches on the method
 * name held by the base builder. It passes the shared client execution plan context and the input
 * properties to a new read, update, create or delete plan index, and returns the plan that index
 * builds. No plan is cached, because every call constructs a fresh index. A name with no matching
 * case, including a null name, ends in an ArgumentException.
 */
using System;
using System.Collections.Generic;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPSite.Plans;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSite.Builders
{
    /// <summary>
    /// Build Sharepoint Site ExecutionPlan.
    /// </summary>
    internal class SiteExecutionPlanBuilder
        : ExecutionPlanBuilderBase, IExecutionPlanBuilder<IExecutionPlan>
    {
        /// <summary>
        /// Every argument goes straight to the base builder. Create later reads the method name,
        /// plan context and input properties back from there; this class itself never uses the
        /// parameters or the service assembly.
        /// </summary>
        internal SiteExecutionPlanBuilder(
            IClientExecutionPlanContext clientExecutionPlanContext,
            string methodName,
            IList<Property> inputProperties,
            IList<MethodParameter> parameters,
            ServiceSDK.ServiceAssemblyBase serviceAssemblyBase)
            : base(
            clientExecutionPlanContext,
            methodName,
            inputProperties,
            parameters,
            serviceAssemblyBase)
        {
        }

        /// <summary>
        /// Case labels are matched with ordinal, case-sensitive string equality, so "getsite" does
        /// not match "GetSite" and falls through to the default error.
        /// </summary>
        public IExecutionPlan Create()
        {
            // Create the query to return the required Site Data
            switch (this.MethodName)
            {
                // The read cases (GetSubSites, GetSubSite, GetSite, GetSites and
                // GetRecycleBinItems) each build a ReadPlanIndex from the same inputs and differ
                // only in which plan method they call on it.
                case "GetSubSites":
                    {
                        var readPlanIndex = new ReadPlanIndex(this.ClientExecutionPlanContext, this.InputProperties);
                        var getSubSitesExecutionPlan = readPlanIndex.GetSubSitesExecutionPlan();
                        return getSubSitesExecutionPlan;
                    }

                case "GetSubSite":
                    {
                        var getSubSiteExecutionPlan = new ReadPlanIndex(this.ClientExecutionPlanContext, this.InputProperties).GetSubSiteExecutionPlan();
                        return getSubSiteExecutionPlan;
                    }

                case "GetSite":
                    {
                        var getSiteExecutionPlan = new ReadPlanIndex(this.ClientExecutionPlanContext, this.InputProperties).GetWebExecutionPlan();
                        return getSiteExecutionPlan;
                    }

                case "GetSites":
                    {
                        var getSitesExecutionPlan = new ReadPlanIndex(this.ClientExecutionPlanContext, this.InputProperties).GetWebsExecutionPlan();
                        return getSitesExecutionPlan;
                    }

                // The four permission cases and UpdateSite all build an UpdatePlanIndex from the
                // same context and inputs, so whatever the chosen update plan needs must already
                // be present in the input properties.
                case "AddGroupOrUserPermissionToSite":
                    {
                        var addUserOrGroupPermissionToSiteExecutionPlan = new UpdatePlanIndex(this.ClientExecutionPlanContext, this.InputProperties).AddUserOrGroupPermissionToSiteExecutionPlan();
                        return addUserOrGroupPermissionToSiteExecutionPlan;
                    }

                case "RemoveUserOrGroupPermissionFromSite":
                    {
                        var removeUserOrGroupPermissionFromSiteExecutionPlan = new UpdatePlanIndex(this.ClientExecutionPlanContext, this.InputProperties).RemoveUserOrGroupPermissionFromSiteExecutionPlan();
                        return removeUserOrGroupPermissionFromSiteExecutionPlan;
                    }

                case "StopInheritingPermissionsFromSite":
                    {
                        var stopInheritingPermissionFromSiteExecutionPlan = new UpdatePlanIndex(this.ClientExecutionPlanContext, this.InputProperties).StopInheritingPermissionFromSiteExecutionPlan();
                        return stopInheritingPermissionFromSiteExecutionPlan;
                    }

                case "DeleteUniquePermissionsFromSite":
                    {
                        var deleteUniquePermissionFromSiteExecutionPlan = new UpdatePlanIndex(this.ClientExecutionPlanContext, this.InputProperties).DeleteUniquePermissionFromSiteExecutionPlan();
                        return deleteUniquePermissionFromSiteExecutionPlan;
                    }

                // CreateSite is the only case that uses CreatePlanIndex.
                case "CreateSite":
                    {
                        var createSubSiteExecutionPlan = new CreatePlanIndex(this.ClientExecutionPlanContext, this.InputProperties).CreateSiteExecutionPlan();
                        return createSubSiteExecutionPlan;
                    }

                // DeleteSubSite and DeleteRecycleBinItems share DeletePlanIndex.
                case "DeleteSubSite":
                    {
                        var deleteSubSiteExecutionPlan = new DeletePlanIndex(this.ClientExecutionPlanContext, this.InputProperties).DeleteSubSite();
                        return deleteSubSiteExecutionPlan;
                    }

                case "GetRecycleBinItems":
                    {
                        var getRecycleBinItemsExecutionPlan = new ReadPlanIndex(this.ClientExecutionPlanContext, InputProperties).GetRecycleBinItemsExecutionPlan();
                        return getRecycleBinItemsExecutionPlan;
                    }

                case "DeleteRecycleBinItems":
                    {
                        var deleteRecycleBinItemsExecutionPlan = new DeletePlanIndex(this.ClientExecutionPlanContext, InputProperties).DeleteRecycleBinItemsExecutionPlan();
                        return deleteRecycleBinItemsExecutionPlan;
                    }

                case "UpdateSite":
                    {
                        var updateSiteExecutionPlan = new UpdatePlanIndex(this.ClientExecutionPlanContext, InputProperties).UpdateSiteExecutionPlan();
                        return updateSiteExecutionPlan;
                    }

                // This branch is reached for any name not listed above. The resource format string
                // receives the method name, so the message names the method that has no plan.
                default:
                    throw new ArgumentException(string.Format(Properties.Resources.error_ExecutionPlanNotFoundForMethod, this.MethodName));
            }
        }
    }
}
