/*
 * Plain data for one test row, holding its action, its assertions and variables, the row, test
 * case and test IDs, and a delay kept as a string.
 */
namespace SourceCode.QA.SmartFormsTester.Objects
{
    public class ActionRow
    {
        public string RowID { get; set; }
        public AssertionRow[] Assertions { get; set; }
        public string TestCase { get; set; }
        public string Delay { get; set; }
        public string TestID { get; set; }
        public ActionInfo actionInfo { get; set; }
        public Variables VariableObject { get; set; }
    }
}
