/*
 * Plain data giving a name, a type string and flags for subviews and subforms.
 */
namespace SourceCode.QA.SmartFormsTester.Objects
{
    public class SmartFormInfo
    {
        public string type { get; set; }
        public bool hasSubviews { get; set; }

        public bool hasSubforms { get; set; }

        public string name { get; set; }
    }
}
