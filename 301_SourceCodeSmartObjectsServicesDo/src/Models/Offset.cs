/*
 * Stamp offset; vertical is nullable, but horizontal is a plain int that is 0 when unset.
 */
namespace SourceCode.SmartObjects.Services.DocGen.Models
{
    internal class Offset
    {
        public int? vertical { get; set; }

        public int horizontal { get; set; }
    }
}
