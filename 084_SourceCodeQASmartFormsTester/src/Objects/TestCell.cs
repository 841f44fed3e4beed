/*
 * Plain data with the same shape as TestCaseCell: a display string and a value string.
 */
namespace SourceCode.QA.SmartFormsTester.Objects
{
    public class TestCell
    {
        public string display { get; set; }
        public string value { get; set; }
    }
}
