/*
 * Starts the cache installer program through Programs.Run, which gives back the exit code and the
 * captured output, and checks both.
 */
using System.IO;
using Xunit;

namespace SourceCode.Configuration.GAC.Tests
{
    /// <summary>
    /// The assembly cache installer's command line: "-i" reports an assembly's version; a path installs
    /// the assembly in the cache, which these machines cannot do.
    /// </summary>
    public class GacTests
    {
        private const string Program = "SourceCode.Configuration.GAC.exe";

        [Fact]
        public void TheVersionOfAnAssemblyIsPrinted()
        {
            var assembly = typeof(Deployment.PowerShell.Logger).Assembly;

            // The PowerShell assembly is a convenient file that exists, and "-i" with its path
            // prints the version its name carries.
            Assert.Equal(0, Deployment.Tools.Tests.Programs.Run(Program, out var output, "-i", assembly.Location));
            Assert.Equal(assembly.GetName().Version.ToString(), output.Trim());
        }

        [Fact]
        public void AMissingArgumentOrFileIsRefusedAndAFailedInstallStillEnds()
        {
            // With no argument, or with a path that does not exist, the exit code is 2. With "-i"
            // alone, the exit code is 1.
            Assert.Equal(2, Deployment.Tools.Tests.Programs.Run(Program, out _));
            Assert.Equal(2, Deployment.Tools.Tests.Programs.Run(Program, out _, Path.Combine(Path.GetTempPath(), "no-such-assembly.dll")));
            Assert.Equal(1, Deployment.Tools.Tests.Programs.Run(Program, out _, "-i"));

            // Installing into the cache fails here with exit code 1, yet the output still ends
            // with its closing line.
            Assert.Equal(1, Deployment.Tools.Tests.Programs.Run(Program, out var output, typeof(Deployment.PowerShell.Logger).Assembly.Location));
            Assert.Contains("Could not gac assembly", output);
            Assert.EndsWith("End Gac Assembly", output.Trim());
        }
    }
}
