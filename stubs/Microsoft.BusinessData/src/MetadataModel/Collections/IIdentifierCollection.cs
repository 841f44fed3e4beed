// Stand-in for SharePoint Server's business data connectivity object model (Microsoft.BusinessData;
// no registry serves it, and SharePoint is a host program these machines lack): only the members
// the SharePoint parts call.
using System.Collections.Generic;

namespace Microsoft.BusinessData.MetadataModel.Collections
{
    /// <summary>
    /// The identifiers of an external content type, in order.
    /// </summary>
    public interface IIdentifierCollection : IEnumerable<IIdentifier>
    {
        IIdentifier this[int index] { get; }
    }
}
