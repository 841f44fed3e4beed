/*
 * Ties one numeric event type on a list setting to a workflow setting, with a conditional start
 * rule and a flag for webhook events.
 */
using System;
using SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules;

namespace SourceCode.Runtime.Services.SharePoint.Interfaces
{
    public interface ISPWorkflowEventSetting
    {
        string Name { set; get; }
        int EventType { set; get; }
        Guid ListSettingId { set; get; }
        Guid WorkflowSettingId { set; get; }
        ISPWorkflowSetting WorkflowSetting { set; get; }
        IConditionalStartRule ConditionalStartRule { set; get; }
        bool IsWebhookEvent { set; get; }
    }
}
