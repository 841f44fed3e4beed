/*
 * Runs one provider instance's sync. It looks up the instance and its provider in the repository,
 * loads the executing type by name, and creates it through a static CreateInstance factory or a
 * parameterless constructor. It then builds a SyncController with page and batch sizes taken from
 * the provider config and gathers runtime configuration. These are wrapped in a SyncContext,
 * together with the resolver and the audit events, and the type's SyncAsync method is invoked by
 * reflection. The ISyncResult is taken from the task that method returns.
 */
using SourceCode.Sync.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using SourceCode.Sync.Properties;

namespace SourceCode.Sync
{
    /// <summary />
    public class SyncEngine : ISyncEngine
    {
        private readonly IDependencyResolver _dependencyResolver;
        private readonly ISyncRepository _syncRepository;
        private readonly Guid _environmentId;

        /// <summary />
        public ISyncAuditEvents SyncAuditEvents { get; }

        /// <summary />
        public SyncEngine(Guid environmentId, ISyncRepository syncRepository, IDependencyResolver dependencyResolver)
            : this(environmentId, syncRepository, dependencyResolver, new SyncAuditEvents())
        {
        }

        /// <summary />
        public List<ISyncData> SyncData { get; } = new List<ISyncData>();

        /// <summary />
        public SyncEngine(Guid environmentId, ISyncRepository syncRepository, IDependencyResolver dependencyResolver, ISyncAuditEvents syncAuditEvents)
        {
            if (environmentId.Equals(Guid.Empty))
            {
                throw new ArgumentNullException(nameof(environmentId));
            }
            _environmentId = environmentId;
            _dependencyResolver = dependencyResolver ?? throw new ArgumentNullException(nameof(dependencyResolver));
            _syncRepository = syncRepository ?? throw new ArgumentNullException(nameof(syncRepository));
            SyncAuditEvents = syncAuditEvents ?? throw new ArgumentNullException(nameof(syncAuditEvents));
        }

