/*
 * Plain data for a row's variables: assertion clauses, an action row string, arrays of form and
 * name strings, and a jagged array of select strings.
 */
namespace SourceCode.QA.SmartFormsTester.Objects
{
    public class Variables
    {
        public AssertionRow[] assertClauses { get; set; }
        public string actionRow { get; set; }
        public string[] forms { get; set; }
        public string[] names { get; set; }
        public string[][] selects { get; set; }
    }
}
