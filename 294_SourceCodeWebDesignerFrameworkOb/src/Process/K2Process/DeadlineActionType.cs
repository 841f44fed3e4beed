namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    /// <summary>
    /// List of available escalation types.
    /// </summary>
    public enum DeadlineActionType
    {
        /// <summary>
        /// No escalation action.
        /// </summary>
        None = 0,

        /// <summary>
        /// Default Activity Escalation.
        /// 'Cascades' upwards until an instance with an escalation action is found.
        /// If no escalation action can be found, the instance will expire.
        /// </summary>
        DefaultActivityEscalation = 1,

        /// <summary>
        /// This is an email based escalation action.
        /// </summary>
        EmailEscalationAction = 2,

        /// <summary>
        /// Expire Activity Escalation.
        /// Expires this activity/instance and its parents.
        /// </summary>
        ExpireActivityEscalationAction = 3,

        /// <summary>
        /// Performs a GoTo to an existing project.
        /// Activity/Event.
        /// </summary>
        GotoActivityEscalationAction = 4,

        /// <summary>
        /// Performs a redirect.
        /// </summary>
        RedirectEscalationAction = 5,

        /// <summary>
        /// SmartObject Escalation Action.
        /// </summary>
        SmartObjectEscalationAction = 6,
        InvokeSmartActivity,
        NotifyOfDeadlineEscalationAction,
        RedirectToRoleEscalationAction,
        WaitForDeadlineEscalationAction
    }
}
