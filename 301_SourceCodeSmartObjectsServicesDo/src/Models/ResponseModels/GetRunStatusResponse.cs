/*
 * Status of a run, holding status text, progress, message, error id, related links, file details
 * and a string-keyed data dictionary.
 */
namespace SourceCode.SmartObjects.Services.DocGen.Models.ResponseModels
{
    using System.Collections.Generic;

    internal class GetRunStatusResponse
    {
        public string status { get; set; }

        public double progress { get; set; }

        public string message { get; set; }

        public string errorId { get; set; }

        public GetRunStatusResponseLinks links { get; set; }

        public IEnumerable<GetRunFileDetailsResponse> files { get; set; }

        public Dictionary<string, string> data { get; set; }
    }
}
