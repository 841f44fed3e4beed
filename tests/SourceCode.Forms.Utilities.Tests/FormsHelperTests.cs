/*
 * Tests FormsHelper: how ConnectionClass opens its host server connection, and how GetItems reads
 * a SmartObject definition or refuses a target type. The connection test listens on the default
 * port and accepts the connection, then hangs up before any answer. Opening the helper should fail
 * at that point. The GetItems tests give FormsHelper a FakeHostServer that returns a fixed
 * definition or nothing.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using SourceCode.Clients.Tests;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.SmartObjects.Client;
using Xunit;

namespace SourceCode.Forms.Utilities.Tests
{
    public class FormsHelperTests
    {
        [Fact]
        public void GetFormsHelper_OpensItsConnectionToTheHostServer()
        {
            // Without HostName and HostPort settings the class opens localhost:5555, over a dual-mode IPv6 socket.
            var listener = new TcpListener(IPAddress.IPv6Any, 5555);
            // DualMode lets the IPv6 listener also accept IPv4 connections, so the test passes
            // whichever address localhost resolves to.
            listener.Server.DualMode = true;
            listener.Start();
            try
            {
                // Opening blocks until the server answers, so it runs on another task while this
                // thread accepts the connection.
                Task<FormsHelper> opening = Task.Run(() => ConnectionClass.GetFormsHelper());
                Task<TcpClient> accepting = listener.AcceptTcpClientAsync();
                // If no connection arrives within 20 seconds, the message includes any exception
                // from the opening task.
                Assert.True(accepting.Wait(TimeSpan.FromSeconds(20)), "The connection class never reached the host server: " + opening.Exception);

                // The host server hangs up before it answers: the connection fails there.
                accepting.Result.Close();
                Assert.ThrowsAny<Exception>(() => opening.GetAwaiter().GetResult());
            }
            finally
            {
                // Stopping the listener in finally frees port 5555 even when an assertion fails.
                listener.Stop();
            }
        }

        [Fact]
        public void GetItems_Object_ReadsTheDefinitionTypesAndUniqueProperties()
        {
            Guid guid = Guid.NewGuid();
            string definition = "<smartobject name=\"Customer\" guid=\"" + guid + "\" version=\"3\">"
                + "<metadata><display><displayname>Customer</displayname></display></metadata>"
                + "<types><type>User</type><type>InlineLookup</type></types>"
                + "<properties><property name=\"ID\" type=\"autonumber\" unique=\"true\" /><property name=\"Name\" type=\"text\" /></properties>"
                + "</smartobject>";
            // Only GetSmartObjectDefinition gets the XML; every other call returns null.
            var helper = new FormsHelper(new FakeHostServer((method, args) => method == "GetSmartObjectDefinition" ? definition : null));

            ItemCollection items = helper.GetItems(TargetType.Object, guid, ResultTypes.Objects | ResultTypes.ObjectProperties);

            Item item = Assert.Single(items);
            Assert.Equal(guid, item.Guid);
            // The first type listed in the definition, User, becomes the item's SubType.
            Assert.Equal(SmartObjectTypes.User, item.SubType);
            Assert.Equal(2, item.Items.Count);
            Assert.Equal(PropertyType.Autonumber, item.Items[0].SubType);
            // Each property item carries the version from the definition's root element, 3 here.
            Assert.Equal(3, item.Items[0].Version);
            // IsUnique is stored as the string "True" or "False". A property without a unique
            // attribute reads "False".
            Assert.Equal("True", item.Items[0].Properties["IsUnique"]);
            Assert.Equal("False", item.Items[1].Properties["IsUnique"]);
        }

        [Fact]
        public void GetItems_ForATargetWithoutDetails_IsNotSupported()
        {
            var helper = new FormsHelper(new FakeHostServer((method, args) => null));

            // Event has no handling in GetItems, and the exception names the target type in a
            // fixed message.
            var ex = Assert.Throws<NotSupportedException>(() => helper.GetItems(TargetType.Event, Guid.Empty, ResultTypes.Objects));

            Assert.Equal("The target type Event is not supported by GetItems(TargetType, Guid, ResultTypes).", ex.Message);
        }
    }
}
