/*
 * Vertical and horizontal alignment as free-form strings, used by StampPosition.
 */
namespace SourceCode.SmartObjects.Services.DocGen.Models
{
    internal class Alignment
    {
        public string vertical { get; set; }

        public string horizontal { get; set; }
    }
}
