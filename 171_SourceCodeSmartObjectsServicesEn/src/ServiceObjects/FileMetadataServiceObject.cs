using System;
using System.Threading;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Properties;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers.Interfaces;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using Tuple = System.Tuple;
using ValueTuple = SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Utilities.ValueTuple;
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Utilities;
using RestSharp;
using Newtonsoft.Json.Linq;

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.ServiceObjects
{
    /// <summary>
    /// Base class for a File Storage endpoint leverage from the SDK
    /// </summary>
    public abstract class FileMetadataServiceObject
    {
        #region private variables
        private readonly IEndpointFormatter _endpointFormatter;
        private object _tags;
        private readonly Lazy<ErrorMessageMapper> _errorMessageMapper;

        #endregion

        #region constructor

        protected FileMetadataServiceObject(IEndpointFormatter endpointFormatter)
        {
            _endpointFormatter = endpointFormatter;
            // The mapper is built once on first use through the virtual InitMappings, so derived
            // classes may add entries; ExecutionAndPublication stops concurrent calls from
            // building it twice.
            _errorMessageMapper = new Lazy<ErrorMessageMapper>(InitMappings, LazyThreadSafetyMode.ExecutionAndPublication);
        } 

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the path for the file or folder
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the size of file or folder
        /// </summary>
        public long? Size { get; set; }

        /// <summary>
        /// Gets or sets the parent folder Id for file or folder
        /// </summary>
        public string ParentFolderId { get; set; }

        /// <summary>
        /// Gets or sets the name of file or folder
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets modified date for file or folder
        /// </summary>
        public DateTime? ModifiedDate { get; set; }

        /// <summary>
        /// Gets or sets the id of file or folder
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the RefId of file or folder
        /// </summary>
        public string RefId { get; set; }


        /// <summary>
        /// Gets or sets whether this is a directory
        /// </summary>
        public bool Directory { get; set; }

        /// <summary>
        /// Gets or sets the file properties
        /// </summary>
        public object Properties { get; set; }

        /// <summary>
        /// Gets or sets the tags separated by comma
        /// </summary>
        public object Tags
        {
            get => _tags;
            set
            {
                // A JSON array arriving from deserialization is stored as a comma-separated
                // string, while a string arriving from platform input is stored as an array, so
                // the stored type depends on the source.
                if (value != null && value.GetType() == typeof(JArray))
                {
                    var jArray = (JArray)value;
                    _tags = jArray.ToTagsString();
                }
                else
                {
                    // A non-null value that is neither a JArray nor a string throws
                    // InvalidCastException here.
                    _tags = ((string)value)?.ToTagsArray();
                }
            }
        }

        #endregion

        #region Method

        /// <summary>
        /// Describes the service object schema with the file metadata properties
        /// </summary>
        /// <param name="name">The service object name</param>
        /// <param name="displayName">The service object display name</param>
        /// <param name="type">The type to resolve, if any</param>
        /// <returns>The described service object</returns>
        protected ServiceObject DescribeSchema(string name, string displayName, Type type)
        {
            name.CheckString(nameof(name));
            displayName.CheckString(nameof(displayName));
            // A resolved type can only be added with a formatter, so the misconfiguration is
            // caught before any schema is built.
            if (type != null && null == _endpointFormatter)
            {
                throw new InvalidOperationException(Resources.ErrorMisconfiguredBroker);
            }

            // Property system names must match those produced by ToK2SystemName in the DataTable
            // conversion, or columns will not line up with schema properties.
            var so = SoFactory.CreateServiceObject(name, displayName, true)
                .AddSoProperty("Id".ToK2SystemName(), "Id")
                .AddSoProperty("RefId".ToK2SystemName(), "RefId")
                .AddSoProperty("Directory".ToK2SystemName(), "Directory", type: SoType.YesNo)
                .AddSoProperty("Properties".ToK2SystemName(), "Properties", type: SoType.Text)
                .AddSoProperty("Tags".ToK2SystemName(), "Tags", type: SoType.Text)
                .AddSoProperty("Path".ToK2SystemName(), "Path", type: SoType.Text)
                .AddSoProperty("Size".ToK2SystemName(), "Size", type: SoType.Number)
                .AddSoProperty("ParentFolderId".ToK2SystemName(), Resources.PropertyDisplayNameParentFolderId)
                .AddSoProperty("Name".ToK2SystemName(), "Name", type: SoType.Text)
                .AddSoProperty("ModifiedDate".ToK2SystemName(), Resources.PropertyDisplayNameModifiedDate, type: SoType.DateTime);

            if (type != null)
                so.AddResolvedType(_endpointFormatter, type);
            return so;
        }
        #endregion

        #region Mapping Helper

        internal virtual ErrorMessageMapper InitMappings()
        {
            return new ErrorMessageMapper();
        }

        internal IServicePackage MapErrorMessage(IServicePackage servicePackage, string endpoint, IRestResponse response)
        {
            // The package is always marked as failed, whichever branch follows, including when a
            // callback handles it.
            servicePackage.IsSuccessful = false;
            // Lookup is keyed on status code, endpoint and exact response body together, so any
            // change in the body text misses the mapping and the raw content is reported instead.
            if (_errorMessageMapper.Value.TryGetValue(Tuple.Create(response.StatusCode, endpoint, response.Content), out ValueTuple valueTuple))
            {
                if (valueTuple.Callback != null)
                    return valueTuple.Callback.Invoke(servicePackage, response);
                servicePackage.ServiceMessages.Add(valueTuple.NewMessage, MessageSeverity.Error);
            }
            else
            {
                servicePackage.ServiceMessages.Add(response.Content, MessageSeverity.Error);
            }

            return servicePackage;
        } 
        #endregion
    }
}
