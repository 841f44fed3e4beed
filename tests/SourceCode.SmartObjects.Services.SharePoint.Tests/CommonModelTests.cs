/*
 * Checks the SharePoint common models directly, with no broker or site involved. It covers a list
 * built from a REST JSON reply and the default content type chosen from it, filter XML parsed into
 * logical filter objects, the SmartObject type chosen for a field, and the cache of property
 * definitions. Each test builds its inputs inline, often by string replacement on one canned
 * reply, and asserts on what the model returns. The tests share no state and may run in any order.
 */
using System;
using SourceCode.SmartObjects.Client.Filters;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using Xunit;

namespace SourceCode.SmartObjects.Services.SharePoint.Tests
{
    /// <summary>
    /// The SharePoint brokers' common models: a list read from a REST reply, the SmartObject type
    /// of a field, and the property definitions the service objects are described with.
    /// </summary>
    public class CommonModelTests
    {
        /// <summary>
        /// The root folder's content type order in its expanded form. It holds one content type id,
        /// 0x0108, and that id must match an entry in the list's ContentTypes for a default to be
        /// found.
        /// </summary>
        private const string Order = "{\"results\":[{\"__metadata\":{\"type\":\"SP.ContentTypeId\"},\"StringValue\":\"0x0108\"}]}";

        /// <summary>
        /// A list reply whose content type order names the second of its two content types, so the
        /// expected Task can only come from the order and not from the first position. The other
        /// tests derive their replies from this one by replacing parts of the text.
        /// </summary>
        private const string ListReply = "{\"d\":{\"Title\":\"Tasks\",\"RootFolder\":{\"Name\":\"Tasks\",\"ContentTypeOrder\":" + Order + ",\"Folders\":{\"results\":[{\"Name\":\"Forms\"}]}},"
            + "\"ContentTypes\":{\"results\":[{\"Id\":{\"StringValue\":\"0x0120\"},\"Name\":\"Folder\"},{\"Id\":{\"StringValue\":\"0x0108\"},\"Name\":\"Task\"}]}}}";

        [Fact]
        public void ListReplyNamesItsDefaultContentTypeByTheRootFolderOrder()
        {
            var list = K2List.CreateNew(ListReply);

            Assert.Equal("Task", K2List.GetDefaultContentType(list).GetProperty<string>("Name"));
            Assert.Equal(new[] { "Forms" }, list.RootFolder.SubFolderNames);

            // Swapping the expanded order for a deferred link leaves no order to read, and the
            // default lookup then throws ArgumentNullException.
            var deferredOrder = K2List.CreateNew(ListReply.Replace(Order, "{\"__deferred\":{\"uri\":\"x\"}}"));
            Assert.Throws<ArgumentNullException>(() => K2List.GetDefaultContentType(deferredOrder));
            // The text 0x0108"}]} occurs only inside the order, because in ContentTypes the id is
            // followed by "},"Name". Replacing it therefore makes the order name an id the list
            // lacks, which throws ArgumentException.
            var unknownType = K2List.CreateNew(ListReply.Replace("0x0108\"}]}", "0x0101\"}]}"));
            Assert.Throws<ArgumentException>(() => K2List.GetDefaultContentType(unknownType));
        }

        [Fact]
        public void ListReplyWithDeferredFieldsGivesAListWithoutFields()
        {
            // Fields is inserted as a deferred link, as a reply gives for an unexpanded
            // collection. The list must still read its other properties, and Fields must be an
            // empty collection rather than null, since Assert.Empty fails on null.
            var list = K2List.CreateNew(ListReply.Replace("\"Title\":\"Tasks\",", "\"Title\":\"Tasks\",\"Fields\":{\"__deferred\":{\"uri\":\"x\"}},"));

            Assert.Equal("Tasks", list.GetProperty<string>("Title"));
            Assert.Empty(list.Fields);
        }

        [Fact]
        public void NotOverAndKeepsBothComparisons()
        {
            const string Comparison = "<equals><left><propertyexp name=\"{0}\" sotype=\"Text\"/></left><right><valueexp sotype=\"Text\">x</valueexp></right></equals>";
            // A not whose predicate is an and of two equals comparisons, one on property A and one
            // on property B. The parsed tree must keep both sides of the and.
            var filter = FilterObjects.GetLogicalFilter("<not><predicate><and><left>" + string.Format(Comparison, "A") + "</left><right>" + string.Format(Comparison, "B") + "</right></and></predicate></not>");

            var and = Assert.IsType<And>(Assert.IsType<Not>(filter).Predicate);
            Assert.NotNull(and.Left);
            Assert.NotNull(and.Right);
        }

        [Fact]
        public void LookupFieldTakesTheTypeOfItsTargetColumn()
        {
            // Builds a field carrying only a type name and a lookup target, and returns the .NET
            // type name GetK2SmOType picks for it.
            Func<string, string, string> type = (typeAsString, lookupField) =>
            {
                var field = new K2Field();
                field.SetProperty(SharePointField.TypeAsString, typeAsString);
                field.SetProperty(SharePointField.LookupField, lookupField);
                return K2Field.GetK2SmOType(field);
            };

            // A lookup takes the type of its target column: Modified gives DateTime, ID gives
            // Int32 and Title gives String. The type name match is case-sensitive, so Currency
            // gives Decimal but lower-case currency gives String.
            Assert.Equal("System.DateTime", type("Lookup", "Modified"));
            Assert.Equal("System.Int32", type("Lookup", "ID"));
            Assert.Equal("System.String", type("Lookup", "Title"));
            Assert.Equal("System.Decimal", type("Currency", ""));
            Assert.Equal("System.String", type("currency", ""));
        }

        [Fact]
        public void PropertyDefinitionIsSharedByNameAndCarriesItsServiceProperties()
        {
            // Instances are cached by name regardless of case, so a later call that differs only
            // in case and passes no type returns the same object. The same name with another
            // SoType gives a separate instance.
            Assert.Same(PropertyDefinition.GetInstance("Region", "Region", SoType.Text), PropertyDefinition.GetInstance("REGION", "region"));
            Assert.NotSame(PropertyDefinition.GetInstance("Region", "Region", SoType.Text), PropertyDefinition.GetInstance("Region", "Region", SoType.Number));

            // A predefined definition comes with its service properties already set, here
            // InternalUse as the text True.
            var property = PropertyDefinition.GetProperty(PropertyDefinitions.SubSiteRelativeUrl);
            Assert.Equal("K2_Int_SubSiteRelativeUrl", property.Name);
            Assert.Equal(SoType.Text, property.SoType);
            Assert.Equal("True", property.MetaData.ServiceProperties["InternalUse"]);
        }
    }
}
