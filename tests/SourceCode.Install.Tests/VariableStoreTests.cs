/*
 * Tests the variable store and the smart variable methods that resolve tokens and bracketed calls
 * such as Combine, Contains and Not. It also covers case-insensitive replacement and existence
 * rules in Store, token replacement and merging in VariableCollection, and an Encryption round
 * trip.
 */
using SourceCode.Install.VariableStore;
using Xunit;

namespace SourceCode.Install.Tests
{
    public class VariableStoreTests
    {
        [Fact]
        public void StoredVariablesAreReadBackAndResolvedInSmartVariables()
        {
            using (new Scratch())
            {
                Store.SetVariable("[INSTALLDIR]", @"C:\Apps\Platform");
                // [WEBFOLDER] is stored holding another token, which is left for later resolution.
                Store.SetVariable("[WEBFOLDER]", @"[INSTALLDIR]\Web");

                Assert.Equal(@"C:\Apps\Platform", Store.GetVariable("[INSTALLDIR]"));
                // Combine takes its arguments separated by ";;", resolves [INSTALLDIR] first, then
                // joins them into C:\Apps\Platform\Web.config; Contains answers with the string
                // "True".
                Assert.Equal(@"C:\Apps\Platform\Web.config", VariableHelper.GetSmartVariable(@"[Combine([INSTALLDIR];;\Web.config)]"));
                Assert.Equal("True", VariableHelper.GetSmartVariable("[Contains([INSTALLDIR];;Platform)]"));
            }
        }

        [Fact]
        public void AMethodTakesTwoBracketedArgumentsAsTwoParameters()
        {
            using (new Scratch())
            {
                // Each argument is itself a bracketed call, so the split at ";;" must respect
                // brackets. Both Not calls give True, and Contains then returns "True" through
                // either entry point.
                Assert.Equal("True", VariableHelper.GetSmartVariable("[Contains([Not(false)];;[Not(False)])]"));
                Assert.Equal("True", SmartVariables.GetSmartVariable("[Contains([Not(false)];;[Not(False)])]"));
            }
        }

        [Fact]
        public void TextWithCharactersBeyondAsciiIsEncryptedAndDecryptedAgain()
        {
            var encryption = new Encryption();

            // The text holds a non-ASCII letter and the DEL control character, and both must
            // survive encryption and decryption.
            Assert.Equal("Café \u007f", encryption.GetDecryptText(encryption.GetEncryptText("Café \u007f")));
        }

        [Fact]
        public void SettingAVariableAgainReplacesItWhateverTheCase()
        {
            using (new Scratch())
            {
                Store.SetVariable("[SITE_PORT]", "80");
                // The lower-case name replaces the existing entry rather than adding a second one,
                // and it also changes the type to InstallerVariable.
                Store.SetVariable("[site_port]", "8080", VariableType.InstallerVariable);

                Assert.Single(Store.Variables, v => v.Name == "[SITE_PORT]");
                Assert.Equal("8080", Store.GetVariable("[SITE_PORT]"));
                // The indexer finds the entry under yet another casing.
                Assert.Equal(VariableType.InstallerVariable, Store.Variables["[Site_Port]"].Type);
            }
        }

        [Fact]
        public void EmptyOrMissingVariablesDoNotExist()
        {
            using (new Scratch())
            {
                // An empty value counts as not existing, and a name never set reads back as an
                // empty string.
                Store.SetVariable("[EMPTY_VALUE]", string.Empty);

                Assert.False(Store.VariableExists("[EMPTY_VALUE]"));
                Assert.False(Store.VariableExists("[NEVER_SET]"));
                Assert.Equal(string.Empty, Store.GetVariable("[NEVER_SET]"));
            }
        }

        [Fact]
        public void ReplaceVariablesFillsEveryTokenAndLeavesUnknownOnes()
        {
            var variables = new VariableCollection
            {
                new Variable("[HOST]", "srv01"),
                new Variable("[PORT]", null)
            };

            // [host] matches [HOST] despite case, the null [PORT] becomes empty, and the unknown
            // [PATH] is left as it is.
            Assert.Equal("http://srv01:/srv01/[PATH]", variables.ReplaceVariables("http://[host]:[PORT]/[HOST]/[PATH]", false));
        }

        [Fact]
        public void UpdatingFromACollectionAddsAndOverwrites()
        {
            var variables = new VariableCollection { new Variable("[A]", "1"), new Variable("[B]", "2") };

            // [B] is overwritten in place and [C] is appended, so the original order is kept.
            variables.Update(new VariableCollection { new Variable("[B]", "20"), new Variable("[C]", "30") });

            Assert.Equal(new[] { "[A]: 1", "[B]: 20", "[C]: 30" }, variables.ConvertAll(v => v.ToString()));
        }
    }
}
