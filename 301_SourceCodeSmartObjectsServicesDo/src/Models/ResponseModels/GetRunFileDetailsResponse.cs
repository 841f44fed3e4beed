/*
 * Details of one run file: its name, a nullable replaceable flag and its links.
 */
namespace SourceCode.SmartObjects.Services.DocGen.Models.ResponseModels
{
    internal class GetRunFileDetailsResponse
    {
        public string fileName { get; set; }

        public bool? replaceable { get; set; }

        public GetRunFileDetailsLinks links { get; set; }
    }
}
