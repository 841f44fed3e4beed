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
    }
}
