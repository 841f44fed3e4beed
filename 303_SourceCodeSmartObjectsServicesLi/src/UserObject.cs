/*
 * Holds one user's fully qualified name, active flag, last login time and credential id, filled in
 * once by the constructor.
 */
using System;
using OLD = SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.SmartObjects.Services.Licensing
{
    class UserObject
    {
        public OLD.FQName UserName { get; set; }
        public bool IsActive { get; set; }
        public DateTime LastLogin { get; set; }
        public System.Guid CredentialID { get; set; }

        public UserObject(string userName, string labelName, bool state, DateTime lastLogin, Guid credentialID)
        {
            // The plain user name string is turned into an FQName when it is stored.
            this.UserName = new OLD.FQName(userName);
            this.IsActive = state;
            this.LastLogin = lastLogin;
            this.CredentialID = credentialID;
        }
    }
}
