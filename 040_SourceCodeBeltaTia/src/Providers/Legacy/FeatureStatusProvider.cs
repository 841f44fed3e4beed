/*
 * Answers feature-flag queries by reading a SmartObject through the server client. Each answer is
 * cached per feature name for the life of the instance.
 */
using System;
using System.Collections.Generic;

using SourceCode.BeltaTia;
using SourceCode.SmartObjects.Client;
using SourceCode.WebDesigner.Interfaces.Clients;
using SourceCode.WebDesigner.Interfaces.Providers;

namespace SourceCode.BeltaTia.Providers.Legacy
{
    public class FeatureStatusProvider : IFeatureStatusProvider
    {
        private ISmartObjectServerClient _smartObjectServerClient;
        protected internal Dictionary<string, bool> _featureStatusCache = new Dictionary<string, bool>();

        public FeatureStatusProvider(ISmartObjectServerClient smartObjectServerClient)
        {
            _smartObjectServerClient = smartObjectServerClient;
        }

        public void Dispose()
        {
            _smartObjectServerClient?.Dispose();
        }

        public bool IsFeatureEnabled(string featureName)
        {
            bool featureIsEnabled = false;

            // Any failure returns false without caching, so the next call for that feature asks
            // the server again. A successful read is cached even when its answer is false.
            if (!_featureStatusCache.TryGetValue(featureName, out featureIsEnabled))
            {

                try
                {
                    var so = _smartObjectServerClient.GetSmartObject(new Guid("4f18f7cb-e8ce-4c75-a37c-c531f45833b0"));
                    so.Methods["Read"].InputProperties["FeatureName"].Value = featureName;
                    so.MethodToExecute = "Read";

                    var so2 = _smartObjectServerClient.ExecuteScalar(so);

                    // A value that does not parse as a boolean leaves featureIsEnabled false, and
                    // that false is cached.
                    bool.TryParse(so2.Properties["IsActive"].Value, out featureIsEnabled);

                    _featureStatusCache[featureName] = featureIsEnabled;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return featureIsEnabled;
        }
    }
}
