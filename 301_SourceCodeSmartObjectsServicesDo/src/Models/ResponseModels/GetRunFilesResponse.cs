/*
 * Lists a run's files as GetRunFileDetailsResponse entries, with a link set for the list.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.DocGen.Models.ResponseModels
{
    internal class GetRunFilesResponse
    {
        public GetRunFilesResponseLinks links { get; set; }

        public IEnumerable<GetRunFileDetailsResponse> files { get; set; }
    }
}
