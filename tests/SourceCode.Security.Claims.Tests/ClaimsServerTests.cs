/*
 * Checks the claims management assembly, reached through the Management extern alias, both as the
 * hosting engine loads it and as its service checks its input. The first test starts a Host and
 * finds the service hosted at once, while the server stays unhosted until Serve is called. Calls
 * through either one then end in exceptions, because no database connection opens. The second test
 * calls a bare service with bad arguments and expects argument exceptions. The third uses
 * ClaimTypeMapping and Issuer only in memory.
 */
extern alias Management;

using System;
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using Xunit;

namespace SourceCode.Security.Claims.Tests
{
    using ClaimsManagement = Management::SourceCode.Security.Claims.ClaimsManagement;
    using ClaimsManagementService = Management::SourceCode.Security.Claims.ClaimsManagementService;

    public class ClaimsServerTests
    {
        /// <summary>
        /// Full type names by which the engine reports hosted status and the broker marshals calls;
        /// they must match the aliased types' full names exactly.
        /// </summary>
        private const string Server = "SourceCode.Security.Claims.ClaimsManagement";
        private const string Service = "SourceCode.Security.Claims.ClaimsManagementService";

        [Fact]
        public void TheHostLoadsTheClaimsServiceAndTheServerBehindTheLicenceAndTheirCallsStopAtTheHostServerDatabase()
        {
            // Each test builds and disposes its own Host, so hosted state from one test never
            // carries into another.
            using (var host = new Host())
            {
                // Hosted services start with the host; hosted servers wait for a licence, which
                // the host server database holds.
                var service = Assert.IsType<ClaimsManagementService>(host.Engine.GetHostedService(Service));
                // Before Serve, the engine reports the server type as TypeNotHosted.
                Assert.Equal(HostedTypeStatus.TypeNotHosted, host.Engine.GetHostedTypeStatus(Server));

                // Serve<T> is the step that moves the server from TypeNotHosted to TypeHosted in
                // this test.
                host.Serve<ClaimsManagement>();
                Assert.Equal(HostedTypeStatus.TypeHosted, host.Engine.GetHostedTypeStatus(Server));

                // The server's connection to the host server database never opens, nor does the
                // service's.
                Assert.Throws<InvalidOperationException>(() => host.Broker.SingletonMarshal(Server, "GetIssuer", new object[] { "FormsSTS" }));
                // ThrowsAny accepts any exception type, so the test only requires that the
                // service's call fails.
                Assert.ThrowsAny<Exception>(() => service.GetClaimIssuers());
            }
        }

        [Fact]
        public void TheServiceChecksItsArgumentsBeforeTheStore()
        {
            // A service built without a host; each argument check must throw before any store is
            // reached.
            var service = new ClaimsManagementService();
            byte[] token = { 1 };
            DateTime later = DateTime.UtcNow.AddMinutes(5);

            // Only one argument is bad in each call, and the message must name it in quotes. For
            // example, an expiry one minute in the past is out of range and names 'expiryTime',
            // while later, five minutes ahead, passes.
            Assert.Contains("'key'", Assert.Throws<ArgumentException>(() => service.SetSessionToken("", "e", "c", null, token, later)).Message);
            Assert.Contains("'value'", Assert.Throws<ArgumentException>(() => service.SetSessionToken("k", "e", "c", null, new byte[0], later)).Message);
            Assert.Contains("'expiryTime'", Assert.Throws<ArgumentOutOfRangeException>(() => service.SetSessionToken("k", "e", "c", null, token, DateTime.UtcNow.AddMinutes(-1))).Message);
            // Assert.Throws matches the exact type, so a null contextId must raise
            // ArgumentException itself, not a subclass such as ArgumentNullException.
            Assert.Contains("'contextId'", Assert.Throws<ArgumentException>(() => service.RemoveSessionTokens("e", null)).Message);

            // Only the four mapping types are stored, matched exactly; a mapping needs an issuer.
            Assert.Throws<ArgumentOutOfRangeException>(() => service.MergeClaimTypeMap(1, new ClaimTypeMap { ClaimMappingType = "identityclaim" }));
            // A default ClaimTypeMapping is refused as out of range, and a default Realm as a null
            // argument.
            Assert.Throws<ArgumentOutOfRangeException>(() => service.AddClaimTypeMapping(new ClaimTypeMapping()));
            Assert.Throws<ArgumentNullException>(() => service.UpdateRealm(new Realm()));
        }

        [Fact]
        public void AMappingHoldsOneMapOfEachTypeFoundIgnoringCaseAndAnIssuerItsThumbprints()
        {
            // Maps are keyed by ClaimMappingType ignoring case. The second add, with
            // 'identityCLAIM', leaves the first map in place, so ClaimType stays 'upn'. Removing
            // with 'identityclaim' then empties the list, which shows only one map was held.
            var mapping = new ClaimTypeMapping();
            mapping.AddOrUpdateClaimTypeMap(new ClaimTypeMap(mapping, "AD", "upn") { ClaimMappingType = ClaimTypeMapping.IDENTITY_CLAIM });
            mapping.AddOrUpdateClaimTypeMap(new ClaimTypeMap(mapping, "AD", "email") { ClaimMappingType = "identityCLAIM" });
            Assert.Equal("upn", mapping.GetClaimTypeMap("IDENTITYCLAIM").ClaimType);
            mapping.RemoveClaimTypeMap("identityclaim");
            Assert.Empty(mapping.ClaimTypeMaps);

            // Thumbprint is a '|'-joined view of Thumbprints: 'AB|CD' becomes two entries, the
            // getter gives back only the first, and with none it returns an empty string, not
            // null.
            var issuer = new Issuer { Thumbprint = "AB|CD" };
            Assert.Equal(new List<string> { "AB", "CD" }, issuer.Thumbprints);
            Assert.Equal("AB", issuer.Thumbprint);
            Assert.Equal("", new Issuer().Thumbprint);
        }
    }
}
