/*
 * Tests DataFieldItem.CompareTo from the form plug-in helpers with pairs of field names and
 * expression values built inline.
 */
using SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses;
using Xunit;
using DataFieldItem = SourceCode.WebDesigner.DesignerPlugin.Forms.FormPlugins.HelperClasses.DataBindingsSettingsClass.DataFieldsClass.DataFieldItem;

namespace SourceCode.WebDesigner.Designer.Tests
{
    // The form plug-in's data bindings tell a changed binding from its first state by comparing
    // items; an expression value is compared by its text and field parts, in order.
    public class FormDataBindingsCompareTests
    {
        [Fact]
        public void DataFieldCompare_MatchesNamesAndExpressionPartsIgnoringCaseAndDefault()
        {
            var a = new DataFieldItem("Field1", "<Expression><Text>Hello</Text><Default>x</Default><Text>World</Text></Expression>");
            var b = new DataFieldItem("FIELD1", "<Expression><Default>y</Default><Text>hello</Text><Text>WORLD</Text></Expression>");
            var swapped = new DataFieldItem("Field1", "<Expression><Text>World</Text><Text>Hello</Text></Expression>");
            var other = new DataFieldItem("Field2", a.Value);

            // a and b match with the flag set: the names differ only in case, the Default parts
            // differ and sit elsewhere, and Hello then World match ignoring case.
            Assert.True(a.CompareTo(b, true));
            // The same Text parts in reverse order do not match, so order counts.
            Assert.False(a.CompareTo(swapped, true));
            Assert.False(a.CompareTo(other, true));
            // Called without the second argument, the same pair that matched above does not match.
            Assert.False(a.CompareTo(b));
        }

        [Fact]
        public void DataFieldCompare_TellsExpressionFieldsApartByTextAlone()
        {
            // Only the Text inside the ExpressionField differs between items, so the outcome rests
            // on it: AMOUNT matches Amount ignoring case, Total does not.
            const string value = "<Expression><ExpressionField><Text>{0}</Text><TemplateName>DataField</TemplateName>" +
                "<Template>T</Template><ImageName /><DesigntimeValue /><Tooltip /></ExpressionField></Expression>";
            var a = new DataFieldItem("Field1", string.Format(value, "Amount"));

            Assert.True(a.CompareTo(new DataFieldItem("Field1", string.Format(value, "AMOUNT")), true));
            Assert.False(a.CompareTo(new DataFieldItem("Field1", string.Format(value, "Total")), true));
        }
    }
}
