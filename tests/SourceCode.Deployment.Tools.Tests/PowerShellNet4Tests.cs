/*
 * Runs the feature installer program with different argument lists and reads its exit code and
 * console text. Three arguments give a command, a feature name and a property:value pair. From
 * these the program prints the PowerShell pipeline and the expected value, then exits with 1
 * because it cannot open a runspace.
 */
using Xunit;

namespace SourceCode.PowerShell.Net4.Tests
{
    /// <summary>
    /// The feature installer's command line: it builds the PowerShell command and the result it expects,
    /// then runs the command, which stops at opening a runspace on these machines.
    /// </summary>
    public class PowerShellNet4Tests
    {
        private const string Program = "SourceCode.PowerShell.Net4.exe";

        [Fact]
        public void AFeatureQueryRunsUpToTheEngineAndFails()
        {
            var code = Deployment.Tools.Tests.Programs.Run(Program, out var output, "Get-WindowsOptionalFeature", "IIS-Metabase", "State:Enabled");

            Assert.Equal(1, code);
            Assert.Contains("Command: Get-WindowsOptionalFeature -Online -FeatureName IIS-Metabase | select State", output);
            Assert.Contains("Expected Result: Enabled", output);
            Assert.Contains("Windows PowerShell is not available on this machine.", output);
        }

        [Fact]
        public void TheModuleImportAndTheOldServerFlagAreReadFromFiveArgumentsOnly()
        {
            // With exactly five arguments, the third and fourth are printed as an Import-Module
            // command and the fifth is the old-server flag. A sixth argument makes the program
            // ignore all three and query InstallState instead.
            Deployment.Tools.Tests.Programs.Run(Program, out var five, "Get-WindowsFeature", "Web-Security", "Import-Module", "ServerManager", "OS6.1");
            Deployment.Tools.Tests.Programs.Run(Program, out var six, "Get-WindowsFeature", "Web-Security", "Import-Module", "ServerManager", "OS6.1", "extra");

            Assert.Contains("Command: Import-Module ServerManager", five);
            // Carriage returns are removed so the check holds on either line ending; the line
            // ending straight after the feature name shows that no select clause is appended in
            // the five-argument case.
            Assert.Contains("Get-WindowsFeature -Name Web-Security\n", five.Replace("\r", ""));
            Assert.Contains("Get-WindowsFeature -Name Web-Security | select InstallState", six);
            Assert.Contains("Expected Result: Installed", six);
        }

        [Fact]
        public void MissingArgumentsFail()
        {
            // With no arguments the program exits with 1 and prints nothing at all.
            Assert.Equal(1, Deployment.Tools.Tests.Programs.Run(Program, out var none));
            Assert.Equal(string.Empty, none);

            // A third argument without a colon gives no property and value to split, and the
            // program reports that it could not run the command.
            Assert.Equal(1, Deployment.Tools.Tests.Programs.Run(Program, out var noState, "Get-WindowsOptionalFeature", "IIS-Metabase", "Enabled"));
            Assert.Contains("Could not execute the powershell command.", noState);
        }
    }
}
