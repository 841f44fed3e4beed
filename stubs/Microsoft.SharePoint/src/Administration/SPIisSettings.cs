// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System.IO;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// The IIS site of one zone of a web application: the folder its web.config is in.
    /// </summary>
    public class SPIisSettings
    {
        public SPIisSettings(DirectoryInfo path)
        {
            Path = path;
        }

        public DirectoryInfo Path { get; private set; }

        /// <summary>
        /// The id of the IIS web site that serves the zone.
        /// </summary>
        public int PreferredInstanceId { get; set; }
    }
}
