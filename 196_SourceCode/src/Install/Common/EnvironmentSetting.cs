/*
 * Value type holding connection-related settings as settable auto-properties with no logic of its
 * own; as a struct, it is copied on assignment, so edits to a copy do not reach the original.
 */
namespace SourceCode.Install.Common
{
    public struct EnvironmentSetting
    {
        public bool Integrated { get; set; }
        public bool IsPrimaryLogon { get; set; }
        public bool Authenticate { get; set; }
        public bool EncryptedPassword { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public string User { get; set; }
        public string Password { get; set; }
        public string Extra { get; set; }
        public string SecurityLabelName { get; set; }
        public bool IsConnectionString { get; set; }
    }
}
