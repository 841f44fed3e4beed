/*
 * Selects the files and pages a stamp applies to, both given as strings.
 */
namespace SourceCode.SmartObjects.Services.DocGen.Models
{
    internal class StampTarget
    {
        public string files { get; set; }

        public string pages { get; set; }
    }
}
