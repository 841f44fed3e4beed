/*
 * Groups a security label name with encrypted user name, password and extra-data strings, all
 * settable and initially null.
 */
namespace SourceCode.Hosting.Server.Interfaces
{
    public sealed class EncryptedCredentials
    {
        public string SecurityLabelName { get; set; }

        public string EncryptedUserName { get; set; }

        public string EncryptedPassword { get; set; }

        public string EncryptedExtraData { get; set; }

        public EncryptedCredentials() { }
    }
}
