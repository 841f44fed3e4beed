/*
 * Looks up each older release set in VersionData.Releases by its ReleaseId, through the assembly
 * referenced under the extern alias release. It checks that the set reports the same ID, plus a
 * friendly name and display version equal to the dotted version given in the test case.
 */
extern alias release;
using Xunit;
using OlderReleases = release::SourceCode.Install.Release.VersionData;
using OlderReleaseId = release::SourceCode.Install.Release.ReleaseId;

namespace SourceCode.Install.Tests
{
    /// <summary>The older release sets of the catalogue carry their own ID, name and version.</summary>
    public class ReleaseSetTests
    {
        [Theory]
        [InlineData(OlderReleaseId.K2_467, "4.6.7")]
        [InlineData(OlderReleaseId.K2_468, "4.6.8")]
        [InlineData(OlderReleaseId.K2_469, "4.6.9")]
        public void EachSetCarriesTheIdItIsListedUnder(OlderReleaseId id, string version)
        {
            var set = OlderReleases.Releases[id];

            Assert.Equal(id, set.ReleaseId);
            Assert.Equal(version, set.FriendlyName);
            Assert.Equal(version, set.DisplayVersion);
        }
    }
}
