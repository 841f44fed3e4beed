/*
 * Links model for a run's files: an item list plus a self link.
 */
namespace SourceCode.SmartObjects.Services.DocGen.Models.ResponseModels
{
    using System.Collections.Generic;

    internal class GetRunFilesResponseLinks
    {
        public IEnumerable<Link> item { get; set; }

        public Link self { get; set; }
    }
}
