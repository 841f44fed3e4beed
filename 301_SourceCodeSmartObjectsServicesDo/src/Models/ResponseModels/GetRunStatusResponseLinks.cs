/*
 * Links returned with a run status: files, redirect and self.
 */
namespace SourceCode.SmartObjects.Services.DocGen.Models.ResponseModels
{
    internal class GetRunStatusResponseLinks
    {
        public Link files { get; set; }

        public Link redirect { get; set; }

        public Link self { get; set; }
    }
}
