/*
 * Links an event to a list setting and a workflow setting, keeping Name and EventType as two views
 * of one Helper.Constants.EventNames.Events value; whichever was set last decides both.
 * ConditionalStartRule and IsWebhookEvent are not part of equality or hashing.
 */
using System;
using STA = SourceCode.Runtime.Services.SharePoint.Interfaces;

namespace SourceCode.Runtime.Services.SharePoint.Objects
{
    public class WorkflowEventSetting : STA.ISPWorkflowEventSetting, IEquatable<STA.ISPWorkflowEventSetting>
    {
        private string _name;
        private int _eventType;

        public string Name
        {
            get
            {
                return _name;
            }
            // Enum.TryParse is case-sensitive and also accepts numeric text. When parsing fails,
            // _eventType keeps its old value, so Name and EventType can then disagree.
            set
            {
                _name = value;
                if(Enum.TryParse(_name, out Helper.Constants.EventNames.Events parsedEventType))
                {
                    _eventType = (int)parsedEventType;
                }
            }
        }
        public int EventType
        {
            get
            {
                return _eventType;
            }
            // Enum.GetName returns null for a number that no member has, so an undefined EventType
            // leaves Name null.
            set
            {
                _eventType = value;
                _name = Enum.GetName(typeof(Helper.Constants.EventNames.Events), _eventType);
            }
        }
        public Guid ListSettingId { get; set; }
        public Guid WorkflowSettingId { get; set; }
        public STA.ISPWorkflowSetting WorkflowSetting { get; set; }
        public SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules.IConditionalStartRule ConditionalStartRule { get; set; }
        public bool IsWebhookEvent { get; set; }

        /// <summary>
        /// WorkflowSetting is dereferenced on this instance and must be non-null; Name compares
        /// ordinally and may be null on either side.
        /// </summary>
        public bool Equals(STA.ISPWorkflowEventSetting workflowEventSetting)
        {
            if (workflowEventSetting == null)
            {
                return false;
            }

            bool condition1 = string.Equals(Name, workflowEventSetting.Name);
            bool condition2 = EventType.Equals(workflowEventSetting.EventType);
            bool condition3 = ListSettingId.Equals(workflowEventSetting.ListSettingId);
            bool condition4 = WorkflowSettingId.Equals(workflowEventSetting.WorkflowSettingId);
            bool condition5 = WorkflowSetting.Equals(workflowEventSetting.WorkflowSetting);

            return condition1 && condition2 && condition3 && condition4 && condition5;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            return obj is STA.ISPWorkflowEventSetting && Equals(obj as STA.ISPWorkflowEventSetting);
        }

        /// <summary>
        /// Uses the same five fields as Equals; a null Name counts as 0, but WorkflowSetting must
        /// be non-null.
        /// </summary>
        public override int GetHashCode()
        {
            return (Name?.GetHashCode() ?? 0) ^
                EventType.GetHashCode() ^
                ListSettingId.GetHashCode() ^
                WorkflowSettingId.GetHashCode() ^
                WorkflowSetting.GetHashCode();
        }
    }
}
