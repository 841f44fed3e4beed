using System;

namespace SourceCode.EventBus.Authoring
{
    /// <summary>
    /// Names the worklist item whose notification the event bus server adds or removes; the
    /// authoring counterpart of SourceCode.EventBus.Common.WorklistItemIdentifier, with the mail
    /// policy to send (none for the default one).
    /// </summary>
    [Serializable]
    public class WorklistItemIdentifier
    {
        public string ProcessServerFolderPath { get; set; }
        public string ProcessName { get; set; }
        public string ActivityName { get; set; }
        public string EventName { get; set; }
        public string Data { get; set; }
        public bool Add { get; set; }
        public PolicyMapping MailPolicyMapping { get; set; }

        public WorklistItemIdentifier()
        {
        }

        public WorklistItemIdentifier(string processServerFolderPath, string processName, string activityName, string eventName, bool add)
        {
            this.ProcessServerFolderPath = processServerFolderPath;
            this.ProcessName = processName;
            this.ActivityName = activityName;
            this.EventName = eventName;
            this.Add = add;
        }

        public WorklistItemIdentifier(string processServerFolderPath, string processName, string activityName, string eventName, PolicyMapping mailPolicyMapping)
            : this(processServerFolderPath, processName, activityName, eventName, true)
        {
            this.MailPolicyMapping = mailPolicyMapping;
        }
    }
}
