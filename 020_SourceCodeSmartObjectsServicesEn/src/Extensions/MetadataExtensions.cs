/*
 * Stores and reads OData-related settings as entries in a MetaData object's ServiceProperties
 * collection, so values chosen while describing the service can be recovered later from the same
 * metadata. Each Add method writes one fixed key, and its matching Get method reads that key back.
 * The enum pair derives its key from the enum type's name. The type pair round-trips a Type
 * through the endpoint formatter's qualified name.
 */
using System;
using System.Linq;
using SourceCode.SmartObjects.Services.Endpoints.Common;
using SourceCode.SmartObjects.Services.Endpoints.Common.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using Microsoft.Data.Edm;
using Microsoft.Data.OData;
using Entities = SourceCode.SmartObjects.Services.ServiceSDK.Objects;

namespace SourceCode.SmartObjects.Services.Endpoints.OData.Extensions
{
	internal static class MetadataExtensions
	{
		#region Methods (14) 

		/// <summary>
		/// Precision and scale are joined into one entry, e.g. precision 18 and scale 2 store
		/// "18,2".
		/// </summary>
		internal static void AddDecimalMaxValue(this MetaData metadata, int precision, int scale)
		{
			metadata.ServiceProperties.Add("DecimalMaxValue", string.Concat(precision, ",", scale));
		}

		internal static void AddEnumServiceElement<TEnum>(this Entities.MetaData metadata, TEnum value) where TEnum : struct
		{
			if (metadata == null)
			{
				throw new ArgumentNullException("metadata");
			}
			// The key is the enum type's name in lower case and the value is the member name in
			// lower case, e.g. value Red of an enum Color stores color=red.
			string name = typeof(TEnum).Name.ToString().ToLowerInvariant();
			metadata.ServiceProperties.Add(name, value.ToString().ToLowerInvariant());
		}

		internal static void AddHttpMethodAnnotation(this Entities.MetaData metadata, IEdmFunctionImport functionImport, IEdmModel edmModel, string defaultMethod)
		{
			// Gets whether a custom http method has been specified by client.
			string httpMethod = ODataUtils.GetHttpMethod(edmModel, functionImport);

			// An empty string from GetHttpMethod counts as unspecified, so the default is stored
			// in that case too.
			if (!string.IsNullOrEmpty(httpMethod))
			{
				// Adds the custom http method.
				metadata.ServiceProperties.Add("HttpMethod", httpMethod);
			}
			else
			{
				// Adds the default http method.
				metadata.ServiceProperties.Add("HttpMethod", defaultMethod);
			}
		}

		internal static void AddKeyName(this Entities.MetaData metadata, string keyName)
		{
			metadata.ServiceProperties.Add("KeyName", keyName);
		}

		internal static void AddKeyReference(this Entities.MetaData metadata, string keyReference)
		{
			// This key starts with a lower-case k, and GetKeyReference reads it with the same
			// spelling.
			metadata.ServiceProperties.Add("keyReference", keyReference);
		}

		internal static void AddODataOperationName(this Entities.MetaData metadata, string operationName)
		{
			metadata.ServiceProperties.Add("ODataOperationName", operationName);
		}

		internal static void AddResolvedBaseType(this Entities.MetaData metadata, IEndpointFormatter endpointFormatter, Type type)
		{
			// The type is stored as the formatter's qualified name string, and GetResolvedBaseType
			// turns it back into a Type through GetResolvedType.
			metadata.ServiceProperties.Add("BaseEntityType", type.GetQualifiedName(endpointFormatter));
		}

		internal static void AddResolvedBindableType(this Entities.MetaData metadata, IEndpointFormatter endpointFormatter, Type type)
		{
			metadata.ServiceProperties.Add("BindableEntityType", type.GetQualifiedName(endpointFormatter));
		}

		/// <summary>
		/// Reads back what AddEnumServiceElement stored: the entry of the enum type's lower-case
		/// name, parsed without regard to case; null when there is none.
		/// </summary>
		internal static TEnum? GetEnumServiceElement<TEnum>(this Entities.MetaData metadata) where TEnum : struct
		{
			string name = typeof(TEnum).Name.ToLowerInvariant();
			TEnum value;
			// Parsing ignores case, so the lower-case value written by AddEnumServiceElement
			// matches its enum member; a stored value that is not a string becomes null through
			// the as cast, fails to parse and gives null.
			if (metadata == null || !metadata.ServiceProperties.Contains(name) || !Enum.TryParse(metadata.ServiceProperties[name] as string, true, out value))
			{
				return null;
			}
			return value;
		}

		internal static string GetHttpMethod(this Entities.MetaData metadata)
		{
			// Reads the entry written by AddHttpMethodAnnotation; the as cast gives null when the
			// stored value is not a string.
			return metadata.ServiceProperties["HttpMethod"] as string;
		}

		internal static string GetKeyName(this Entities.MetaData metadata)
		{
			// A null metadata or an absent entry returns null; AddParametersToUri treats a null or
			// empty result as a non-key property.
			if (metadata == null || !metadata.ServiceProperties.Contains("KeyName"))
			{
				return null;
			}
			return metadata.ServiceProperties["KeyName"] as string;
		}

		internal static string GetKeyReference(this Entities.MetaData metadata)
		{
			return metadata.ServiceProperties["keyReference"] as string;
		}

		internal static string GetODataOperationName(this Entities.MetaData metadata)
		{
			return metadata.ServiceProperties["ODataOperationName"] as string;
		}

		internal static Type GetResolvedBaseType(this Entities.MetaData metadata, IEndpointFormatter endpointFormatter)
		{
			string qualifiedName = metadata.ServiceProperties["BaseEntityType"] as string;
			return endpointFormatter.GetResolvedType(qualifiedName);
		}

		internal static Type GetResolvedBindableType(this Entities.MetaData metadata, IEndpointFormatter endpointFormatter)
		{
			// A null metadata or an absent entry returns null without calling the formatter.
			if (metadata == null || !metadata.ServiceProperties.Contains("BindableEntityType"))
			{
				return null;
			}
			string qualifiedName = metadata.ServiceProperties["BindableEntityType"] as string;
			return endpointFormatter.GetResolvedType(qualifiedName);
		}

		#endregion Methods
	}
}
