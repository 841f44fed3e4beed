/*
 * Plain data for one test action: what is done, to which control, in which frame, with what value
 * and related events, and whether it is a segmenter.
 */
namespace SourceCode.QA.SmartFormsTester.Objects
{
    public class ActionInfo
    {
        public string controlID { get; set; }
        public string action { get; set; }
        public string actionFriendlyName { get; set; }
        public string[] events { get; set; }
        public string controlType { get; set; }
        public string controlName { get; set; }
        public FrameInfo frameInfo { get; set; }
        public string value { get; set; }
        public bool isSegmenter { get; set; }
    }
}
