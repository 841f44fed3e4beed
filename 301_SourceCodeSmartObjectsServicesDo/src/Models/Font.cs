/*
 * Font settings for a PdfStamp; size is a plain int, so an unset size is 0.
 */
namespace SourceCode.SmartObjects.Services.DocGen.Models
{
    internal class Font
    {
        public string typeFace { get; set; }

        public int size { get; set; }

        public string color { get; set; }

        public string styles { get; set; }
    }
}
