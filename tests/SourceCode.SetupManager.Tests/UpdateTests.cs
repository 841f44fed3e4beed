/*
 * Checks when the update program requires the service account password. With Server installed and
 * PDF left at None, no password is needed. Setting PDF to Install makes it required.
 */
using System.Collections.Generic;
using SourceCode.Install.Package;
using SourceCode.Install.Package.Components;
using Xunit;

namespace SourceCode.SetupManager.Tests
{
    /// <summary>
    /// The update program's checks before it updates the components of its packages.
    /// </summary>
    public class UpdateTests
    {
        [Fact]
        public void TheServiceAccountPasswordIsAskedForOnlyWhenAComponentThatNeedsItIsInstalled()
        {
            var pdf = new Component { ID = "PDF", ComponentAction = ComponentAction.None };
            var packages = new List<InstallPackage> { new InstallPackage { Components = { new Component { ID = "Server", ComponentAction = ComponentAction.Install }, pdf } } };

            Assert.False(Update.Helper.ServiceAccountPasswordRequired(packages));
            pdf.ComponentAction = ComponentAction.Install;
            Assert.True(Update.Helper.ServiceAccountPasswordRequired(packages));
        }
    }
}
