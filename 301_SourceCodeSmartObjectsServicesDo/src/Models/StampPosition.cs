/*
 * Places a stamp by alignment and offset, with an optional rotation.
 */
namespace SourceCode.SmartObjects.Services.DocGen.Models
{
    internal class StampPosition
    {
        public Alignment alignment { get; set; }

        public Offset offset { get; set; }

        public int? rotation { get; set; }
    }
}
