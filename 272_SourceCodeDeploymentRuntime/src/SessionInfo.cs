/*
 * Session location record; DetermineDeploymentServer reads Exists and ServerId to route a session.
 */
namespace SourceCode.Deployment.Runtime
{
    internal struct SessionInfo
    {
        public bool Exists { get; set; }
        public string ServerName { get; set; }
        public int ServerId { get; set; }
        public string Owner { get; set; }
    }
}
