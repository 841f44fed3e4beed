// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System.Security;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// An application pool of a web service with its account. Provisioning it on the servers
    /// needs a farm.
    /// </summary>
    public class SPApplicationPool : SPPersistedObject
    {
        SPApplicationPool()
        {
        }

        public SPApplicationPool(string name, SPWebService webService)
            : base(name, webService)
        {
        }

        public IdentityType CurrentIdentityType { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public void SetPassword(SecureString password)
        {
            Password = password == null ? null : new System.Net.NetworkCredential(string.Empty, password).Password;
        }

        public void UpdateCredentials(string password)
        {
            throw new SPFarmNotAvailableException("Application pool credentials");
        }

        public void Uncache()
        {
        }

        public void Unprovision()
        {
            throw new SPFarmNotAvailableException("Application pool provisioning");
        }

        public void Provision()
        {
            throw new SPFarmNotAvailableException("Application pool provisioning");
        }

        public void Deploy()
        {
            throw new SPFarmNotAvailableException("Application pool deployment");
        }
    }
}
