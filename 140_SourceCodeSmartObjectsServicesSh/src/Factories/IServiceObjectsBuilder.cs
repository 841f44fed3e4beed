/*
 * Contract with one method that returns a list of built service objects.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.SharePoint.Factories
{
    interface IServiceObjectsBuilder
    {
        IList<ServiceObject> CreateServiceObjects();
    }
}
