/*
 * Exposes file operations on cloud storage as a service object: get info, delete, move, update
 * tags, upload, copy and download. DescribeSchema builds the schema and binds each schema method
 * by reflection to the public method of the same name. The operations read their inputs from this
 * instance's properties, including the inherited Path and Tags. Each one validates those inputs,
 * calls ICloudElementsClient, and on a 200 response builds a ResultTable from the deserialized
 * reply; any other status goes through MapErrorMessage, which uses the mappings from InitMappings.
 * Download runs GetInfo first and writes the file content into the metadata row that GetInfo
 * returns.
 */
using System;
using System.Data;
using System.Net;
using SourceCode.Data.SmartObjectsClient;
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.ServiceObjects.Attributes;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Utilities;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using SourceCode.SmartObjects.Services.FeatureSettings.Repository;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.ServiceObjects;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers.Interfaces;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Utilities.Wrappers;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Properties;
using static SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Properties.Resources;
using Newtonsoft.Json.Linq;

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.ServiceObjects
{
    /// <summary>
    /// Represents a file in Cloud Storage which may be a Box, Google Drive or even OneDrive file.
    /// </summary>
    [Feature(ServiceObjectConstants.File)]
    [DisplayName(ServiceObjectConstants.FileDisplayName)]
    [Description(ServiceObjectConstants.FileDescription)]
    public class FileServiceObject : FileMetadataServiceObject, IDescribableServiceObject
    {
        #region Fields
        /// <summary>
        /// Supplies ServiceAuthentication. Its OAuthToken is validated before the calls in GetInfo,
        /// Delete, Move and UpdateTags. Its OAuthResourceId is resolved through _k2Data to an
        /// element id.
        /// </summary>
        private readonly IServiceConfiguration _serviceConfiguration;
        private readonly IServicePackage _servicePackage;
        /// <summary>
        /// Each public operation begins by calling Create on this factory. It returns that package,
        /// or the one MapErrorMessage derives from it.
        /// </summary>
        private readonly IServicePackageWrapperFactory _servicePackageWrapperFactory;
        private readonly IEndpointFormatter _endpointFormatter;
        private readonly IServiceObjectHelper _serviceObjectHelper;
        /// <summary>
        /// Issues the storage requests. Callers branch only on whether response.StatusCode is OK.
        /// </summary>
        private readonly ICloudElementsClient _cloudElementsClient;
        /// <summary>
        /// Resolves an OAuth resource id to an element id. UpdateTags compares the result with
        /// "box" and Upload compares it with "onedrivev2", both ignoring case.
        /// </summary>
        private readonly IK2Data _k2Data;
        #endregion

        #region Constructors
        /// <summary>
        /// Dependencies are stored without null checks. GetInfo, Delete, Move and UpdateTags test
        /// them at call time instead and throw InvalidOperationException. endpointFormatter is also
        /// handed to the base class.
        /// </summary>
        public FileServiceObject(IServiceConfiguration serviceConfiguration, IServicePackageWrapperFactory servicePackageWrapperFactory, IEndpointFormatter endpointFormatter, IServiceObjectHelper serviceObjectHelper, ICloudElementsClient cloudElementsClient, IServicePackage servicePackage, IK2Data k2Data) : base(endpointFormatter)
        {
            _serviceConfiguration = serviceConfiguration;
            _servicePackage = servicePackage;
            _servicePackageWrapperFactory = servicePackageWrapperFactory;
            _endpointFormatter = endpointFormatter;
            _serviceObjectHelper = serviceObjectHelper;
            _cloudElementsClient = cloudElementsClient;
            _k2Data = k2Data;
        }
        #endregion

        #region Service Object properties
        /// <summary>
        /// Upload reads the content of this value as bytes. Download does not set this property; it
        /// writes an XML string into the File column of the result row.
        /// </summary>
        [DisplayName(PropertyNameFile)]
        [PrimaryKey]
        public string File { get; set; }

        /// <summary>
        /// Input for Move and Copy, alongside DestinationPath.
        /// </summary>
        [DisplayName(PropertyNameSourcePath)]
        [PrimaryKey]
        public string SourcePath { get; set; }

        [DisplayName(PropertyNameDestinationPath)]
        [PrimaryKey]
        public string DestinationPath { get; set; }
        #endregion

        #region IDescribableServiceObject implementation.
        /// <summary>
        /// Generates Service Object schema and creates associated methods.
        /// </summary>
        /// <returns>Returns Service Object containing properties, methods, metadata, and schemas.</returns>
        /// <seealso cref="SourceCode.SmartObjects.Services.ServiceSDK.IServiceObject" />
        public ServiceObject DescribeSchema()
        {
            Type type = typeof(FileServiceObject);

            // File is declared with SoType.File and the two paths with SoType.Text. Every name
            // goes through ToK2SystemName, so it must match the names used for inputs in the
            // DescribeMethod helpers.
            var so = DescribeSchema(ServiceObjectNameFile, ServiceObjectDisplayNameFile, type)
                .AddSoProperty(nameof(File).ToK2SystemName(), nameof(File), null, SoType.File)
                .AddSoProperty(nameof(SourcePath).ToK2SystemName(), PropertyDisplayNameSourcePath, null, SoType.Text)
                .AddSoProperty(nameof(DestinationPath).ToK2SystemName(), PropertyDisplayNameDestinationPath, null, SoType.Text);

            // Seven methods are added. Renaming or overloading a public operation breaks its
            // binding, because each one is resolved with type.GetMethod by its bare name.
            DescribeMethodDelete(so, type);
            DescribeMethodGetInfo(so, type);
            DescribeMethodMove(so, type);
            DescribeMethodUpdateTags(so, type);
            DescribeMethodUpload(so, type);
            DescribeMethodCopy(so, type);
            DescribeMethodDownload(so, type);

            return so;
        }

        internal void DescribeMethodDelete(ServiceObject so, Type type)
        {
            so.CheckNull(nameof(so));
            type.CheckNull(nameof(type));

            // Every Describe helper follows this pattern: create the method under the system name,
            // resolve the CLR method of the same name, attach it, then add inputs, where true
            // marks an input as required.
            Method method = SoFactory.CreateMethod(nameof(Delete).ToK2SystemName(), MethodDisplayNameDelete, MethodType.Delete, MethodDisplayNameDelete);
            var resolvedMethod = type.GetMethod(nameof(Delete));
            Endpoints.Common.Extensions.MethodExtensions.AddResolvedMethod(method, resolvedMethod);
            // Path is the only input, and no return properties are added, because Delete only sets
            // IsSuccessful and produces no ResultTable.
            _ = so.Methods.Create(method).AddInput(nameof(Path).ToK2SystemName(), true);
        }

        internal void DescribeMethodGetInfo(ServiceObject so, Type type)
        {
            so.CheckNull(nameof(so));
            type.CheckNull(nameof(type));

            Method method = SoFactory.CreateMethod(nameof(GetInfo).ToK2SystemName(), MethodDisplayNameGetInfo, MethodType.Read, MethodDisplayNameGetInfo);
            var resolvedMethod = type.GetMethod(nameof(GetInfo));
            Endpoints.Common.Extensions.MethodExtensions.AddResolvedMethod(method, resolvedMethod);
            // The metadata return properties correspond to the columns that
            // ConvertServiceObjectToDataTable fills after a successful call.
            _ = so.Methods.Create(method)
                .AddInput(nameof(Path).ToK2SystemName(), true)
                .AddFileMetadataReturnProperties();
        }

        internal void DescribeMethodMove(ServiceObject so, Type type)
        {
            so.CheckNull(nameof(so));
            type.CheckNull(nameof(type));

            // Move is declared as an Update. Both paths are required, matching the empty-value
            // checks inside Move.
            Method method = SoFactory.CreateMethod(nameof(Move).ToK2SystemName(), MethodDisplayNameMove, MethodType.Update, MethodDisplayNameMove);
            var resolvedMethod = type.GetMethod(nameof(Move));
            Endpoints.Common.Extensions.MethodExtensions.AddResolvedMethod(method, resolvedMethod);
            _ = so.Methods.Create(method)
                .AddInput(nameof(SourcePath).ToK2SystemName(), true)
                .AddInput(nameof(DestinationPath).ToK2SystemName(), true)
                .AddFileMetadataReturnProperties();
        }

        internal void DescribeMethodUpdateTags(ServiceObject so, Type type)
        {
            so.CheckNull(nameof(so));
            type.CheckNull(nameof(type));

            Method method = SoFactory.CreateMethod(nameof(UpdateTags).ToK2SystemName(), MethodDisplayNameUpdateTags, MethodType.Update, MethodDisplayNameUpdateTags);
            var resolvedMethod = type.GetMethod(nameof(UpdateTags));
            Endpoints.Common.Extensions.MethodExtensions.AddResolvedMethod(method, resolvedMethod);
            // Path and Tags are both required. UpdateTags returns early when either one is empty.
            _ = so.Methods.Create(method)
                .AddInput(nameof(Path).ToK2SystemName(), true)
                .AddInput(nameof(Tags).ToK2SystemName(), true)
                .AddFileMetadataReturnProperties();
        }

        internal void DescribeMethodUpload(ServiceObject so, Type type)
        {
            so.CheckNull(nameof(so));
            type.CheckNull(nameof(type));

            // Upload is declared as an Execute rather than an Update and takes the target Path
            // plus the File content.
            Method method = SoFactory.CreateMethod(nameof(Upload).ToK2SystemName(), MethodDisplayNameUpload, MethodType.Execute, MethodDisplayNameUpload);
            var resolvedMethod = type.GetMethod(nameof(Upload));
            Endpoints.Common.Extensions.MethodExtensions.AddResolvedMethod(method, resolvedMethod);
            _ = so.Methods.Create(method)
                .AddInput(nameof(Path).ToK2SystemName(), true)
                .AddInput(nameof(File).ToK2SystemName(), true)
                .AddFileMetadataReturnProperties();
        }

        internal void DescribeMethodCopy(ServiceObject so, Type type)
        {
            so.CheckNull(nameof(so));
            type.CheckNull(nameof(type));

            // Copy has the same inputs and return properties as Move, but Move and Copy call
            // different client methods.
            Method method = SoFactory.CreateMethod(nameof(Copy).ToK2SystemName(), MethodDisplayNameCopy, MethodType.Update, MethodDisplayNameCopy);
            var resolvedMethod = type.GetMethod(nameof(Copy));
            Endpoints.Common.Extensions.MethodExtensions.AddResolvedMethod(method, resolvedMethod);
            _ = so.Methods.Create(method)
                .AddInput(nameof(SourcePath).ToK2SystemName(), true)
                .AddInput(nameof(DestinationPath).ToK2SystemName(), true)
                .AddFileMetadataReturnProperties();
        }

        internal void DescribeMethodDownload(ServiceObject so, Type type)
        {
            so.CheckNull(nameof(so));
            type.CheckNull(nameof(type));

            Method method = SoFactory.CreateMethod(nameof(Download).ToK2SystemName(), MethodDisplayNameDownload, MethodType.Read, MethodDisplayNameDownload);
            var resolvedMethod = type.GetMethod(nameof(Download));
            Endpoints.Common.Extensions.MethodExtensions.AddResolvedMethod(method, resolvedMethod);
            // The File return column is filled by Download with the XML string. The remaining
            // return columns come from the GetInfo row that Download reuses.
            _ = so.Methods.Create(method)
                .AddInput(nameof(Path).ToK2SystemName(), true)
                .AddReturn(nameof(File).ToK2SystemName())
                .AddFileMetadataReturnProperties();
        }
        #endregion

        #region Read Methods
        /// <summary>
        /// Gets file information
        /// </summary>
        /// <see href="https://developers.google.com/drive/api/v2/reference/files/get">Documentation</see>
        /// <returns>Updated service package.</returns>
        [ReadMethod(Read = true)]
        [PossibleLoggingValue(true)]
        public IServicePackage GetInfo()
        {
            // A missing dependency or authentication object counts as a configuration error and is
            // thrown. Missing user inputs below end the call by returning the package instead.
            if (_servicePackageWrapperFactory == null || _serviceConfiguration?.ServiceAuthentication == null || _cloudElementsClient == null || _serviceObjectHelper == null)
            {
                throw new InvalidOperationException(ErrorMisconfiguredBroker);
            }

            var servicePackage = _servicePackageWrapperFactory.Create();

            // The token is checked before Path. If both are empty, the method returns after the
            // first check, and Path is not checked.
            if (_serviceConfiguration.ServiceAuthentication.OAuthToken.IsEmpty(servicePackage, null, ErrorOAuthTokenIsRequired))
            {
                return servicePackage;
            }

            if (this.Path.IsEmpty(servicePackage, nameof(this.Path), null))
            {
                return servicePackage;
            }

            // The path is normalized by FixStartSlash before being sent, as it is in every other
            // operation.
            var response = _cloudElementsClient.GetFilesMetadata(this.Path.FixStartSlash());

            if (response.StatusCode == HttpStatusCode.OK)
            {
                // The reply is deserialized with this instance passed in, and the resulting object
                // is turned into the ResultTable row.
                var result = _serviceObjectHelper.DeserializeResponse<FileServiceObject>(this, response);
                // Json might not return all keys - e.g. 'hasChildren' is missing for Files - ServiceObject may throw OutOfRangeException. So convert to DataTable manually:
                servicePackage.ResultTable = _serviceObjectHelper.ConvertServiceObjectToDataTable(result);
                servicePackage.IsSuccessful = true;
            }
            else
            {
                // For a non-OK status, the method name lets MapErrorMessage pick a mapping that is
                // registered for GetInfo.
                servicePackage = MapErrorMessage(servicePackage, nameof(GetInfo), response);
            }

            return servicePackage;
        }
        #endregion

        #region Write Methods
        /// <summary>
        /// Deletes a specified file
        /// </summary>
        /// <see href="https://developers.google.com/drive/api/v2/reference/files/delete">Google Drive Documentation for File Deletion</see>
        /// <see href="https://developer.box.com/reference#delete-a-file">Box Documentation for File Deletion</see>
        /// <returns>Updated service package.</returns>
        [WriteMethod]
        public IServicePackage Delete()
        {
            // Delete does not test _serviceObjectHelper, because it never deserializes a reply.
            if (_servicePackageWrapperFactory == null || _serviceConfiguration?.ServiceAuthentication == null || _cloudElementsClient == null)
            {
                throw new InvalidOperationException(ErrorMisconfiguredBroker);
            }

            var servicePackage = _servicePackageWrapperFactory.Create();

            if (_serviceConfiguration.ServiceAuthentication.OAuthToken.IsEmpty(servicePackage, null, ErrorOAuthTokenIsRequired))
            {
                return servicePackage;
            }

            if (this.Path.IsEmpty(servicePackage, nameof(this.Path), null))
            {
                return servicePackage;
            }

            var response = _cloudElementsClient.DeleteFiles(this.Path.FixStartSlash());

            // On success the package carries no ResultTable; only IsSuccessful is set.
            if (response.StatusCode != HttpStatusCode.OK)
            {
                return MapErrorMessage(servicePackage, nameof(Delete), response);
            }

            servicePackage.IsSuccessful = true;

            return servicePackage;
        }

        /// <summary>
        /// Moves a file to another directory.
        /// </summary>
        /// <see href="https://developers.google.com/drive/api/v2/reference/files/patch">Documentation</see>
        /// <returns>Updated service package.</returns>
        [WriteMethod]
        public IServicePackage Move()
        {
            if (_servicePackageWrapperFactory == null || _serviceConfiguration?.ServiceAuthentication == null || _cloudElementsClient == null || _serviceObjectHelper == null)
            {
                throw new InvalidOperationException(ErrorMisconfiguredBroker);
            }

            var servicePackage = _servicePackageWrapperFactory.Create();

            // The || chain stops at the first empty value. For example, with no token, SourcePath
            // and DestinationPath are not examined.
            if (_serviceConfiguration.ServiceAuthentication.OAuthToken.IsEmpty(servicePackage, null, ErrorOAuthTokenIsRequired) ||
                    this.SourcePath.IsEmpty(servicePackage, nameof(this.SourcePath), null) ||
                    this.DestinationPath.IsEmpty(servicePackage, nameof(this.DestinationPath), null))
            {
                return servicePackage;
            }

            // Tags are passed as null, so this patch carries only the source and destination
            // paths.
            var response = _cloudElementsClient.PatchFilesMetadata(this.SourcePath.FixStartSlash(), this.DestinationPath.FixStartSlash(), null);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                var result = _serviceObjectHelper.DeserializeResponse<FileServiceObject>(this, response);
                // Json might not return all keys - e.g. 'hasChildren' is missing for Files - ServiceObject may throw OutOfRangeException. So convert to DataTable manually:
                servicePackage.ResultTable = _serviceObjectHelper.ConvertServiceObjectToDataTable(result);
                servicePackage.IsSuccessful = true;
            }
            else
            {
                servicePackage = MapErrorMessage(servicePackage, nameof(Move), response);
            }

            return servicePackage;
        }

        /// <summary>
        /// Updates provided tags.
        /// </summary>
        /// <see href="https://labs.box.com/box-embed/pattern-library#!/tags/tag-input">Documentation - Box</see>
        /// <returns>Updated service package.</returns>
        [WriteMethod]
        public IServicePackage UpdateTags()
        {
            if (_servicePackageWrapperFactory == null || _serviceConfiguration?.ServiceAuthentication == null || _cloudElementsClient == null || _serviceObjectHelper == null)
            {
                throw new InvalidOperationException(ErrorMisconfiguredBroker);
            }

            // Tags is turned into a string only for the emptiness check. A null Tags gives a null
            // string here and stops the call.
            string tagsString = this.Tags?.ToString();
            var servicePackage = _servicePackageWrapperFactory.Create();

            if (_serviceConfiguration.ServiceAuthentication.OAuthToken.IsEmpty(servicePackage, null, ErrorOAuthTokenIsRequired) ||
                    this.Path.IsEmpty(servicePackage, nameof(this.Path), null) ||
                    tagsString.IsEmpty(servicePackage, nameof(this.Tags), null))
            {
                return servicePackage;
            }

            string pathFixed = this.Path.FixStartSlash();
            // A null element id makes the ?. chain yield null, and ?? turns that into false. For
            // example, "Box" gives true and "onedrivev2" gives false.
            bool isBoxElement = _k2Data.GetElementIdFromOAuthResource(_serviceConfiguration.ServiceAuthentication.OAuthResourceId)?.Equals("box", StringComparison.OrdinalIgnoreCase) ?? false;
            // For the box element the destination equals the source path. For any other element it
            // is null, and the patch sends only the path and the tags.
            string destinationPath = isBoxElement ? pathFixed : null;

            // The original Tags value, not tagsString, is what gets sent, cast to JArray.
            var response = _cloudElementsClient.PatchFilesMetadata(pathFixed, destinationPath, (JArray)this.Tags);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                var result = _serviceObjectHelper.DeserializeResponse<FileServiceObject>(this, response);
                // Json might not return all keys - e.g. 'hasChildren' is missing for Files - ServiceObject may throw OutOfRangeException. So convert to DataTable manually:
                servicePackage.ResultTable = _serviceObjectHelper.ConvertServiceObjectToDataTable(result);
                servicePackage.IsSuccessful = true;
            }
            else
            {
                servicePackage = MapErrorMessage(servicePackage, nameof(UpdateTags), response);
            }

            return servicePackage;
        }

        /// <summary>
        /// Uploads file to specified directory path.
        /// </summary>
        /// <see href="https://developers.google.com/drive/api/v2/reference/files/insert"></see>
        /// <returns>Updated service package.</returns>
        [WriteMethod]
        [PossibleLoggingSettings(LoggingSettings.RequestHeaders, LoggingSettings.RequestBody, LoggingSettings.ResponseHeaders, LoggingSettings.ResponseBody)]
        [PossibleLoggingValue(false)]
        public IServicePackage Upload()
        {
            // Upload does not test the dependencies or the OAuth token first. It checks only File
            // and Path, in that order.
            var servicePackage = _servicePackageWrapperFactory.Create();
            if (this.File.IsEmpty(servicePackage, nameof(this.File), null) || this.Path.IsEmpty(servicePackage, nameof(this.Path), null))
            {
                return servicePackage;
            }

            // The bytes are extracted before the provider lookup, so their length can decide
            // finishUpload.
            byte[] fileBytes = _serviceObjectHelper.ExtractFileContentToByteArray(this.File);

            // OneDrive Element e.g. can't handle empty string array for finishUpload
            string providerObjectName = _k2Data?.GetElementIdFromOAuthResource(_serviceConfiguration.ServiceAuthentication.OAuthResourceId);
            // This stays null when _k2Data or the element id is null, and the condition below
            // treats null the same as false.
            bool? isOneDriveV2 = providerObjectName?.Equals("onedrivev2", StringComparison.OrdinalIgnoreCase);
            bool? finishUpload = null;
            // finishUpload is set to true only for onedrivev2 with at least one byte. For example,
            // onedrivev2 with 0 bytes, or box with 10 bytes, both leave it null.
            if (isOneDriveV2 != null && (bool)isOneDriveV2 && fileBytes.Length > 0)
            {
                finishUpload = true;
            }

            var response = _cloudElementsClient.UploadFile(this.Path.FixStartSlash(), fileBytes, finishUpload);

            if (response.StatusCode == HttpStatusCode.OK)
            {
                var result = _serviceObjectHelper.DeserializeResponse<FileServiceObject>(this, response);
                // Json might not return all keys - e.g. 'hasChildren' is missing for Files - ServiceObject may throw OutOfRangeException. So convert to DataTable manually:
                servicePackage.ResultTable = _serviceObjectHelper.ConvertServiceObjectToDataTable(result);
                servicePackage.IsSuccessful = true;
            }
            else
            {
                servicePackage = MapErrorMessage(servicePackage, nameof(Upload), response);
            }

            return servicePackage;
        }

        /// <summary>
        /// Copies a file in the user's Cloud Storage account
        /// </summary>
        /// <see href="https://developers.google.com/drive/api/v2/reference/files/copy">Documentation</see>
        /// <returns>Updated service package.</returns>
        [WriteMethod]
        public IServicePackage Copy()
        {
            // Copy does not check the OAuth token or the dependencies. Only the two paths are
            // validated.
            var servicePackage = _servicePackageWrapperFactory.Create();

            if (this.SourcePath.IsEmpty(servicePackage, nameof(this.SourcePath), null) ||
                    this.DestinationPath.IsEmpty(servicePackage, nameof(this.DestinationPath), null))
            {
                return servicePackage;
            }

            // Only the source path is URL-decoded, and only when IsUrlEncoded says it is encoded.
            // The destination path is sent exactly as given.
            string sourcePath = this.SourcePath.IsUrlEncoded() ? this.SourcePath.UrlDecode() : this.SourcePath;

            var response = _cloudElementsClient.CopyFile(sourcePath.FixStartSlash(), this.DestinationPath.FixStartSlash());
            if (response.StatusCode == HttpStatusCode.OK)
            {
                var result = _serviceObjectHelper.DeserializeResponse<FileServiceObject>(this, response);
                // Json might not return all keys - e.g. 'hasChildren' is missing for Files - ServiceObject may throw OutOfRangeException. So convert to DataTable manually:
                servicePackage.ResultTable = _serviceObjectHelper.ConvertServiceObjectToDataTable(result);
                servicePackage.IsSuccessful = true;
            }
            else
            {
                servicePackage = MapErrorMessage(servicePackage, nameof(Copy), response);
            }

            return servicePackage;
        }

        /// <summary>
        /// Downloads contents of a file.
        /// </summary>
        /// <see href="https://developers.google.com/drive/v2/reference/files/get">Documentation</see>
        /// <returns>Updated service package.</returns>
        [SpecialMethod(SpecialMethodType.Download)]
        [ReadMethod(Read = true)]
        [PossibleLoggingValue(false)]
        public IServicePackage Download()
        {
            // GetInfo runs first. Its validation, error mapping and metadata row become the basis
            // of the download result.
            var servicePackage = GetInfo() ?? _servicePackageWrapperFactory.Create();

            // A failed GetInfo package is returned as it is, without trying the download.
            if (!servicePackage.IsSuccessful || this.Path.IsEmpty(servicePackage, nameof(this.Path), null))
            {
                return servicePackage;
            }

            var response = _cloudElementsClient.DownloadFile(this.Path.FixStartSlash());

            if (response.StatusCode == HttpStatusCode.OK)
            {
                // This fallback builds the row from this instance if GetInfo left no table.
                if (servicePackage.ResultTable == null)
                {
                    servicePackage.ResultTable = _serviceObjectHelper.ConvertServiceObjectToDataTable(this);
                }
                string k2SystemName = nameof(this.File).ToK2SystemName();
                // The File column is added as a string only when it is missing, so an existing
                // File column from the metadata row is reused.
                if (!servicePackage.ResultTable.Columns.Contains(k2SystemName))
                {
                    servicePackage.ResultTable.Columns.Add(k2SystemName, typeof(string));
                }

                // See https://developers.google.com/drive/api/v2/reference/files#resource - "file" Supported Operations, getBase64, putBase64
                string base64Decoded = response.RawBytes.Length == 0 ? string.Empty : Convert.ToBase64String(response.RawBytes);
                var fileElem = new System.Xml.Linq.XElement("file",
                    new System.Xml.Linq.XElement("name",
                        this.Path.GetFileName()),
                    new System.Xml.Linq.XElement("content", base64Decoded));
                // DisableFormatting keeps the XML on one line, without indentation or line breaks,
                // in the single cell.
                string fileElemString = fileElem.ToString(System.Xml.Linq.SaveOptions.DisableFormatting);

                // There must be exactly one metadata row. Zero rows or several rows throw
                // NotSupportedException, even though the download itself succeeded.
                if (servicePackage.ResultTable.Rows.Count == 1)
                {
                    servicePackage.ResultTable.Rows[0][k2SystemName] = fileElemString;
                }
                else
                {
                    throw new NotSupportedException(string.Format(ErrorCouldNotDownloadFileGetInfoMoreThanOneRow, nameof(GetInfo)));
                }

                // IsSuccessful is set again here because the package came from GetInfo and now
                // reflects the download as well.
                servicePackage.IsSuccessful = true;
            }
            else
            {
                // A failed download is mapped under the Download name, so mappings registered for
                // GetInfo do not apply to it.
                servicePackage = MapErrorMessage(servicePackage, nameof(Download), response);
            }

            return servicePackage;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Supplies the status-and-method mappings that MapErrorMessage consults when a call
        /// returns a non-OK response.
        /// </summary>
        internal override ErrorMessageMapper InitMappings()
        {
            // A 409 from Upload maps the message FromUpload409 to ToUpload409. A 500 from Move is
            // handled with a callback instead of a text mapping.
            return new ErrorMessageMapper()
            {
                {HttpStatusCode.Conflict, nameof(Upload), ErrorMessageMapping.FromUpload409, ErrorMessageMapping.ToUpload409},
                {HttpStatusCode.InternalServerError, nameof(Move), ErrorMessageMapping.FromMove500, (servicePackage, response) => {
                    // Path is overwritten with DestinationPath, and the package GetInfo builds for
                    // that path becomes Move's result. The instance's Path stays changed
                    // afterwards.
                    Path = DestinationPath;
                    return GetInfo(); } }
            };
        }
        #endregion
    }
}
