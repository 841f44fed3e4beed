using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading.Tasks;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Security.OAuth;
using SourceCode.Sync.Interfaces;
using SourceCode.Sync.Storage.Sql.Models;
using ProviderType = SourceCode.Sync.Storage.Sql.Models.ProviderType;

// Stand-ins set this process's web proxy and certificate check while they live: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.Sync.Providers.Tests
{
    /// <summary>
    /// A stand-in for an interface of the host or the store: every call goes to one handler by
    /// method name with its arguments (out arguments are set in that array); an unhandled call
    /// returns the default of its type, a completed task for a task.
    /// </summary>
    internal sealed class Stand<T> : RealProxy
    {
        private readonly Func<string, object[], object> _handler;

        private Stand(Func<string, object[], object> handler) : base(typeof(T))
        {
            _handler = handler;
        }

        public static T In(Func<string, object[], object> handler = null)
        {
            return (T)new Stand<T>(handler ?? ((name, args) => null)).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            var type = ((MethodInfo)call.MethodBase).ReturnType;
            var args = call.Args;
            try
            {
                object result = _handler(call.MethodName, args);
                if (result == null && type == typeof(Task))
                    result = Task.CompletedTask;
                else if (result == null && type.IsValueType && type != typeof(void))
                    result = Activator.CreateInstance(type);
                return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
            }
            catch (Exception e)
            {
                return new ReturnMessage(e, call);
            }
        }
    }

    /// <summary>
    /// The sync store as the runtime sees it, in memory in place of SQL Server: one provider
    /// instance with its settings and provider objects, the instruction pages written to it, its
    /// state and its run history.
    /// </summary>
    internal sealed class SyncStore
    {
        public readonly ProviderInstance Instance;
        public readonly Dictionary<string, string> Settings = new Dictionary<string, string>();
        public readonly List<ProviderObject> Objects = new List<ProviderObject>();
        public readonly List<ISyncInstruction> Written = new List<ISyncInstruction>();
        public readonly List<RunHistory> Runs = new List<RunHistory>();
        public string State;
        /// <summary>When set, each instruction page written fails with it.</summary>
        public Exception WriteFailure;

        public SyncStore(string providerName, string typeName, Type executingType, string instanceName = "I1")
        {
            var type = new ProviderType { Id = 1, Type = typeName, ExecutingType = executingType.FullName + ", " + executingType.Assembly.GetName().Name };
            Instance = new ProviderInstance { Id = 7, Name = instanceName, Enabled = true, Provider = new Provider { Id = 3, Name = providerName, Enabled = true, Type = type } };
        }

        public ISyncRepository Repository => Stand<ISyncRepository>.In((name, args) =>
        {
            switch (name)
            {
                case "GetProviderInstance":
                    return Instance;
                case "ListProviderInstances":
                    return new[] { Instance };
                case "TryLockProviderInstance":
                    args[args.Length - 1] = Instance;
                    return true;
                case "GetProviderTypeObjects":
                    return Objects;
                case "GetProviderInstanceRuntimeConfigEntries":
                    return Settings.Select(s => new ProviderInstanceRuntimeConfig { ConfigKey = s.Key, ConfigValue = s.Value }).ToList();
                case "ProcessAsync" when WriteFailure != null:
                    return Task.FromException(WriteFailure);
                case "ProcessAsync":
                case "ProcessSyncStateAsync":
                    var page = (SyncRepositoryPage)args[0];
                    Written.AddRange(page.Instructions);
                    State = page.State;
                    return null;
                case "AddRunHistoryEntry":
                    Runs.Add(new RunHistory { Id = Runs.Count + 1, ProviderInstanceId = (int)args[0], RunStatus = (Enums.RunStatus)args[1], SyncStart = (DateTimeOffset)args[2] });
                    return Runs.Last();
                case "UpdateRunHistoryEntry":
                    var run = Runs.Single(r => r.Id == (long)args[0]);
                    run.RunStatus = (Enums.RunStatus)args[2];
                    run.SyncEnd = (DateTimeOffset?)args[4];
                    run.IdentityCount = (int)args[5];
                    run.LinkCount = (int)args[6];
                    run.PropertyCount = (int)args[7];
                    run.AdditionalInfo = args.Length > 8 ? (string)args[8] : null;
                    return run;
                default:
                    return null;
            }
        });

        public IEnumerable<TInstruction> Of<TInstruction>() => Written.OfType<TInstruction>();
    }

    /// <summary>
    /// The host server as the sync runtime reaches it: its environment and server, a logger, the
    /// OAuth service that hands out app-only tokens and the security manager.
    /// </summary>
    internal static class Host
    {
        public static readonly Guid Environment = new Guid("5e4c1d2a-8b7f-4e61-9a0c-3f2b1d6e7a90");

        public static IServiceMarshalling Create(ISecurityManager securityManager = null)
        {
            var environment = Stand<IHostEnvironment>.In((name, args) => name == "get_Guid" ? (object)Environment : null);
            var servers = Stand<ILoadBalancedServerManager>.In((name, args) =>
                name == "get_Environment" ? environment : name == "get_CurrentServerId" ? 1 : name == "GetLoadBalancedServers" ? new List<ILoadBalancedServer>() : (object)null);
            var oauth = Stand<IOAuthService>.In((name, args) => name == "GetOAuthAppOnlyToken" ? new OAuthToken { AccessToken = "token-" + args[0] } : null);
            var logger = Stand<ILogger>.In();
            return Stand<IServiceMarshalling>.In((name, args) =>
            {
                switch (name)
                {
                    case "GetLoadBalancedServerManagerContext":
                        return servers;
                    case "GetSecurityManagerContext":
                        return securityManager;
                    case "GetHostedService":
                        return args[0] as Type == typeof(ILogger) ? logger : args[0] as Type == typeof(IOAuthService) ? (object)oauth : null;
                    default:
                        return null;
                }
            });
        }
    }
}
