/*
 * Covers SmartObject item references kept as XML, and the log extension that writes them to the
 * log database. The manager and Utilities tests build and map that XML directly. The plugin tests
 * load the extension by type name, start it, and hand it a log service context for the
 * ItemReferences field. They then read the SQL commands it queued back out of that context.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Linq;
using SourceCode.Workflow.ItemReferences.Base;
using SourceCode.Workflow.ItemReferences.SmartObjectItem;
using SourceCode.Workflow.LogExtensions;
using SourceCode.Workflow.Runtime;
using Xunit;

namespace SourceCode.Workflow.Execution.Tests
{
    using LogType = SourceCode.Workflow.LogExtensions.LogType;

    /// <summary>
    /// A process's item references, kept in its ItemReferences XML field, and the log extension
    /// that writes them to the log database when the log server hands it the field.
    /// </summary>
    public class ItemReferenceTests
    {
        /// <summary>
        /// Starts from empty XML, adds one reference "Customer" with read-method settings for
        /// com_Customer, adds one item with the given Name, and returns the resulting XML.
        /// </summary>
        private static string Customers(string name)
        {
            var manager = new SOItemReferenceManager(string.Empty);
            manager.CreateItemReference("Customer", "Customer", true);
            var settings = new SOSettings();
            settings.Method.ObjectName = "com_Customer";
            settings.Method.MethodName = "Load";
            settings.Method.MethodType = "read";
            manager.UpdateSettings("Customer", settings);
            manager.AddItem("Customer", new SOItem(new Dictionary<string, string> { { "Name", name } }));
            return manager.ItemReferencesXml;
        }

        [Fact]
        public void ASmartObjectItemReferenceKeepsItsSettingsAndItems()
        {
            var manager = new SOItemReferenceManager(Customers("Ann"));

            Assert.Equal("Load", manager.GetSettings("Customer").Method.MethodName);
            var item = Assert.Single(manager.GetItems("Customer"));
            // The first item added to a reference gets ID 1.
            Assert.Equal(1, item.ID);
            Assert.Equal("Ann", item.Properties.Single(p => p.Name == "Name").Value);
            Assert.Equal("Customer", Assert.Single(manager.GetSmartObjectItemReferences()).Name);

            manager.DeleteItemReference("Customer");
            Assert.False(manager.ItemReferenceExists("Customer"));
        }

        [Fact]
        public void ASubProcessGetsTheItemsOfTheReferencesMappedToIt()
        {
            // The child starts from empty XML with a single SmartObjectItem reference named
            // "Buyer".
            string child = Utilities.CreateItemReference(string.Empty, "Buyer", "Buyer", "SmartObjectItem", "", "");

            // "Missing" names no reference in the source, yet the call still completes and Buyer
            // receives Customer's one item.
            string bound = Utilities.MapItemReferences(Customers("Ann"), child, new Dictionary<string, string> { { "Customer", "Buyer" }, { "Missing", "Buyer" } });

            Assert.Equal(1, Utilities.GetItemCount(bound, "Buyer"));
            // Creating a reference under a name that already exists in the XML throws.
            Assert.Throws<ArgumentException>(() => Utilities.CreateItemReference(bound, "Buyer", "Buyer", "SmartObjectItem", "", ""));
        }

        [Fact]
        public void TheLogExtensionQueuesTheItemsOfANewInstanceForTheLogDatabase()
        {
            var plugin = Start();
            var context = Context(LogType.ProcessInstanceCreate, Customers("Ann"));

            Assert.True(plugin.Execute(context));

            var commands = Commands(context);
            // A new instance queues two commands in this order: the item definition, then its
            // instance values.
            Assert.Equal(new[] { "[ServerLog].[lrItem]", "[ServerLog].[lrItemInstance]" }, commands.Select(c => c.CommandText));
            Assert.Equal("com_Customer", commands[0].Parameters["@SystemName"].Value);
            var row = ((DataTable)commands[1].Parameters["@ItemInstanceValues"].Value).Rows.Cast<DataRow>().Single();
            // ProcInstID 7 comes from the context data, and InstanceID 1 is the item's ID; the
            // single row pairs the input Name with its value.
            Assert.Equal(new object[] { "Customer", 7, 1, "Name", "Ann" }, new[] { row["Name"], row["ProcInstID"], row["InstanceID"], row["InputName"], row["InputValue"] });
        }

        [Fact]
        public void ASavedInstanceWritesOnlyWhatChanged()
        {
            // The same plugin object is used for the create and both saves, so it remembers what
            // it has already written for the instance.
            var plugin = Start();
            plugin.Execute(Context(LogType.ProcessInstanceCreate, Customers("Ann")));

            var unchanged = Context(LogType.ProcessInstanceSave, Customers("Ann"));
            Assert.True(plugin.Execute(unchanged));
            // The save carries the same item values as the create, so nothing is queued.
            Assert.Empty(Commands(unchanged));

            var changed = Context(LogType.ProcessInstanceSave, Customers("Bob"));
            plugin.Execute(changed);
            // Only one command is queued for the changed value, and its table holds just the new
            // Name.
            var row = ((DataTable)Assert.Single(Commands(changed)).Parameters["@ItemInstanceValues"].Value).Rows.Cast<DataRow>().Single();
            Assert.Equal("Bob", row["InputValue"]);
        }

        [Fact]
        public void AFieldThatIsNoItemReferenceIsSkippedAndABrokenOneFails()
        {
            var plugin = Start();
            // Text that is not XML, or XML with another root, is not an item reference field;
            // Execute returns false rather than throwing.
            Assert.False(plugin.Execute(Context(LogType.ProcessInstanceCreate, "not xml")));
            Assert.False(plugin.Execute(Context(LogType.ProcessInstanceCreate, "<other/>")));

            var broken = XDocument.Parse(Customers("Ann"));
            // Without displayName the reference is malformed, and Execute throws an
            // ArgumentException that names the missing attribute.
            broken.Root.Element("itemReference").Attribute("displayName").Remove();
            var error = Assert.Throws<ArgumentException>(() => plugin.Execute(Context(LogType.ProcessInstanceCreate, broken.ToString())));
            Assert.Contains("displayName", error.Message);
        }

        /// <summary>
        /// As the log server starts the extensions its configuration names by type.
        /// </summary>
        private static IK2LogService Start()
        {
            // The type is found by assembly-qualified name, and throwOnError makes a missing type
            // fail the test at once; Initialize must run before Start.
            var plugin = (IK2LogService)Activator.CreateInstance(Type.GetType("SourceCode.Workflow.LogExtensions.ItemReferencesPlugin, SourceCode.Workflow.LogExtensions", true));
            plugin.Initialize();
            plugin.Start(null);
            return plugin;
        }

        /// <summary>
        /// The log server's context of one XML field message.
        /// </summary>
        private static IK2LogServiceContext Context(LogType type, string value)
        {
            // ProcInstID 7 is the value the assertions expect in the rows, and the field is named
            // ItemReferences.
            var data = new Dictionary<string, object> { { "ProcInstID", 7 }, { "ID", 3 }, { "Name", "ItemReferences" }, { "Value", value } };
            // LogServiceContext is created by reflection from the runtime assembly with the
            // arguments (7, type, data).
            return (IK2LogServiceContext)Activator.CreateInstance(typeof(IK2LogServiceContext).Assembly.GetType("SourceCode.Workflow.Runtime.LogServiceContext", true), 7, type, data);
        }

        private static List<SqlCommand> Commands(IK2LogServiceContext context)
        {
            // The queued commands are only reachable through the context's CommandList property,
            // read here by reflection.
            return (List<SqlCommand>)context.GetType().GetProperty("CommandList").GetValue(context);
        }
    }
}
