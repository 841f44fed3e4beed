/*
 * Runs refresh and settings lookups against server-side SmartObjects through one client created in
 * the constructor. CheckForRefresh copies RefreshInput fields onto the refresh SmartObject, runs a
 * scalar call and maps the returned properties into a RefreshResponse. DeserializeDictionary
 * parses JSON directly and, on a serialization error, falls back to a list call on a name/value
 * SmartObject. Both SmartObject paths read Connection first, which reconnects the shared client,
 * and wrap their work in a using block so that connection is disposed when the call ends. OAuth
 * resources come from a separate OAuthManagement client.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Security.OAuth;
using SourceCode.SmartObjects.Client;
using SourceCode.Web.Api.Common.Logging;

namespace SourceCode.Web.Api.Common.Sync
{
    /// <summary>
    /// Refresh callback context
    /// </summary>
    [Serializable]
    public class RefreshContext : IRefreshContext
    {
        /// <summary>
        /// Shared client for every SmartObject call; created once and reused, so each call relies
        /// on Connection to connect it again.
        /// </summary>
        private readonly SmartObjectClientServer _server;

        /// <summary>
        /// Each read passes the client to EnsureConnectionIsOpen and switches caching off before
        /// returning its connection, so every read connects again.
        /// </summary>
        public BaseAPIConnection Connection
        {
            get
            {
                var server = EnsureConnectionIsOpen(_server);
                server.UseSmartObjectCaching = false;
                return server?.Connection;
            }
        }

        private const string NameValueSmartObjectName = "com_K2_API_SmartObject_NameValue";
        private const string RefreshSmartObjectName = "com_K2_API_Common_SmartObject_Refresh";

        public RefreshContext()
        {
            // Caching is switched off here and again on every Connection read.
            _server = ConnectionClass.GetSmartObjectClient();
            _server.UseSmartObjectCaching = false;
        }

        /// <summary>
        /// Check for refresh.
        /// </summary>
        /// <param name="inputs"></param>
        /// <returns></returns>
        public RefreshResponse CheckForRefresh(RefreshInput inputs)
        {
            // The using block disposes the connection when the method leaves, including on the
            // early null returns.
            using (Connection)
            {
                // A missing SmartObject yields null rather than an exception, so callers must
                // treat null as no refresh.
                if (!TryGetSmartObject(out var smartObject, RefreshSmartObjectName))
                    return null;
                smartObject.MethodToExecute = "CheckForRefresh";

                // ServiceType is marked required, but a blank value only logs an error and leaves
                // the property unset; the call still executes. Blank optional values below are
                // skipped the same way.
                SetProperty(smartObject, "ServiceType", inputs?.ServiceType, true);
                SetProperty(smartObject, "SmoChecksum", inputs?.SmoChecksum?.ToString());
                SetProperty(smartObject, "CorsChecksum", inputs?.CorsChecksum?.ToString());
                SetProperty(smartObject, "SmartObjects", inputs?.SmartObjects);
                // The timestamp is sent in the sortable yyyy-MM-ddTHH:mm:ss pattern with invariant
                // culture and no offset; it is read back from the same LastModified property.
                if (inputs?.Timestamp.HasValue ?? false)
                    SetProperty(smartObject, "LastModified", inputs.Timestamp.Value.ToString("s", CultureInfo.InvariantCulture));

                // The scalar call returns one SmartObject whose properties carry the whole answer.
                var refresh = _server?.ExecuteScalar(smartObject);
                if (refresh == null)
                {
                    DevLog.Warn("Call to {0}.{1} returned null SmartObject; aborting refresh.");
                    return null;
                }

                using (refresh)
                {
                    // Parsing is lenient: a missing or unparsable value becomes false for Result
                    // and null for the checksums and timestamp, while string fields pass through
                    // unchanged and may be null.
                    var result = new RefreshResponse
                    {
                        Result = GetPropertyBool(refresh, "Result"),
                        SettingValues = GetProperty(refresh, "SettingValues"),
                        SmartObjects = GetProperty(refresh, "SmartObjects"),
                        Deleted = GetProperty(refresh, "Deleted"),
                        CorsChecksum = GetPropertyInt(refresh, "CorsChecksum"),
                        SmoChecksum = GetPropertyInt(refresh, "SmoChecksum"),
                        Timestamp = GetPropertyDateTime(refresh, "LastModified")
                    };
                    return result;
                }
            }
        }

        /// <summary>
        /// Deserialize the Dictionary-based settings that were persisted on the SmartObject.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public IDictionary<string, string> DeserializeDictionary(string json)
        {
            // Null, empty or whitespace input returns an empty dictionary without calling the
            // parser.
            if (string.IsNullOrWhiteSpace(json))
                return new Dictionary<string, string>();

            try
            {
                // A JSON object of string values parses here; a shape that cannot map to the
                // dictionary, such as an array, throws JsonSerializationException and takes the
                // fallback. Malformed JSON throws JsonReaderException, which is not caught.
                return JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
            }
            catch (JsonSerializationException jsonEx)
            {
                DevLog.Warn(jsonEx, "Simple deserialization failed; trying SmartObject...");
                return DeserializeDictionaryViaSmartObject(json);
            }
        }

        /// <summary>
        /// Retrieve the list of persisted <see cref="OAuthResource"/>s.
        /// </summary>
        /// <returns></returns>
        public List<OAuthResource> GetOAuthValidationResources()
        {
            // Uses its own OAuthManagement client, not the shared SmartObject client; a null
            // client or null result is returned to the caller as null.
            var server = ConnectionClass.GetBaseApi<OAuthManagement>();
            DevLog.WarnIfNull(server, "{0} is null!", nameof(OAuthManagement));

            var resources = server?.GetOAuthResourcesForValidation();
            DevLog.Debug("Retrived {0} OAuthResources.", resources?.Count);

            return resources;
        }

        internal IDictionary<string, string> DeserializeDictionaryViaSmartObject(string json)
        {
            using (Connection)
            {
                // If the SmartObject cannot be found, the method logs and falls through to an
                // empty dictionary.
                if (TryGetSmartObject(out var nameValueSmartObject, NameValueSmartObjectName))
                {
                    nameValueSmartObject.MethodToExecute = "DeserializeTypedArray";
                    SetProperty(nameValueSmartObject, "Serialized_Array", json, true);

                    DevLog.Debug("ExecuteList(smartObject: {0} ({1})) Method: '{2}', Property: '{3}' = '{4}'", nameValueSmartObject.Name, nameValueSmartObject.Guid, nameValueSmartObject.MethodToExecute, "Serialized_Array", nameValueSmartObject.Properties?["Serialized_Array"]?.Value);
                    try
                    {
                        var list = _server?.ExecuteList(nameValueSmartObject);
                        using (list)
                        {
                            if (list?.SmartObjectsList != null)
                            {
                                // Capacity is preset to the row count, the most entries the loop
                                // can add.
                                IDictionary<string, string> results = new Dictionary<string, string>(list.SmartObjectsList.Count);
                                int originCounter = 1;
                                foreach (SmartObject so in list.SmartObjectsList)
                                {
                                    string name = GetProperty(so, "Name");
                                    if (string.IsNullOrWhiteSpace(name))
                                        continue;

                                    // Names starting with cors_Origin get a running counter
                                    // appended, so two rows named cors_Origin become cors_Origin1
                                    // and cors_Origin2 instead of overwriting each other. The
                                    // counter starts at 1 and only advances for such names.
                                    if (name.StartsWith("cors_Origin", StringComparison.Ordinal)) // ensure unique origins perm'l
                                        name += originCounter++;

                                    // For other names, a later row with the same name overwrites
                                    // the earlier value.
                                    results[name] = GetProperty(so, "Value");
                                }

                                DevLog.Debug("Deserialized {0} NameValue pairs.", results.Count);
                                return results;
                            }

                            DevLog.Warn("Call to {0}.{1} returned null SmartObject; aborting refresh.");
                            return new Dictionary<string, string>();
                        }
                    }
                    catch (Exception soEx)
                    {
                        // Lists the SmartObject's methods and properties plus the connection's
                        // last exception to aid diagnosis; reading Connection here runs
                        // EnsureConnectionIsOpen again. The exception is then rethrown unchanged.
                        DevLog.Error(
                            "Error executing List method. Available methods: [{0}], Available properties: [{1}]\n{2}\nConnection Exception: {3}",
                            string.Join(",", nameValueSmartObject.AllMethods?.Select(m => m != null ? m.Name : string.Empty) ?? new string[0]),
                            string.Join(",", nameValueSmartObject.Properties?.Cast<SmartProperty>().Select(p => p?.Name) ?? new string[0]), soEx, Connection?.LastException);

                        throw;
                    }
                }
                DevLog.Warn("Failed to obtain SMO '{0}'", NameValueSmartObjectName);
            }

            return new Dictionary<string, string>();
        }

        #region Helpers
        private bool TryGetSmartObject(out SmartObject smartObject, string name)
        {
            // A null client or unknown name gives a null SmartObject and a false result.
            smartObject = _server?.GetSmartObject(name);
            if (smartObject != null)
                return true;


            DevLog.Warn("Failed to find '{0}' SmartObject; aborting refresh.", name);
            return false;
        }

        private DateTime? GetPropertyDateTime(SmartObject smartObject, string name)
        {
            // DateTime.TryParse uses the current culture; null or unparsable text gives null.
            return DateTime.TryParse(GetProperty(smartObject, name), out var value) ? value as DateTime? : null;
        }

        private int? GetPropertyInt(SmartObject smartObject, string name)
        {
            return int.TryParse(GetProperty(smartObject, name), out var value) ? value as int? : null;
        }

        private bool GetPropertyBool(SmartObject smartObject, string name)
        {
            // True only when the text parses as true, case-insensitively; null, yes or 1 give
            // false.
            return bool.TryParse(GetProperty(smartObject, name), out var value) && value;
        }

        private string GetProperty(SmartObject smartObject, string name)
        {
            if (smartObject == null) throw new ArgumentNullException(nameof(smartObject));
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentNullException(nameof(name));

            // A null Properties collection or an absent name gives a null or negative index, which
            // logs a warning and returns null.
            var index = smartObject.Properties?.GetIndexbyName(name);
            if (!index.HasValue || index < 0)
            {
                DevLog.Warn("Property '{0}' not found.", name);
                return null;
            }

            return smartObject.Properties?[name]?.Value;
        }

        private static void SetProperty(SmartObject smartObject, string name, string value)
        {
            SetProperty(smartObject, name, value, false);
        }

        private static void SetProperty(SmartObject smartObject, string name, string value, bool required)
        {
            // Blank values are never written, so this helper cannot clear a property.
            if (string.IsNullOrWhiteSpace(value))
            {
                if (required)
                    DevLog.Error("Property '{0}' cannot be null.", name);
                return;
            }

            // Unknown property names are ignored without logging.
            var index = smartObject?.Properties?.GetIndexbyName(name);
            if (index.HasValue && index >= 0)
                smartObject.Properties[name].Value = value;
        }

        /// <summary>
        /// Creates a new T only when none is given, then always calls ConnectionClass.Connect, so
        /// every call reconnects.
        /// </summary>
        private T EnsureConnectionIsOpen<T>(T api) where T : BaseAPI, new()
        {
            if (api == null)
                api = new T();

            ConnectionClass.Connect(api);
            return api;
        }
        #endregion
    }
}
