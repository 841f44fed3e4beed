/*
 * Tests the client API classes against FakeHostServer. The fake records the last call it receives:
 * type, method, message type and arguments. It answers through a lambda that is given the method
 * name and the arguments. Each test connects one client class, makes a call, then checks what
 * reached the server and how the answer was read back. BrowsedPolicies gives the reflection tests
 * a real public static method inside this test assembly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Xml;
using SourceCode.Clients.Tests;
using SourceCode.EventBus.ClientAPI;
using SourceCode.EventBus.Utils.Reflection;
using Xunit;
using Authoring = SourceCode.EventBus.Authoring;
using Common = SourceCode.EventBus.Common;

namespace SourceCode.EventBus.Tests
{
    /// <summary>
    /// A public static method for the reflection browser to find.
    /// </summary>
    public static class BrowsedPolicies
    {
        /// <summary>
        /// The browsing test looks for this method by the signature Boolean IsUrgent(System.String,
        /// Int32).
        /// </summary>
        public static bool IsUrgent(string subject, int priority) => priority > 1;
    }

    public class ClientApiTests
    {
        /// <summary>
        /// Type name every queued message is addressed to, checked against the recorded call.
        /// </summary>
        private const string EventBusServer = "SourceCode.EventBus.Server.ClientServerImplimentation";
        /// <summary>
        /// Message type expected on the recorded call.
        /// </summary>
        private const ushort SessionCall = 0x0008;

        [Fact]
        public void QueueMessageSendsTheEventToTheEventBusServerAsASessionCall()
        {
            // The answer is null, since QueueMessage's result is never read.
            Client client = FakeHostServer.Connect<Client>((m, a) => null, out FakeHostServer server);

            client.QueueMessage("context", "provider-1", "OrderShipped", "<order id=\"5\" />");

            Assert.Equal(EventBusServer, server.Last.Type);
            Assert.Equal("QueueMessage", server.Last.Method);
            Assert.Equal(SessionCall, server.Last.MessageType);
            // The four arguments arrive in the order given, unchanged.
            Assert.Equal(new object[] { "context", "provider-1", "OrderShipped", "<order id=\"5\" />" }, server.Last.Args);
        }

        [Fact]
        public void TheServersAnswersAreReadBack()
        {
            // The server echoes the filter for GetCustomEventsPerFilter and answers true for any
            // other method.
            Client client = FakeHostServer.Connect<Client>((m, a) =>
                m == "GetCustomEventsPerFilter" ? "<events filter=\"" + a[0] + "\" />" : (object)true, out FakeHostServer server);

            Assert.Equal("<events filter=\"Order\" />", client.GetCustomEventsPerFilter("Order"));
            Assert.True(client.IsMessageBusListenersEnabled());
            // IsMessageBusListenersEnabled was the last call, and it sends no arguments.
            Assert.Empty(server.Last.Args);
        }

        [Fact]
        public void AnswersOfTheWrongKindThrowRatherThanReadAsDefaults()
        {
            Client client = FakeHostServer.Connect<Client>((m, a) => null, out _);
            // A null answer to a call returning bool throws NullReferenceException instead of
            // reading as false.
            Assert.Throws<NullReferenceException>(() => client.IsMessageBusListenersEnabled());

            EventAuthoring authoring = FakeHostServer.Connect<EventAuthoring>((m, a) => new Common.CustomEvent(3), out _);
            // A Common.CustomEvent answer to GetCustomEventWithMappings fails the client's cast
            // and throws InvalidCastException.
            Assert.Throws<InvalidCastException>(() => authoring.GetCustomEventWithMappings(3));
        }

        [Fact]
        public void AssemblyBrowsingShowsTheServersReflectionListAsXml()
        {
            // The server answers as the event bus server does, through the reflection utilities.
            Assemblies assemblies = FakeHostServer.Connect<Assemblies>((m, a) =>
                ReflectionUtils.GetMethods((string)a[0], (string)a[1], (bool)a[2], (bool)a[3], (string)a[4]), out FakeHostServer server);
            // The test assembly browses itself, so the method it finds is
            // BrowsedPolicies.IsUrgent.
            string assemblyPath = typeof(BrowsedPolicies).Assembly.Location;

            string xml = assemblies.GetMethodsXml(assemblyPath, typeof(BrowsedPolicies).FullName, true, true);

            Assert.Equal("GetMethods", server.Last.Method);
            // GetMethodsXml sends an empty fifth argument.
            Assert.Equal("", server.Last.Args[4]);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            // The signature spells out System.String but writes Int32 without its namespace. The
            // parameter description uses the short name for both types.
            XmlElement method = (XmlElement)doc.SelectSingleNode("data/methodinfo[@methodsignature='Boolean IsUrgent(System.String, Int32)']");
            Assert.NotNull(method);
            Assert.Equal("String subject, Int32 priority", method.GetAttribute("parametersdescription"));
        }

        [Fact]
        public void AMethodThatIsNotThereIsReportedByItsSignature()
        {
            // Called directly rather than through the server. A signature that matches no method
            // throws an Exception quoting that signature.
            Exception e = Assert.Throws<Exception>(() => ReflectionUtils.GetMethodBySignature(
                typeof(BrowsedPolicies).Assembly.Location, typeof(BrowsedPolicies).FullName, "Void Missing()", true, true));

            Assert.Equal("Unable to load method 'Void Missing()'", e.Message);
        }

        [Fact]
        public void UpdatingACustomEventSendsItWholeAndReturnsTheServersId()
        {
            object received = null;
            // The server keeps the first argument and answers 42, which UpdateCustomEvent returns
            // as the id.
            EventAuthoring authoring = FakeHostServer.Connect<EventAuthoring>((m, a) => { received = a[0]; return 42; }, out FakeHostServer server);

            int id = authoring.UpdateCustomEvent(new Authoring.CustomEvent());

            Assert.Equal(42, id);
            // The update goes out as UpdateCustomEventWithMappings and carries the whole
            // Authoring.CustomEvent.
            Assert.Equal("UpdateCustomEventWithMappings", server.Last.Method);
            Assert.IsType<Authoring.CustomEvent>(received);
        }

        [Fact]
        public void WorklistNotificationsSendTheIdentifiers()
        {
            List<Common.WorklistItemIdentifier> received = null;
            Notification notification = FakeHostServer.Connect<Notification>((m, a) =>
            {
                // The server keeps the list that was sent so its entries can be checked.
                received = (List<Common.WorklistItemIdentifier>)a[0];
                return true;
            }, out FakeHostServer server);

            bool done = notification.UpdateWorklistItemNotification(new List<Common.WorklistItemIdentifier>
            {
                new Common.WorklistItemIdentifier(@"Sales\Orders", "Approve", "Review", "Notify", true)
            });

            Assert.True(done);
            Assert.Equal("UpdateWorklistItemNotification", server.Last.Method);
            Common.WorklistItemIdentifier item = Assert.Single(received);
            // Review, the third constructor argument, reads back as ActivityName. Data was never
            // given and reads as an empty string.
            Assert.Equal("Review", item.ActivityName);
            Assert.Equal("", item.Data);
            Assert.True(item.Add);
        }
    }
}
