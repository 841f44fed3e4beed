/*
 * A REST request whose body is built from a list of parts separated by Boundary.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.DocuSign.Interfaces
{
    public interface IMultipartRestRequest : IRestRequest
    {
        string Boundary { get; set; }
        List<IMultipartContent> Parts { get; set; }
    }
}
