/*
 * Result of starting a run: its runId plus links.
 */
namespace SourceCode.SmartObjects.Services.DocGen.Models.ResponseModels
{
    internal class RunDdpResponse
    {
        public string runId { get; set; }

        public RunDdpResponseLinks links { get; set; }
    }
}
