using System;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Client;
using SourceCode.Logging;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace SourceCode.Hosting.Runtime.IdentityService.Filters
{
    /// <summary>
    /// IdentityAttributeFilter class filters the searched identity on the basis of configured filter criteria.
    /// </summary>
    internal class IdentityAttributeFilter : IResultFilter
    {
        #region Fields

        /// <summary>
        /// The filter settings and admin list are static, so every instance, this one included,
        /// shares whatever was loaded last.
        /// </summary>
        public static IdentityAttributeFilter Default { get; } = new IdentityAttributeFilter();
        /// <summary>
        /// These fields start empty, but TryGetValue in LoadFilterFromCacheConfig sets any missing
        /// key to null; Filter then calls ToLower on the include-non-set and operator values, which
        /// throws and is caught as a rejection.
        /// </summary>
        protected static string identityAttributeFilterOperatorFromCacheConfig = "";
        protected static string identityAttributeFilterIncludeNonSetFromCacheConfig = "";
        protected static string identityAttributeFilterTypeFromCacheConfig = "";
        protected static string identityAttributeFilterValueFromCacheConfig = "";

        // Admin Identities
        protected static HashSet<string> _adminIdentities = new HashSet<string>();

        /// <summary>
        /// A boolean that indicates whether <see cref="ApplyFilter"/> is enabled.
        /// </summary>
        public bool IsEnabled { get; private set; }

        /// <summary>
        /// IServiceMarshalling object initiated on <see cref="Initialize"/>.
        /// </summary>
        private IServiceMarshalling _serviceMarshalling;

        /// <summary>
        /// ILogger object initiated on <see cref="Initialize"/>.
        /// </summary>
        internal ILogger Logger;

        #endregion Fields

        #region Properties

        /// <summary>
        /// returns the current session owner.
        /// Returns null if unable to retrieve one.
        /// </summary>
        public FQName SessionOwner
        {
            get
            {
                try
                {
                    // Any failure here is logged and turned into null, so callers treat an
                    // unavailable session the same as having no owner.
                    var cache = _serviceMarshalling.GetSessionManagerContext();
                    return cache?.CurrentSessionOwner;
                }
                catch
                {
                    Logger.LogDebugMessage("IdentDEBUG_SessionOwner_get", "Exception occurred when getting current session owner, returning null");
                }

                return null;
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Gets called by InitializeIDFilter and loades the ServiceMarshal and the Logger into module fields.
        /// </summary>
        /// <param name="serviceMarshal">Gets created by SystemServiceActivatorWrapper and passed as object to InitializeIDFilter()</param>
        public void Initialize(IServiceMarshalling serviceMarshal)
        {
            _serviceMarshalling = serviceMarshal;
            // Logger is only set here; calling ApplyFilter or Filter before Initialize fails on
            // the first log call.
            Logger = (ILogger)_serviceMarshalling.GetHostedService(typeof(ILogger));
        }

        /// <summary>
        /// This method gets used for a really basic filter for a collection.
        /// If the original search identity collection contains at least one empty identity "IdentityCachingProvider is enumerating cache with the key:"Identity", calling it with the following parameters: {"FullyQualifiedName":{"FQN":""}}
        /// In this scenario all original identities returned from search will be removed by this filter.
        /// </summary>
        /// <param name="result">Collection of filtered ICachedIdentity</param>
        /// <returns>Filtered Collection of ICachedIdentity</returns>
        public ICollection<ICachedIdentity> ApplyFilter(ICollection<ICachedIdentity> result)
        {
            try
            {
                var sb = new StringBuilder();
                Logger.LogDebugMessage("IdentDEBUG_ApplyFilter(Collection)", "---> Original identity collection result");
                sb.AppendLine();
                foreach (var item in result)
                {
                    sb.AppendLine($"FQN: {item.FullyQualifiedName?.FQN}, Type: {item.Type.ToString()}, Email: {item.Email}");
                }
                Logger.LogDebugMessage("IdentDEBUG_ApplyFilter(Collection)", sb.ToString());

                // Duplicates, as judged by IdentityEqualityComparer, are collapsed, so the result
                // can be smaller than the input even when every identity passes, and its order is
                // not guaranteed.
                var filteredResult = new HashSet<ICachedIdentity>(result.Where(Filter), IdentityEqualityComparer.Default);
                Logger.LogDebugMessage("IdentDEBUG_ApplyFilter(Collection)", "Filtered identity collection result");
                sb.Clear();
                sb.AppendLine();
                foreach (var item in filteredResult)
                {
                    sb.AppendLine($"FQN: {item.FullyQualifiedName?.FQN}, Type: {item.Type.ToString()}, Email: {item.Email}");
                }
                Logger.LogDebugMessage("IdentDEBUG_ApplyFilter(Collection)", "<--- " + sb.ToString());

                return filteredResult;
            }
            catch (Exception ex)
            {
                // Any failure yields null for the whole collection rather than a
                // partial result.
                Logger.LogErrorMessage("ApplyFilter for identity collection exception", ex.ToString());

                // Null is returned here as if a null collection is returned we expect an empty list so that the user is blocked from accessing the item in the cache.
                return null;
            }
        }

        /// <summary>
        /// This method gets used for a really basic filter for a specific identity.
        /// Calls Filter with the identity to be filtered, if True the identity will be returned unchanged.
        /// If False, null will be returned.
        /// </summary>
        /// <param name="identity">Filtered ICachedIdentity</param>
        /// <returns>Filtered ICachedIdentity</returns>
        public ICachedIdentity ApplyFilter(ICachedIdentity identity)
        {
            try
            {
                Logger.LogDebugMessage("IdentDEBUG_ApplyFilter", "---> Original identity result");
                // The identity is logged only when it has both an FQN and an email, so the log
                // call itself cannot throw on an identity missing them.
                if (identity.FullyQualifiedName != null && !String.IsNullOrEmpty(identity.Email))
                {
                    Logger.LogDebugMessage("IdentDEBUG_ApplyFilter", $"FQN: {identity.FullyQualifiedName.FQN}, Type: {identity.Type.ToString()}, Email: {identity.Email}");
                }

                // A rejection by Filter and an exception both come back as null, so the caller
                // cannot tell them apart.
                if (Filter(identity))
                {
                    Logger.LogDebugMessage("IdentDEBUG_ApplyFilter", "<--- Returning identity result");
                    return identity;
                }
                else
                {
                    Logger.LogDebugMessage("IdentDEBUG_ApplyFilter", "<--- Returning null identity result");
                    return null;
                }
            }
            catch (Exception ex)
            {
                Logger.LogErrorMessage("ApplyFilter for identity", ex.ToString());

                // Null is returned here as the filter erroring would expect us to return nothing.
                return null;
            }
        }

        /// <summary>
        /// This method gets called through the ApplyFilter method.
        /// This method returns bool True or False based on the configured filter and the identity to be filtered.
        /// "IdentityAttributeFilterTypeFromCacheConfig" contains the backendValue of the identity attribute and "IdentityAttributeFilterValueFromCacheConfig" the value of the attribute.
        /// e.g (IdentityAttributeFilterTypeFromCacheConfig: "SourceCode.Department", IdentityAttributeFilterValueFromCacheConfig: "Finance")
        /// The "IdentityAttributeFilterOperatorFromCacheConfig" contains the filter operator (e.g "Equal", "NotEqual").
        /// The "IdentityAttributeFilterIncludeNonSetFromCacheConfig" is bool flag that decides if the filter gets applied to identities that have none or an empty filter attribute value set.
        /// As ApplyFilter can get a result with count larger than 1, the SearchFilter get's called with the single identity to tell if it should be included in the result ("actualResult").
        /// </summary>
        /// <param name="identity">Filtered result</param>
        /// <returns>True or False</returns>
        internal bool Filter(ICachedIdentity identity)
        {
            try
            {
                // An identity with no FQN is kept at the next check, before admins or attribute
                // rules are considered.
                var identityFqn = identity?.FullyQualifiedName?.FQN;
                var identityType = identity?.Type.ToString();
                Logger.LogDebugMessage("IdentDEBUG_Filter", $"---> Searched FQN: {identityFqn}, Type: {identityType}");

                // SessionOwner is read twice here, querying the session manager context each time;
                // it is only used for logging.
                if (SessionOwner != null)
                {
                    Logger.LogDebugMessage("IdentDEBUG_Filter", $"SessionOwner FQN: {SessionOwner.FQN}");
                }

                if (string.IsNullOrEmpty(identityFqn))
                {
                    Logger.LogDebugMessage("IdentDEBUG_Filter", "<--- IdentityFqn is null or empty, returning True");
                    return true;
                }

                // Checked before the attribute rules, so a listed admin is kept whatever
                // attributes it has.
                if (_adminIdentities.Any(s => s.Equals(identityFqn, StringComparison.OrdinalIgnoreCase)))
                {
                    Logger.LogDebugMessage("IdentDEBUG_Filter", "<--- AdminIdentities list contains IdentityFqn, returning True");
                    return true;
                }

                // When none of the four settings has a value, there is no filtering and every
                // identity is kept at the end of the method.
                if (!string.IsNullOrEmpty(identityAttributeFilterTypeFromCacheConfig) ||
                    !string.IsNullOrEmpty(identityAttributeFilterValueFromCacheConfig) ||
                    !string.IsNullOrEmpty(identityAttributeFilterOperatorFromCacheConfig) ||
                    !string.IsNullOrEmpty(identityAttributeFilterIncludeNonSetFromCacheConfig))
                {
                    // Returns "" rather than null when the identity lacks the configured property,
                    // so a missing attribute and an empty one look the same here.
                    var filterAttribute = IdentityFilter(identity);
                    Logger.LogDebugMessage("IdentDEBUG_Filter", $"filterAttribute: {filterAttribute}");

                    // IncludeNonSet is compared case-insensitively against "false" and "true"; any
                    // other value, such as "yes", rejects every non-admin identity.
                    if (identityAttributeFilterIncludeNonSetFromCacheConfig.ToLower().Equals("false"))
                    {
                        Logger.LogDebugMessage("IdentDEBUG_Filter", "<--- identityAttributeFilterIncludeEmptyFromCacheConfig is set to false");

                        if (string.IsNullOrEmpty(filterAttribute))
                        {
                            Logger.LogDebugMessage("IdentDEBUG_Filter", "<--- identityfilter is null or empty, returning False");
                            return false;
                        }

                        // Already covered by the IsNullOrEmpty check just above, so this never
                        // returns.
                        if (filterAttribute.Equals(""))
                        {
                            Logger.LogDebugMessage("IdentDEBUG_Filter", "<--- identityfilter is empty, returning False");
                            return false;
                        }

                        // The operator must read "equals" or "notequals" in any case; "Equal" or
                        // "NotEqual" fall through to the final branch and reject the identity.
                        if (identityAttributeFilterOperatorFromCacheConfig.ToLower().Equals("equals"))
                        {
                            // The attribute value is compared ignoring case, e.g. "finance"
                            // matches a configured "Finance".
                            var equal = String.Equals(filterAttribute, identityAttributeFilterValueFromCacheConfig, StringComparison.OrdinalIgnoreCase);

                            if (equal)
                            {
                                Logger.LogDebugMessage("IdentDEBUG_Filter", "<--- identityfilter equals identityAttributeFilterValueFromCacheConfig, returning True");
                                return equal;
                            }
                            else
                            {
                                Logger.LogDebugMessage("IdentDEBUG_Filter", "<--- identityfilter does not equals identityAttributeFilterValueFromCacheConfig, returning False");
                                return equal;
                            }
                        }
                        else if (identityAttributeFilterOperatorFromCacheConfig.ToLower().Equals("notequals"))
                        {
                            // Holds the result of the not-equal test, so true means the attribute
                            // differs from the configured value and the identity is kept.
                            var equal = !String.Equals(filterAttribute, identityAttributeFilterValueFromCacheConfig, StringComparison.OrdinalIgnoreCase);

                            if (equal)
                            {
                                Logger.LogDebugMessage("IdentDEBUG_Filter", "<--- identityfilter equals identityAttributeFilterValueFromCacheConfig, returning True");
                                return equal;
                            }
                            else
                            {
                                Logger.LogDebugMessage("IdentDEBUG_Filter", "<--- identityfilter does not equals identityAttributeFilterValueFromCacheConfig, returning False");
                                return equal;
                            }
                        }
                        else
                        {
                            Logger.LogDebugMessage("IdentDEBUG_Filter", "<--- identityAttributeFilterOperatorFromCacheConfig is not set to Equals or NotEquals, returning False");
                            return false;
                        }
                    }
                    else if (identityAttributeFilterIncludeNonSetFromCacheConfig.ToLower().Equals("true"))
                    {
                        Logger.LogDebugMessage("IdentDEBUG_Filter", "<--- identityAttributeFilterIncludeEmptyFromCacheConfig is set to true");

                        // Since IdentityFilter returns "" for a missing property, this can only be
                        // hit by a property whose ToString returns null.
                        if (filterAttribute == null)
                        {
                            Logger.LogDebugMessage("IdentDEBUG_Filter", "<--- identityfilter is null, returning False");
                            return false;
                        }

                        // With IncludeNonSet true, an identity without the attribute is kept
                        // whatever the operator is.
                        if (filterAttribute.Equals(""))
                        {
                            Logger.LogDebugMessage("IdentDEBUG_Filter", "<--- identityfilter is empty, returning True");
                            return true;
                        }

                        if (identityAttributeFilterOperatorFromCacheConfig.ToLower().Equals("equals"))
                        {
                            var equal = String.Equals(filterAttribute, identityAttributeFilterValueFromCacheConfig, StringComparison.OrdinalIgnoreCase);

                            if (equal)
                            {
                                Logger.LogDebugMessage("IdentDEBUG_Filter", "<--- identityfilter equals identityAttributeFilterValueFromCacheConfig, returning True");
                                return equal;
                            }
                            else
                            {
                                Logger.LogDebugMessage("IdentDEBUG_Filter", "<--- identityfilter does not equals identityAttributeFilterValueFromCacheConfig, returning False");
                                return equal;
                            }
                        }
                        else if (identityAttributeFilterOperatorFromCacheConfig.ToLower().Equals("notequals"))
                        {
                            var equal = !String.Equals(filterAttribute, identityAttributeFilterValueFromCacheConfig, StringComparison.OrdinalIgnoreCase);

                            if (equal)
                            {
                                Logger.LogDebugMessage("IdentDEBUG_Filter", "<--- identityfilter equals identityAttributeFilterValueFromCacheConfig, returning True");
                                return equal;
                            }
                            else
                            {
                                Logger.LogDebugMessage("IdentDEBUG_Filter", "<--- identityfilter does not equals identityAttributeFilterValueFromCacheConfig, returning False");
                                return equal;
                            }
                        }
                        else
                        {
                            Logger.LogDebugMessage("IdentDEBUG_Filter", "<--- identityAttributeFilterOperatorFromCacheConfig is not set to Equals or NotEquals, returning False");
                            return false;
                        }
                    }

                    // Reached when IncludeNonSet is empty or any value other than true or false
                    // while another setting is set.
                    Logger.LogDebugMessage("IdentDEBUG_Filter", "<--- identityAttributeFilterIncludeEmptyFromCacheConfig is not set to true or false, returning False");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogErrorMessage("Filter for identity exception", ex.ToString());
                // Any error in the rules rejects the identity rather than keeping it.
                return false;
            }
        }

        /// <summary>
        /// This method gets called from the InitializeIdFilter method.
        /// This method loads the cache config properties into the module fields.
        /// As we initialize a new ResultFilter the cacheConfig will always be set.
        /// </summary>
        /// <param name="filterSettings">List of "IdentityAttributeFilter" cache config properties</param>
        public static void LoadFilterFromCacheConfig(Lazy<IReadOnlyDictionary<string, string>> filterSettings)
        {
            // Each missing key leaves its field null, not "", replacing any earlier value.
            filterSettings.Value.TryGetValue("IdentityAttributeFilterOperator", out identityAttributeFilterOperatorFromCacheConfig);
            filterSettings.Value.TryGetValue("IdentityAttributeFilterIncludeNonSet", out identityAttributeFilterIncludeNonSetFromCacheConfig);
            filterSettings.Value.TryGetValue("IdentityAttributeFilterType", out identityAttributeFilterTypeFromCacheConfig);
            filterSettings.Value.TryGetValue("IdentityAttributeFilterValue", out identityAttributeFilterValueFromCacheConfig);
        }

        /// <summary>
        /// Loads identities that are not affected by the filter.
        /// </summary>
        /// <param name="appSettingAdminIdenties">String of Admin Identities separated by semicolon</param>
        public static void LoadIdentitiesNotAffectedByTheFilter(string appSettingAdminIdenties)
        {
            try
            {
                // An empty or null setting keeps the previous admin list rather than clearing it.
                if (!string.IsNullOrEmpty(appSettingAdminIdenties))
                {
                    // Entries are trimmed and empty ones dropped, e.g. " a\\b ;;c " gives {"a\\b",
                    // "c"}, compared ignoring case.
                    _adminIdentities = new HashSet<string>((from i in appSettingAdminIdenties.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries)select i.Trim()), StringComparer.OrdinalIgnoreCase);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Loading Admin Identities had an exception", ex);
            }
        }

        /// <summary>
        /// Returns the configured property's value, or "" if it is absent; the key match is
        /// case-sensitive.
        /// </summary>
        internal string IdentityFilter(ICachedIdentity identity)
        {
            string identityValue = "";

            foreach (var item in identity.Properties)
            {
                // Every match is read with no break, so if several keys match, the last one wins.
                if (item.Key.Equals(identityAttributeFilterTypeFromCacheConfig))
                {
                    // A null property value throws here, which Filter catches and treats as a
                    // rejection.
                    identityValue = item.Value.ToString();
                }
            }

            return identityValue;
        }

        #endregion Methods
    }
}
