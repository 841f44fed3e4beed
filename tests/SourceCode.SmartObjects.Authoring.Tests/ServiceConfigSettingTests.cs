/*
 * Shows that a config setting whose value is an element rather than text keeps that element as
 * markup: ServiceConfigInfo.Create stores the inner XML string, and WriteXml writes it back as
 * elements, not as escaped text.
 */
using System.Linq;
using SourceCode.SmartObjects.Services.Management;
using Xunit;

namespace SourceCode.SmartObjects.Authoring.Tests
{
    public class ServiceConfigSettingTests
    {
        [Fact]
        public void SettingValueWithChildElements_KeepsItsMarkupOnTheRoundTrip()
        {
            string xml = "<serviceconfig><serviceauthentication /><settings>" +
                "<key name=\"Mapping\" isrequired=\"false\" isprotectedfield=\"false\" hasprotectedvalue=\"false\"><item>A</item></key>" +
                "</settings></serviceconfig>";

            ServiceConfigInfo config = ServiceConfigInfo.Create(xml);

            Assert.Equal("<item>A</item>", config.ConfigSettings.Single().Value);
            Assert.Contains("<item>A</item></key>", config.WriteXml());
        }
    }
}
