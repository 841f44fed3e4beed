/*
 * Exposes a "Service" service object with two operations, a keyword search and a storage quota
 * read, and describes its schema. DescribeSchema adds four properties and describes both methods,
 * binding each by reflection to Search or GetQuota on this class. At run time both methods call
 * the cloud client and treat only 200 OK as success. On success the helper turns the response into
 * a result table; on any other status the response goes to MapErrorMessage. Search also takes
 * paging from the injected service package and then sets the assembly's handled-paging flag.
 */
using System;
using System.Net;
using SourceCode.Logging;
using System.Reflection;
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Common.Extensions;
using System.Collections.Generic;
using RestSharp;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Constants;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Properties;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Utilities;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers.Interfaces;

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.ServiceObjects
{
    /// <summary>
    /// Each public operation builds and returns its own result package from the factory; the
    /// injected package only supplies paging values to Search.
    /// </summary>
    public class ServiceServiceObject : FileMetadataServiceObject, IDescribableServiceObject
    {
        #region Fields

        /// <summary>
        /// Receives the handled-paging flag after a successful Search.
        /// </summary>
        private readonly IServiceAssemblyBase _serviceAssemblyBase;
        /// <summary>
        /// Source of PageNumber and PageSize for Search; results are never written here.
        /// </summary>
        private readonly IServicePackage _servicePackage;
        /// <summary>
        /// Creates a fresh result package for every Search and GetQuota call.
        /// </summary>
        private readonly IServicePackageWrapperFactory _servicePackageWrapperFactory;
        private readonly IEndpointFormatter _endpointFormatter;
        private readonly IServiceObjectHelper _serviceObjectHelper;
        /// <summary>
        /// Shared client whose paging options are chained just before each Search request.
        /// </summary>
        private readonly ICloudElementsClient _cloudElementsClient;

        #endregion

        #region Constructors

        public ServiceServiceObject(IServicePackageWrapperFactory servicePackageWrapperFactory, IEndpointFormatter endpointFormatter, IServiceObjectHelper serviceObjectHelper, ICloudElementsClient cloudElementsClient, IServiceAssemblyBase serviceAssemblyBase, IServicePackage servicePackage)
            : base(endpointFormatter)
        {
            _serviceAssemblyBase = serviceAssemblyBase;
            _servicePackage = servicePackage;
            _servicePackageWrapperFactory = servicePackageWrapperFactory;
            _endpointFormatter = endpointFormatter;
            _serviceObjectHelper = serviceObjectHelper;
            _cloudElementsClient = cloudElementsClient;
        }

        #endregion

        #region [Public Methods]

        /// <summary>
        /// Describes the schema.
        /// </summary>
        /// <returns>SourceCode.SmartObjects.Services.ServiceSDK.Objects.ServiceObject.</returns>
        public ServiceObject DescribeSchema()
        {
            // The type is passed down so each described method can be bound by reflection to the
            // matching public method here.
            var type = typeof(ServiceServiceObject);
            // All four added properties use AddSoProperty's default Text type, and each is named
            // with the system-name prefix.
            var serviceObject = DescribeSchema(Resources.ServiceObjectNameService, Resources.ServiceObjectDisplayNameService, type)
                .AddSoProperty("Keywords".ToK2SystemName(), Resources.PropertyDisplayNameKeywords)
                .AddSoProperty("Shared".ToK2SystemName(), "Shared")
                .AddSoProperty("Total".ToK2SystemName(), "Total")
                .AddSoProperty("Used".ToK2SystemName(), "Used");

            // Both methods are added to the same service object that the properties were added to.
            DescribeMethodSearch(serviceObject, type);
            DescribeMethodGetQuota(serviceObject, type);

            return serviceObject;
        }

        /// <summary>
        /// Search folders and files with specific search parameters
        /// GET /folders/search
        /// GET /files/search
        /// </summary>
        public IServicePackage Search()
        {
            // A null, empty or whitespace Path passes through unchanged; otherwise a slash is
            // prepended when missing, so "docs/a" becomes "/docs/a" and "/docs" stays as it is.
            var path = Path != null && Path.Trim().Length > 0 ? Path.FixStartSlash() : Path;

            var package = _servicePackageWrapperFactory.Create();
            // Paging values come from the incoming service package and are set on the client
            // before Search runs.
            var response = _cloudElementsClient.WithPageNumber(_servicePackage.PageNumber)
                .WithPageSize(_servicePackage.PageSize)
                .Search(path, Keywords);
            // Only 200 OK counts as success; any other status, other 2xx codes included, goes to
            // MapErrorMessage under the name "Search".
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // Deserializes a list of ServiceServiceObject, one per returned item, which
                // becomes the rows of the result table.
                var files = _serviceObjectHelper.DeserializeResponseForList<ServiceServiceObject>(response);
                package.ResultTable = _serviceObjectHelper.ConvertServiceObjectToDataTable(files, true);
                // Runs only on success. The flag is true when the request carried a page number or
                // a page size above zero.
                _serviceAssemblyBase.SetHandledPagingFlag();
                package.IsSuccessful = true;
            }
            else package = MapErrorMessage(package, "Search", response);

            return package;
        }

        /// <summary>
        /// Gets info about quota - used and total storage sizes
        /// GET /storages
        /// </summary>
        public IServicePackage GetQuota()
        {
            // GetQuota takes no inputs and no paging; the package is filled only from the storage
            // response.
            var package = _servicePackageWrapperFactory.Create();

            var response = _cloudElementsClient.GetStorage();

            // Any status other than 200 OK is mapped under the name "GetQuota".
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // This is a service object that has all the attributes CALRELIO will expect.
                var section = _serviceObjectHelper.DeserializeResponse<ServiceServiceObject>(this, response);
                package.ResultTable =
                    _serviceObjectHelper.ConvertServiceObjectToDataTable(section);
                package.IsSuccessful = true;
            }
            else package = MapErrorMessage(package, "GetQuota", response);

            // Returns either the filled result package or whatever MapErrorMessage produced.
            return package;
        }

        #endregion

        #region [Internal Methods - For Unit Testing]

        /// <summary>
        /// Describes the Search method.
        /// </summary>
        /// <param name="so">so.</param>
        /// <param name="type">type.</param>
        /// <exception cref="System.ArgumentNullException">
        /// so
        /// or
        /// type
        /// </exception>
        internal void DescribeMethodSearch(ServiceObject so, Type type)
        {
            // Both arguments are required; null throws ArgumentNullException naming so or type.
            so.CheckNull(nameof(so));
            type.CheckNull(nameof(type));

            // Described as a List method; the display name doubles as the description.
            var method = SoFactory.CreateMethod("Search".ToK2SystemName(), Resources.MethodDisplayNameSearch,
                MethodType.List, Resources.MethodDisplayNameSearch);

            // Lookup is by name only; more than one public overload named Search would make
            // GetMethod throw AmbiguousMatchException.
            var dotNetMethod = type.GetMethod("Search");
            method.AddResolvedMethod(dotNetMethod);

            // Path and Keywords are the inputs, each passed false. The return columns are the
            // shared file-metadata set, which Search reads from its own Path and Keywords.
            so.Methods.Create(method)
                .AddInput("Path".ToK2SystemName(), false)
                .AddInput("Keywords".ToK2SystemName(), false)
                .AddFileMetadataReturnProperties();
        }

        internal void DescribeMethodGetQuota(ServiceObject so, Type type)
        {
            // Same null guards as DescribeMethodSearch.
            so.CheckNull(nameof(so));
            type.CheckNull(nameof(type));

            // Described as a Read method, since the quota is a single record.
            var method = SoFactory.CreateMethod("GetQuota".ToK2SystemName(), Resources.MethodDisplayNameGetQuota, MethodType.Read, Resources.MethodDisplayNameGetQuota);

            var dotNetMethod = type.GetMethod("GetQuota");
            method.AddResolvedMethod(dotNetMethod);

            // Only these three return properties are described; GetQuota fills them by
            // deserializing the storage response into this instance.
            so.Methods.Create(method)
                .AddReturn("Shared".ToK2SystemName())
                .AddReturn("Total".ToK2SystemName())
                .AddReturn("Used".ToK2SystemName());
        }

        #endregion

        #region [Public Properties]

        /// <summary>
        /// Search input, passed to the client as given.
        /// </summary>
        public string Keywords { get; set; }

        /// <summary>
        /// Shared, Total and Used are filled from the storage response by GetQuota.
        /// </summary>
        public long Shared { get; set; }

        public long Total { get; set; }

        public long Used { get; set; }

        #endregion
    }
}
