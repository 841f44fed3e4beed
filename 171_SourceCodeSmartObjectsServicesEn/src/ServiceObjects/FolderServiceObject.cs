/*
 * Exposes cloud-storage folder operations (list, read, create, copy, move, retag, delete) as
 * SmartObject methods, and describes their schema so that each method can be resolved back to a
 * public method of this class by name. Each operation method creates a fresh service package from
 * the wrapper factory and validates its path inputs. It then makes one call through the cloud
 * client and checks for HTTP 200. On success it deserializes the response into FolderServiceObject
 * instances and turns them into the package's result table; on failure it hands the response to
 * MapErrorMessage under the operation's name.
 */
using Newtonsoft.Json.Linq;
using RestSharp;
using SourceCode.SmartObjects.Services.Common;
using SourceCode.SmartObjects.Services.Common.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Properties;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Utilities;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers.Interfaces;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;
using System;
using System.Net;
using System.Reflection;
namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage.ServiceObjects
{
	/// <summary>
	/// Adds SourcePath and DestinationPath to the inherited metadata so that Copy and Move have two
	/// path inputs.
	/// </summary>
	public class FolderServiceObject : FileMetadataServiceObject, IDescribableServiceObject
	{
		private readonly IServiceAssemblyBase _serviceAssemblyBase;

		private readonly IServicePackage _servicePackage;

		private readonly IServicePackageWrapperFactory _servicePackageWrapperFactory;

		private readonly IEndpointFormatter _endpointFormatter;

		private readonly IServiceObjectHelper _serviceObjectHelper;

		private readonly ICloudElementsClient _cloudElementsClient;

		public string SourcePath
		{
			get;
			set;
		}

		public string DestinationPath
		{
			get;
			set;
		}

		/// <summary>
		/// Dependencies are stored as given, and the endpoint formatter also goes to the base
		/// constructor. Only ListContents checks any of them for null before use.
		/// </summary>
		public FolderServiceObject(IServicePackageWrapperFactory servicePackageWrapperFactory, IEndpointFormatter endpointFormatter, IServiceObjectHelper serviceObjectHelper, ICloudElementsClient cloudElementsClient, IServiceAssemblyBase serviceAssemblyBase, IServicePackage servicePackage)
			: base(endpointFormatter)
		{
			_serviceAssemblyBase = serviceAssemblyBase;
			_servicePackage = servicePackage;
			_servicePackageWrapperFactory = servicePackageWrapperFactory;
			_endpointFormatter = endpointFormatter;
			_serviceObjectHelper = serviceObjectHelper;
			_cloudElementsClient = cloudElementsClient;
		}

		/// <summary>
		/// Builds the schema with the two extra path properties, then registers the seven methods
		/// in this order through the DescribeMethod helpers, which all bind to this type.
		/// </summary>
		public ServiceObject DescribeSchema()
		{
			Type type = typeof(FolderServiceObject);
			ServiceObject so = DescribeSchema(Resources.ServiceObjectNameFolder, Resources.ServiceObjectDisplayNameFolder, type)
				.AddSoProperty("SourcePath".ToK2SystemName(), Resources.PropertyDisplayNameSourcePath, null, default(SoType))
				.AddSoProperty("DestinationPath".ToK2SystemName(), Resources.PropertyDisplayNameDestinationPath, null, default(SoType));
			DescribeMethodListContents(so, type);
			DescribeMethodGetInfo(so, type);
			DescribeMethodCreate(so, type);
			DescribeMethodCopy(so, type);
			DescribeMethodMove(so, type);
			DescribeMethodUpdateTags(so, type);
			DescribeMethodDelete(so, type);
			return so;
		}

		public IServicePackage ListContents()
		{
			// Fails fast with a configuration error if any collaborator that the listing path
			// needs is missing. The injected _servicePackage is required only because it supplies
			// the paging values.
			if (_servicePackageWrapperFactory == null || _cloudElementsClient == null || _serviceObjectHelper == null || _servicePackage == null)
			{
				throw new InvalidOperationException(Resources.ErrorMisconfiguredBroker);
			}
			IServicePackage servicePackage = _servicePackageWrapperFactory.Create();
			// An empty path returns the new package without calling the client and without setting
			// IsSuccessful.
			if (Path.IsEmpty(servicePackage, "Path", null))
			{
				return servicePackage;
			}
			// Paging comes from the injected package, but the results go into the freshly created
			// one.
			IRestResponse response = _cloudElementsClient.WithPageNumber(_servicePackage.PageNumber).WithPageSize(_servicePackage.PageSize).GetFolderContents(Path.FixStartSlash());
			if (response.StatusCode == HttpStatusCode.OK)
			{
				IDescribableServiceObject[] so = _serviceObjectHelper.DeserializeResponseForList<FolderServiceObject>(response);
				servicePackage.ResultTable = _serviceObjectHelper.ConvertServiceObjectToDataTable(so, true);
				// Setting the paging flag on the assembly happens only when the list succeeds,
				// after the page has been fetched with the requested page number and size.
				_serviceAssemblyBase.SetHandledPagingFlag();
				servicePackage.IsSuccessful = true;
			}
			else
			{
				// Any status other than 200, including other 2xx codes, is reported as a failure
				// under the "ListContents" operation name.
				servicePackage = MapErrorMessage(servicePackage, "ListContents", response);
			}
			return servicePackage;
		}

		public IServicePackage GetInfo()
		{
			IServicePackage servicePackage = _servicePackageWrapperFactory.Create();
			if (Path.IsEmpty(servicePackage, "Path", null))
			{
				return servicePackage;
			}
			// Same validate, call, map flow as ListContents, but the call fetches a single
			// folder's metadata and the result is one row rather than a list.
			IRestResponse response = _cloudElementsClient.GetFolderMetadata(Path.FixStartSlash());
			if (response.StatusCode == HttpStatusCode.OK)
			{
				// Deserialization is given this instance as well as the response, unlike the list
				// case.
				FolderServiceObject so = _serviceObjectHelper.DeserializeResponse<FolderServiceObject>(this, response);
				servicePackage.ResultTable = _serviceObjectHelper.ConvertServiceObjectToDataTable(so);
				servicePackage.IsSuccessful = true;
			}
			else
			{
				servicePackage = MapErrorMessage(servicePackage, "GetInfo", response);
			}
			return servicePackage;
		}

		public IServicePackage Create()
		{
			IServicePackage servicePackage = _servicePackageWrapperFactory.Create();
			if (Path.IsEmpty(servicePackage, "Path", null))
			{
				return servicePackage;
			}
			// Creation counts as successful only on a 200 response; the created folder's metadata
			// becomes the result row.
			IRestResponse response = _cloudElementsClient.CreateFolder(Path.FixStartSlash());
			if (response.StatusCode == HttpStatusCode.OK)
			{
				FolderServiceObject so = _serviceObjectHelper.DeserializeResponse<FolderServiceObject>(this, response);
				servicePackage.ResultTable = _serviceObjectHelper.ConvertServiceObjectToDataTable(so);
				servicePackage.IsSuccessful = true;
			}
			else
			{
				servicePackage = MapErrorMessage(servicePackage, "Create", response);
			}
			return servicePackage;
		}

		public IServicePackage Copy()
		{
			IServicePackage servicePackage = _servicePackageWrapperFactory.Create();
			// Both paths are checked in turn, and the check stops at the first empty one, so only
			// that input is reported.
			if (SourcePath.IsEmpty(servicePackage, "SourcePath", null) || DestinationPath.IsEmpty(servicePackage, "DestinationPath", null))
			{
				return servicePackage;
			}
			// Only the source path is URL-decoded, and only when it is detected as encoded. For
			// example, "%2Fdocs%2Freports" becomes "/docs/reports" before the leading-slash
			// handling, while DestinationPath is passed on as entered.
			string srcPath = (SourcePath.IsUrlEncoded()) ? SourcePath.UrlDecode() : SourcePath;
			IRestResponse response = _cloudElementsClient.CopyFolder(srcPath.FixStartSlash(), DestinationPath.FixStartSlash());
			if (response.StatusCode == HttpStatusCode.OK)
			{
				FolderServiceObject so = _serviceObjectHelper.DeserializeResponse<FolderServiceObject>(this, response);
				servicePackage.ResultTable = _serviceObjectHelper.ConvertServiceObjectToDataTable(so);
				servicePackage.IsSuccessful = true;
			}
			else
			{
				servicePackage = MapErrorMessage(servicePackage, "Copy", response);
			}
			return servicePackage;
		}

		public IServicePackage Move()
		{
			IServicePackage servicePackage = _servicePackageWrapperFactory.Create();
			if (SourcePath.IsEmpty(servicePackage, "SourcePath", null) || DestinationPath.IsEmpty(servicePackage, "DestinationPath", null))
			{
				return servicePackage;
			}
			string srcPath = (SourcePath.IsUrlEncoded()) ? SourcePath.UrlDecode() : SourcePath;
			// A move is done through the metadata PATCH call, with a new path and null tags,
			// rather than through a dedicated move endpoint.
			IRestResponse response = _cloudElementsClient.PatchFoldersMetadata(srcPath.FixStartSlash(), DestinationPath.FixStartSlash(), null);
			if (response.StatusCode == HttpStatusCode.OK)
			{
				FolderServiceObject so = _serviceObjectHelper.DeserializeResponse<FolderServiceObject>(this, response);
				servicePackage.ResultTable = _serviceObjectHelper.ConvertServiceObjectToDataTable(so);
				servicePackage.IsSuccessful = true;
			}
			else
			{
				servicePackage = MapErrorMessage(servicePackage, "Move", response);
			}
			return servicePackage;
		}

		public IServicePackage UpdateTags()
		{
			// Tags is turned into a string only so the emptiness check can run; a null Tags gives
			// a null string and fails validation under "Tags".
			string obj = Tags?.ToString();
			IServicePackage servicePackage = _servicePackageWrapperFactory.Create();
			if (Path.IsEmpty(servicePackage, "Path", null) || obj.IsEmpty(servicePackage, "Tags", null))
			{
				return servicePackage;
			}
			// The same normalized path is used as both source and destination, so the PATCH keeps
			// the folder in place and changes only its tags.
			string srcPath = Path.FixStartSlash();
			// The cast requires Tags to hold a JArray; any other non-null value throws
			// InvalidCastException here instead of being reported through the package.
			IRestResponse patchFoldersMetadata = _cloudElementsClient.PatchFoldersMetadata(srcPath, srcPath, (JArray)Tags);
			if (patchFoldersMetadata.StatusCode == HttpStatusCode.OK)
			{
				FolderServiceObject so = _serviceObjectHelper.DeserializeResponse<FolderServiceObject>(this, patchFoldersMetadata);
				servicePackage.ResultTable = _serviceObjectHelper.ConvertServiceObjectToDataTable(so);
				servicePackage.IsSuccessful = true;
			}
			else
			{
				servicePackage = MapErrorMessage(servicePackage, "UpdateTags", patchFoldersMetadata);
			}
			return servicePackage;
		}

		public IServicePackage Delete()
		{
			IServicePackage servicePackage = _servicePackageWrapperFactory.Create();
			if (Path.IsEmpty(servicePackage, "Path", null))
			{
				return servicePackage;
			}
			IRestResponse response = _cloudElementsClient.DeleteFolder(Path.FixStartSlash());
			// A delete that returns anything but 200 returns the mapped error package directly. On
			// success no result table is set; only IsSuccessful is set to true.
			if (response.StatusCode != HttpStatusCode.OK)
			{
				return MapErrorMessage(servicePackage, "Delete", response);
			}
			servicePackage.IsSuccessful = true;
			return servicePackage;
		}

		internal void DescribeMethodListContents(ServiceObject so, Type type)
		{
			so.CheckNull("so");
			type.CheckNull("type");
			// Every DescribeMethod helper follows the same pattern: create the SDK method with a
			// system name and a MethodType, then bind it by reflection to the public method of the
			// same name. Renaming a public operation without changing the string here makes
			// GetMethod return null for that binding.
			SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method method = SoFactory.CreateMethod("ListContents".ToK2SystemName(), Resources.MethodDisplayNameListContents, MethodType.List, Resources.MethodDisplayNameListContents);
			MethodInfo method2 = type.GetMethod("ListContents");
			method.AddResolvedMethod(method2);
			// ListContents is declared as a List method that takes Path and returns the shared
			// file-metadata properties for each row.
			so.Methods.Create(method).AddInput("Path".ToK2SystemName(), true).AddFileMetadataReturnProperties();
		}

		internal void DescribeMethodGetInfo(ServiceObject so, Type type)
		{
			so.CheckNull("so");
			type.CheckNull("type");
			// MethodType.Read marks this as the single-item read, matching GetInfo returning one
			// converted object.
			SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method method = SoFactory.CreateMethod("GetInfo".ToK2SystemName(), Resources.MethodDisplayNameGetInfo, MethodType.Read, Resources.MethodDisplayNameGetInfo);
			MethodInfo method2 = type.GetMethod("GetInfo");
			method.AddResolvedMethod(method2);
			so.Methods.Create(method).AddInput("Path".ToK2SystemName(), true).AddFileMetadataReturnProperties();
		}

		internal void DescribeMethodCreate(ServiceObject so, Type type)
		{
			so.CheckNull("so");
			type.CheckNull("type");
			// Declared as MethodType.Create, with Path as its only input.
			SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method method = SoFactory.CreateMethod("Create".ToK2SystemName(), Resources.MethodDisplayNameCreate, MethodType.Create, Resources.MethodDisplayNameCreate);
			MethodInfo method2 = type.GetMethod("Create");
			method.AddResolvedMethod(method2);
			so.Methods.Create(method).AddInput("Path".ToK2SystemName(), true).AddFileMetadataReturnProperties();
		}

		internal void DescribeMethodCopy(ServiceObject so, Type type)
		{
			so.CheckNull("so");
			type.CheckNull("type");
			// Copy, Move and UpdateTags are all Execute methods; Copy and Move take the two path
			// inputs declared as extra properties in DescribeSchema.
			SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method method = SoFactory.CreateMethod("Copy".ToK2SystemName(), Resources.MethodDisplayNameCopy, MethodType.Execute, Resources.MethodDisplayNameCopy);
			MethodInfo method2 = type.GetMethod("Copy");
			method.AddResolvedMethod(method2);
			so.Methods.Create(method).AddInput("SourcePath".ToK2SystemName(), true).AddInput("DestinationPath".ToK2SystemName(), true).AddFileMetadataReturnProperties();
		}

		internal void DescribeMethodMove(ServiceObject so, Type type)
		{
			so.CheckNull("so");
			type.CheckNull("type");
			SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method method = SoFactory.CreateMethod("Move".ToK2SystemName(), Resources.MethodDisplayNameMove, MethodType.Execute, Resources.MethodDisplayNameMove);
			MethodInfo method2 = type.GetMethod("Move");
			method.AddResolvedMethod(method2);
			so.Methods.Create(method).AddInput("SourcePath".ToK2SystemName(), true).AddInput("DestinationPath".ToK2SystemName(), true).AddFileMetadataReturnProperties();
		}

		internal void DescribeMethodUpdateTags(ServiceObject so, Type type)
		{
			so.CheckNull("so");
			type.CheckNull("type");
			SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method method = SoFactory.CreateMethod("UpdateTags".ToK2SystemName(), Resources.MethodDisplayNameUpdateTags, MethodType.Execute, Resources.MethodDisplayNameUpdateTags);
			MethodInfo method2 = type.GetMethod("UpdateTags");
			method.AddResolvedMethod(method2);
			// Tags is declared as an input here, and UpdateTags later requires its runtime value
			// to be a JArray.
			so.Methods.Create(method).AddInput("Path".ToK2SystemName(), true).AddInput("Tags".ToK2SystemName(), true)
				.AddFileMetadataReturnProperties();
		}

		internal void DescribeMethodDelete(ServiceObject so, Type type)
		{
			so.CheckNull("so");
			type.CheckNull("type");
			SourceCode.SmartObjects.Services.ServiceSDK.Objects.Method method = SoFactory.CreateMethod("Delete".ToK2SystemName(), Resources.MethodDisplayNameDelete, MethodType.Delete, Resources.MethodDisplayNameDelete);
			MethodInfo method2 = type.GetMethod("Delete");
			method.AddResolvedMethod(method2);
			// Delete declares no return properties, which matches the method leaving ResultTable
			// unset.
			so.Methods.Create(method).AddInput("Path".ToK2SystemName(), true);
		}

		/// <summary>
		/// Supplies a new ErrorMessageMapper to the base class; this class adds no folder-specific
		/// mappings of its own.
		/// </summary>
		internal override ErrorMessageMapper InitMappings()
		{
			return new ErrorMessageMapper();
		}
	}
}
