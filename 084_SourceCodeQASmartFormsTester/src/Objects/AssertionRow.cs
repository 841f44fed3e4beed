/*
 * Plain data for one assertion: the operand, type, assertion and comparer, the expected value and
 * sub-assertion, and the target control and frame. The variable marker is kept as a string, not a
 * bool.
 */
namespace SourceCode.QA.SmartFormsTester.Objects
{
    public class AssertionRow
    {
        public string operand { get; set; }
        public string type { get; set; }
        public string assertion { get; set; }
        public string comparer { get; set; }
        public string value { get; set; }
        public string subAssert { get; set; }
        public string controlName { get; set; }
        public string controlID { get; set; }
        public FrameInfo frameInfo { get; set; }
        public string usesVariable { get; set; }
    }
}
