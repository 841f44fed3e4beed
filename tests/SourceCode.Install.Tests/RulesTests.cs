using System;
using SourceCode.Install.Reflection;
using SourceCode.Install.Windows;
using SourceCode.Install.Windows.InstallChecking;
using Xunit;

namespace SourceCode.Install.Tests
{
    public class RulesTests
    {
        [Fact]
        public void OnlyMatchingFailuresAreRetriedAndOnlyWhenTheInstallerAllowsIt()
        {
            using (new Scratch())
            {
                var calls = 0;
                // Counts calls and throws a "deadlock victim" exception on calls 1 and 2; call 3
                // returns "done".
                RetryableExecution.RetryableMethod flaky = p => ++calls < 3 ? throw new Exception("deadlock victim") : (object)"done";

                // With no retry messages set, the first failure ends execution: Execute returns
                // null instead of throwing, after a single call.
                Assert.Null(new RetryableExecution(5, 0) { RetryMethod = flaky }.Execute());
                Assert.Equal(1, calls);

                // Retries happen here only after this flag is set; the matching "deadlock" filter
                // then lets calls 1 and 2 fail and call 3 succeed.
                Settings.RetryableExecutionEnabled = true;
                calls = 0;
                Assert.Equal("done", new RetryableExecution(5, 0) { RetryMethod = flaky, RetryExceptionMessages = new[] { "deadlock" } }.Execute());
                Assert.Equal(3, calls);

                calls = 0;
                // "timeout" does not occur in the exception message, so there is no retry, and
                // RetrySucceeded stays false.
                var other = new RetryableExecution(5, 0) { RetryMethod = flaky, RetryExceptionMessages = new[] { "timeout" } };
                Assert.Null(other.Execute());
                Assert.Equal(1, calls);
                Assert.False(other.RetrySucceeded);
            }
        }

        [Fact]
        public void DotNetCoreDependencyComparesTheInstalledAspNetCoreRuntime()
        {
            using (new Scratch())
            {
                var checker = new InstallChecker();
                // Replaces the real .NET listing with a lambda. For "runtimes" it returns two
                // "name version [path]" lines; any other list, such as the SDK list, comes back
                // empty.
                checker.SetDotNetVersionGetter((list, arch) => list == "runtimes"
                    ? "Microsoft.AspNetCore.All 2.1.4 [C:\\dotnet]\nMicrosoft.NETCore.App 3.1.0 [C:\\dotnet]"
                    : string.Empty);

                // AspNetCore 2.1.4 meets 2.1.0 but not 3.0.0, even though NETCore.App 3.1.0 is
                // listed, so only the AspNetCore entry is compared.
                Assert.True(checker.DependencyMet(AllowedDependencyType.DotNetCore, "runtime", "2.1.0", MatchType.GreaterThanOrEqualTo, false, OSArchitecture._64Bit));
                Assert.False(checker.DependencyMet(AllowedDependencyType.DotNetCore, "runtime", "3.0.0", MatchType.GreaterThanOrEqualTo, false, OSArchitecture._64Bit));
                // The SDK listing is empty, so any SDK requirement fails.
                Assert.False(checker.DependencyMet(AllowedDependencyType.DotNetCore, "sdk", "1.0.0", MatchType.GreaterThanOrEqualTo, false, OSArchitecture._64Bit));
                Assert.False(checker.DependencyMet(AllowedDependencyType.DotNetFramework, "", "4.8", MatchType.GreaterThanOrEqualTo, false, OSArchitecture._64Bit));
            }
        }

        [Fact]
        public void AProcessPastItsTimeoutIsKilledAndOneWithMuchOutputIsReadWhole()
        {
            using (new Scratch())
            {
                var watch = System.Diagnostics.Stopwatch.StartNew();
                // sleep 60 with a 1000 ms timeout must return false; the 30-second bound shows the
                // process was killed rather than awaited.
                Assert.False(new ProcessWrapper { ProcessFilename = "sleep", Arguments = "60", Timeout = 1000 }.Execute());
                Assert.InRange(watch.Elapsed.TotalSeconds, 0, 30);

                // seq 100000 writes several hundred kilobytes; Output must hold all of it, up to
                // the last line, and LogOutput false keeps those lines out of the log.
                var lines = new ProcessWrapper { ProcessFilename = "seq", Arguments = "100000", Timeout = 5000, LogOutput = false };
                Assert.True(lines.Execute());
                Assert.EndsWith("\n100000", lines.Output.TrimEnd());
            }
        }
    }
}
