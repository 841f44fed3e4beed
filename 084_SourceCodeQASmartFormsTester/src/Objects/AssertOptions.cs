/*
 * Plain data pairing an options string with a loadFrame flag.
 */
namespace SourceCode.QA.SmartFormsTester.Objects
{
    public class AssertOptions
    {
        public string options { get; set; }
        public bool loadFrame { get; set; }
    }
}
