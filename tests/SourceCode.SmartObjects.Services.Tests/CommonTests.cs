/*
 * Exercises the common broker library in two ways. PriceBroker is described and executed through
 * BrokerHost, while SoFactory, the value helpers, MetaData and Validate are called directly. Each
 * test builds its own objects, so no test depends on another's state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Common.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using Xunit;

namespace SourceCode.SmartObjects.Services.Tests
{
    /// <summary>
    /// The common broker library (176) through a broker built on it, and the rules its
    /// brokers rest on.
    /// </summary>
    public class CommonTests
    {
        [Fact]
        public void ABrokerBuiltOnTheCommonLibrary_DescribesItsObjectAndExecutesAMethod()
        {
            // With Tax Rate 0.25, AddTax on a Net of 100 returns a Gross of 100 × 1.25 = 125.
            var instance = BrokerHost.Describe(typeof(PriceBroker), new Dictionary<string, string> { ["Tax Rate"] = "0.25" });
            var doc = new XmlDocument();
            var result = BrokerHost.Execute(typeof(PriceBroker), instance, "Price", "AddTax", doc, new Dictionary<string, string> { ["Net"] = "100" });

            Assert.True(result.Status, BrokerHost.Messages(doc));
            var row = Assert.Single(BrokerHost.Rows(result));
            Assert.Equal(125m, row["Gross"]);
            // Note was not passed, and it stays null in the row rather than becoming an empty
            // string.
            Assert.Null(row["Note"]);
        }

        [Fact]
        public void AMissingRequiredInputOrConfigurationKey_FailsTheMethodWithItsMessage()
        {
            var instance = BrokerHost.Describe(typeof(PriceBroker), new Dictionary<string, string>());
            var doc = new XmlDocument();
            // Only Note is given, so the required Net is missing. The reported message is about
            // Net, not the absent Tax Rate key.
            Assert.False(BrokerHost.Execute(typeof(PriceBroker), instance, "Price", "AddTax", doc, new Dictionary<string, string> { ["Note"] = "n" }).Status);
            Assert.Equal("Required property Net cannot be null or empty", BrokerHost.Messages(doc));

            // The instance's only configuration key is set to a blank value, which is treated the
            // same as an absent key.
            instance.Descendants("key").Single().Value = " ";
            Assert.False(BrokerHost.Execute(typeof(PriceBroker), instance, "Price", "AddTax", doc, new Dictionary<string, string> { ["Net"] = "1" }).Status);
            Assert.Equal("The key Tax Rate could not be found in the configuration.", BrokerHost.Messages(doc));
        }

        [Fact]
        public void Schema_NamesStandInForBlankDisplayNames_AnInputIsListedOnce_AndADuplicatePropertyIsRefused()
        {
            // A blank display name on the object and an empty one on the property both fall back
            // to the name. A property given no type becomes System.String.
            var price = SoFactory.CreateServiceObject("Price", " ", true).AddProperty("Net", "");
            Assert.Equal("Price", price.MetaData.DisplayName);
            Assert.Equal("Net", price.Properties["Net"].MetaData.DisplayName);
            Assert.Equal("System.String", price.Properties["Net"].Type);

            // Adding Net twice, the second time as required, still gives one input but records one
            // required property.
            var method = price.Methods.Create(SoFactory.CreateMethod("Get", "", MethodType.Read, null)).AddInput("Net").AddInput("Net", true);
            Assert.Equal("Get", method.MetaData.DisplayName);
            Assert.Equal(1, method.InputProperties.Count);
            Assert.Equal(1, method.Validation.RequiredProperties.Count);

            // The same name with another type still counts as a duplicate, and the exception names
            // both the object and the property.
            var duplicate = Assert.Throws<BrokerException>(() => price.AddProperty("Net", null, SoType.Number));
            Assert.Equal("The Service Object Price already contains a Property named Net.", duplicate.Message);
        }

        [Fact]
        public void Values_ConvertToTheirTypes_MissingOnesAreDefaultOrRefused()
        {
            var price = SoFactory.CreateServiceObject("Price", null, true).AddProperty("Net", null, SoType.Decimal).AddProperty("Count", null, SoType.Number);
            price.Properties["Net"].Value = "12.5";
            // The text 12.5 converts to a decimal. A property with no value and an unknown name
            // both give null when the value is not required.
            Assert.Equal(12.5m, price.GetValue<decimal?>("Net", false));
            Assert.Null(price.GetValue<long?>("Count", false));
            Assert.Null(price.GetValue<string>("Unknown", false));
            // A missing value asked for as required throws instead of returning a default.
            Assert.Throws<BrokerException>(() => price.GetValue<long>("Count", true));

            var metaData = new MetaData();
            // A second SetValue replaces the first, and the stored text 4 converts to an int when
            // read.
            metaData.SetValue("Pages", 3);
            metaData.SetValue("Pages", "4");
            Assert.Equal(4, metaData.GetValue<int>("Pages"));
            Assert.False(metaData.HasValue("Missing"));
            Assert.Equal("The meta data key Missing could not be found.", Assert.Throws<BrokerException>(() => metaData.GetValue<string>("Missing")).Message);
        }

        [Fact]
        public void AnOptionalMethodParameterWithoutAValue_GivesTheDefaultOfAValueType()
        {
            var method = SoFactory.CreateMethod("Get", null, MethodType.Read, null).CreateParameter("Count", null, SoType.Number, false);
            // The value type's default, 0, comes back for an optional parameter that has no value.
            Assert.Equal(0, method.GetValue<int>("Count", false));
        }

        [Fact]
        public void Validate_AcceptsOnlyAbsoluteWebUrlsAndExactMailAddresses()
        {
            // An absolute https URL passes, while an ftp URL and a relative path are refused.
            Assert.True(Validate.IsUrl("https://mail.example.com/EWS/Exchange.asmx"));
            Assert.False(Validate.IsUrl("ftp://mail.example.com"));
            Assert.False(Validate.IsUrl("/EWS/Exchange.asmx"));
            Assert.True(Validate.IsValidEmailAddress("ann@example.com"));
            // An address wrapped in a display name is refused, and null gives false rather than an
            // exception.
            Assert.False(Validate.IsValidEmailAddress("Ann <ann@example.com>"));
            Assert.False(Validate.IsValidEmailAddress(null));
        }
    }
}
