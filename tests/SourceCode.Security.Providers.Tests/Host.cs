using System;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Hosting.Server.Runtime;

// Host engines share their log file: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.Security.Providers.Tests
{
    /// <summary>
    /// A host server started from the test configuration, which enrolls the security providers as
    /// hosted types. With no host server database it reads no security labels: Label gives a
    /// label its authentication and role provider as the security manager's LoadSecurityLabels
    /// does, by the provider's type name.
    /// </summary>
    internal sealed class Host : IDisposable
    {
        public readonly HostServerEngine Engine = new HostServerEngine();

        public Host()
        {
            Engine.StartHostServer();
        }

        public IRoleProvider Label(string label, Type providerType)
        {
            Engine.EnrollAuthenticationProvider(label, providerType.FullName);
            Engine.EnrollRoleProvider(label, providerType.FullName);
            return Engine.GetRoleProviderContext(label);
        }

        public void Dispose()
        {
            Engine.StopHostServer();
            Engine.Dispose();
        }
    }
}
