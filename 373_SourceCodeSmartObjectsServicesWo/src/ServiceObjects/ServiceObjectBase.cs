using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace SourceCode.SmartObjects.Services.WorkflowImporter.ServiceObjects
{
    /// <summary>
    /// Represents a service object base.
    /// </summary>
    public abstract class ServiceObjectBase
    {
        #region Fields

        private readonly ServiceObject _svcServiceObject;
        private DataTable _resultTable;
        private IServiceMarshalling _serviceMarshalling;
        private IServerMarshaling _serverMarshalling;

        #endregion

        #region Properties
        /// <summary>
        /// Gets the background service object SDK object.
        /// </summary>
        protected ServiceObject ServiceObject
        {
            get { return _svcServiceObject; }
        }

        protected IServiceMarshalling ServiceMarshalling
        {
            get { return _serviceMarshalling; }
        }

        protected IServerMarshaling ServerMarshalling
        {
            get { return _serverMarshalling; }
        }

        /// <summary>
        /// Gets the collection of executing method properties.
        /// </summary>
        protected Dictionary<string, object> Properties
        {
            get
            {
                // Recomputed on every access; properties that are null or whitespace-only are left
                // out, so a key being present means a non-blank value.
                return _svcServiceObject.Properties.Where(property => property.Value != null && !string.IsNullOrEmpty(property.Value.ToString().Trim())).ToDictionary(property => property.Name, property => property.Value);
            }
        }

        /// <summary>
        /// Gets the name of the currently executed method.
        /// </summary>
        protected string ServiceMethodName { get; private set; }

        /// <summary>
        /// Gets the result data table for the executing method.
        /// </summary>
        protected DataTable ResultTable
        {
            get
            {
                // Created lazily from the property definitions, so its columns match the property
                // names used to fill rows, and later calls get the same table.
                if (_resultTable == null)
                    _resultTable = _svcServiceObject.Properties.ToTable();

                return _resultTable;
            }
        }

        #endregion

        #region Methods

        public ServiceObjectBase(ServiceObject svcServiceObject, IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshalling)
        {
            _svcServiceObject = svcServiceObject;
            _serviceMarshalling = serviceMarshalling;
            _serverMarshalling = serverMarshalling;
            // Only the first method in the object is treated as the one being executed.
            this.ServiceMethodName = _svcServiceObject.Methods[0].Name;
        }

        /// <summary>
        /// Executes the method and returns the result in the form of a data table.
        /// </summary>
        /// <returns>The result data table.</returns>
        public abstract DataTable Execute();

        #endregion
    }
}
