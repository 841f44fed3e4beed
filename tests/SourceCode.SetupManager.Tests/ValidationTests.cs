/*
 * Builds validators from their package XML through ValidatorFactory and checks how each one
 * resolves its values and reports failure. Before each test, the constructor swaps in a list
 * logger and turns off retryable execution. Store, Log and Settings are static, and the assembly
 * attribute below makes every test in the assembly run one at a time, so tests that change this
 * shared state don't overlap.
 */
using System.Linq;
using System.Xml;
using SourceCode.Install.Logging;
using SourceCode.Install.Validation;
using SourceCode.Install.Validation.Validators;
using SourceCode.Install.VariableStore;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.SetupManager.Tests
{
    /// <summary>
    /// The validators a component's package names, built from its XML as the setup manager builds them.
    /// </summary>
    public class ValidationTests
    {
        public ValidationTests()
        {
            Log.ReInstantiate(new ListLogger());
            SourceCode.Install.Settings.RetryableExecutionEnabled = false;
        }

        private static IValidator FromXml(string xml)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            // The root element name picks the validator type, as the last test checks.
            return ValidatorFactory.Deserialize(document.DocumentElement);
        }

        [Fact]
        public void DirectoryValidatorTakesItsPathFromTheStoreAndRefusesOneWithoutADrive()
        {
            Store.SetVariable("[INSTALLDIR]", @"Program\K2\");
            var validator = FromXml("<DirectoryValidation><OutputVariable>[TARGETDIR]</OutputVariable><FullPath>[INSTALLDIR]</FullPath></DirectoryValidation>");

            // Tokenize replaces [INSTALLDIR] in FullPath with the relative path stored above.
            validator.Tokenize();

            Assert.Equal(ValidatorType.Directory, validator.InputType);
            Assert.Equal(@"Program\K2\", ((DirectoryValidation)validator).FullPath);
            Assert.False(validator.Validate());
        }

        [Fact]
        public void ConnectionStringValidatorReportsTheServerItCannotReach()
        {
            // Port 1 on the loopback with a one-second timeout makes the connection fail quickly.
            var validator = FromXml("<ConnectionStringValidation><ConnectionString>Server=127.0.0.1,1;Database=K2;User ID=sa;Password=x;Connect Timeout=1</ConnectionString><RequiredRoles>dbcreator</RequiredRoles></ConnectionStringValidation>");
            validator.Tokenize();

            Assert.False(validator.Validate());
            // Text that is not a connection string fails even without Tokenize.
            Assert.False(FromXml("<ConnectionStringValidation><ConnectionString>no connection string</ConnectionString></ConnectionStringValidation>").Validate());
        }

        [Fact]
        public void PasswordValidatorAsksItsCheckOnlyForAGivenPasswordAndCommitsIt()
        {
            // The doubled backslash in the C# literal gives a single backslash between domain and
            // user in the XML.
            var validator = (PasswordValidation)FromXml("<PasswordValidation><OutputVariable>[SERVICEPASSWORD]</OutputVariable><User>DOMAIN\\k2service</User></PasswordValidation>");
            string checkedUser = null;
            validator.PasswordValidator = (user, password) => { checkedUser = user; return password == "secret"; };

            Assert.False(validator.Validate());
            Assert.Null(checkedUser);

            validator.Password = "secret";
            Assert.True(validator.Validate());
            // Commit writes the accepted password to the output variable in the store.
            validator.Commit();
            Assert.Equal(@"DOMAIN\k2service", checkedUser);
            Assert.Equal("secret", Store.GetVariable("[SERVICEPASSWORD]"));
        }

        [Fact]
        public void EveryValidatorOfThePackageFormatIsKnownByItsElementName()
        {
            Assert.True(new[] { "DirectoryValidation", "ConnectionStringValidation", "LicenseValidation", "UserPrompt", "EncryptionValidation" }
                .All(ValidatorFactory.AllValidatorTypes.ContainsKey));
        }
    }
}
