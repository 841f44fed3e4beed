using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SourceCode.SmartObjects.Services.DocuSign.Data;
using SourceCode.SmartObjects.Services.DocuSign.Extensions;
using SourceCode.SmartObjects.Services.DocuSign.Interfaces;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using ServiceObject = SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject;

namespace SourceCode.SmartObjects.Services.DocuSign.ServiceObjects
{
    internal abstract class BaseServiceObject : IExecute
    {
        private readonly ServiceObject _svcServiceObject;
        private readonly IDsContext _dsSettings;

        private DsClient _dsClient;
        private DataTable _resultTable;

        public abstract DataTable Execute();

        internal BaseServiceObject(ServiceObject svcObject, IDsContext dsSettings)
        {
            _svcServiceObject = svcObject;
            _dsSettings = dsSettings;
            // The platform places the executing method first in the Methods collection, so index 0
            // identifies the current call.
            ServiceMethodName = svcObject.Methods[0].Name;
        }


        /// <summary>
        /// Returns the service object values.
        /// </summary>
        protected ServiceObject ServiceObject => _svcServiceObject;

        /// <summary>
        /// Gets the settings.
        /// </summary>
        protected IDsContext Settings => _dsSettings;

        /// <summary>
        /// Returns a dictionary of the name and values of all the service object 
        /// properties that have been set.
        /// </summary>
        protected Dictionary<string, object> Properties => _svcServiceObject
            .Properties
            .Where(property => property.Value != null && !string.IsNullOrEmpty(property.Value.ToString().Trim()))
            .ToDictionary(property => property.Name, property => property.Value);

        /// <summary>
        /// Gets a dictionary of the name and values of all the service object
        /// method parameters that have been set.
        /// </summary>
        protected Dictionary<string, object> Parameters => _svcServiceObject
            .Methods[0] //Value 0 is the current executing method.
            .MethodParameters
            .Where(parameter =>  parameter.Value != null && !string.IsNullOrEmpty(parameter.Value.ToString()))
            .ToDictionary(parameter => parameter.Name, parameter => parameter.Value);

        /// <summary>
        /// Returns the service object method being executed.
        /// </summary>
        protected string ServiceMethodName { get; private set; }


        /// <summary>
        /// Gets the result table that will be used to return the result of the service object.
        /// </summary>
        protected DataTable ResultTable => _resultTable ?? (_resultTable = _svcServiceObject.Properties.ToTable());

        /// <summary>
        /// Gets the DocuSign REST client that will be used to get the data.
        /// </summary>
        protected DsClient DsClient => _dsClient ?? (_dsClient = new DsClient(Settings));


        /// <summary>
        /// Converts the timestamp returned by REST API to local DateTime.
        /// </summary>
        /// <param name="unixDate">The date to convert.</param>
        /// <returns>The converted date and time.</returns>
        protected DateTime ConvertToLocalTime(long unixDate)
        {
            // The epoch is marked UTC so that ToLocalTime applies the machine's offset correctly.
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The input is in seconds, so it is scaled to milliseconds; e.g. 86400 gives 2 January
            // 1970 UTC before conversion to local time.
            return epoch.AddMilliseconds(unixDate * 1000).ToLocalTime();
        }
    }
}
