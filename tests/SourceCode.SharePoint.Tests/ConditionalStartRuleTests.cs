/*
 * Tests how conditional start rules are evaluated by building rule XML from string helpers,
 * parsing it with ConditionalStartRule.Parse, and resolving it against BeforeAfterProperty values
 * keyed by field name. Field and Line write the Source and FilterLine markup, Resolve wraps them
 * in a rule element and evaluates it, and Values builds the lookup dictionary. The facts cover
 * case-insensitive text equality, numeric comparison, And binding before Or, groups, change
 * detection, lookup values and yes/no parsing.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using SourceCode.SharePoint15.WorkflowIntegration.Objects.ConditionalStartRules;
using Xunit;

namespace SourceCode.SharePoint.Tests
{
    /// <summary>
    /// Conditional start rules parsed from their stored XML and resolved against an item's before
    /// and after field values. A line's logical operator joins it to the line before it.
    /// </summary>
    public class ConditionalStartRuleTests
    {
        /// <summary>
        /// Builds the Source element for one field; the before flag is written as True or False by
        /// the default bool formatting.
        /// </summary>
        private static string Field(string name, string type, string propertyType, bool before = false)
        {
            return $"<Source><SharePointField Title=\"{name}\" BeforeProperty=\"{before}\"><FieldTitle>{name}</FieldTitle><FieldTypeAsString>{type}</FieldTypeAsString>"
                 + $"<FieldInternalName>{name}</FieldInternalName><FieldSmartObjectPropertyType>{propertyType}</FieldSmartObjectPropertyType></SharePointField></Source>";
        }

        /// <summary>
        /// Builds one filter line. The left operand is the field source, keyed by the line title;
        /// the right operand is a literal held in its Value attribute, with an empty key. The first
        /// line uses None as its logical operator.
        /// </summary>
        private static string Line(string title, string logical, string op, string left, string right)
        {
            return $"<FilterLine Title=\"{title}\" LogicalOperator=\"{logical}\" Operator=\"{op}\"><Left Key=\"{title}\" Value=\"\">{left}</Left><Right Key=\"\" Value=\"{right}\" /></FilterLine>";
        }

        private static bool Resolve(string body, Dictionary<string, object> values)
        {
            // EventType is the same for every fact, since these facts exercise only the filter
            // lines.
            var rule = ConditionalStartRule.Parse(XElement.Parse("<ConditionalStartRule Name=\"Rule\" EventType=\"10002\">" + body + "</ConditionalStartRule>"));
            return rule.Resolve(values);
        }

        /// <summary>
        /// Keyed by each property's Key; if a key repeats, the last property wins.
        /// </summary>
        private static Dictionary<string, object> Values(params BeforeAfterProperty[] properties)
        {
            var values = new Dictionary<string, object>();
            foreach (var property in properties)
                values[property.Key] = property;
            return values;
        }

        [Fact]
        public void RuleOfTwoLinesStartsOnlyWhenBothHold()
        {
            var rule = Line("1", "None", "Equals", Field("Status", "Text", "System.String"), "Approved")
                     + Line("2", "And", "GreaterThan", Field("Amount", "Number", "System.Double"), "100");

            // Status matches even though the letter case differs, and 250.5 exceeds 100 when
            // compared as a number.
            Assert.True(Resolve(rule, Values(new BeforeAfterProperty("Status", "Draft", "approved"), new BeforeAfterProperty("Amount", "0", "250.5"))));
            // 99 fails the And line, even though Status matches.
            Assert.False(Resolve(rule, Values(new BeforeAfterProperty("Status", "Draft", "Approved"), new BeforeAfterProperty("Amount", "0", "99"))));
        }

        [Fact]
        public void AndBindsBeforeOr()
        {
            // A Or B And C: true when A holds even though C does not.
            var rule = Line("A", "None", "Equals", Field("A", "Text", "System.String"), "x")
                     + Line("B", "Or", "Equals", Field("B", "Text", "System.String"), "x")
                     + Line("C", "And", "Equals", Field("C", "Text", "System.String"), "x");

            // Read left to right, this would be (true Or false) And false, which is false. Only
            // the And-first reading gives true.
            Assert.True(Resolve(rule, Values(new BeforeAfterProperty("A", "", "x"), new BeforeAfterProperty("B", "", "y"), new BeforeAfterProperty("C", "", "y"))));
            // A and C both fail, so both readings give false.
            Assert.False(Resolve(rule, Values(new BeforeAfterProperty("A", "", "y"), new BeforeAfterProperty("B", "", "x"), new BeforeAfterProperty("C", "", "y"))));
        }

        [Fact]
        public void GroupIsResolvedAsOneOperand()
        {
            // (A Or B) And C, with the group over lines 1 and 2.
            var rule = Line("A", "None", "Equals", Field("A", "Text", "System.String"), "x")
                     + Line("B", "Or", "Equals", Field("B", "Text", "System.String"), "x")
                     + Line("C", "And", "Equals", Field("C", "Text", "System.String"), "x")
                     + "<FilterGroup Name=\"G\" StartIndex=\"1\" StopIndex=\"2\" LogicalOperator=\"None\" />";

            // These values are the first case of AndBindsBeforeOr, now false: the group makes A Or
            // B one operand, and C then fails it.
            Assert.False(Resolve(rule, Values(new BeforeAfterProperty("A", "", "x"), new BeforeAfterProperty("B", "", "y"), new BeforeAfterProperty("C", "", "y"))));
            // A fails but B holds inside the group, and C holds outside it.
            Assert.True(Resolve(rule, Values(new BeforeAfterProperty("A", "", "y"), new BeforeAfterProperty("B", "", "x"), new BeforeAfterProperty("C", "", "x"))));
        }

        [Fact]
        public void ChangedComparesTheFieldsBeforeAndAfterValues()
        {
            // Changed takes no right value; it compares the field's before and after values
            // instead.
            var rule = Line("1", "None", "Changed", Field("Due", "DateTime", "System.DateTime"), "");

            Assert.True(Resolve(rule, Values(new BeforeAfterProperty("Due", "2024-01-01", "2024-02-01"))));
            Assert.False(Resolve(rule, Values(new BeforeAfterProperty("Due", "2024-01-01", "2024-01-01"))));
        }

        [Fact]
        public void LookupFieldIsComparedByItsValueEntry()
        {
            var rule = Line("1", "None", "Equals", Field("Region", "Lookup", "System.String"), "North");

            // The Region entry holds the id 3, but the comparison uses the Region_Value entry, so
            // the text North is what matches.
            Assert.True(Resolve(rule, Values(new BeforeAfterProperty("Region", "", "3"), new BeforeAfterProperty("Region_Value", "", "North"))));
        }

        [Fact]
        public void YesNoValuesAcceptYesNoAndDigits()
        {
            var rule = Line("1", "None", "Equals", Field("Done", "Boolean", "System.Boolean"), "yes");

            // The after value 1 counts as yes.
            Assert.True(Resolve(rule, Values(new BeforeAfterProperty("Done", "0", "1"))));
            // No counts as no even though the before value 1 would be yes, so Equals reads the
            // after value.
            Assert.False(Resolve(rule, Values(new BeforeAfterProperty("Done", "1", "No"))));
        }
    }
}
