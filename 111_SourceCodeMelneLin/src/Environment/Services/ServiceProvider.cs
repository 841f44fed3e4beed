/*
 * Collects services by type before a designer loader host exists and answers lookups from that
 * store. Prepare later copies them into the host's service container. Only services added before
 * Prepare reach the host.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;

namespace SourceCode.MelneLin.Environment.Services
{
    //The service needs to implement IServiceProvider if it needs to live in the Studio.

    public class ServiceProvider : IServiceProvider
    {
        #region Members

        Dictionary<Type, object> _services = new Dictionary<Type, object>();

        #endregion

        #region DoProvideService

        /// <summary>
        /// The first registration for a type wins; a later one with the same type is dropped
        /// without error.
        /// </summary>
        public void AddService(Type serviceType, object service)
        {
            if (!_services.ContainsKey(serviceType))
                _services.Add(serviceType, service);
        }

        /// <summary>
        /// loaderHost must also be an IServiceContainer. A failed cast or a rejected add, such as a
        /// type the container already holds, is swallowed per service, so the rest are still
        /// copied.
        /// </summary>
        public void Prepare(IDesignerLoaderHost loaderHost)
        {
            foreach (Type service in _services.Keys)
            {
                try { ((IServiceContainer)loaderHost).AddService(service, _services[service]); }
                catch { }
            }
            
        }

        #endregion

        #region IServiceProvider Members

        public object GetService(Type serviceType)
        {
            object result;
            // An unregistered type returns null, because TryGetValue leaves result at its default.
            _services.TryGetValue(serviceType, out result);
            return result;
        }

        #endregion
    }
}
