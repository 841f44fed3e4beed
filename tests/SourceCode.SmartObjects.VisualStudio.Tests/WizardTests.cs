using SourceCode.Common;
using SourceCode.SmartObjects.Wizards;
using Xunit;

namespace SourceCode.SmartObjects.VisualStudio.Tests
{
    /// <summary>The names the SmartObject wizards build for a definition and its queries.</summary>
    public class WizardTests
    {
        [Fact]
        public void SystemNamesReplaceEveryCharacterThatIsNotAWordCharacter()
        {
            Assert.Equal("Order_Line_1__Copy_", FormatSmartObject.FormatSystemName("Order Line-1 (Copy)"));
            Assert.Equal("Customer_2", FormatSmartObject.FormatSystemName("Customer_2"));
        }

        [Fact]
        public void QueryNamesDoubleTheirQuotes()
        {
            Assert.Equal("O''Brien''s", Wizards.Common.MakeQueryCompatible("O'Brien's"));
        }
    }
}
