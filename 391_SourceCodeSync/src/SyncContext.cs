/*
 * Immutable bundle handed to a provider's SyncAsync: the environment id, the runtime
 * configuration, the controller that collects instructions, the dependency resolver and the audit
 * events.
 */
using SourceCode.Sync.Interfaces;
using System;
using System.Collections.Generic;

namespace SourceCode.Sync
{
    /// <summary />
    public sealed class SyncContext : ISyncContext
    {
        /// <summary />
        public Guid EnvironmentId { get; }

        /// <summary />
        public IReadOnlyDictionary<string, object> Configuration { get; }

        /// <summary />
        public ISyncController Controller { get; }

        /// <summary />
        public IDependencyResolver Dependencies { get; }

        /// <summary />
        public ISyncAuditEvents AuditEvents { get; }

        /// <summary />
        public SyncContext(Guid environmentId, IReadOnlyDictionary<string, object> configuration, ISyncController controller, IDependencyResolver dependencies, ISyncAuditEvents auditEvents)
        {
            // An empty Guid is rejected. A null configuration, controller or dependencies throws
            // ArgumentException, and a null auditEvents throws ArgumentNullException.
            if (environmentId.Equals(Guid.Empty))
            {
                throw new ArgumentException(nameof(environmentId));
            }
            EnvironmentId = environmentId;
            // The configuration reference is stored as given; SyncEngine wraps its dictionary in a
            // ReadOnlyDictionary before passing it in.
            Configuration = configuration ?? throw new ArgumentException(nameof(configuration));
            Controller = controller ?? throw new ArgumentException(nameof(controller));
            Dependencies = dependencies ?? throw new ArgumentException(nameof(dependencies));
            AuditEvents = auditEvents ?? throw new ArgumentNullException(nameof(auditEvents));
        }
    }
}
