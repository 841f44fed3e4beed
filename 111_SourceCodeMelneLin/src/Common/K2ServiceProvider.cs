using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;

namespace SourceCode.MelneLin.Common
{
    /// <summary>
    /// The studio's service container. Besides serving the shell, it copies its services into a designer's loader
    /// host when a project item is opened, and takes them out again when it closes.
    /// </summary>
    public class K2ServiceProvider : ServiceContainer
    {
        private readonly List<Type> _serviceTypes = new List<Type>();

        public override void AddService(Type serviceType, object serviceInstance, bool promote)
        {
            base.AddService(serviceType, serviceInstance, promote);
            if (!_serviceTypes.Contains(serviceType)) _serviceTypes.Add(serviceType);
        }

        public override void AddService(Type serviceType, ServiceCreatorCallback callback, bool promote)
        {
            base.AddService(serviceType, callback, promote);
            if (!_serviceTypes.Contains(serviceType)) _serviceTypes.Add(serviceType);
        }

        public override void RemoveService(Type serviceType, bool promote)
        {
            base.RemoveService(serviceType, promote);
            _serviceTypes.Remove(serviceType);
        }

        /// <summary>
        /// Adds every service of the studio to the loader host that the host does not hold yet.
        /// </summary>
        public void Prepare(IDesignerLoaderHost loaderHost)
        {
            foreach (Type serviceType in _serviceTypes)
            {
                if (loaderHost.GetService(serviceType) == null)
                    loaderHost.AddService(serviceType, GetService(serviceType));
            }
        }

        /// <summary>
        /// Takes the studio's services out of the loader host again.
        /// </summary>
        public void UnloadServices(IDesignerLoaderHost loaderHost)
        {
            foreach (Type serviceType in _serviceTypes)
            {
                try { loaderHost.RemoveService(serviceType); }
                catch (Exception) { }
            }
        }
    }
}
