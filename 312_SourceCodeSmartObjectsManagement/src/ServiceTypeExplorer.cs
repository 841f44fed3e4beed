/*
 * Exposes the server's service types through a collection created on first access with this
 * explorer as its parent, then reused; ContainedList gives null.
 */
using System.Collections;
using SourceCode.SmartObjects.Management.BaseClasses;

namespace SourceCode.SmartObjects.Management
{
    /// <summary>
    /// The service types installed on a server.
    /// </summary>
    public class ServiceTypeExplorer : BaseContainer
    {
        private ServiceTypeCollection _serviceTypes;

        internal ServiceTypeExplorer()
        {
        }

        public ServiceTypeCollection ServiceTypes
        {
            get
            {
                // Created on the first read only; later reads get the same collection.
                if (_serviceTypes == null)
                    _serviceTypes = new ServiceTypeCollection(this);
                return _serviceTypes;
            }
        }

        protected internal override IEnumerable ContainedList
        {
            get { return null; }
        }
    }
}
