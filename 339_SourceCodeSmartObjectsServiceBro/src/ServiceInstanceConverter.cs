 using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Logging.Extensions;
using SourceCode.SmartObjects.Configuration;
using SourceCode.SmartObjects.Extensions;
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
using SourceCode.SmartObjects.ServiceBrokerStore.Tools;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects.Diagnostics;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects.Extend;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects.Metadata;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.ServiceBroker
{
	/// <summary>
	/// Handles converting the different ServiceObject classes.
	/// </summary>
	public static class ServiceInstanceConverter
	{
		/// <summary>
		/// Creates the store model from the SDK model.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A ServiceBrokerStore.Model.ServiceInstance object.</returns>
		public static ServiceBrokerStore.Model.ServiceInstance CreateFrom(Services.ServiceSDK.Objects.ServiceInstance value)
		{
			if (value == null)
			{
				return null;
			}

			// ServiceConfiguration is dereferenced without a null check, so an instance without
			// configuration throws here. With no Parent, the type guid is Guid.Empty and the type
			// name is empty, even when value.Type is set.
			var result = new ServiceBrokerStore.Model.ServiceInstance()
			{
				Guid = value.Guid,
				Name = value.Name,
				ServiceTypeGuid = value.Parent?.ServiceTypeGuid ?? Guid.Empty,
				Metadata = CreateFrom(value.MetaData),
				ServiceType = value.Parent == null ? string.Empty : value.Type,
				ServiceMetadataXml = value.ServiceMetadataXML,
				ServiceAuthentication = CreateFrom(value.ServiceConfiguration.ServiceAuthentication),
				MetadataSchemas = CreateFrom(value.MetadataSchemas),
				ServiceFolder = new ServiceBrokerStore.Model.ServiceFolder { Folders = value.ServiceFolders?.Select(i => CreateFrom(i)).ToArray() },
				SettingKeys = value.ServiceConfiguration.Cast<DictionaryEntry>()?.Select(i => CreateFrom(i)).ToArray(),
				ServiceExtendObjects = value.ServiceExtend?.ExtendObjects?.Select(i => CreateFrom(i)).ToArray(),
				ServiceObjects = value.ServiceObjects?.Select(i => CreateFrom(i)).ToArray(),
			};
			return result;
		}

		/// <summary>
		/// Creates the store model from the SDK model.
		/// </summary>
		/// <param name="value">The SDK sefvice instance.</param>
		/// <returns>SDK to store model.</returns>
		private static ServiceBrokerStore.Model.ExtendObject CreateFrom(ExtendObject value)
		{
			if (value == null)
			{
				return null;
			}

			return new ServiceBrokerStore.Model.ExtendObject()
			{
				Name = value.Name,
				Type = value.Type,
				Metadata = CreateFrom(value.MetaData),
				Properties = value.ExtendProperties?.Select(i => CreateFrom(i)).ToArray(),
				Methods = value.ExtendMethods?.Select(i => CreateFrom(i)).ToArray(),
			};
		}

		/// <summary>
		/// Creates the store model from the SDK model.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A ServiceBrokerStore.Model.MetadataSchemas object.</returns>
		private static ServiceBrokerStore.Model.MetadataSchemas CreateFrom(MetadataSchemas value)
		{
			if (value == null)
			{
				return null;
			}

			// With none of the three schema sources set, no schema element is stored at all,
			// instead of an empty MetadataSchemas that would still be written out.
			if (value.ImportedWSDLBytesList == null && value.SerializedSchemas == null && value.StreamBytes == null)
			{
				return null;
			}

			// The schemas are written through their own WriteXml and read back into the store
			// model, so the two models share one XML shape instead of a field mapping.
			var xml = ServiceBrokerStore.Tools.XmlHelper.ToXml(value.WriteXml);
			var result = new ServiceBrokerStore.Model.MetadataSchemas();
			ServiceBrokerStore.Model.IBaseXmlSerializableExtensions.FromXml(result, xml);
			return result;
		}

		/// <summary>
		/// Creates the store model from the SDK model.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A ServiceBrokerStore.Model.ServiceAuthentication object.</returns>
		private static ServiceBrokerStore.Model.ServiceAuthentication CreateFrom(ServiceAuthentication value)
		{
			if (value == null)
			{
				return null;
			}

			return new ServiceBrokerStore.Model.ServiceAuthentication()
			{
				Impersonate = value.Impersonate,
				EnforceImpersonation = value.EnforceImpersonation,
				CacheOAuthTokenForServiceAccount = value.CacheOAuthTokenForServiceAccount,
				SecurityProvider = value.SecurityProvider,
				UserName = value.UserName,
				Password = value.Password,
				Extra = value.Extra,
				UseOAuth = value.UseOAuth,
				OAuthResourceAudience = value.OAuthResourceAudience,
				OAuthResourceId = value.OAuthResourceId,
				IsRequired = value.IsRequired,
			};
		}

		/// <summary>
		/// Creates the store model from the SDK model.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A ServiceBrokerStore.Model.ServiceObjectAssociation object.</returns>
		private static ServiceBrokerStore.Model.ServiceObjectAssociation CreateFrom(Association value)
		{
			if (value == null)
			{
				return null;
			}

			return new ServiceBrokerStore.Model.ServiceObjectAssociation()
			{
				Name = value.Name,
				AssociatedServiceObjectName = value.ServiceObjectName,
				Metadata = CreateFrom(value.AssociatedServiceObjectMetaData),
				AssociationDisplayName = value.AssociationMetaData.DisplayName,
				AssociationDescription = value.AssociationMetaData.Description,
				AssociationType = EnumLookupCache<ServiceBrokerStore.AssociationType>.Parse(value.AssociationType.ToString()),
				Properties = value.AssociatedProperties.Select(i => CreateFrom(i)).ToArray(),
			};
		}

		/// <summary>
		/// Creates the store model from the SDK model.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A ServiceBrokerStore.Model.ServiceObjectAssociationProperty object.</returns>
		private static ServiceBrokerStore.Model.ServiceObjectAssociationProperty CreateFrom(AssociatedProperty value)
		{
			if (value == null)
			{
				return null;
			}

			return new ServiceBrokerStore.Model.ServiceObjectAssociationProperty()
			{
				Name = value.AssociatedPropertyName,
				MapTo = value.MapToPropertyName,
				Metadata = CreateFrom(value.AssociatedPropertyMetadata),
			};
		}

		/// <summary>
		/// Creates the store model from the SDK model.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A ServiceBrokerStore.Model.ServiceObjectMethod object.</returns>
		private static ServiceBrokerStore.Model.ServiceObjectMethod CreateFrom(Method value)
		{
			if (value == null)
			{
				return null;
			}

			var result = new ServiceBrokerStore.Model.ServiceObjectMethod
			{
				Name = value.Name,
				Type = EnumLookupCache<ServiceBrokerStore.MethodType>.Parse(value.Type.ToString()),
				Class = value.Class,
				Metadata = CreateFrom(value.MetaData),
			};

			// An absent Validation gives an empty required list rather than null. The store always
			// gets non-null lists for required, input and return properties.
			result.RequiredProperties = new List<string>(value.Validation?.RequiredProperties ?? Enumerable.Empty<string>());
			result.InputProperties = new List<string>(value.InputProperties.EmptyIfNull());
			result.ReturnProperties = new List<string>(value.ReturnProperties.EmptyIfNull());

			// Parameters is always an array, empty when the SDK method has none.
			result.Parameters = value.MethodParameters.EmptyIfNull().Select(i => CreateFrom(i)).ToArray(); // This can't be null
			return result;
		}

		/// <summary>
		/// Creates the store model from the SDK model.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A ServiceBrokerStore.Model.ServiceObjectMethodParameter object.</returns>
		private static ServiceBrokerStore.Model.ServiceObjectMethodParameter CreateFrom(MethodParameter value)
		{
			if (value == null)
			{
				return null;
			}

			// The XML-specific subclass is round-tripped through its own XML serializer, so every
			// field it carries reaches the store. The plain property mapping below would keep only
			// the base fields.
			if (value is XmlMethodParameter sdkXmlParameter)
			{
				// This is an XmlMethodParameter, so it has to be handled differently
				var xml = ServiceBrokerStore.Tools.XmlHelper.ToXml(writer => SerializerCache.Instance.GetSerializer<XmlMethodParameter>().Serialize(writer, sdkXmlParameter));
				var result = new ServiceBrokerStore.Model.ServiceObjectMethodParameter();
				ServiceBrokerStore.Model.IBaseXmlSerializableExtensions.FromXml(result, xml);
				return result;
			}

			return new ServiceBrokerStore.Model.ServiceObjectMethodParameter()
			{
				Name = value.Name,
				SoType = EnumLookupCache<ServiceBrokerStore.SmartObjectDataType>.Parse(value.SoType.ToString()),
				Type = value.Type,
				IsRequired = value.IsRequired,
				Class = value.Class,
				Metadata = CreateFrom(value.MetaData),
			};
		}

		/// <summary>
		/// Creates the store model from the SDK model.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A ServiceBrokerStore.Model.ServiceObjectProperty object.</returns>
		private static ServiceBrokerStore.Model.ServiceObjectProperty CreateFrom(Property value)
		{
			if (value == null)
			{
				return null;
			}

			// This branch does the same as the XmlMethodParameter branch. XmlProperty is
			// serialized and read back so its extra data survives, rather than being mapped field
			// by field.
			if (value is XmlProperty sdkXmlProperty)
			{
				// This is an XmlProperty, so it has to be handled differently
				var xml = ServiceBrokerStore.Tools.XmlHelper.ToXml(writer => SerializerCache.Instance.GetSerializer<XmlProperty>().Serialize(writer, sdkXmlProperty));
				var result = new ServiceBrokerStore.Model.ServiceObjectProperty();
				ServiceBrokerStore.Model.IBaseXmlSerializableExtensions.FromXml(result, xml);
				return result;
			}

			return new ServiceBrokerStore.Model.ServiceObjectProperty()
			{
				Name = value.Name,
				SoType = EnumLookupCache<ServiceBrokerStore.SmartObjectDataType>.Parse(value.SoType.ToString()),
				Type = value.Type,
				Class = value.Class,
				ExtendType = value.ExtendType,
				Metadata = CreateFrom(value.MetaData),
			};
		}

		/// <summary>
		/// Creates the store model from the SDK model.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>A ServiceBrokerStore.Model.SettingKey object.</returns>
		private static ServiceBrokerStore.Model.SettingKey CreateFrom(DictionaryEntry value)
		{
			// Entries whose key is not a ServiceConfigurationKey become null elements in
			// SettingKeys, not skipped ones. Readers of that array must expect nulls.
			if (!(value.Key is ServiceConfigurationKey @key))
			{
				return null;
			}

			var result = new ServiceBrokerStore.Model.SettingKey
			{
				IsProtectedField = key.IsProtectedField,
				IsRequired = key.IsRequired,
				Name = key.Key,
			};

			if (value.Value is string vString)
			{
				result.Value = vString;
			}
			else if (value.Value != null)
			{
				// Any value that is not a string, such as a list or a typed value, is stored as
				// the XML written by ServiceConfiguration.WriteXmlValue. That keeps setting values
				// in the same text form as metadata service properties.
				result.Value = ServiceBrokerStore.Tools.XmlHelper.ToXml(xmlWriter => ServiceConfiguration.WriteXmlValue(xmlWriter, value.Value));
			}

			return result;
		}

		/// <summary>
		/// Creates the store model from the SDK model.
		/// </summary>
		/// <param name="value">The SDK service instance.</param>
		/// <returns>SDK to store model.</returns>
		private static ServiceBrokerStore.Model.ExtendObjectMethod CreateFrom(ExtendMethod value)
		{
			if (value == null)
			{
				return null;
			}

			return new ServiceBrokerStore.Model.ExtendObjectMethod()
			{
				Name = value.Name,
				IsDefined = value.IsDefined,
				Type = value.Type.ToString().ToLower(),
				Metadata = CreateFrom(value.MetaData),

				RequiredProperties = new List<string>(value.ExtendValidation.ExtendRequiredProperties),
				RequiredExtendTypes = new List<string>(from i in value.ExtendValidation.ExtendRequiredProperties.ExtendTypes select i.ToString().ToLower()),
				InputProperties = new List<string>(value.ExtendInputProperties),
				InputExtendTypes = new List<string>(from i in value.ExtendInputProperties.ExtendTypes select i.ToString().ToLower()),
				ReturnProperties = new List<string>(value.ExtendReturnProperties),
				ReturnExtendTypes = new List<string>(from i in value.ExtendReturnProperties.ExtendTypes select i.ToString().ToLower()),

				Parameters = value.ExtendMethodParameters.EmptyIfNull().Select(i => CreateFrom(i)).ToArray(), // This can't be null
			};
		}

		/// <summary>
		/// Creates the store model from the SDK model.
		/// </summary>
		/// <param name="value">The SDK service instance.</param>
		/// <returns>SDK to store model.</returns>
		private static ServiceBrokerStore.Model.ExtendObjectProperty CreateFrom(ExtendProperty value)
		{
			if (value == null)
			{
				return null;
			}

			return new ServiceBrokerStore.Model.ExtendObjectProperty()
			{
				Name = value.Name,
				SoType = value.SoType.ToString().ToLower(),
				ExtendType = value.ExtendType.ToString().ToLower(),
				Metadata = CreateFrom(value.MetaData),
			};
		}

		/// <summary>
		/// Creates the store model from the SDK model.
		/// </summary>
		/// <param name="value">The SDK service instance.</param>
		/// <returns>SDK to store model.</returns>
		private static ServiceBrokerStore.Model.ExtendObjectProperty CreateFrom(ExtendMethodParameter value)
		{
			if (value == null)
			{
				return null;
			}

			return new ServiceBrokerStore.Model.ExtendObjectProperty()
			{
				Name = value.Name,
				SoType = value.SoType.ToString().ToLower(),
				Type = value.Type.ToString().ToLower(),
				Metadata = CreateFrom(value.MetaData),
			};
		}

		/// <summary>
		/// Creates the store model from the SDK model.
		/// </summary>
		/// <param name="value">The SDK service folder.</param>
		/// <returns>SDK to store model.</returns>
		private static ServiceBrokerStore.Model.Folder CreateFrom(ServiceFolder value)
		{
			if (value == null)
			{
				return null;
			}

			var result = new ServiceBrokerStore.Model.Folder()
			{
				Name = value.Name,
				Metadata = CreateFrom(value.MetaData),
				Folders = value.ServiceFolders.Select(i => CreateFrom(i)).ToArray(),
			};

			// The folder's indexer yields the names of the objects it holds. They are copied in
			// index order, so the stored order matches the SDK folder.
			var objects = new List<string>();
			for (int i = 0; i < value.Count; i++)
			{
				objects.Add(value[i]);
			}

			result.Objects = objects;
			return result;
		}

		/// <summary>
		/// Converts an SDK metadata object into the store's serializable format.
		/// </summary>
		/// <param name="metadata">The metadata.</param>
		/// <returns>A ServiceBrokerStore.Model.Metadata object.</returns>
		private static ServiceBrokerStore.Model.Metadata CreateFrom(MetaData metadata)
		{
			if (metadata == null)
			{
				return null;
			}

			var result = new ServiceBrokerStore.Model.Metadata
			{
				Description = metadata.Description,
				DisplayName = metadata.DisplayName,
			};

			foreach (DictionaryEntry serviceProperty in metadata.ServiceProperties?.Cast<DictionaryEntry>() ?? Enumerable.Empty<DictionaryEntry>())
			{
				string value = null;
				if (serviceProperty.Value is string vString)
				{
					value = vString;
				}
				else if (serviceProperty.Value != null)
				{
					value = ServiceBrokerStore.Tools.XmlHelper.ToXml(xmlWriter => ServiceConfiguration.WriteXmlValue(xmlWriter, serviceProperty.Value));
				}

				// Service property keys must be strings; any other key type throws on this cast.
				// Values get the same string-or-XML treatment as setting values.
				var sKey = new ServiceBrokerStore.Model.ServiceKey((string)serviceProperty.Key, value);
				result.AddServiceKey(sKey);
			}

			// Metadata without service properties still gets an empty key collection, so consumers
			// never see a null ServiceKeyCollection.
			if (result.ServiceKeyCollection == null)
			{
				result.ReplaceServiceKeys(Enumerable.Empty<ServiceBrokerStore.Model.ServiceKey>());
			}

			return result;
		}

		/// <summary>
		/// Creates the store model from the SDK model.
		/// </summary>
		/// <param name="value">The SDK service object.</param>
		/// <returns>SDK to store model.</returns>
		private static ServiceBrokerStore.Model.ServiceObject CreateFrom(ServiceObject value)
		{
			if (value == null)
			{
				return null;
			}

			return new ServiceBrokerStore.Model.ServiceObject()
			{
				Name = value.Name,
				Type = value.Type,
				Version = value.Version ?? string.Empty,
				Active = value.Active,
				Metadata = CreateFrom(value.MetaData),
				Properties = value.Properties?.Select(i => CreateFrom(i)).ToArray(),
				Methods = value.Methods?.Select(i => CreateFrom(i)).ToArray(),
				Associations = value.Associations?.Select(i => CreateFrom(i)).ToArray(),
			};
		}
	}
}
