using System;

namespace SourceCode.EnvironmentLibrary.Management
{
    /// <summary>
    /// One entry of the server's update history.
    /// </summary>
    [Serializable]
    public class ServerUpdate
    {
        public string UpdateName { get; set; }

        public DateTime DateImplemented { get; set; }

        public string TfsNumber { get; set; }

        public string TicketNumber { get; set; }

        public string VersionOfK2Patched { get; set; }
    }
}
