/*
 * Holds a run id and the link set returned when a run continues.
 */
namespace SourceCode.SmartObjects.Services.DocGen.Models.ResponseModels
{
    internal class ContinueRunResponse
    {
        public string runId { get; set; }

        public RunDdpResponseLinks links { get; set; }
    }
}
