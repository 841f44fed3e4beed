/*
 * Tests filtering on a list method through a small broker described by attributes, and the SQL
 * text that SqlFilter builds from a filter expression. Fruit declares two properties and a List
 * method returning four fixed rows, and FruitBroker registers it and leaves description and
 * execution to the base class. ListFruit describes the schema, inserts a filter element after the
 * method's validation, and executes it on a fresh broker. It then returns the names of the
 * matching rows, sorted.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml.Linq;
using SourceCode.SmartObjects.Services.Service.Filters;
using SourceCode.SmartObjects.Services.ServiceSDK.Attributes;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using Xunit;

namespace SourceCode.SmartObjects.Services.ServiceSDK.Tests
{
    /// <summary>
    /// Fruit is both the object's schema, through its attributes, and its implementation: List
    /// returns instances of the same class as rows.
    /// </summary>
    [ServiceObject("Fruit", "Fruit", "Fruit in stock")]
    public class Fruit
    {
        [Property("Name", SoType.Text, "Name", "Fruit name")]
        public string Name { get; set; }

        [Property("Stock", SoType.Number, "Stock", "Units in stock")]
        public int Stock { get; set; }

        [Method("List", MethodType.List, "List", "Lists the fruit", new string[0], new string[0], new[] { "Name", "Stock" })]
        public List<Fruit> List()
        {
            // The rows include a quote and a percent sign in names and a zero stock, cases the
            // filters below pick out.
            return new List<Fruit>
            {
                new Fruit { Name = "Apple", Stock = 12 },
                new Fruit { Name = "O'Hara pear", Stock = 3 },
                new Fruit { Name = "50% plum", Stock = 7 },
                new Fruit { Name = "Apricot", Stock = 0 },
            };
        }
    }

    /// <summary>A broker whose object is described by attributes and executed by the base class.</summary>
    public class FruitBroker : ServiceAssemblyBase
    {
        public override string DescribeSchema()
        {
            // The name and the object must be on Service before the base call returns the schema.
            Service.Name = "FruitService";
            Service.ServiceObjects.Create(new ServiceObject(typeof(Fruit)));
            return base.DescribeSchema();
        }

        public override void Extend()
        {
        }
    }

    public class FilterTests
    {
        static string[] ListFruit(string filterXml)
        {
            // One broker only describes the schema; a second one executes it, as the runtime does
            // with a stored instance.
            var instance = XElement.Parse(new FruitBroker().DescribeSchema("<serviceconfig/>"));
            var method = instance.Descendants("method").Single();
            // The runtime places the caller's filter after the method's validation.
            method.Element("validation").AddAfterSelf(XElement.Parse(filterXml));

            // InitializeServicePackage is called before Execute, as in every test here that reads
            // ServicePackage.
            var broker = new FruitBroker();
            broker.InitializeServicePackage();
            broker.Execute(instance.ToString());
            // The package messages become the failure text, so a rejected filter shows why.
            Assert.True(broker.ServicePackage.IsSuccessful, string.Join("\n", broker.ServicePackage.ServiceMessages.Select(m => m.Message)));
            // Names are sorted so the assertions do not depend on row order.
            return broker.ServicePackage.ResultTable.Rows.Cast<DataRow>().Select(r => (string)r["Name"]).OrderBy(n => n).ToArray();
        }

        /// <summary>
        /// Builds one comparison with the property on the left and a typed value on the right. For
        /// example, Compare("equals", "Stock", "number", "0") compares Stock with the number 0.
        /// </summary>
        static string Compare(string op, string property, string soType, string value)
        {
            return $"<{op}><left><propertyexp name=\"{property}\"/></left><right><valueexp sotype=\"{soType}\">{value}</valueexp></right></{op}>";
        }

        [Fact]
        public void ListMethod_FilterXml_SelectsTheMatchingRows()
        {
            // startswith Ap keeps Apple and Apricot.
            Assert.Equal(new[] { "Apple", "Apricot" }, ListFruit("<filterexp>" + Compare("startswith", "Name", "text", "Ap") + "</filterexp>"));
            // Stock greater than 10 keeps Apple (12). Name contains plum with stock not 0 keeps
            // 50% plum (7). Apricot and the pear fail both branches.
            Assert.Equal(new[] { "50% plum", "Apple" }, ListFruit("<filterexp><or>"
                + "<left>" + Compare("greaterthan", "Stock", "number", "10") + "</left>"
                + "<right><and><left>" + Compare("contains", "Name", "text", "plum") + "</left><right><not><predicate>"
                + Compare("equals", "Stock", "number", "0") + "</predicate></not></right></and></right></or></filterexp>"));
            // Stock less than 1 keeps Apricot and the exact name keeps O'Hara pear, so the quote
            // in the value must survive.
            Assert.Equal(new[] { "Apricot", "O'Hara pear" }, ListFruit("<filterexp><orfiltercollection><filters>"
                + "<filteritem>" + Compare("lessthan", "Stock", "number", "1") + "</filteritem>"
                + "<filteritem>" + Compare("equals", "Name", "text", "O'Hara pear") + "</filteritem>"
                + "</filters></orfiltercollection></filterexp>"));
        }

        [Fact]
        public void SqlFilter_EscapesQuotesAndLikeWildcardsInValues()
        {
            // contains wraps the value in %. Each %, _ and [ in 50%_[x] is bracketed so LIKE reads
            // it literally, and the quote in O'Hara is doubled.
            var filter = new SqlFilter("<filterexp><and><left>" + Compare("contains", "Name", "text", "50%_[x]")
                + "</left><right>" + Compare("equals", "Order", "text", "O'Hara") + "</right></and></filterexp>");

            // Reserved words are bracketed as column names; plain names are not.
            Assert.Equal("(Name like '%50[%][_][[]x]%' and [Order] = 'O''Hara')", filter.ToString());
        }
    }
}
