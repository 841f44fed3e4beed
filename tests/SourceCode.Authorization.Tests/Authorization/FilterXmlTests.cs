/*
 * Checks that filter expressions survive a round trip through their XML form. A list of
 * comparisons keeps every comparison and, for each filtered property, the source type and source
 * id it reads. A decimal value is written in a form that does not depend on the current thread's
 * culture.
 */
using System.Globalization;
using System.Threading;
using SourceCode.Authorization.Filters;
using Xunit;

namespace SourceCode.Authorization.Tests.Authorization
{
    public class FilterXmlTests
    {
        [Fact]
        public void AListOfFiltersWrittenToXmlReadsBackWithEveryFilterAndTheSourceOfEachProperty()
        {
            var filters = new LogicalExpressionCollection
            {
                new EqualsExpression(new PropertyExpression(FilterProperty.ClassName), new ValueExpression("Forms")),
                new NotEqualsExpression(new PropertyExpression(FilterProperty.ObjectParentName), new ValueExpression("Root"))
            };

            var read = LogicalExpressionCollection.FromXml(filters.ToXml());

            Assert.Equal(2, read.Count);
            // FilterProperty.ClassName is expected to read back as source type ClassMember with
            // source id Name, and ObjectParentName as ObjectMember with ParentName.
            var className = (PropertyExpression)((EqualsExpression)read[0]).Left;
            Assert.Equal("ClassMember", className.SourceType);
            Assert.Equal("Name", className.SourceId);
            var parentName = (PropertyExpression)((NotEqualsExpression)read[1]).Left;
            Assert.Equal("ObjectMember", parentName.SourceType);
            Assert.Equal("ParentName", parentName.SourceId);
        }

        [Fact]
        public void ANumberWrittenToXmlOnAMachineWithACommaDecimalSeparatorReadsBackAsTheSameNumberText()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // German formatting writes 1.5 as "1,5", so this culture shows whether ToXml
                // depends on the current culture. The finally block restores the thread's culture
                // so later tests on the same thread are unaffected.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                var read = (ValueExpression)Expression.FromXml(new ValueExpression(1.5m).ToXml());

                Assert.Equal(ExpressionType.Number, read.ExpressionType);
                Assert.Equal("1.5", read.Value);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
