// Stand-in for SharePoint Server's business data connectivity object model (Microsoft.BusinessData;
// no registry serves it, and SharePoint is a host program these machines lack): only the members
// the SharePoint parts call.
using System.Collections.Generic;
using Microsoft.BusinessData.MetadataModel.Collections;

namespace Microsoft.BusinessData.MetadataModel
{
    /// <summary>
    /// An external content type: its identifiers, method instances and the views they return.
    /// </summary>
    public interface IEntity
    {
        IIdentifierCollection GetIdentifiers();

        IDictionary<string, IMethodInstance> GetMethodInstances(MethodInstanceType methodInstanceType);

        IView GetCreatorView(string methodInstanceName);

        IView GetUpdaterView(string methodInstanceName);

        IView GetSpecificFinderView(string specificFinderName);
    }
}
