using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml;
using SourceCode.SmartObjects.Services.Endpoints.AssemblyService;
using SourceCode.SmartObjects.Services.Tests;
using Xunit;

namespace SourceCode.SmartObjects.Services.Endpoints.Tests
{
    /// <summary>
    /// The assembly broker (027) over this test library's public static methods.
    /// </summary>
    public class AssemblyServiceTests
    {
        static Dictionary<string, string> Keys(string duplicates = "Default") => new Dictionary<string, string>
        {
            ["Assembly Full Path"] = typeof(Tax).Assembly.Location,
            ["Duplicate Method Name Handling"] = duplicates,
            ["SerializationIncludeAllAssemblyTypes"] = "False"
        };

        [Fact]
        public void TheAssemblyBroker_DescribesTheLibrarysStaticMethods_AndExecutesOne()
        {
            var instance = BrokerHost.Describe(typeof(AssemblyServiceBroker), Keys());
            var doc = new XmlDocument();
            var result = BrokerHost.Execute(typeof(AssemblyServiceBroker), instance, "Add", "Read", doc, new Dictionary<string, string>(),
                new Dictionary<string, string> { ["amount"] = "200", ["rate"] = "0.15" });
            Assert.True(result.Status, BrokerHost.Messages(doc));
            Assert.Equal(230m, Convert.ToDecimal(Assert.Single(BrokerHost.Rows(result)).Values.Single()));
        }

        /// <summary>
        /// A method name met twice is suffixed by default, refused when blocked (the describe stops
        /// there), and a handling the broker does not know describes nothing.
        /// </summary>
        [Theory]
        [InlineData("Default", new[] { "Add", "Add1" })]
        [InlineData("block", new[] { "Add" })]
        [InlineData("Rename", new string[0])]
        public void DuplicateMethodNames_AreHandledAsConfigured(string handling, string[] objects)
        {
            var instance = BrokerHost.Describe(typeof(AssemblyServiceBroker), Keys(handling));
            var names = instance.Element("serviceobject").Element("objects").Elements("object").Select(o => (string)o.Attribute("name"));
            Assert.Equal(objects, names.Where(n => n.StartsWith("Add")).OrderBy(n => n));
        }

        /// <summary>
        /// Only a static Credentials property takes the service's credentials; a type whose
        /// Credentials belong to its instances is called without them.
        /// </summary>
        [Fact]
        public void AStaticMethodOfATypeWithInstanceCredentials_IsExecuted()
        {
            var instance = BrokerHost.Describe(typeof(AssemblyServiceBroker), Keys());
            var doc = new XmlDocument();
            var result = BrokerHost.Execute(typeof(AssemblyServiceBroker), instance, "Twice", "Read", doc, new Dictionary<string, string>(),
                new Dictionary<string, string> { ["count"] = "21" });
            Assert.True(result.Status, BrokerHost.Messages(doc));
            Assert.Equal(42, Convert.ToInt32(Assert.Single(BrokerHost.Rows(result)).Values.Single()));
        }
    }

    /// <summary>
    /// A library the assembly broker exposes.
    /// </summary>
    public static class Tax
    {
        public static decimal Add(decimal amount, decimal rate) => amount + amount * rate;
    }

    /// <summary>
    /// A second Add in the same library: its name is met twice.
    /// </summary>
    public static class Fees
    {
        public static int Add(int count) => count * 2;
    }

    /// <summary>
    /// A library type with credentials of its own instances.
    /// </summary>
    public class Mailer
    {
        public ICredentials Credentials { get; set; }

        public static int Twice(int count) => count * 2;
    }
}
