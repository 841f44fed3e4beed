/*
 * Checks two helpers the designers call: the product component licence check, which fails when no
 * key is installed, and K2Uri address formatting and scheme validation.
 */
using System;
using SourceCode.Workflow.Common.Validation;
using Xunit;

namespace SourceCode.Workflow.Common.Tests
{
    /// <summary>
    /// What the designers hand these helpers: the edition's licence and site addresses.
    /// </summary>
    public class DesignerTests
    {
        [Fact]
        public void AComponentIsOnlyCheckedAgainstAnInstalledLicenceKey()
        {
            // With no licence key installed, the check throws InvalidProgramException instead of
            // returning false.
            Assert.Throws<InvalidProgramException>(() => ProductComponent.IsSupported("SourceCode.Workflow.Wizards.References.ProjectTab"));
        }

        [Fact]
        public void ASiteAddressIsFormattedFromItsSegments()
        {
            var uri = new K2Uri("http://portal:81//sites/hr/Lists");
            // The doubled slash after the port is collapsed, and passing true adds a trailing
            // slash.
            Assert.Equal("http://portal:81/sites/hr/Lists/", uri.FormatURI(true));
            Assert.Equal("http://portal:81/", uri.FormatURI("http://portal:81", true));
            uri.ValidateScheme();
            Assert.True(uri.HasValidScheme);
            Assert.False(new General().IsUsingFormsAuthentication("http://portal/_vti_bin/lists.asmx"));
        }
    }
}
