namespace SourceCode.BeltaTia.SignalR
{
    /// <summary>
    /// What the instruction hub logs about a connection: who it is, what it loaded and how often it
    /// connected and saved.
    /// </summary>
    public class SessionLogInfo
    {
        public string ConnectionId { get; set; }
        public string UserName { get; set; }
        public string SolutionId { get; set; }
        public string ProcessName { get; set; }
        public bool AttemptedToCreateNewWorkflow { get; set; }
        public bool NewlyCreatedWorkflow { get; set; }
        public bool LoadedWorkflow { get; set; }
        public bool LoadFromCollaborationDB { get; set; }
        public bool LoadFromProcessDB { get; set; }
        public int SaveCount { get; set; }
        public int ConnectionCount { get; set; }
        public int ReconnectCount { get; set; }
        public int UserCount { get; set; }

        public override string ToString()
        {
            return InstructionHub.GetSessionInfoMessage(this);
        }
    }
}
