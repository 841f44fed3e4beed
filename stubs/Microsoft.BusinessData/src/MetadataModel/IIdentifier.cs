// Stand-in for SharePoint Server's business data connectivity object model (Microsoft.BusinessData;
// no registry serves it, and SharePoint is a host program these machines lack): only the members
// the SharePoint parts call.
using System;

namespace Microsoft.BusinessData.MetadataModel
{
    /// <summary>
    /// An identifier of an external content type and the .NET type of its values.
    /// </summary>
    public interface IIdentifier
    {
        string Name { get; }

        Type IdentifierType { get; }
    }
}
