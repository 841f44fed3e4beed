using Microsoft.SharePoint.Administration;

namespace SourceCode.SharePoint.Administration
{
    /// <summary>
    /// Reads the farm's configuration.
    /// </summary>
    public static class Management
    {
        /// <summary>
        /// Whether the local farm runs a service of the type; false where there is no farm.
        /// </summary>
        public static bool ServiceExists(SPServicesTypes serviceType)
        {
            SPFarm farm = SPFarm.Local;
            if (farm == null)
                return false;
            foreach (SPService service in farm.Services)
            {
                if (service.GetType().Name == serviceType.ToString())
                    return true;
            }
            return false;
        }
    }
}
