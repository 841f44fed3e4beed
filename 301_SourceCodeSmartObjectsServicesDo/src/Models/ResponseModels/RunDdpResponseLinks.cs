/*
 * Holds only the self link returned with RunDdpResponse.
 */
namespace SourceCode.SmartObjects.Services.DocGen.Models.ResponseModels
{
    internal class RunDdpResponseLinks
    {
        public Link self { get; set; }
    }
}
