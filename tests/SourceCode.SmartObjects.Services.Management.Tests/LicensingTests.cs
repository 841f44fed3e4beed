/*
 * Runs the licensing broker with fake licence and security managers and reads its audit report.
 * The report comes back as base64 content inside an XML file element. The decoded text is searched
 * for the PDF header, the licence details, user names and the used-versus-licensed count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.UserRoleManager.Tests;
using SourceCode.Licensing;
using SourceCode.SmartObjects.Services.Licensing;
using Xunit;

namespace SourceCode.SmartObjects.Services.Management.Tests
{
    public class LicensingTests
    {
        /// <summary>
        /// The host's licence manager with one licence for five users, of which the given
        /// number are named, and the security manager that gives their credentials.
        /// </summary>
        static BrokerHost Host(int usedUsers)
        {
            // One licence for five users; the tests vary only how many users the manager reports
            // as used.
            var license = new K2License { LicenseKey = "KEY-1", LicensedProduct = LicenseProduct.NONE, LicensedUsers = 5, LicensedWorkflows = 0, ExpiryDate = new DateTime(2030, 6, 30) };
            var licences = Fake<ILicenseManager>.Create((name, args) =>
            {
                switch (name)
                {
                    case "GetLicenses": return new Dictionary<string, K2License> { { license.LicenseKey, license } };
                    // The used count and the list of names always agree, running user1 to userN,
                    // so Host(7) gives seven names against five licences.
                    case "GetCountOfLicensedUsers": return usedUsers;
                    case "GetLicensedUsers": return Enumerable.Range(1, usedUsers).Select(i => "K2:DOMAIN\\user" + i).ToList();
                }
                return null;
            });
            // Each credential request gets a fresh Guid.
            var security = Fake<ISecurityManager>.Create((name, args) => name == "GetCredentialGuid" ? (object)Guid.NewGuid() : null);
            var server = Fake<IServerMarshaling>.Create((name, args) =>
                name == "GetLicenseManagerContext" ? licences : name == "GetSecurityManagerContext" ? (object)security : null);
            // The service marshalling answers null to every call. The licence and security
            // contexts come only from the server marshalling.
            var host = new BrokerHost(typeof(LicensingService), Fake<IServiceMarshalling>.Create((name, args) => null), server);
            host.Describe(new Dictionary<string, string>());
            return host;
        }

        static string ReportText(BrokerHost host, bool showUserNames, bool showLicenseDetails)
        {
            // The two switches are passed as the text of a bool, True or False, and only the
            // Content property is read back.
            var rows = host.Execute(AuditReport.Name, "Get", new Dictionary<string, string>
            {
                { AuditReport.PropertyNameShowUserNames, showUserNames.ToString() },
                { AuditReport.PropertyNameShowLicenseDetails, showLicenseDetails.ToString() }
            }, AuditReport.PropertyNameContent);
            Assert.True(rows != null, host.Messages);
            // Content holds an XML element whose content child carries the file as base64.
            var file = XElement.Parse((string)rows.Single()[AuditReport.PropertyNameContent]);
            // ASCII decoding keeps the PDF's literal strings searchable, with backslashes and
            // parentheses escaped as PDF strings write them.
            return Encoding.ASCII.GetString(Convert.FromBase64String((string)file.Element("content")));
        }

        [Fact]
        public void Licensing_DescribesBothReports_AndTheAuditReportListsTheLicencesAndTheirUsersAsAPdf()
        {
            var host = Host(2);
            Assert.NotNull(host.Object("ServerUsageReport"));

            var pdf = ReportText(host, true, true);

            Assert.StartsWith("%PDF", pdf);
            Assert.Contains("(License Details)", pdf);
            // The doubled backslash is the PDF escape of the single backslash in the user's FQN.
            Assert.Contains("K2:DOMAIN\\\\user2", pdf);
            Assert.Contains("2 Used", pdf);
        }

        [Fact]
        public void AuditReport_FlipsTheGraphOverTheLicensedUsers_AndLeavesOutWhatTheCallerHides()
        {
            var over = ReportText(Host(7), true, true);
            // Seven used against five licensed gives an excess of 7 - 5 = 2, and the parentheses
            // around it appear escaped.
            Assert.Contains("7 Used \\(Exceeded by 2\\)", over);
            Assert.Contains("Licensed 5", over);

            var hidden = ReportText(Host(1), false, false);
            // With both switches off, neither the details heading nor the single user's name may
            // appear.
            Assert.DoesNotContain("License Details", hidden);
            Assert.DoesNotContain("user1", hidden);
        }
    }
}
