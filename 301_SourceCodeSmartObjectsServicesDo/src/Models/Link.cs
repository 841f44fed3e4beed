/*
 * A titled href, used by the run-file response link groups.
 */
namespace SourceCode.SmartObjects.Services.DocGen.Models
{
    internal class Link
    {
        public string title { get; set; }

        public string href { get; set; }
    }
}
