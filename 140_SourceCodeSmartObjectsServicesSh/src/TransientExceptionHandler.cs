/*
 * Holds the retry policy for SharePoint client calls, loaded by the static constructor from the
 * appSettings of this assembly's own config file. The policy covers which HTTP status codes count,
 * whether retries are on, how many retries to allow and the default wait. A table from locale id
 * to match text is exposed through Get503StringMatchForLocaleId, and DetermineDelayInterval
 * chooses the wait before a retry. The constructor is the only code here that sets the policy
 * fields, and it runs once, before first use.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Reflection;

namespace SourceCode.SmartObjects.Services.SharePoint
{
    /// <summary>
    /// A class which checks exceptions generated from SharePoint client execution methods https://msdn.microsoft.com/en-us/library/microsoft.sharepoint.client.clientcontext.executequery.aspx against exceptions which are treated as candidates for retrying
    /// </summary>
    public static class TransientExceptionHandler
    {
        // ReSharper disable once InconsistentNaming
        private static bool _transientRetriesEnabled;
        // ReSharper disable once InconsistentNaming
        private static readonly List<int> _transientHttpStatusCodes = new List<int>();
        // ReSharper disable once InconsistentNaming
        private static short _retryCount;
        // ReSharper disable once InconsistentNaming
        private static short _delayMilliSeconds;

        // <localeId, incomingstring>
        // ReSharper disable once InconsistentNaming
        private static readonly Dictionary<uint, string> _transientRetryMatchStringForLocales = new Dictionary<uint, string>()
        {
            {1106, "adnoddau"},
            {1110, "recursos"},
            {1025, "موارد"},
            {1026, "ресурси"},
            {1028, "資源"},
            {1029, "zdroje"},
            {1030, "ressourcer"},
            {1031, "Ressourcen"},
            {1032, "πόροι"},
            {1033, "resources"},
            {1034, "recursos"},
            {1035, "resurssit"},
            {1036, "ressources"},
            {1037, "משאבים"},
            {1038, "erőforrás"},
            {1040, "risorse"},
            {1041, "リソース"},
            {1042, "자원"},
            {1043, "middelen"},
            {1044, "ressurser"},
            {1045, "zasoby"},
            {1046, "recursos"},
            {1048, "resurse"},
            {1049, "ресурсов"},
            {1050, "sredstva"},
            {1051, "zdroje"},
            {1053, "medel"},
            {1054, "ทรัพยากร"},
            {1055, "kaynaklar"},
            {1057, "sumber informasi"},
            {1058, "ресурси"},
            {1060, "sredstva"},
            {1061, "ressursid"},
            {1062, "resursi"},
            {1063, "ištekliai"},
            {1066, "tài nguyên"},
            {1071, "ресурси"},
            {1078, "hulpbronne"},
            {1086, "sumber"},
            {1087, "ресурстар"},
            {1081, "साधन"},
            {2052, "资源"},
            {2055, "Ressourcen"},
            {2057, "resources"},
            {2058, "recursos"},
            {2060, "ressources"},
            {2070, "recursos"},
            {2074, "средства"},
            {2108, "acmhainní"},
            {3076, "资源"},
            {3079, "Ressourcen"},
            {3081, "resources"},
            {3082, "recursos"},
            {3084, "ressources"},
            {3098, "средства"},
            {4100, "资源"},
            {4103, "Ressourcen"},
            {4105, "resources"},
            {4106, "recursos"},
            {4108, "ressources"},
            {5124, "资源"},
            {5127, "Ressourcen"},
            {5129, "resources"},
            {5130, "recursos"},
            {5132, "ressources"},
            {5146, "sredstva"},
            {6153, "resources"},
            {6154, "recursos"},
            {6156, "ressources"},
            {7177, "resources"},
            {7178, "recursos"},
            {7180, "ressources"},
            {8201, "resources"},
            {8202, "recursos"},
            {8204, "ressources"},
            {9225, "resources"},
            {9226, "recursos"},
            {9228, "ressources"},
            {10249, "resources"},
            {10250, "recursos"},
            {10252, "ressources"},
            {11273, "resources"},
            {11274, "recursos"},
            {11276, "ressources"},
            {12297, "resources"},
            {12298, "recursos"},
            {12300, "ressources"},
            {13321, "resources"},
            {13322, "recursos"},
            {13324, "ressources"},
            {14345, "resources"},
            {14346, "recursos"},
            {14348, "ressources"},
            {15369, "resources"},
            {15370, "recursos"},
            {15372, "ressources"},
            {16393, "resources"},
            {16394, "recursos"},
            {17417, "resources"},
            {17418, "recursos"},
            {18441, "resources"},
            {18442, "recursos"},
            {19466, "recursos"},
            {20490, "recursos"},
            {21514, "recursos"},
            {22538, "recursos"},
            {58380, "ressources"}
        };

        /// <summary>
        /// Settings are read in file order. A key starting with HTTP (any case) must parse as a
        /// short and is added to the status codes, and a key named TransientRetriesEnabled must
        /// parse as a bool. If either parse fails, retries are turned off and the constructor
        /// returns, so keys after the failing one are never read.
        /// </summary>
        static TransientExceptionHandler()
        {
            try
            {
                var appSettings =
                    ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location).AppSettings;

                foreach (KeyValueConfigurationElement config in appSettings.Settings)
                {
                    if (config.Key.StartsWith("HTTP", StringComparison.OrdinalIgnoreCase))
                    {
                        short httpCode;

                        if (!short.TryParse(config.Value, out httpCode))
                        {
                            _transientRetriesEnabled = false;
                            return;
                        }
                        _transientHttpStatusCodes.Add(httpCode);
                    }
                    else
                    {
                        if (config.Key.Equals("TransientRetriesEnabled", StringComparison.OrdinalIgnoreCase))
                        {
                            if (!bool.TryParse(config.Value, out _transientRetriesEnabled))
                            {
                                _transientRetriesEnabled = false;
                                return;
                            }
                        }

                        // RetryCount and DelayMilliSeconds fall back to 3 and 100 only when the
                        // key is present but unparsable; an absent key leaves the value at 0.
                        if (config.Key.Equals("RetryCount", StringComparison.OrdinalIgnoreCase))
                        {
                            if (!short.TryParse(config.Value, out _retryCount))
                            {
                                _retryCount = 3;
                            }
                        }

                        if (config.Key.Equals("DelayMilliSeconds", StringComparison.OrdinalIgnoreCase))
                        {
                            if (!short.TryParse(config.Value, out _delayMilliSeconds))
                            {
                                _delayMilliSeconds = 100;
                            }
                        }
                    }
                }
            }
            catch (ConfigurationErrorsException)
            {
                // Any failure while reading the configuration turns retries off, but values
                // already read are kept.
                _transientRetriesEnabled = false;
            }
            catch (Exception)
            {
                _transientRetriesEnabled = false;
            }
        }

        public static bool TransientRetriesEnabled { get { return _transientRetriesEnabled; } }
        public static short RetryCount { get { return _retryCount; } }
        public static short DelayMilliSeconds { get { return _delayMilliSeconds; } }
        /// <summary>
        /// Returns the list itself, so a caller that changes it changes the policy shared by every
        /// thread.
        /// </summary>
        public static List<int> TransientHttpStatusCodes {get { return _transientHttpStatusCodes; }}

        /// <summary>
        /// Looks up the match text for an exact locale id and returns null when the id is not in
        /// the table; there is no fallback to a related locale.
        /// </summary>
        public static string Get503StringMatchForLocaleId(uint localeId)
        {
            string matchingString;

            if (_transientRetryMatchStringForLocales.TryGetValue(localeId, out matchingString))
            {
                return matchingString;
            }

            return null;
        }

        /// <summary>
        /// Uses a numeric Retry-After header when the innermost exception is a WebException with a
        /// response; otherwise uses DelayMilliSeconds. A wait longer than short.MaxValue
        /// milliseconds is cut to it.
        /// </summary>
        internal static short DetermineDelayInterval(Exception ex)
        {
            // GetBaseException walks to the innermost exception, so a WebException wrapped inside
            // other exceptions is still found.
            var webException = ex.GetBaseException() as WebException;
            short delayInterval;

            if (webException?.Response != null)
            {
                // Example: a header of 60 becomes 60000, which is cut to 32767. A header that is
                // not a whole number in short range falls back to DelayMilliSeconds.
                if (webException.Response.Headers["Retry-After"] != null)
                {
                    // Retry-After is given in seconds and is converted to milliseconds for the
                    // sleep, so a header of 5 waits 5000 ms.
                    if (short.TryParse(webException.Response.Headers["Retry-After"], out delayInterval)
                        && delayInterval * 1000 >= short.MinValue)
                    {
                        return (short)Math.Min(delayInterval * 1000, short.MaxValue);
                    }
                }
            }

            // Also used when there is no response or no Retry-After header; this is 0 if
            // DelayMilliSeconds was absent from the config file.
            return _delayMilliSeconds;
        }
    }
}
