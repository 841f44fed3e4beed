// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// A farm's web service, which only a farm has.
    /// </summary>
    public class SPWebService : SPService
    {
        SPWebService()
        {
            WebApplications = new SPWebApplicationCollection();
            Instances = new SPServiceInstanceCollection();
            ApplicationPools = new SPApplicationPoolCollection();
            Features = new SPFeatureCollection(this);
        }

        /// <summary>
        /// The farm-scoped features.
        /// </summary>
        public SPFeatureCollection Features { get; private set; }

        public SPApplicationPoolCollection ApplicationPools { get; private set; }

        public SPDatabaseServiceInstance DefaultDatabaseInstance { get; private set; }

        public SPWebApplicationCollection WebApplications { get; private set; }

        public SPServiceInstanceCollection Instances { get; private set; }

        public static SPWebService AdministrationService
        {
            get { throw new SPFarmNotAvailableException("The administration web service"); }
        }

        public void ApplyApplicationContentToLocalServer()
        {
        }

        public static SPWebService ContentService
        {
            get { throw new SPFarmNotAvailableException("The content web service"); }
        }
    }
}
