/*
 * Checks that SmtpConnection builds a configured mail client from a keyword connection string and
 * rejects unknown keywords or a missing string. Also checks that DNS server-record picking passes
 * over a zero-weight entry when weighted ones share its priority.
 */
using System;
using System.Net;
using SourceCode.Net.Dns;
using SourceCode.Net.Mail;
using Xunit;

namespace SourceCode.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void SmtpClientIsBuiltFromTheConnectionString()
        {
            // No port keyword is given, so the test expects the port to follow from the TLS mode
            // and SSL to be enabled.
            var connection = new SmtpConnection("host name=mail.local;TLS=BootTls;Authentication=plain;User ID=bob;Password=pw");

            using (var client = connection.CreateClient())
            {
                Assert.Equal("mail.local", client.Host);
                Assert.Equal(587, client.Port);
                Assert.True(client.EnableSsl);
                Assert.Equal("bob", ((NetworkCredential)client.Credentials).UserName);
            }
        }

        [Fact]
        public void UnknownKeywordsAndMissingConnectionStringsAreRejected()
        {
            // "Server" is not a keyword the builder knows, so construction throws a
            // FormatException quoting the whole string.
            var ex = Assert.Throws<FormatException>(() => new SmtpConnection("Server=mail.local"));
            Assert.Equal("The connection string 'Server=mail.local' is not valid for SmtpConnectionStringBuilder.", ex.Message);

            var none = Assert.Throws<InvalidOperationException>(() => new SmtpConnection().CreateClient());
            Assert.StartsWith("Cannot connect because there is no connection string", none.Message);
        }

        [Fact]
        public void AZeroWeightServerIsNotPickedBesideWeightedOnes()
        {
            // Repeated 50 times because the pick is weighted; a single pass could succeed by
            // chance.
            for (int i = 0; i < 50; i++)
            {
                var response = new DnsResponse();
                response.Add(new DnsRecord(DnsRecordTypes.Server, new ServerRecord { Name = "spare", Priority = 1, Weight = 0 }));
                response.Add(new DnsRecord(DnsRecordTypes.Server, new ServerRecord { Name = "main", Priority = 1, Weight = 10 }));

                Assert.Equal("main", response.PickServer(false).Value.Name);
            }
        }
    }
}
