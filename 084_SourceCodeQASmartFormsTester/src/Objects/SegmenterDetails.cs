/*
 * Plain data for a segmenter step: row ID, test case, its action, and an integer cumulativeDelay,
 * unlike the string Delay in ActionRow.
 */
namespace SourceCode.QA.SmartFormsTester.Objects
{
    public class SegmenterDetails
    {
        public string rowID { get; set; }
        public string testCase { get; set; }
        public int cumulativeDelay { get; set; }
        public ActionInfo actionInfo { get; set; }
    }
}
