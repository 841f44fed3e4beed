/*
 * Plain data locating a frame by context, GUID, instance ID and sub ID, all kept as strings.
 */
namespace SourceCode.QA.SmartFormsTester.Objects
{
    public class FrameInfo
    {
        public string context { get; set; }
        public string guid { get; set; }
        public string instanceID { get; set; }
        public string subID { get; set; }
    }
}
