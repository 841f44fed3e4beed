// Stand-in for SharePoint Server's business data connectivity object model (Microsoft.BusinessData;
// no registry serves it, and SharePoint is a host program these machines lack): only the members
// the SharePoint parts call.
using System.Collections.Generic;

namespace Microsoft.BusinessData.MetadataModel
{
    /// <summary>
    /// The fields a method instance reads or writes.
    /// </summary>
    public interface IView
    {
        IEnumerable<IField> Fields { get; }
    }
}
