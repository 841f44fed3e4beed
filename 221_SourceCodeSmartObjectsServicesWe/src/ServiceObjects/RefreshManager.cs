/*
 * RefreshManager works out what a Refresh service object needs to pull from the K2 database:
 * changed settings, whether a service type is enabled, and which SmartObjects to publish or drop.
 * The constructor reads the settings and CORS settings once, and every method then works on that
 * snapshot rather than querying again. The service object supplies the endpoint's side of the
 * comparison: its ServiceType, its CORS and SmartObject checksums, and its JSON list of already
 * published SmartObject GUIDs. Callers pass the time of their previous check, and only records
 * modified after it count as changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.WebApiSettings.Contexts;
using SourceCode.SmartObjects.Services.WebApiSettings.Data;
using SourceCode.SmartObjects.Services.WebApiSettings.Data.Models;
using SourceCode.SmartObjects.Services.WebApiSettings.Extensions;
using SourceCode.SmartObjects.Services.WebApiSettings.Interfaces;

namespace SourceCode.SmartObjects.Services.WebApiSettings.ServiceObjects
{
    public class RefreshManager
    {
        /// <summary>
        /// Appended to the service object's ServiceType to name the publish-mode setting, so a
        /// ServiceType of "Foo" reads "Foo_PUBLISH_SMARTOBJECTS".
        /// </summary>
        private const string Setting_PublishSmartobjects = "_PUBLISH_SMARTOBJECTS";

        private readonly Refresh _serviceObject;

        private readonly IK2DbContext _k2DbContext;

        /// <summary>
        /// Loaded once in the constructor and may be null, which GetSettings treats as no settings
        /// at all.
        /// </summary>
        private readonly IList<Data.Models.Setting> _currentSettings;

        /// <summary>
        /// A null list means no CORS configuration, and GetSettings then leaves its CORS checksum
        /// null.
        /// </summary>
        private readonly IList<Data.Models.CorsSetting> _currentCorsSettings;

        private DateTime _timestamp;
        /// <summary>
        /// Both accessors pass the value through EnsureUtc, and GetSettings resets it to the
        /// current time on each call.
        /// </summary>
        public DateTime Timestamp
        {
            get => _timestamp.EnsureUtc();
            private set => _timestamp = value.EnsureUtc();
        }

        public RefreshManager(Refresh serviceObject, IK2DbContext k2DbContext)
        {
            if (serviceObject == null)
            {
                throw new ArgumentNullException(nameof(serviceObject));
            }

            _timestamp = DateTime.UtcNow;

            _serviceObject = serviceObject;
            // A null context is replaced by a new K2DbContext before the settings are read.
            _k2DbContext = k2DbContext ?? new K2DbContext();
            _currentSettings = _k2DbContext?.GetSettings();

            // retrieve the Cors settings when the WebApiSettings plug-in
            //  is installed and configurations exist
            _currentCorsSettings = _k2DbContext?.GetCorsSettings();
        }

        /// <summary>
        /// Returns the settings modified after previousCheck as serialized NameValue pairs, adding
        /// the CORS origins when they or any other setting changed; an empty string means nothing
        /// to send.
        /// </summary>
        public string GetSettings(DateTime previousCheck, out int? corsChecksum)
        {
            // Stays null when there are no settings or no CORS configuration, so the caller gets
            // no CORS checksum to store.
            corsChecksum = null;

            Timestamp = DateTime.UtcNow;

            // If no settings were found (such as plug-in not deployed), return nothing
            if (_currentSettings == null || !_currentSettings.Any())
            {
                return string.Empty;
            }

            // Filter out any settings that haven't been updated since the last refresh.
            var result = _currentSettings.Where(s => (s != null) && (s.LastModified > previousCheck)).Select(s => new NameValue
            {
                Name = s.Name,
                Value = s.Value
            }).ToList();

            // If Cors configurations exist
            if (_currentCorsSettings != null)
            {
                // have the checksums changed between the Cors table and the endpoint?
                corsChecksum = unchecked((int?)_currentCorsSettings.Aggregate(0L, (sum, s) => sum + (s?.LastModified.Ticks ?? 0)));
                // The checksum above is the sum of every CORS row's LastModified ticks, with null
                // rows adding zero; unchecked lets the long wrap on overflow and the int cast keep
                // only its low 32 bits, so rows with 10 and 20 ticks give 30.
                var endpointCorsChecksum = _serviceObject?.CorsChecksum ?? 0;
                // Each CORS row becomes an entry named "cors_Origin", added when the checksum
                // differs from the endpoint's (a missing endpoint value counts as 0) or when other
                // settings already changed.
                if ((corsChecksum ?? 0) != endpointCorsChecksum || result.Any())
                {
                    // if checksums have changed or other settings changed, intermingle the retrieved Cors settings into the Web API configs obtained above
                    result = result.Union(_currentCorsSettings.Where(c => c != null).Select(c => new NameValue
                    {
                        Name = "cors_Origin",
                        Value = c.Value
                    })).ToList();
                }
            }

            // If none of the settings above have changed, share nothing
            // Otherwise, share the changed configurations along with the retrieved Cors settings, serialized
            return result.Any() ? WebApiSettingsJsonSerializerEndpointFormatter.Instance?.Serialize(result, typeof(NameValue[])) : string.Empty;
        }

        /// <summary>
        /// Reads the "&lt;serviceType&gt;_ENABLE" setting; blank or unknown service types throw
        /// instead of returning false.
        /// </summary>
        public bool GetIsEnabled(string serviceType)
        {
            if (string.IsNullOrWhiteSpace(serviceType))
            {
                throw new ArgumentNullException(nameof(serviceType));
            }

            // Compared with false so that a null ServiceTypes list skips the check rather than
            // rejecting every type.
            if (Refresh.ServiceTypes?.Contains(serviceType, StringComparer.OrdinalIgnoreCase) == false)
            {
                throw new InvalidOperationException(Resources.ErrorUnrecognizedServiceType);
            }

            string setting = _currentSettings?.FirstOrDefault(s => s?.Name != null && s.Name.Equals(serviceType + "_ENABLE", StringComparison.OrdinalIgnoreCase))?.Value;

            // A missing or unparsable value gives false; only a value bool.TryParse reads as true
            // enables the service.
            return bool.TryParse(setting, out bool result) && result;
        }

        /// <summary>
        /// Builds the Modified and Deleted GUID lists for the endpoint, according to the All,
        /// Excluded or Included publish mode, and returns through checksum the value
        /// TryGetSmartObjectChanges leaves in it.
        /// </summary>
        public SmartObjectChanges UpdateChangedSmartObjects(DateTime previousCheck, out int? checksum)
        {
            checksum = null;

            Data.Models.Setting smartObjectSetting = _currentSettings?.FirstOrDefault(s => s.Name.Equals(_serviceObject?.ServiceType + Setting_PublishSmartobjects, StringComparison.OrdinalIgnoreCase));

            // True on a later check when the publish-mode setting itself changed after
            // previousCheck; like a first check, this resends the full list.
            bool previousChecksumMissing = (previousCheck > DataConstants.SqlMinDateTime && (smartObjectSetting.LastModified > previousCheck));
            // As checksum was just set to null, this holds exactly when previousCheck is at or
            // before SqlMinDateTime, that is on a first check.
            bool currentChecksumMissing = previousCheck <= DataConstants.SqlMinDateTime && checksum == null;
            bool isAll = smartObjectSetting.Value.Equals("All", StringComparison.OrdinalIgnoreCase);
            bool isExcluded = smartObjectSetting.Value.Equals("Excluded", StringComparison.OrdinalIgnoreCase);
            bool isIncluded = smartObjectSetting.Value.Equals("Included", StringComparison.OrdinalIgnoreCase);

            // null out checksum value back to the endpoint to override endpoint-side checksum validation when handling edge case where this endpoint does not have the checksum value previously set
            if (!previousChecksumMissing && !isExcluded)
            {
                // Only then is the endpoint's stored checksum handed to TryGetSmartObjectChanges;
                // otherwise it goes in as null.
                checksum = _serviceObject?.SmoChecksum;
            }

            IDictionary<Guid, DateTime> currentSmos = null;
            var sosChanged = _k2DbContext?.TryGetSmartObjectChanges(null, ref checksum, out currentSmos);
            // sosChanged is a nullable bool, so false and null both leave an empty dictionary.
            if (sosChanged != true || currentSmos == null)
            {
                currentSmos = new Dictionary<Guid, DateTime>();
            }

            var endpointSmos = new List<Guid>();
            IEnumerable<Guid> currentSmoKeys = null;
            // A full resend takes every current key; otherwise only keys modified after
            // previousCheck (compared in UTC), and the endpoint's published GUIDs are read from
            // its SmartObjects JSON.
            if (previousChecksumMissing || currentChecksumMissing)
            {
                currentSmoKeys = currentSmos?.Select(a => a.Key);
            }
            else
            {
                currentSmoKeys = currentSmos?.Where(a => (a.Value).ToUniversalTime() > previousCheck).Select(a => a.Key);
                if (!string.IsNullOrWhiteSpace(_serviceObject?.SmartObjects))
                {
                    endpointSmos = WebApiSettingsJsonSerializerEndpointFormatter.Instance?.Deserialize<List<Guid>>(_serviceObject.SmartObjects);
                }
            }

            // The change set is stamped with the current UTC time.
            var smoSettings = new SmartObjectChanges(DateTime.UtcNow);
            if (isAll)
            {
                // Full resend: everything is modified and nothing is deleted.
                if (previousChecksumMissing || currentChecksumMissing)
                {
                    smoSettings.Modified = currentSmoKeys?.ToList();
                    smoSettings.Deleted = new List<Guid>();
                }
                else
                {
                    // Published objects whose record changed after previousCheck are sent again
                    // with the changed keys; Deleted is only set when changes were retrieved, as
                    // the endpoint GUIDs no longer current.
                    var deletedSmos = _k2DbContext?.GetPublishedObjects()?.Where(po => po.LastModified > previousCheck && po.SmartObjectGUID.HasValue)?.Select(po => po.SmartObjectGUID.Value)?.ToList();
                    smoSettings.Modified = currentSmoKeys?.Union(deletedSmos).ToList();
                    if (sosChanged == true)
                    {
                        smoSettings.Deleted = endpointSmos?.Except(currentSmos?.Select(a => a.Key))?.ToList();
                    }
                }
            }
            else if (isExcluded)
            {
                // Excluded mode subtracts objects flagged ODataIsExcluded from everything sent as
                // modified.
                var publishedObjects = _k2DbContext?.GetPublishedObjects();
                var excludedSmos = publishedObjects?.Where(po => po.ODataIsExcluded.HasValue && po.ODataIsExcluded.Value && po.SmartObjectGUID.HasValue)?.Select(po => po.SmartObjectGUID.Value)?.ToList();
                var deletedSmos = publishedObjects?.Where(a => a.LastModified > previousCheck && a.SmartObjectGUID.HasValue)?.Select(po => po.SmartObjectGUID.Value)?.ToList();
                if (previousChecksumMissing || currentChecksumMissing)
                {
                    smoSettings.Modified = currentSmoKeys?.Except(excludedSmos)?.ToList();
                    smoSettings.Deleted = new List<Guid>();
                }
                else
                {
                    var allCurrentSmoKeys = currentSmos?.Select(a => a.Key);
                    var currentSmosDeleted = allCurrentSmoKeys?.Intersect(deletedSmos);
                    // Current objects with a changed published record join the changed keys before
                    // excluded ones are removed.
                    smoSettings.Modified = currentSmoKeys?.Union(currentSmosDeleted)?.Except(excludedSmos)?.ToList();
                    var currentSmoDeletedFromModified = endpointSmos?.Intersect(excludedSmos);
                    var endpointExcludedSmosUnpublished = endpointSmos?.Except(allCurrentSmoKeys);
                    // Endpoint GUIDs now excluded plus endpoint GUIDs no longer current; with
                    // endpoint {A,B}, current {A} and excluded {A}, Deleted is {A,B}.
                    smoSettings.Deleted = currentSmoDeletedFromModified?.Union(endpointExcludedSmosUnpublished)?.ToList();
                }
            }
            else if (isIncluded)
            {
                // Included mode only sends objects flagged ODataIsIncluded.
                var includedPublishedObjects = _k2DbContext?.GetPublishedObjects()?.Where(po => po.ODataIsIncluded.HasValue && po.ODataIsIncluded.Value && po.SmartObjectGUID.HasValue);
                var includeSmos = includedPublishedObjects?.Select(po => po.SmartObjectGUID.Value)?.ToList();
                var deletedSmos = includedPublishedObjects?.Where(po => po.LastModified > previousCheck)?.Select(a => a.SmartObjectGUID.Value)?.ToList();
                if (previousChecksumMissing || currentChecksumMissing)
                {
                    smoSettings.Modified = currentSmoKeys?.Intersect(includeSmos)?.ToList();
                    smoSettings.Deleted = new List<Guid>();
                }
                else
                {
                    if (sosChanged != true)
                    {
                        // Without retrieved changes, Modified holds the included objects whose
                        // record changed after previousCheck, and endpoint GUIDs no longer
                        // included are deleted.
                        smoSettings.Modified = deletedSmos;
                        smoSettings.Deleted = endpointSmos?.Except(includeSmos)?.ToList();
                    }
                    else
                    {
                        // With endpoint {A,B}, current changed keys {A,C}, all current {A,C} and
                        // included {A}: Modified is {A} plus changed included records, and Deleted
                        // is {B} from not included unioned with {B} no longer current, giving {B}.
                        var preserveSmos = currentSmoKeys?.Intersect(includeSmos);
                        smoSettings.Modified = preserveSmos?.Union(deletedSmos)?.ToList();
                        var preserveEndpointSmos = endpointSmos?.Except(includeSmos);
                        var stopPublishingEndpointBefore = endpointSmos?.Except(currentSmos?.Select(a => a.Key));
                        smoSettings.Deleted = preserveEndpointSmos?.Union(stopPublishingEndpointBefore)?.ToList();
                    }
                }
            }

            return smoSettings;
        }

        /// <summary>
        /// Maps the publish-mode setting to a predicate on published objects; a missing or unknown
        /// mode yields a predicate that matches nothing.
        /// </summary>
        private Func<Data.Models.PublishedObject, bool> GetSmartObjectFilter()
        {
            string setting = _currentSettings?.FirstOrDefault(s => s.Name.Equals(_serviceObject?.ServiceType + Setting_PublishSmartobjects, StringComparison.OrdinalIgnoreCase))?.Value;

            if (string.Equals(setting, "All", StringComparison.OrdinalIgnoreCase))
            {
                return po => true;
            }
            else if (string.Equals(setting, "Included", StringComparison.OrdinalIgnoreCase))
            {
                return po => (po.ODataIsIncluded.HasValue && po.ODataIsIncluded.Value);
            }
            else if (string.Equals(setting, "Excluded", StringComparison.OrdinalIgnoreCase))
            {
                return po => (po.ODataIsExcluded.HasValue && po.ODataIsExcluded.Value);
            }
            else
            {
                return po => false;
            }
        }
    }
}
