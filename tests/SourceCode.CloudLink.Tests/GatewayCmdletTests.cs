/*
 * Tests the gateway cmdlets by invoking them in-process against a LocalGateway that plays the
 * remote gateway. Badger must run first in each test because the cmdlets take the gateway address,
 * API version and subscription key from process-wide global variables. Each test registers answers
 * for the provider instance paths, runs a cmdlet, and checks its output objects or exception
 * together with the recorded requests: method, path and query, subscription key header, and body.
 * Because the globals are shared, these tests rely on the assembly-wide setting that disables
 * parallel runs.
 */
using System;
using System.Linq;
using System.Web;
using SourceCode.Powershell.GatewayMicro;
using SourceCode.Powershell.GatewayMicro.BadgerCommandlets.Provider;
using SourceCode.Powershell.GatewayMicro.Net.Badger;
using Xunit;

namespace SourceCode.CloudLink.Tests
{
    /// <summary>
    /// The gateway cmdlets run as PowerShell runs a command, against a Badger gateway on this machine.
    /// </summary>
    public class GatewayCmdletTests
    {
        private static readonly Guid Environment = new Guid("8b8a6774-5fec-4a64-9596-64a6ce526fa4");
        /// <summary>
        /// The instance path ends in a slash because the gateway matches paths exactly, so the
        /// cmdlet must send that form, and subpaths such as cancel or schedule are appended
        /// straight after it.
        /// </summary>
        private static readonly string Instances = "/api/v1/environments/" + Environment + "/providers/aad/instances/hr/";

        private static LocalGateway Badger()
        {
            // Only the ping is answered with 200; every other path gets 404 until a test registers
            // it.
            var gateway = new LocalGateway().Answer("GET /api/v1/ping", 200);
            GlobalVariables.BadgerUri = gateway.Uri;
            GlobalVariables.BadgerApiVersion = "v1";
            GlobalVariables.SubscriptionKey = "subscription-key";
            return gateway;
        }

        [Fact]
        public void StartProviderSyncAsksTheGatewayToSyncTheProviderInstance()
        {
            using (var gateway = Badger().Answer("POST " + Instances, 202))
            {
                // Invoke runs lazily, so the Cast and the assertion's enumeration are what make
                // the cmdlet send its request.
                var output = new StartProviderSync { EnvironmentId = Environment, Name = "hr", ProviderType = ProviderType.Aad, SkipDeleted = true }.Invoke().Cast<object>();

                Assert.Equal(new object[] { "Executing provider: hr" }, output);
                var sync = gateway.Requests.Last();
                Assert.Equal("POST " + Instances, sync.Item1);
                Assert.Equal("subscription-key", sync.Item2);
                // SkipDeleted travels as a JSON body on the POST, not as a query string.
                Assert.Equal("{\"SkipDeleted\":true}", sync.Item3);
            }
        }

        [Fact]
        public void AnUnknownProviderIsReportedAndGatewayErrorsCarryTheGatewaysMessage()
        {
            using (var gateway = Badger().Answer("POST " + Instances + "cancel", 500, "{\"CorrelationId\":\"" + Guid.NewGuid() + "\",\"Message\":\"Sync engine unavailable\"}"))
            {
                // No answer is registered for the instance path in this test, so the gateway
                // returns 404, which the cmdlet turns into a "not found" output line instead of an
                // exception.
                var notFound = new StartProviderSync { EnvironmentId = Environment, Name = "hr", ProviderType = ProviderType.Aad }.Invoke().Cast<object>();
                Assert.Equal(new object[] { "Provider: hr not found" }, notFound);

                // ToList forces the lazy Invoke; a 500 answer becomes an HttpException carrying
                // the status code and the Message field of the JSON body.
                var error = Assert.Throws<HttpException>(() => new CancelSync { EnvironmentId = Environment, Name = "hr", ProviderType = ProviderType.Aad, Force = true }.Invoke().Cast<object>().ToList());
                Assert.Equal(500, error.GetHttpCode());
                Assert.Equal("Sync engine unavailable", error.Message);
                // Requests keep the query, so the force flag shows here as "force=True", the
                // capitalised bool text; answer matching ignores the query.
                Assert.Equal("POST " + Instances + "cancel?force=True", gateway.Requests.Last().Item1);

                // A name that would change the address is refused before any request.
                var count = gateway.Requests.Count;
                Assert.Throws<ArgumentException>(() => new StartProviderSync { EnvironmentId = Environment, Name = "../hr", ProviderType = ProviderType.Aad }.Invoke().Cast<object>().ToList());
                // An unchanged request count proves the "../" name was refused before anything was
                // sent.
                Assert.Equal(count, gateway.Requests.Count);
            }
        }

        [Fact]
        public void AProviderScheduleIsMappedToItsOutputAndADisabledEmptyOneIsNotFound()
        {
            using (var gateway = Badger())
            {
                // Registering the same key again later replaces this answer, which lets one
                // gateway serve both schedules.
                gateway.Answer("GET " + Instances + "schedule", 200, "{\"Period\":\"00:30:00\",\"ScheduleEnabled\":true}");
                var schedule = (GetProviderScheduleOutput)new GetProviderSchedule { EnvironmentId = Environment, Name = "hr", ProviderType = ProviderType.Aad }.Invoke().Cast<object>().Single();
                // The "00:30:00" text becomes a 30-minute TimeSpan, and ScheduleEnabled maps to
                // IsScheduleEnabled.
                Assert.Equal(TimeSpan.FromMinutes(30), schedule.Period);
                Assert.True(schedule.IsScheduleEnabled);

                gateway.Answer("GET " + Instances + "schedule", 200, "{\"Period\":\"00:00:00\",\"ScheduleEnabled\":false}");
                // A zero period with the schedule disabled counts as no configuration, so the
                // cmdlet throws instead of returning an output object.
                var notFound = Assert.Throws<ArgumentException>(() => new GetProviderSchedule { EnvironmentId = Environment, Name = "hr", ProviderType = ProviderType.Aad }.Invoke().Cast<object>().ToList());
                Assert.StartsWith("Unable to get SLS provider configuration.", notFound.Message);
            }
        }
    }
}