        /// <summary />
        public async Task<ISyncResult> StartProviderSyncAsync(string providerName, string providerInstanceName, bool skipDeleted, ISyncData syncData, CancellationToken cancellationToken)
        {
            if (_syncRepository == null)
            {
                throw new ArgumentNullException(nameof(_syncRepository));
            }

            // Failed lookups throw. A disabled instance or provider, or a provider type with no
            // executing type name, returns null without running any provider code, so callers must
            // allow for a null result.
            var providerInstance = _syncRepository.GetProviderInstance(providerName, providerInstanceName);
            if (providerInstance == null)
            {
                throw new ArgumentException(Resources.error_SyncEngine_ProviderInstanceNull, nameof(providerInstance));
            }
            if (!providerInstance.Enabled)
            {
                return default(ISyncResult);
            }

            var provider = providerInstance.Provider;
            if (provider == null)
            {
                throw new ArgumentException(Resources.error_SyncEngine_ProviderNull, nameof(provider));
            }
            if (!provider.Enabled)
            {
                return default(ISyncResult);
            }

            var providerType = provider.Type;
            if (providerType == null)
            {
                throw new ArgumentException(Resources.error_SyncEngine_ProviderTypeNull, nameof(providerType));
            }
            if (string.IsNullOrEmpty(providerType.ExecutingType))
            {
                return default(ISyncResult);
            }

            // Type.GetType needs an assembly-qualified name for types outside this assembly and
            // the core library; otherwise it returns null and the method throws.
            var providerExecutingType = Type.GetType(providerType.ExecutingType);
            if (providerExecutingType == null)
            {
                throw new ArgumentException(Resources.error_SyncEngine_ProviderExecutionTypeNull, nameof(providerExecutingType));
            }

            // A public static parameterless CreateInstance that returns a value serves as a
            // factory; without one, Activator.CreateInstance requires a public parameterless
            // constructor.
            var createMethod = providerExecutingType.GetMethod("CreateInstance", Type.EmptyTypes);
            var executingInstance = (createMethod != null && createMethod.IsStatic && createMethod.ReturnType != typeof(void)) ? createMethod.Invoke(null, null) : Activator.CreateInstance(providerExecutingType);
            if (executingInstance == null)
            {
                throw new ArgumentException(Resources.error_SyncEngine_ProviderExecutingInstanceNull, nameof(executingInstance));
            }

            // Maps each object name of the provider type to its property names; a repeated object
            // name makes Dictionary.Add throw.
            var providerObjects = new Dictionary<string, IEnumerable<string>>();
            foreach (var providerObject in _syncRepository.GetProviderTypeObjects(providerType.Type))
            {
                providerObjects.Add(providerObject.Name, providerObject.Properties.Select(p => p.Name));
            }

            // If the config is missing, or a value in it is missing, the controller pages at 500
            // instructions and batches at 1000.
            var providerConfig = _syncRepository?.GetProviderConfig();
            // Names stored on the provider and the instance take precedence over the arguments.
            // Enum.Parse throws if the stored type string is not the name of a ProviderType
            // member.
            var syncController = new SyncController(
                provider.Name ?? providerName,
                (Enums.ProviderType)Enum.Parse(typeof(Enums.ProviderType), providerType.Type),
                providerInstance.Name ?? providerInstanceName,
                providerObjects,
                _syncRepository,
                providerConfig?.SyncProviderInstructionPageSize ?? 500,
                providerConfig?.SyncBatchSize ?? 1000);

            // Any supplied sync data is attached to the controller before the provider runs.
            if (syncData != null)
            {
                syncController.SyncData.Add(syncData);
            }
            // The stored state seeds the controller so the provider can continue from where the
            // last run left off.
            syncController.SetState(providerInstance.SyncState);

            var syncRuntimeConfig = new Dictionary<string, object>();
            // A repeated ConfigKey makes Dictionary.Add throw.
            foreach (var runtimeEntry in _syncRepository.GetProviderInstanceRuntimeConfigEntries(providerName, providerInstanceName))
            {
                syncRuntimeConfig.Add(runtimeEntry.ConfigKey, runtimeEntry.ConfigValue);
            }
            // Set after the stored entries, so the parameter overrides a stored "SkipDeleted"
            // entry.
            syncRuntimeConfig["SkipDeleted"] = skipDeleted;

            ISyncContext syncContext = new SyncContext(_environmentId,
                new ReadOnlyDictionary<string, object>(syncRuntimeConfig),
                syncController,
                _dependencyResolver,
                SyncAuditEvents);

            // Found by name among public methods; the arguments passed below require it to take an
            // ISyncContext followed by a CancellationToken.
            var syncAsyncMethod = providerExecutingType.GetMethod("SyncAsync");
            if (syncAsyncMethod == null)
            {
                throw new ArgumentException(Resources.error_SyncEngine_ProviderExecutionInstanceSyncAsyncMethodNull, nameof(syncAsyncMethod));
            }

            return await InvokeAsync(syncAsyncMethod, executingInstance, syncContext, cancellationToken);
        }

        /// <summary>
        /// Invokes the method and awaits the Task it returns without resuming on the captured
        /// context. It then reads Result by reflection because the task's generic argument is not
        /// known at compile time, and that value must be assignable to ISyncResult. Exceptions
        /// thrown before SyncAsync returns its task arrive wrapped in TargetInvocationException,
        /// while faults of the awaited task are rethrown directly.
        /// </summary>
        private static async Task<ISyncResult> InvokeAsync(MethodInfo methodInfo, object obj, params object[] parameters)
        {
            var task = (Task)methodInfo.Invoke(obj, parameters);
            await task.ConfigureAwait(false);
            return (ISyncResult)task.GetType().GetProperty("Result").GetValue(task);
        }
    }
}
