/*
 * Runs the message bus against one shared host server engine and the loopback mail servers.
 * HostFixture starts the engine once for every class in the Host collection and stops it after the
 * last one, and the tests receive it through their constructor. Destinations composes the
 * IMessageDestination exports from the bus's configured catalog, and Extended builds the sender
 * and recipient information those destinations read. Each send test therefore starts a mail
 * server, picks one destination, sends, and checks what that server recorded. The smart action
 * tests compose under a catalog name of their own, and one of them expects composition to fail at
 * the database.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Mime;
using System.Text;
using SourceCode.Hosting.Server.Runtime;
using SourceCode.Logging;
using SourceCode.Logging.Extension;
using SourceCode.MessageBus.Ews.Destination;
using SourceCode.MessageBus.Imap;
using SourceCode.MessageBus.Server;
using SourceCode.MessageBus.SmartActions;
using SourceCode.Server.Extensibility;
using Xunit;

// One host server engine hosts the composition services; the mail servers listen on fixed ports.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SourceCode.MessageBus.Tests
{
    /// <summary>Keeps what the host server's logger logs.</summary>
    public class RecordingExtension : BaseExtension
    {
        /// <summary>
        /// Messages arrive on the logger's own thread, hence the lock both here and where the test
        /// reads.
        /// </summary>
        public readonly List<MessageObject> Messages = new List<MessageObject>();

        protected override void LogMessage(MessageObject messageObject, string logStrMsg)
        {
            lock (Messages)
                Messages.Add(messageObject);
        }
    }

    /// <summary>A received mail: a title, a plain text body and its addresses.</summary>
    public class TestMessage : IMessage, IViewInformation
    {
        /// <summary>
        /// This is the only body text, so it is what replies quote and what discoverers search.
        /// </summary>
        private readonly string _text;
        private readonly AnonymousMessage _addresses;

        /// <summary>
        /// from is the sender and to lists the recipients, in the form Address builds.
        /// </summary>
        public TestMessage(string title, string text, AlternativeCollection from, params AlternativeCollection[] to)
        {
            Title = title;
            _text = text;
            var information = new MessageExtendedInformation();
            // _addresses wraps the same information object that the next line fills, so
            // GetExtendedInformation returns these addresses.
            _addresses = new AnonymousMessage(information);
            information.Initialize(this, from, to);
        }

        public string Title { get; private set; }
        /// <summary>
        /// The message always counts as a reply and always has one plain text view, itself, with no
        /// attachments.
        /// </summary>
        public bool IsReply { get { return true; } }
        public bool HasHtml { get { return false; } }
        public IEnumerable<IViewInformation> Views { get { yield return this; } }
        public IEnumerable<IAttachmentInformation> Attachments { get { yield break; } }
        public T GetExtendedInformation<T>(Func<T> constructor) where T : MessageExtendedInformation { return _addresses.GetExtendedInformation(constructor); }
        public ContentType ContentType { get { return new ContentType("text/plain"); } }
        public IMessage SourceMessage { get { return this; } }
        /// <summary>
        /// Each call returns a new stream over the UTF-8 bytes, so the text can be read more than
        /// once.
        /// </summary>
        public Stream Open() { return new MemoryStream(Encoding.UTF8.GetBytes(_text)); }
    }

    /// <summary>
    /// The host server engine both test classes share: the composition services it hosts keep their
    /// containers for the life of the process.
    /// </summary>
    [CollectionDefinition("Host")]
    public class HostCollection : ICollectionFixture<HostFixture>
    {
    }

    public sealed class HostFixture : IDisposable
    {
        /// <summary>
        /// One engine serves every test in the collection.
        /// </summary>
        public readonly HostServerEngine Engine = new HostServerEngine();

        public HostFixture()
        {
            // The engine is started before any test receives the fixture.
            Engine.StartHostServer();
        }

        public void Dispose()
        {
            // The host server is stopped before the engine is disposed.
            Engine.StopHostServer();
            Engine.Dispose();
        }
    }

    /// <summary>
    /// The message bus as the host server joins it: the hosted service, and the parts it composes
    /// from the catalogs of its configuration. There is no host server database, so the service's
    /// own start ends at its first call to it.
    /// </summary>
    [Collection("Host")]
    public class MessageBusTests
    {
        private readonly HostFixture _host;

        public MessageBusTests(HostFixture host)
        {
            _host = host;
        }

        private static AlternativeCollection Address(string email, bool carbonCopy = false)
        {
            // The address goes under the Email key, and IsCarbonCopy marks a Cc recipient.
            return new AlternativeCollection { ["Email"] = email, IsCarbonCopy = carbonCopy };
        }

        /// <summary>
        /// Finds the innermost cause. It follows the first error of a CompositionException and
        /// otherwise InnerException. For example, a CompositionException whose first error wraps a
        /// SqlException returns the SqlException.
        /// </summary>
        private static Exception RootCause(Exception exception)
        {
            var composition = exception as CompositionException;
            // Only the first composition error is followed, even when there are several.
            if (composition != null && composition.Errors.Count > 0)
                return RootCause(composition.Errors[0].Exception);
            return exception.InnerException == null ? exception : RootCause(exception.InnerException);
        }

        /// <summary>The destinations the message bus composes from its configured catalogs.</summary>
        private static List<IMessageDestination> Destinations()
        {
            // The container is looked up by catalog name, with the message bus assembly as its
            // catalog.
            var container = CompositionServices.Instance.GetContainer("sourceCode.smartActions.primaryCatalog", new AssemblyCatalog(typeof(ListenerContext).Assembly));
            // Every destination exported by that catalog is returned, so callers pick one by type.
            return container.GetExportedValues<IMessageDestination>().ToList();
        }

        private static MessageExtendedInformation Extended(AlternativeCollection from, params AlternativeCollection[] to)
        {
            var extended = new MessageExtendedInformation();
            // The information is initialized against an AnonymousMessage that wraps it, with from
            // as the sender and to as the recipients.
            extended.Initialize(new AnonymousMessage(extended), from, to);
            return extended;
        }

        [Fact]
        public void HostedServiceStartsAndStopsWhereItReadsTheHostServerConfiguration()
        {
            var recorded = new RecordingExtension { Name = "MessageBus" };
            // The logger is fetched from the engine's hosted services by the full name of its
            // type.
            var logger = (Logger)_host.Engine.GetServiceMarshallingContext().GetHostedService(typeof(Logger).ToString());
            logger.AddExtension(recorded);
            // Every severity in the default scope is routed to the recording extension.
            logger.AddLogLocation(Logger.DefaultScope, recorded.Name, true, Severity.All);

            // Init starts the hosted service, and the log is the only place its outcome can be
            // read.
            new MessageBusService().Init(_host.Engine.GetServiceMarshallingContext(), _host.Engine.GetServerMarshallingContext());

            // The logger writes from its own queue.
            System.Threading.SpinWait.SpinUntil(() => { lock (recorded.Messages) return recorded.Messages.Any(m => m.MessageID == 61003); }, 5000);
            MessageObject[] started;
            lock (recorded.Messages)
                started = recorded.Messages.Where(m => m.MessageID > 61000 && m.MessageID < 62000).ToArray();
            // Exactly 61001 and then 61003 are expected, with nothing else in that range.
            Assert.Equal(new long[] { 61001, 61003 }, started.Select(m => m.MessageID));
            // The second message names the configuration read where the start stops.
            Assert.Contains("HostSecurityManager.GetHostServerConfigurationValue", started[1].MessageString);
        }

        [Fact]
        public void SmtpDestinationRepliesInTheConfiguredFormatToTheMailServer()
        {
            using (var smtp = new SmtpServer())
            {
                var smtpDestination = Destinations().OfType<SmtpDestination>().Single();
                // The text carries an SN= token, as a notification would.
                var original = new TestMessage("Order 7", "Please approve\r\nSN=12_34", Address("alice@example.com"), Address("bus@example.com"));
                var reply = new MessageBodyReader("text/plain", "Approved");

                Assert.True(smtpDestination.ReplyTo(original, reply, original.GetExtendedInformation<MessageExtendedInformation>().Invert()));

                var mail = smtp.Mails.Single();
                // The reply's subject is the original title with RE: in front.
                Assert.Contains("Subject: RE: Order 7", mail);
                Assert.Contains("To: alice@example.com", mail);
                Assert.Contains("From: bus@example.com", mail);
                // The body follows the first blank line. Its lines are joined and decoded from
                // Base64 as UTF-8, and any leading byte order mark is dropped.
                var body = Encoding.UTF8.GetString(Convert.FromBase64String(mail.Substring(mail.IndexOf("\n\n") + 2).Replace("\n", ""))).TrimStart('\uFEFF');
                Assert.StartsWith("Approved", body);
                Assert.Contains("alice@example.com wrote:", body);
                // The original text is quoted line by line under an attribution to its sender.
                Assert.Contains("> Please approve", body);
            }
        }

        [Fact]
        public void SmtpDestinationSkipsARecipientWhoseAddressIsEmpty()
        {
            using (var smtp = new SmtpServer())
            {
                var smtpDestination = Destinations().OfType<SmtpDestination>().Single();
                // The empty address comes before alice's. It is skipped, and the mail still goes
                // out to alice.
                var extended = Extended(Address("bus@example.com"), Address(string.Empty), Address("alice@example.com"));

                // A null attachment list is accepted.
                Assert.True(smtpDestination.Send("Order 7", extended, null, new MessageBodyReader("text/plain", "Shipped")));

                Assert.Contains("To: alice@example.com", smtp.Mails.Single());
            }
        }

        [Fact]
        public void EwsDestinationSendsTheMessageAsACreateItemRequest()
        {
            using (var ews = new EwsServer())
            using (var attachment = new Attachment(new MemoryStream(Encoding.UTF8.GetBytes("a,b")), "order.csv"))
            {
                var ewsDestination = Destinations().OfType<EwsMessageDestination>().Single();
                // bob is marked as a carbon copy, so he belongs under CcRecipients.
                var extended = Extended(Address("bus@example.com"), Address("alice@example.com"), Address("bob@example.com", true));

                // Both a plain and an HTML body are given. The request carries the HTML one,
                // escaped inside the XML.
                Assert.True(ewsDestination.Send("Order shipped", extended, new[] { attachment }, new MessageBodyReader("text/plain", "plain"), new MessageBodyReader("text/html", "<p>shipped</p>")));

                var request = ews.Requests.Single();
                // The item is sent without a copy being saved.
                Assert.Contains("MessageDisposition=\"SendOnly\"", request);
                Assert.Contains("<t:Subject>Order shipped</t:Subject>", request);
                Assert.Contains("<t:Body BodyType=\"HTML\">&lt;p&gt;shipped&lt;/p&gt;</t:Body>", request);
                Assert.Contains("<t:ToRecipients><t:Mailbox><t:EmailAddress>alice@example.com</t:EmailAddress></t:Mailbox></t:ToRecipients>", request);
                Assert.Contains("<t:CcRecipients><t:Mailbox><t:EmailAddress>bob@example.com</t:EmailAddress></t:Mailbox></t:CcRecipients>", request);
                // The attachment's content travels as the Base64 of its bytes.
                Assert.Contains("<t:Name>order.csv</t:Name><t:Content>" + Convert.ToBase64String(Encoding.UTF8.GetBytes("a,b")) + "</t:Content>", request);
            }
        }

        [Fact]
        public void DestinationsSendNothingWithoutASenderOrARecipientAddress()
        {
            using (var smtp = new SmtpServer())
            using (var ews = new EwsServer())
            {
                // The rule is checked for every composed destination, SMTP and EWS alike.
                foreach (var destination in Destinations())
                {
                    // The sender collection holds no address at all.
                    Assert.False(destination.Send("No sender", Extended(new AlternativeCollection(), Address("alice@example.com")), null, new MessageBodyReader("text/plain", "x")));
                    // The only recipient has an Fqn and no Email, so there is no address to send
                    // to.
                    Assert.False(destination.Send("No recipient", Extended(Address("bus@example.com"), new AlternativeCollection { { "Fqn", "K2:alice" } }), null, new MessageBodyReader("text/plain", "x")));
                }
                // Neither server received anything.
                Assert.Empty(smtp.Mails);
                Assert.Empty(ews.Requests);
            }
        }

        [Fact]
        public void SmartActionsComposeUpToTheUserManagerSettingInTheHostServerDatabase()
        {
            var runtime = new MessageBusRuntime();
            // Composition begins under a catalog name of its own, which is shared with the next
            // test.
            var result = runtime.BeginComposeParts("tests.smartActionsCatalog", null, null, new AssemblyCatalog(typeof(ListenerContext).Assembly));

            // EndComposeParts raises the failure that composition met.
            var failed = Assert.ThrowsAny<Exception>(() => CompositionExtensions.EndComposeParts(result));
            // The failure occurs when SmartActionListener's OnImportsSatisfied runs.
            Assert.Contains("'OnImportsSatisfied' method on type 'SourceCode.MessageBus.SmartActions.SmartActionListener'", failed.ToString());
            // RootCause unwraps the failure down to a SqlException.
            Assert.IsType<SqlException>(RootCause(failed));
        }

        [Fact]
        public void SerialNumberAndSharedUserAreReadFromTheTokensOfTheNotification()
        {
            var container = CompositionServices.Instance.GetContainer("tests.smartActionsCatalog", new AssemblyCatalog(typeof(ListenerContext).Assembly));
            var serialNumber = container.GetExportedValues<ISerialNumberDiscoverer>().Single();
            var sharedUser = container.GetExportedValues<ISharedUserDiscoverer>().Single();
            // The tokens sit in a quoted line of the body: SN=12_34 followed by an SU= value.
            var reply = new TestMessage("RE: Order 7", "Approve\r\n> SN=12_34 SU=K2:DOMAIN\\jane", Address("alice@example.com"));
            // A token in the title wins over the one in the body, giving 56_78 rather than 12_34.
            var titled = new TestMessage("RE: Order 7 SN=56_78", "Approve\r\n> SN=12_34", Address("alice@example.com"));
            // SN= with no value yields null, and with no SU= token the shared user is null as
            // well.
            var plain = new TestMessage("RE: Order 7", "Approve SN=", Address("alice@example.com"));

            Assert.Equal("12_34", serialNumber.Discover(reply));
            // The shared user is the whole SU= value, with its colon and backslash kept.
            Assert.Equal("K2:DOMAIN\\jane", sharedUser.Discover(reply));
            Assert.Equal("56_78", serialNumber.Discover(titled));
            Assert.Null(serialNumber.Discover(plain));
            Assert.Null(sharedUser.Discover(plain));
        }
    }
}
