// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// The farm this machine belongs to: none, so Local is null.
    /// </summary>
    public class SPFarm : SPPersistedObject
    {
        SPFarm()
        {
        }

        public SPServerCollection Servers { get; private set; }

        public System.Version BuildVersion { get; private set; }

        public SPServiceCollection Services { get; private set; }

        public bool CurrentUserIsAdministrator()
        {
            throw new SPFarmNotAvailableException("The farm");
        }

        public SPSolutionCollection Solutions { get; private set; }

        public SPFeatureDefinitionCollection FeatureDefinitions { get; private set; }

        public System.Collections.Generic.IEnumerable<System.Guid> Products { get; private set; }

        public static SPFarm Local
        {
            get { return null; }
        }
    }
}
