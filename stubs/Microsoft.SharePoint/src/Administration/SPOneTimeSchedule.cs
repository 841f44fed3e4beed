// Stand-in for SharePoint's server object model (no registry serves it; SharePoint is a host
// program these machines lack): only the members the SharePoint parts call.
using System;

namespace Microsoft.SharePoint.Administration
{
    /// <summary>
    /// A schedule that runs a job once, at the given time.
    /// </summary>
    public class SPOneTimeSchedule : SPSchedule
    {
        public SPOneTimeSchedule(DateTime time)
        {
            Time = time;
        }

        public DateTime Time { get; private set; }
    }
}
