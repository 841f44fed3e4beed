using System;
using System.Collections.Generic;
using SourceCode.WebDesigner.Interfaces;
using SourceCode.WebDesigner.Interfaces.Clients;
using SourceCode.WebDesigner.Interfaces.Providers;

namespace SourceCode.BeltaTia.Providers.Legacy
{
    /// <summary>
    /// Calculates if Features are turned == ON (used for Circuit Breakers)
    /// </summary>
    public class FeatureDataProvider : IFeatureDataProvider, IDisposable
    {
        /// <summary>
        /// Holds only answers that were read and parsed; a failed lookup is never cached, so the
        /// data service is tried again on the next call. Entries stay for the life of this
        /// instance.
        /// </summary>
        protected internal Dictionary<string,bool> _featureStatusCache = new Dictionary<string, bool>();
        private ISmartObjectServerClient _smartObjectServerClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="FeatureDataProvider" /> class.
        /// </summary>
        /// <param name="smartObjectServerClient">The middleware adapter.</param>
        public FeatureDataProvider(ISmartObjectServerClient smartObjectServerClient)
        {
            _smartObjectServerClient = smartObjectServerClient;
        }

        /// <summary>
        /// Checks the database to determine the status of the feature.
        /// Caches the result bit - so no progressive hits on DB
        /// </summary>
        /// <param name="featureName">Strongly typed feature name</param>
        /// <returns></returns>
        public bool IsActive(string featureName)
        {
            var isActive = false;
            // TryGetValue sets isActive to false on a miss, which is also the result if parsing
            // below fails.
            if (!_featureStatusCache.TryGetValue(featureName, out isActive))
            {
                try
                {
                    var so = _smartObjectServerClient.GetSmartObject(Guid.Parse("4f18f7cb-e8ce-4c75-a37c-c531f45833b0"));
                    so.Methods["Read"].InputProperties["FeatureName"].Value = featureName;
                    so.MethodToExecute = "Read";
                    var isActiveString = _smartObjectServerClient.ExecuteScalar(so).Properties["IsActive"].Value;
                    // A value that is not "true" or "false" (ignoring case), including null,
                    // parses as false and is cached as off.
                    _ = bool.TryParse(isActiveString, out isActive);

                    // Written only after a successful read, so an exception anywhere above leaves
                    // the name uncached.
                    _featureStatusCache[featureName] = isActive;
                }
                catch (Exception)
                {
                    // A problem? - DEFAULT == OFF
                    return false;
                }
            }
            return isActive;
        }

        /// <summary>
        /// Disposes the specified client bits but won't dispose the cache.
        /// </summary>
        public void Dispose()
        {
            // Disposing this provider also disposes the client passed into the constructor.
            _smartObjectServerClient?.Dispose();
        }

    }
}
