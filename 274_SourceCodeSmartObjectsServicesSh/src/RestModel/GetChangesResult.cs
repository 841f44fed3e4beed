/*
 * Outcome of a get-changes call: the HTTP status and a list with one dictionary of values by name
 * for each change.
 */
using System.Collections.Generic;
using System.Net;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.RestModel
{
    public class GetChangesResult
    {
        public HttpStatusCode ResponseStatus { get; set; }
        public List<IDictionary<string, object>> ResponseContent { get; set; }
    }
}
