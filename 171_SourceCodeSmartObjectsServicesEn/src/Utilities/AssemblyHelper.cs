/*
 * Finds, by reflection, the concrete types in the executing assembly that implement
 * IDescribableServiceObject.
 */
using System;
using System.Linq;
using System.Reflection;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.ServiceObjects;

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Utilities
{
    
    internal class AssemblyHelper : IAssemblyHelper
    {
        public Type[] GetDescribableServiceObjectTypes()
        {
            var types = Assembly.GetExecutingAssembly().GetTypes();
            // Interfaces and abstract types are filtered out, so the array holds only types that
            // can be instantiated.
            return types?.Where(t => typeof(IDescribableServiceObject).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract).ToArray();
        }
    }
}
