/*
 * Turns each security label into a sync provider row, with its instances and their runtime
 * settings. The public Process overloads reduce their arguments to a list of named instances, each
 * with a dictionary of settings. ProcessProvider then upserts the provider, those instances and
 * their settings in one context with a single SaveChanges. Directory labels get one unnamed
 * instance whose settings come from the role init XML and a tenant lookup, SharePoint labels get
 * one instance per group provider, and legacy labels get one instance named after the label. Every
 * store call goes through Execute, which opens a fresh context and logs start, failure and stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.EntityFrameworkCore;
using SourceCode.Sync.Storage.Sql.Config;
using SourceCode.Sync.Storage.Sql.Interfaces;
using SourceCode.Sync.Storage.Sql.Models;

namespace SourceCode.Sync.Storage.Sql.Repositories
{
    /// <summary>
    /// Keeps the sync providers in step with the security labels: each label becomes a provider of
    /// the matching type, with its instances and the runtime settings its identity provider reads.
    /// </summary>
    public class SyncEngineSecurityLabelRepository : ISyncEngineSecurityLabelRepository
    {
        /// <summary>
        /// Directory provider instances have no name of their own; the bulk update looks them up
        /// under the empty name.
        /// </summary>
        internal const string DirectoryInstanceName = "";

        /// <summary>
        /// Passed to every log call so that the entries of this repository can be told apart by
        /// environment.
        /// </summary>
        internal readonly Guid EnvironmentId;
        /// <summary>
        /// Each Execute call opens its own context on this string; no context is kept between
        /// calls.
        /// </summary>
        internal readonly string ConnectionString;
        /// <summary>
        /// Shared default logger; the constructor registers this instance with it before any
        /// operation can run.
        /// </summary>
        internal readonly ISyncEngineRepoLogger Logger = SyncEngineRepoLogger.Default;

        public SyncEngineSecurityLabelRepository(Guid environmentId, string sqlConnectionString)
        {
            EnvironmentId = environmentId;
            ConnectionString = sqlConnectionString;
            Logger.CreateSyncInstance(environmentId, sqlConnectionString);
        }

        /// <summary>
        /// Maps the class name of a label's role provider to the sync provider type that reads the
        /// same directory: Azure Active Directory (or Microsoft Graph when the store says so),
        /// SharePoint, Active Directory, and the security manager itself for every other provider.
        /// Null when the store has no such type.
        /// </summary>
        public ProviderType GetProviderType(string executingType)
        {
            // A blank name would otherwise fall through every check below to the Legacy type; it
            // is refused before the store is opened.
            if (string.IsNullOrWhiteSpace(executingType))
            {
                throw new ArgumentException(nameof(executingType));
            }

            return Execute(SyncEngineRepoLogger.GenericOperationType.GetByName, context =>
            {
                string typeName;
                // The checks are substring matches in any letter case, tried in order, so the
                // first match wins: a name holding both "SharePoint" and "AzureActiveDirectory"
                // maps to the Azure branch.
                if (executingType.IndexOf("AzureActiveDirectory", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // The flag is read through ProviderConfig on the same context, so the choice
                    // between MSGraph and AzureAD follows the store's setting at each call.
                    typeName = new ProviderConfig(context).SyncProviderUseMSGraphProviderType ? nameof(Enums.ProviderType.MSGraph) : nameof(Enums.ProviderType.AzureAD);
                }
                else if (executingType.IndexOf("SharePoint", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    typeName = nameof(Enums.ProviderType.SharePoint);
                }
                else if (executingType.IndexOf("ADUM", StringComparison.OrdinalIgnoreCase) >= 0 || executingType.IndexOf("ADProvider", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    // Either of the two markers selects the AD type.
                    typeName = nameof(Enums.ProviderType.AD);
                }
                else
                {
                    // Any name not matched above falls back to the Legacy type.
                    typeName = nameof(Enums.ProviderType.Legacy);
                }

                // The type is only read, so it is not tracked; FirstOrDefault gives null when the
                // store has no row of that type name.
                return context.ProviderTypes.AsNoTracking().FirstOrDefault(type => type.Type == typeName);
            }, executingType);
        }

        /// <summary>
        /// A null tenant id reaches the lookup below as a function returning null, so no tenant
        /// setting is written.
        /// </summary>
        public Provider ProcessAadProvider(string securityLabelName, string roleInitXml) => ProcessAadProvider(securityLabelName, roleInitXml, (string)null, false);

        public Provider ProcessAadProvider(string securityLabelName, string roleInitXml, bool providerInstanceDisable) => ProcessAadProvider(securityLabelName, roleInitXml, (string)null, providerInstanceDisable);

        public Provider ProcessAadProvider(string securityLabelName, string roleInitXml, string tenantId) => ProcessAadProvider(securityLabelName, roleInitXml, tenantId, false);

        /// <summary>
        /// A fixed tenant id is wrapped in a lookup that ignores the resource id, so every overload
        /// ends in the function form.
        /// </summary>
        public Provider ProcessAadProvider(string securityLabelName, string roleInitXml, string tenantId, bool providerInstanceDisable) => ProcessAadProvider(securityLabelName, roleInitXml, _ => tenantId, providerInstanceDisable);

        public Provider ProcessAadProvider(string securityLabelName, string roleInitXml, Func<string, string> getTenantId) => ProcessAadProvider(securityLabelName, roleInitXml, getTenantId, false);

        /// <summary>
        /// Azure AD and Microsoft Graph labels differ only in the provider type name passed on.
        /// </summary>
        public Provider ProcessAadProvider(string securityLabelName, string roleInitXml, Func<string, string> getTenantId, bool providerInstanceDisable)
            => ProcessDirectoryProvider(nameof(Enums.ProviderType.AzureAD), securityLabelName, roleInitXml, getTenantId, providerInstanceDisable);

        public Provider ProcessMSGraphProvider(string securityLabelName, string roleInitXml, string tenantId, bool providerInstanceDisable) => ProcessMSGraphProvider(securityLabelName, roleInitXml, _ => tenantId, providerInstanceDisable);

        public Provider ProcessMSGraphProvider(string securityLabelName, string roleInitXml, Func<string, string> getTenantId, bool providerInstanceDisable)
            => ProcessDirectoryProvider(nameof(Enums.ProviderType.MSGraph), securityLabelName, roleInitXml, getTenantId, providerInstanceDisable);

        public Provider ProcessLegacyProvider(string securityLabelName, string roleInitXml) => ProcessLegacyProvider(securityLabelName, roleInitXml, false);

        /// <summary>
        /// The legacy provider reads the label through the security manager, so its one instance
        /// carries the label's name and no settings.
        /// </summary>
        public Provider ProcessLegacyProvider(string securityLabelName, string roleInitXml, bool providerInstanceDisable)
            => ProcessProvider(nameof(Enums.ProviderType.Legacy), securityLabelName, new[] { new KeyValuePair<string, IDictionary<string, string>>(securityLabelName, new Dictionary<string, string>()) }, providerInstanceDisable);

        public Provider ProcessSharePointProvider(string securityLabelName, string groupProviderName, string groupProviderInitXml) => ProcessSharePointProvider(securityLabelName, groupProviderName, groupProviderInitXml, false);

        /// <summary>
        /// The single group provider becomes a one-item list, its name serving as the instance
        /// name.
        /// </summary>
        public Provider ProcessSharePointProvider(string securityLabelName, string groupProviderName, string groupProviderInitXml, bool providerInstanceDisable)
            => ProcessSharePointProvider(securityLabelName, new[] { new KeyValuePair<string, string>(groupProviderName, groupProviderInitXml) }, providerInstanceDisable);

        public Provider ProcessSharePointProvider(string securityLabelName, IEnumerable<KeyValuePair<string, string>> groupProviders) => ProcessSharePointProvider(securityLabelName, groupProviders, false);

        /// <summary>
        /// One instance for each group provider of the label, with the site and OAuth resource
        /// that its init XML names.
        /// </summary>
        public Provider ProcessSharePointProvider(string securityLabelName, IEnumerable<KeyValuePair<string, string>> groupProviders, bool providerInstanceDisable)
        {
            // A null list is refused; an empty list still saves the provider and retypes it, with
            // no instance changes.
            if (groupProviders == null)
            {
                throw new ArgumentException(nameof(groupProviders));
            }

            // ToList runs the XML parsing once, before ProcessProvider opens its context, rather
            // than each time the sequence is enumerated.
            var instances = groupProviders.Select(groupProvider =>
            {
                var init = ParseInit(groupProvider.Value);
                var settings = new Dictionary<string, string>();
                // siteUrl is preferred and "url" is tried only when no siteUrl value is found, so
                // an init that has only a url attribute still yields sp.siteUrl.
                AddSetting(settings, "sp.siteUrl", FindValue(init, "siteUrl") ?? FindValue(init, "url"));
                AddSetting(settings, "sp.oAuthResourceId", FindValue(init, "OAuthResourceID"));
                // A null group provider name becomes the empty instance name in ProcessProvider.
                return new KeyValuePair<string, IDictionary<string, string>>(groupProvider.Key, settings);
            }).ToList();

            return ProcessProvider(nameof(Enums.ProviderType.SharePoint), securityLabelName, instances, providerInstanceDisable);
        }

        /// <summary>
        /// A directory label has one unnamed instance; its settings are the OAuth resource and
        /// audience of the role init XML and the tenant that the resource belongs to.
        /// </summary>
        internal Provider ProcessDirectoryProvider(string providerType, string securityLabelName, string roleInitXml, Func<string, string> getTenantId, bool providerInstanceDisable)
        {
            // Missing or malformed XML gives null, so every FindValue below returns null and only
            // the tenant setting can be written.
            var init = ParseInit(roleInitXml);
            var oAuthResourceId = FindValue(init, "OAuthResourceID");
            var settings = new Dictionary<string, string>();
            AddSetting(settings, "aad.oAuthResourceId", oAuthResourceId);
            AddSetting(settings, "aad.oAuthResourceAudience", FindValue(init, "OAuthResourceAudience"));
            // The lookup receives the resource id, which may be null; a null lookup function
            // leaves the tenant setting out.
            AddSetting(settings, "aad.tenantDomain", getTenantId?.Invoke(oAuthResourceId));

            // Always keyed by DirectoryInstanceName, so repeated runs for the same label update
            // the same instance.
            return ProcessProvider(providerType, securityLabelName, new[] { new KeyValuePair<string, IDictionary<string, string>>(DirectoryInstanceName, settings) }, providerInstanceDisable);
        }

        /// <summary>
        /// Adds or updates the label's provider of the given type and its instances, enabled unless
        /// the label is being disabled, and writes the instances' settings.
        /// </summary>
        internal Provider ProcessProvider(string providerType, string securityLabelName, IEnumerable<KeyValuePair<string, IDictionary<string, string>>> instances, bool providerInstanceDisable)
        {
            // The label becomes the provider name, so it must be non-blank and fit
            // SyncConstants.MaxProviderNameLength before anything is read or written.
            if (string.IsNullOrWhiteSpace(securityLabelName) || securityLabelName.Length > SyncConstants.MaxProviderNameLength)
            {
                throw new ArgumentException(nameof(securityLabelName));
            }

            return Execute(SyncEngineRepoLogger.GenericOperationType.Save, context =>
            {
                // Loaded with tracking, so assigning it to the provider below links the existing
                // row.
                var type = context.ProviderTypes.FirstOrDefault(t => t.Type == providerType)
                    ?? throw new InvalidOperationException($"The provider type '{providerType}' is not in the store.");

                // Instances and their runtime settings are loaded with the provider, so the
                // lookups below run over in-memory collections.
                var provider = context.Providers.Include(p => p.Instances).ThenInclude(i => i.RuntimeConfigs)
                    .FirstOrDefault(p => p.Name == securityLabelName);
                // Providers are matched by name alone, so an existing provider of another type is
                // kept and retyped below.
                if (provider == null)
                {
                    // Only new providers are set enabled; an existing provider keeps its own
                    // Enabled flag, because providerInstanceDisable switches instances only.
                    provider = new Provider { Name = securityLabelName, Enabled = true };
                    context.Providers.Add(provider);
                }

                provider.Type = type;

                foreach (var item in instances)
                {
                    var instanceName = item.Key ?? string.Empty;
                    // Names are compared with ordinary string equality on the loaded list, so
                    // "Site" and "site" count as two instances.
                    var instance = provider.Instances.FirstOrDefault(i => i.Name == instanceName);
                    if (instance == null)
                    {
                        // A new instance takes the store's default interval; an existing instance
                        // keeps its schedule.
                        instance = new ProviderInstance { Name = instanceName, SyncIntervalMinutes = new ProviderConfig(context).SyncProviderInstanceDefaultIntervalMinutes };
                        provider.Instances.Add(instance);
                    }

                    // Every instance named in this call is switched; instances of the provider
                    // that are not in the list keep their state.
                    instance.Enabled = !providerInstanceDisable;

                    // Settings are upserted by key; a key missing from the dictionary, such as one
                    // dropped by AddSetting for a blank value, keeps its stored value.
                    foreach (var setting in item.Value)
                    {
                        var entry = instance.RuntimeConfigs.FirstOrDefault(c => c.ConfigKey == setting.Key);
                        if (entry == null)
                        {
                            instance.RuntimeConfigs.Add(new ProviderInstanceRuntimeConfig { ConfigKey = setting.Key, ConfigValue = setting.Value });
                        }
                        else
                        {
                            entry.ConfigValue = setting.Value;
                        }
                    }
                }

                // One SaveChanges for the provider, its instances and their settings, so they are
                // written together or not at all.
                context.SaveChanges();
                // The provider leaves the context when Execute disposes it; the instances and
                // settings loaded above stay readable on it.
                return provider;
            }, providerType, securityLabelName, providerInstanceDisable);
        }

        /// <summary>
        /// Each call gets a new context that is disposed before the result returns, so results
        /// carry only what the action loaded.
        /// </summary>
        internal T Execute<T>(SyncEngineRepoLogger.GenericOperationType operationType, Func<SyncEngineContext, T> action, params object[] args)
        {
            try
            {
                Logger.GenericStart(EnvironmentId, SyncEngineRepoLogger.GenericObjectType.SecurityLabel, operationType, args);
                using (var context = new SyncEngineContext(ConnectionString))
                {
                    return action(context);
                }
            }
            catch (Exception ex)
            {
                Logger.GenericFailed(EnvironmentId, SyncEngineRepoLogger.GenericObjectType.SecurityLabel, operationType, ex);
                // throw; rethrows the same exception with its stack trace after logging.
                throw;
            }
            finally
            {
                // Runs on success and failure alike, after GenericFailed when there was a failure.
                Logger.GenericStop(EnvironmentId, SyncEngineRepoLogger.GenericObjectType.SecurityLabel, operationType);
            }
        }

        /// <summary>
        /// Init XML that is empty or not XML gives no values rather than an error.
        /// </summary>
        internal static XElement ParseInit(string xml)
        {
            // Blank input returns before the parser is called.
            if (string.IsNullOrWhiteSpace(xml))
            {
                return null;
            }

            try
            {
                return XElement.Parse(xml);
            }
            catch (System.Xml.XmlException)
            {
                // Only XML syntax errors are turned into null; other exceptions still propagate.
                return null;
            }
        }

        /// <summary>
        /// The value of the first element or attribute with the given name, in any letter case.
        /// </summary>
        internal static string FindValue(XElement init, string name)
        {
            if (init == null)
            {
                return null;
            }

            // Searches the root and its descendants in document order and takes only leaf
            // elements, so <OAuthResourceID><x/></OAuthResourceID> is skipped.
            var element = init.DescendantsAndSelf().FirstOrDefault(e => string.Equals(e.Name.LocalName, name, StringComparison.OrdinalIgnoreCase) && !e.HasElements);
            if (element != null)
            {
                // Element text wins over an attribute of the same name anywhere in the tree.
                return element.Value.Trim();
            }

            // Attributes are searched element by element in document order; null when neither an
            // element nor an attribute matches.
            return init.DescendantsAndSelf().Attributes().FirstOrDefault(a => string.Equals(a.Name.LocalName, name, StringComparison.OrdinalIgnoreCase))?.Value.Trim();
        }

        private static void AddSetting(IDictionary<string, string> settings, string key, string value)
        {
            // Blank values are dropped, so a value missing from the XML leaves any stored setting
            // untouched rather than clearing it.
            if (!string.IsNullOrWhiteSpace(value))
            {
                settings[key] = value;
            }
        }
    }
}
