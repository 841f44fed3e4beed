/*
 * Contract for building service objects: create the list, then add properties and methods to each
 * object.
 */
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.SharePoint.Factories
{
    interface IServiceObjectBuilder
    {
        IList<ServiceObject> CreateServiceObjects();
        void AddProperties(ServiceObject serviceObject);
        void AddMethods(ServiceObject serviceObject);
    }
}
