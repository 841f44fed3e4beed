/*
 * Reads domain options from a dictionary of role init values and writes them back through a format
 * template. Create first runs the private constructor, which sets a static flag from the LogLevel
 * entry. Only then are the property parsers evaluated, so their error callbacks see that flag:
 * with it set a bad value is logged as a warning, otherwise it throws. The flag is static, so each
 * new instance resets it for every instance.
 */
using System.Collections.Generic;
using System.Linq;
using SourceCode.Logging;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.SmartObjects.Services.K2Management.Properties;
using static SourceCode.SmartObjects.Services.K2Management.Services.Log;

namespace SourceCode.SmartObjects.Services.K2Management.Hosting.Client
{
    public class DomainSettings
    {
        /// <summary>
        /// The cache timeout is read and written under the key "ADCache", not under its property
        /// name.
        /// </summary>
        private struct Labels
        {
            public const string CacheTimeout = "ADCache";
            public const string LogLevel = "LogLevel";
            public const string IgnoreForeignPrincipals = "IgnoreForeignPrincipals";
            public const string IgnoreUserGroups = "IgnoreUserGroups";
            public const string ResolveNestedGroups = "ResolveNestedGroups";
        }

        private const long DefaultCacheTimeout = 0;
        /// <summary>
        /// Shared by all instances; true means conversion errors are logged rather than thrown.
        /// </summary>
        private static bool _logConversionFailure;

        public bool IgnoreUserGroups { get; set; }

        public bool IgnoreForeignPrincipals { get; set; }

        public bool ResolveNestedGroups { get; set; }

        public long CacheTimeout { get; set; }

        public DomainSettings()
        {
            _logConversionFailure = false;
            CacheTimeout = DefaultCacheTimeout;
            IgnoreForeignPrincipals = false;
            IgnoreUserGroups = false;
            ResolveNestedGroups = false;
        }

        private DomainSettings(KeyValuePair<string, string> logLevel)
            : this()
        {
            // The flag is set only when LogLevel names a Severity member, matched
            // case-insensitively, whose value is at or above Severity.Error; a missing or
            // unparsable level leaves it false.
            if (!string.IsNullOrWhiteSpace(logLevel.Value) &&
                System.Enum.TryParse(logLevel.Value, ignoreCase: true, result: out Severity severity))
            {
                _logConversionFailure = severity >= Severity.Error;
            }
        }

        public static DomainSettings Create(Dictionary<string, string> roleInitValues)
        {
            if (roleInitValues == null)
            {
                throw new System.ArgumentNullException(nameof(roleInitValues));
            }

            return new DomainSettings(roleInitValues.FirstOrDefault(d => d.Key == Labels.LogLevel))
            {
                CacheTimeout = roleInitValues.GetLongValue(Labels.CacheTimeout, defaultValue: DefaultCacheTimeout, errorCallback: () =>
                ReportError(Resources.ErrorInvalidDomainCacheTimeout)),
                IgnoreForeignPrincipals = roleInitValues.GetBooleanValue(Labels.IgnoreForeignPrincipals, defaultValue: false, errorCallback: () =>
                ReportError(Resources.ErrorInvalidDomainIgnoreForeignPrincipal)),
                IgnoreUserGroups = roleInitValues.GetBooleanValue(Labels.IgnoreUserGroups, defaultValue: false, errorCallback: () =>
                ReportError(Resources.ErrorInvalidDomainIgnoreUserGroups)),
                ResolveNestedGroups = roleInitValues.GetBooleanValue(Labels.ResolveNestedGroups, defaultValue: false, errorCallback: () =>
                ReportError(Resources.ErrorInvalidDomainResolveNestedGroups))
            };
        }

        /// <summary>
        /// Formats template with the key as {0} and a value as {1}, using the parsed property for
        /// known keys and the raw value otherwise; with "{0}={1}" and IgnoreUserGroups true this
        /// gives "IgnoreUserGroups=True".
        /// </summary>
        public string CreateSetting(KeyValuePair<string, string> setting, string template)
        {
            switch (setting.Key)
            {
                case Labels.CacheTimeout:
                    return string.Format(template, setting.Key, CacheTimeout);
                case Labels.IgnoreForeignPrincipals:
                    return string.Format(template, setting.Key, IgnoreForeignPrincipals);
                case Labels.IgnoreUserGroups:
                    return string.Format(template, setting.Key, IgnoreUserGroups);
                case Labels.ResolveNestedGroups:
                    return string.Format(template, setting.Key, ResolveNestedGroups);
                default:
                    return string.Format(template, setting.Key, setting.Value);
            }
        }

        /// <summary>
        /// Throws IndexOutOfRangeException with the message unless the LogLevel flag is set, in
        /// which case it logs a warning under "UserManagement" and returns.
        /// </summary>
        private static void ReportError(string message)
        {
            if (!_logConversionFailure)
            {
                throw new System.IndexOutOfRangeException(message);
            }

            SourceCodeLogger.LogWarningMessage("UserManagement", message);
        }
    }
}
