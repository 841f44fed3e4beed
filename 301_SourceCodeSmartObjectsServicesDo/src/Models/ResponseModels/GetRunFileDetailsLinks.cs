/*
 * Two Link entries for a run file: the file itself and self.
 */
namespace SourceCode.SmartObjects.Services.DocGen.Models.ResponseModels
{
    internal class GetRunFileDetailsLinks
    {
        public Link file { get; set; }

        public Link self { get; set; }
    }
}
