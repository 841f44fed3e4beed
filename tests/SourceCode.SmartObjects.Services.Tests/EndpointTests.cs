/*
 * Exercises the endpoints library through QuoteBroker. Describe builds an instance with
 * SerializationIncludeAllAssemblyTypes off and a debugging switch. Row executes a method that must
 * succeed and must return exactly one row. The tests read a quote, list quotes, round-trip a
 * serialized quote, check failure messages with and without debugging, and write a username token
 * into a SOAP message header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Channels;
using System.Xml;
using System.Xml.Linq;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions.Security;
using Xunit;
using UsernameToken = SourceCode.SmartObjects.Services.Endpoints.Common.UsernameToken;

namespace SourceCode.SmartObjects.Services.Tests
{
    /// <summary>
    /// The endpoints library (346) through an endpoint broker that exposes the Quotes class.
    /// </summary>
    public class EndpointTests
    {
        static XElement Describe(bool debugging = false)
        {
            return BrokerHost.Describe(typeof(QuoteBroker), new Dictionary<string, string>
            {
                ["SerializationIncludeAllAssemblyTypes"] = "False",
                ["DebuggingEnabled"] = debugging.ToString()
            });
        }

        /// <summary>
        /// Fails the test with the broker's messages if the call fails, and also unless exactly one
        /// row comes back.
        /// </summary>
        static Dictionary<string, object> Row(XElement instance, string objectName, string method, Dictionary<string, string> properties, Dictionary<string, string> parameters)
        {
            var doc = new XmlDocument();
            var result = BrokerHost.Execute(typeof(QuoteBroker), instance, objectName, method, doc, properties, parameters);
            Assert.True(result.Status, BrokerHost.Messages(doc));
            return Assert.Single(BrokerHost.Rows(result));
        }

        [Fact]
        public void AnEndpointBroker_DescribesTheEndpointMethods_AndReadsThroughOne()
        {
            // Reading abc with quantity 4 returns the symbol upper-cased as ABC and a Total of 30.
            var row = Row(Describe(), "GetQuote", "Read", new Dictionary<string, string>(), new Dictionary<string, string> { ["symbol_1"] = "abc", ["quantity_1"] = "4" });
            Assert.Equal("ABC", row["Symbol"]);
            Assert.Equal(30m, Convert.ToDecimal(row["Total"]));
        }

        [Fact]
        public void AListReturnsARowAnElement_AndASerializedItemDeserializesBackIntoItsProperties()
        {
            var instance = Describe();
            var doc = new XmlDocument();
            // A comma-separated symbols value gives one row per symbol, in the order given and
            // upper-cased.
            var list = BrokerHost.Execute(typeof(QuoteBroker), instance, "ListQuotes", "List", doc, new Dictionary<string, string>(), new Dictionary<string, string> { ["symbols"] = "ab,cde" });
            Assert.True(list.Status, BrokerHost.Messages(doc));
            Assert.Equal(new object[] { "AB", "CDE" }, BrokerHost.Rows(list).Select(r => r["Symbol"]));

            // The serialized quote is read from the Quote column and passed as text to the Quote
            // object's Deserialize. That must give back the same symbol, quantity and total the
            // read produced.
            var serialized = Row(instance, "GetQuote", "ReadToSerializedItem", new Dictionary<string, string>(), new Dictionary<string, string> { ["symbol_2"] = "xy", ["quantity_2"] = "3" })["Quote"];
            var row = Row(instance, "Quote", "Deserialize", new Dictionary<string, string> { ["Serialized_Item__String_"] = (string)serialized }, null);
            Assert.Equal("XY", row["Symbol"]);
            Assert.Equal(3, Convert.ToInt32(row["Quantity"]));
            Assert.Equal(15m, Convert.ToDecimal(row["Total"]));
        }

        [Fact]
        public void AnEndpointFailure_FailsTheMethodWithItsOwnMessage_OrTheWholeExceptionWhenDebugging()
        {
            var parameters = new Dictionary<string, string> { ["symbol_1"] = "", ["quantity_1"] = "1" };
            var doc = new XmlDocument();
            // An empty symbol makes the endpoint throw, and without debugging only the exception's
            // message is reported.
            Assert.False(BrokerHost.Execute(typeof(QuoteBroker), Describe(), "GetQuote", "Read", doc, new Dictionary<string, string>(), parameters).Status);
            Assert.StartsWith("A symbol is required.", BrokerHost.Messages(doc));

            // With debugging on, the reported text is the whole exception: its type name, its
            // message and a stack frame naming Quotes.GetQuote.
            Assert.False(BrokerHost.Execute(typeof(QuoteBroker), Describe(true), "GetQuote", "Read", doc, new Dictionary<string, string>(), parameters).Status);
            Assert.StartsWith("System.ArgumentException: A symbol is required.", BrokerHost.Messages(doc));
            Assert.Contains("Quotes.GetQuote", BrokerHost.Messages(doc));
        }

        [Fact]
        public void ConvertValue_ConvertsToANullableSimpleType()
        {
            // The string 5 converts to the int 5 for the nullable int type.
            Assert.Equal(5, typeof(int?).ConvertValue("5"));
        }

        [Fact]
        public void SecurityHeader_WritesTheUsernameTokenOfTheCall()
        {
            // A fixed UTC creation time makes the written Created value exact to the second, with
            // a trailing Z.
            var token = new UsernameToken { UsernameTokenId = "token-1", Username = "svc", Password = "pw", PasswordType = "PasswordText", Created = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc) };
            var message = Message.CreateMessage(MessageVersion.Soap11, "urn:quote");
            message.Headers.Add(new SecurityHeader(token));

            var envelope = XElement.Parse(message.ToString());
            XNamespace wsse = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd";
            XNamespace wsu = "http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-utility-1.0.xsd";
            // The token must sit inside a wsse Security header, with its id in the wsu namespace.
            var usernameToken = envelope.Descendants(wsse + "Security").Single().Element(wsse + "UsernameToken");
            Assert.Equal("token-1", (string)usernameToken.Attribute(wsu + "Id"));
            Assert.Equal("svc", (string)usernameToken.Element(wsse + "Username"));
            Assert.Equal("PasswordText", (string)usernameToken.Element(wsse + "Password").Attribute("Type"));
            Assert.Equal("pw", (string)usernameToken.Element(wsse + "Password"));
            Assert.Equal("2024-05-06T07:08:09Z", (string)usernameToken.Element(wsu + "Created"));
            // No Nonce element is written for this token.
            Assert.Null(usernameToken.Element(wsse + "Nonce"));
        }
    }
}
