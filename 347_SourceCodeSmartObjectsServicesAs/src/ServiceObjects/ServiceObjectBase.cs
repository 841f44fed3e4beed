/*
 * Holds the shared state for a service object implementation: the ServiceObject whose property and
 * method values the host has filled in, the service context, and two marshalling interfaces, all
 * fixed at construction. Subclasses read these through protected properties and implement Execute.
 * Execute returns ResultTable, which is built from the object's properties on its first read and
 * then reused.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.SmartObjects.Services.AssureSign.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.SmartObjects.Services.AssureSign.ServiceObjects
{
    abstract class ServiceObjectBase
    {
        #region Fields

        private readonly ServiceObject _svcServiceObject;
        private IServiceContext _settings;
        /// <summary>
        /// Cached result table; it stays null until ResultTable is first read.
        /// </summary>
        private DataTable _resultTable;
        private IServiceMarshalling _serviceMarshalling;
        private IServerMarshaling _serverMarshalling;

        #endregion Fields

        #region Constructors

        internal ServiceObjectBase(ServiceObject svcServiceObject, IServiceContext settings, IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshalling)
        {
            _svcServiceObject = svcServiceObject;
            _settings = settings;
            _serviceMarshalling = serviceMarshalling;
            _serverMarshalling = serverMarshalling;

            // Only the first entry in Methods is read, so the object passed in is expected to
            // carry the method being called, and it must contain at least one method.
            ServiceMethodName = _svcServiceObject.Methods[0].Name;
        }

        #endregion Constructors

        #region Properties

        protected ServiceObject ServiceObject { get { return _svcServiceObject; } }

        protected IServiceContext Settings { get { return _settings; } }

        protected IServiceMarshalling ServiceMarshalling { get { return _serviceMarshalling; } }

        protected IServerMarshaling ServerMarshalling { get { return _serverMarshalling; } }

        /// <summary>
        /// Rebuilt on every read. Properties whose value is null or only whitespace are dropped, so
        /// a value of "  " counts as unset. ToDictionary throws if two remaining properties share a
        /// name.
        /// </summary>
        protected Dictionary<string, object> Properties
        {
            get
            {
                return _svcServiceObject.Properties
                    .Where(property => property.Value != null && !string.IsNullOrEmpty(property.Value.ToString().Trim()))
                    .ToDictionary(property => property.Name, property => property.Value);
            }
        }

        protected string ServiceMethodName { get; private set; }

        /// <summary>
        /// Built from the properties on the first read and cached. Later reads return the same
        /// table, so rows added to it stay in place.
        /// </summary>
        protected DataTable ResultTable { get { return _resultTable == null ? _resultTable = _svcServiceObject.Properties.ToTable() : _resultTable; } }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Executes the logic that complies to the behavior described by the service object,
        /// and returns a DataTable that matches the service object schema when successfully completed;
        /// Otherwise, it throws an exception to indicate a problem.
        /// </summary>
        /// <returns>Returns the service object result in a DataTable.</returns>
        public abstract DataTable Execute();

        #endregion Methods
    }
}
