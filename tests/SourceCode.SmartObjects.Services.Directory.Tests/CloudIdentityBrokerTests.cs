/*
 * Runs the cloud identity broker in a host built from fakes. Host wires a service locator that
 * hands out a recording cloud identity service, a security manager whose session credential has a
 * fixed name, and a server whose admin check returns the given flag. Each test executes
 * ConfigureProviderSchedule. It then checks either the call the service received or, when the call
 * is refused, the host's message and that nothing was recorded.
 */
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.UserRoleManager.Tests;
using SourceCode.Sync.Runtime.Cloud.Interfaces;
using Xunit;
using HostedBroker = SourceCode.SmartObjects.Services.Management.Tests.BrokerHost;

namespace SourceCode.SmartObjects.Services.Directory.Tests
{
    /// <summary>
    /// The cloud identity broker (290): the host hands it the cloud identity service, and only a
    /// server administrator may run its methods.
    /// </summary>
    public class CloudIdentityBrokerTests
    {
        const string ProviderObject = "com_K2_System_CloudIdentity_Provider";

        static HostedBroker Host(bool admin, List<string> asked)
        {
            // Every call on the fake service is recorded as its name and comma-joined arguments,
            // and returns null.
            var service = Fake<ICloudIdentityService>.Create((name, args) => { asked.Add(name + ":" + string.Join(",", args)); return null; });
            var credential = Fake<ICredential>.Create((name, args) => name == "get_FullyQualifiedName" ? new FQName("K2:CORP\\Admin") : null);
            var security = Fake<ISecurityManager>.Create((name, args) => name == "GetSessionPrimaryCredentials" ? credential : null);
            var services = Fake<IServiceMarshalling>.Create((name, args) =>
                name == "GetHostedService" && typeof(ICloudIdentityService).Equals(args[0]) ? service
                : name == "GetSecurityManagerContext" ? security
                : name == "GetSessionManagerContext" ? Fake<ISessionManager>.Create((n, a) => null) : (object)null);
            // Only the VerifyAdminUser singleton call answers, returning the admin flag.
            var server = Fake<IServerMarshaling>.Create((name, args) => name == "SingletonMarshal" && (string)args[1] == "VerifyAdminUser" ? (object)admin : null);
            var host = new HostedBroker(typeof(CloudIdentity.Broker), services, server);
            // Describe runs before the host is returned so that Execute finds the broker's
            // objects.
            host.Describe(new Dictionary<string, string>());
            return host;
        }

        static Dictionary<string, string> Schedule(string period) => new Dictionary<string, string>
        {
            ["ProviderName"] = "AzureAD", ["ProviderType"] = "aad", ["Period"] = period, ["Enabled"] = "Yes"
        };

        [Fact]
        public void ConfigureProviderSchedule_HandsTheParsedScheduleToTheHostedService()
        {
            var asked = new List<string>();
            // Period 1.00:00:00 is one day in TimeSpan's d.hh:mm:ss form.
            var rows = Host(true, asked).Execute(ProviderObject, "ConfigureProviderSchedule", Schedule("1.00:00:00"), "ProviderName", "ProviderType", "Period", "Enabled");

            var row = Assert.Single(rows);
            Assert.Equal("Aad", row["ProviderType"].ToString());
            // Traced: Enabled "Yes" reaches the service as True, the period as the parsed
            // TimeSpan, and the lowercase provider type "aad" as Aad.
            Assert.Equal(new[] { "ConfigureProviderSchedule:AzureAD,1.00:00:00,True,Aad" }, asked);
        }

        [Fact]
        public void ANonAdministrator_OrAnInvalidPeriod_FailBeforeTheServiceIsAsked()
        {
            var asked = new List<string>();
            var host = Host(false, asked);
            // A false admin flag makes Execute return null and leaves the admin message.
            Assert.Null(host.Execute(ProviderObject, "ConfigureProviderSchedule", Schedule("1.00:00:00")));
            Assert.Equal("This operation requires Admin rights", host.Messages);

            host = Host(true, asked);
            Assert.Null(host.Execute(ProviderObject, "ConfigureProviderSchedule", Schedule("daily")));
            // "daily" does not parse as a TimeSpan, so the property check fails.
            Assert.StartsWith("The value 'TimeSpan' of the 'Period' property is invalid.", host.Messages);
            // Both hosts share this list, so an empty list shows that neither refused call reached
            // the service.
            Assert.Empty(asked);
        }
    }
}
