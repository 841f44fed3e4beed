/*
 * Plain data with a display text and a value, both strings.
 */
namespace SourceCode.QA.SmartFormsTester.Objects
{
    public class TestCaseCell
    {
        public string display { get; set; }
        public string value { get; set; }
    }
}
