/*
 * Supplies the throttler's limits: a send rate from the PushMaxRequestPerSecond app setting, plus
 * fixed limits of 15000 items and 30000 milliseconds.
 */
using System.Configuration;

namespace SourceCode.PushNotification.Service
{
    public class GeneralServerSettings : IGeneralServerSettings
    {
        public int GetMaxRequestPerSecond
        {
            get
            {
                var maxRequestsPerSecond = 0;
                int.TryParse(ConfigurationManager.AppSettings["PushMaxRequestPerSecond"], out maxRequestsPerSecond);
                // A missing, unparsable, zero or negative setting ends up here, so 100 is used.
                if (maxRequestsPerSecond <= 0)
                {
                    return 100;
                }

                return maxRequestsPerSecond;
            }
        }

        public int GetThrottleItemLimit { get { return 15000; } }

        public int GetMillisecondsBeforeThrottling { get { return 30000; } }
    }
}
