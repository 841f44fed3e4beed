/*
 * Resolves a service object from its runtime type through the SimpleInjector container given at
 * construction.
 */
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.ServiceObjects;
using SimpleInjector;
using System;

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Utilities
{
   
    internal class ContainerHelper : IContainerHelper
    {
        private readonly Container _container;
        public ContainerHelper(Container container)
        {
            _container = container;
        }
        public IDescribableServiceObject GetDescribableServiceObject(Type type)
        {
            // The as cast returns null instead of throwing when the resolved instance does not
            // implement IDescribableServiceObject.
            return _container.GetInstance(type) as IDescribableServiceObject;
        }
    }
}
