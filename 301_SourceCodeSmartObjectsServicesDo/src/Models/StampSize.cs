/*
 * Stamp height and width as plain ints, both 0 when unset.
 */
namespace SourceCode.SmartObjects.Services.DocGen.Models
{
    internal class StampSize
    {
        public int height { get; set; }

        public int width { get; set; }
    }
}
