/*
 * Builds the command that updates a SharePoint group: it copies the new title, description, owner
 * login name, membership flags and join/leave email setting into the shared dynamic plan data,
 * then wraps the client-side group update in a command bound to that same context.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPGroup.Plans
{
    public static class UpdateCommands
    {
        public static SPClientCommand UpdateGroupCommand(ClientExecutionPlanContext clientExecutionPlanContext, string title, string description, bool? allowMembersEditMembership, bool? allowRequestToJoin, bool? autoAcceptRequestToJoin, bool? onlyAllowMembersViewMembership, string owner, string requestToJoinLeaveEmailSetting, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            planData.Title = title;
            planData.Description = description;
            // The owner string is stored under LoginName.
            planData.LoginName = owner;
            planData.AllowMembersEditMembership = allowMembersEditMembership;
            planData.AllowRequestToJoin = allowRequestToJoin;
            planData.AutoAcceptRequestToJoin = autoAcceptRequestToJoin;
            planData.OnlyAllowMembersViewMembership = onlyAllowMembersViewMembership;
            planData.RequestToJoinLeaveEmailSetting = requestToJoinLeaveEmailSetting;

            // Group retrievals are only defaulted when absent, so a set already placed in the plan
            // data by an earlier step is kept.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData(nameof(planData.GroupRetrievals)))
                planData.GroupRetrievals = PropertyRetrievals.GetGroupRetrievals();

            planData.Title = title;

            return new SPClientCommand(isTerminal, new RunResultQuery<Group>(new GroupFunctions().UpdateGroup), clientExecutionPlanContext);
        }
    }
}
