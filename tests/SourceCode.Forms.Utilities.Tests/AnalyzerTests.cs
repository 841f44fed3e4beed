/*
 * Tests the design analyzer's resolving of SmartObject references against a fake host server.
 * Answer serves the Employee definition by calling the client's non-public SaveInstance through
 * reflection on an instance built from EmployeeXml, so the archive has the layout the client
 * itself writes; any other name gets null. The tests check that an object resolves with its
 * members, that a child property resolves without another call, and that an unknown name is marked
 * missing.
 */
using System;
using System.Linq;
using System.Reflection;
using SourceCode.Clients.Tests;
using SourceCode.Forms.Controls.Web.Utilities;
using SourceCode.Forms.Utilities.Design;
using SourceCode.Serialization;
using SourceCode.SmartObjects.Client;
using Xunit;

namespace SourceCode.Forms.Utilities.Tests
{
    public class AnalyzerTests
    {
        /// <summary>
        /// Metadata that uses the same text as both display name and description.
        /// </summary>
        private static string Meta(string name) =>
            "<metadata><display><displayname>" + name + "</displayname><description>" + name + "</description></display></metadata>";

        /// <summary>
        /// Only a property named ID is marked unique: the comparison gives True or False, lowered
        /// to true or false.
        /// </summary>
        private static string Property(string name, string type) =>
            "<property name=\"" + name + "\" type=\"" + type + "\" unique=\"" + (name == "ID").ToString().ToLower() + "\">" + Meta(name) + "</property>";

        /// <summary>
        /// A new Guid for each test run, compared with the Guid of the resolved item.
        /// </summary>
        private static readonly Guid EmployeeGuid = Guid.NewGuid();

        // Employee: ID and Name, and a load method that takes the ID and returns both.
        private static readonly string EmployeeXml =
            "<smartobjectroot name=\"Employee\" guid=\"" + EmployeeGuid + "\" version=\"1\">" + Meta("Employee") +
            "<properties>" + Property("ID", "Number") + Property("Name", "Text") + "</properties><methods>" +
            "<method name=\"Load\" type=\"read\" transaction=\"false\">" + Meta("Load") + "<input><property name=\"ID\" /></input>" +
            "<requiredproperties><property name=\"ID\" /></requiredproperties><returnproperties><property name=\"ID\" /><property name=\"Name\" /></returnproperties></method>" +
            "</methods><defaults><methods><read name=\"Load\" /></methods></defaults></smartobjectroot>";

        // The definition as the server sends it, written by the client's own SaveInstance; an unknown name has none.
        private static object Answer(string method, object[] args) =>
            (string)args[0] != "Employee" ? null : FakeHostServer.Answer(ax => typeof(SmartObject)
                .GetMethod("SaveInstance", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(ArchiveX), typeof(SmartObjectVersion), typeof(bool) }, null)
                .Invoke(new SmartObjectClientServer().GetSmartObjectInstance(EmployeeXml), new object[] { ax, (SmartObjectVersion)args[1], false }));

        [Fact]
        public void Resolve_ObjectReferences_FindsTheSmartObjectOnceAndItsMembers()
        {
            var server = new FakeHostServer(Answer);
            // The analyzer is disposable, so each test scopes it in a using block.
            using (Analyzer analyzer = ConnectionClass.GetAnalyzer(server, null))
            {
                var objectReference = new Reference { ReferenceType = ReferenceType.Object, Name = "Employee" };
                Design.Item item = analyzer.Resolve(objectReference);

                Assert.Equal(ReferenceStatus.Resolved, objectReference.ReferenceStatus);
                Assert.Equal(EmployeeGuid, item.Guid);
                // The children list the two properties first and then the method, in definition
                // order.
                Assert.Equal(new[] { "ID", "Name", "Load" }, item.Children.Select(c => c.Name));
                Design.Item load = item.Children[2];
                // Load's children are its one input, ID, followed by its two return properties.
                Assert.Equal(new[] { ReferenceType.ObjectMethodInput, ReferenceType.ObjectMethodReturn, ReferenceType.ObjectMethodReturn }, load.Children.Select(c => c.ReferenceType));

                // A property under the object is found in the definition already loaded.
                var propertyReference = new Reference { ReferenceType = ReferenceType.ObjectProperty, Name = "Name" };
                // Attaching the property reference under the object reference lets Resolve look it
                // up within that object.
                objectReference.Children.Add(propertyReference);
                Assert.Equal(PropertyType.Text, analyzer.Resolve(propertyReference).SubType);
                // The single recorded call shows that the object was fetched only once.
                Assert.Single(server.Calls);
            }
        }

        [Fact]
        public void Resolve_UnknownObject_IsMarkedMissing()
        {
            using (Analyzer analyzer = ConnectionClass.GetAnalyzer(new FakeHostServer(Answer), null))
            {
                var reference = new Reference { ReferenceType = ReferenceType.Object, Name = "Customer" };

                // Answer returns null for Customer, so Resolve returns null and marks the
                // reference Missing.
                Assert.Null(analyzer.Resolve(reference));
                Assert.Equal(ReferenceStatus.Missing, reference.ReferenceStatus);
            }
        }
    }
}
