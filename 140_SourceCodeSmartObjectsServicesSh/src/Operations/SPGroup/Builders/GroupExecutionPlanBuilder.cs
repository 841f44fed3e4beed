/*
 * Maps a group method name to the execution plan that carries it out. Create lower-cases
 * MethodName with the invariant culture and switches on it, so "GetGroups" and "GETGROUPS" both
 * reach the "getgroups" case. Each read name builds a new ReadPlanIndex from the shared client
 * execution plan context and the input properties, and asks it for one plan. Create, update and
 * delete names go the same way through CreatePlanIndex, UpdatePlanIndex and DeletePlanIndex. Any
 * name not listed throws.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup.Plans;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.SharePoint.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup.Builders
{
    /// <summary>
    /// The constructor hands every value to the base class, and Create reads MethodName,
    /// ClientExecutionPlanContext and InputProperties back from there.
    /// </summary>
    internal class GroupExecutionPlanBuilder : ExecutionPlanBuilderBase, IExecutionPlanBuilder<IExecutionPlan>
    {
        internal GroupExecutionPlanBuilder(
            IClientExecutionPlanContext clientExecutionPlanContext,
            string methodName,
            IList<Property> inputProperties,
            IList<MethodParameter> parameters,
            ServiceAssemblyBase serviceAssemblyBase) : base(clientExecutionPlanContext, methodName, inputProperties, parameters, serviceAssemblyBase)
        {
            return;
        }

        /// <summary>
        /// A new plan index is built on every call, so nothing is kept between calls; only the
        /// context and input properties reach the plan indexes.
        /// </summary>
        public IExecutionPlan Create()
        {
            // ToLowerInvariant keeps matching free of culture rules: under a Turkish culture,
            // ToLower would turn the "I" in "GetGroupById" into a dotless i, and the name would
            // miss "getgroupbyid". A null MethodName throws NullReferenceException here, before
            // the default case is reached.
            switch (MethodName.ToLowerInvariant())
            {
                case "getgroups":
                    //GetGroups
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetGroupsExecutionPlan();
                case "getgroupsforsite":
                    //GetGroupsForSite
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetGroupsForSiteExecutionPlan();
                case "getgroup":
                    //GetGroup
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetGroupByNameExecutionPlan();
                case "getgrouptitlesforids":
                    //GetGroupTitlesForIds
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetGroupTitlesForIdsExecutionPlan();
                case "getprincipals":
                    //GetPrincipals
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetPrincipalsExecutionPlan();
                case "getgroupbyid":
                    //GetGroupById
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetGroupByIdExecutionPlan();
                // Names ending in ById pick the plan keyed on the group id. Names without it, such
                // as getusersforgroup, pick the plan keyed on the group title.
                case "getusersforgroupbyid":
                    //readUsersFromGroupById
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetUsersForGroupByIdExecutionPlan();
                case "getusersforgroup":
                    //readUsersFromGroupByTitle
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetUsersForGroupByTitleExecutionPlan();
                case "getmembersforgroup":
                    //readMembersFromGroupByTitle
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetMembersForGroupByTitleExecutionPlan();
                case "getmembersforgroupbyid":
                    //readMembersFromGroupById
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetMembersForGroupByIdExecutionPlan();
                case "isuserinanyonegroup":
                    //IsUserInAnyOneGroup
                    return new ReadPlanIndex(ClientExecutionPlanContext, InputProperties).GetIsUserInAnyOneGroupExecutionPlan();

                case "creategroup":
                    //CreateGroup
                    return new CreatePlanIndex(ClientExecutionPlanContext, InputProperties).CreateGroupExecutionPlan();

                // The plain updategroup and deletegroup names pick the by-name plans, and their
                // ById forms pick the by-id plans.
                case "updategroup":
                    //UpdateGroup
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).UpdateGroupByNameExecutionPlan();
                case "updategroupbyid":
                    //UpdateGroupById
                    return new UpdatePlanIndex(ClientExecutionPlanContext, InputProperties).UpdateGroupByIdExecutionPlan();

                case "deletegroup":
                    //DeleteGroup
                    return new DeletePlanIndex(ClientExecutionPlanContext, InputProperties).DeleteGroupByNameExecutionPlan();
                case "deletegroupbyid":
                    //DeleteGroupById
                    return new DeletePlanIndex(ClientExecutionPlanContext, InputProperties).DeleteGroupByIdExecutionPlan();

                default:
                    // The message is built with MethodName as the caller sent it, not the
                    // lower-cased copy.
                    throw new ArgumentException(string.Format(Resources.error_ExecutionPlanNotFoundForMethod, MethodName));
            }
        }
    }
}
