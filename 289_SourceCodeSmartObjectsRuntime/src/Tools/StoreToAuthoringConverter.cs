/*
 * Converts the service broker store model of a service instance into the Authoring object graph:
 * the instance metadata, each service object with its associations, properties and methods, and a
 * folder tree. One metadata helper is reused at every level and always returns an object. Folders
 * list their objects by name and resolve those names against the store's object list, converting
 * each match again. A service object reached through a folder is therefore a separate Authoring
 * instance from the one in the instance's ServiceObjects.
 */
namespace SourceCode.SmartObjects.Runtime.Tools
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using SourceCode.SmartObjects.Authoring;
	using SourceCode.SmartObjects.ServiceBrokerStore.Model;
	using SourceCode.SmartObjects.ServiceBrokerStore.Tools;
	using ServiceInstance = SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceInstance;
	using ServiceObject = SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceObject;
	
	internal static class StoreToAuthoringConverter
	{
		/// <summary>
		/// serviceInstance.ServiceObject and ServiceFolder are dereferenced without checks, so both
		/// must be present. Guid is copied only when it has a value, and IsPopulated is set only
		/// when at least one service object was converted; otherwise it keeps its default.
		/// </summary>
		internal static Authoring.ServiceInstance ConvertToAuthServiceInstance(ServiceInstance serviceInstance)
		{
			var result = new Authoring.ServiceInstance {Name = serviceInstance.Name, ServiceType = serviceInstance.ServiceType, Metadata = ConvertToAuthMetaData(serviceInstance.Metadata)};
			if (serviceInstance.Guid != null)
				result.Guid = serviceInstance.Guid.Value;
			if (serviceInstance.ServiceObject.Objects != null)
				foreach (var serviceObject in serviceInstance.ServiceObject.Objects)
					result.ServiceObjects.Add(ConvertToAuthServiceObject(serviceObject));

			result.Folders = ConvertToAuthFolders(result, serviceInstance, serviceInstance.ServiceFolder.Folders);
			if (result.ServiceObjects.Count > 0)
				result.IsPopulated = true;
			return result;
		}

		/// <summary>
		/// A null store metadata gives an empty MetaDataDefinition rather than null, so every
		/// converted item has non-null Metadata; service keys become service elements in their
		/// original order.
		/// </summary>
		private static MetaDataDefinition ConvertToAuthMetaData(Metadata metadata)
		{
			var metaDataDefinition = new MetaDataDefinition();
			if (metadata == null)
				return metaDataDefinition;
			metaDataDefinition.DisplayName = metadata.DisplayName;
			metaDataDefinition.Description = metadata.Description;
			if (metadata.ServiceKeyCollection != null)
				AddServiceElements(metaDataDefinition, metadata.ServiceKeyCollection);
			return metaDataDefinition;
		}

		private static void AddServiceElements(MetaDataDefinition metadataDefinition, IEnumerable<ServiceKey> serviceKeys)
		{
			foreach (var serviceKey in serviceKeys)
			{
				var definition = new ServiceElementDefinition {Name = serviceKey.Name, Value = serviceKey.Value};
				metadataDefinition.ServiceElements.Add(definition);
			}
		}

		/// <summary>
		/// Recursion is depth-first: the initializer converts a folder's children before the folder
		/// itself is filled and added, and a null child list ends the branch with an empty
		/// collection. Each nested FolderCollection is created with the Authoring service instance
		/// as its argument, not the parent folder.
		/// </summary>
		private static FolderCollection ConvertToAuthFolders(Authoring.ServiceInstance authServiceInstance, ServiceInstance serviceInstance, IEnumerable<ServiceBrokerStore.Model.Folder> foldercollection)
		{
			var folders = new FolderCollection(authServiceInstance);
			if (foldercollection == null)
				return folders;
			foreach (var folder in foldercollection)
			{
				var toAdd = new Authoring.Folder {Name = folder.Name, Metadata = ConvertToAuthMetaData(folder.Metadata), Folders = ConvertToAuthFolders(authServiceInstance, serviceInstance, folder.Folders)};
				if (folder.Objects != null)
					toAdd.ObjectNames = folder.Objects.Select(x => x.Name).ToList();
				if (serviceInstance.ServiceObject.Objects != null)
					ConvertToAuthFolderServiceObjects(serviceInstance, toAdd);
				folders.Add(toAdd);
			}
			return folders;
		}

		/// <summary>
		/// Properties are converted before methods because the input, return and required-property
		/// lists are rebuilt by looking up each name in result.Properties with GetIndexByName, so
		/// the method lists hold the same property objects. For example, with properties [ID,
		/// Title], an input named Title resolves to index 1 and that object is added, while an
		/// input named Owner gives -1 and is left out without error.
		/// </summary>
		private static Authoring.ServiceObject ConvertToAuthServiceObject(ServiceObject serviceObject)
		{
			var result = new Authoring.ServiceObject {Name = serviceObject.Name, DisplayName = serviceObject.Name, Metadata = ConvertToAuthMetaData(serviceObject.Metadata), Version = serviceObject.Version, ServiceObjectType = serviceObject.Type};
			if (serviceObject.Associations != null)
				foreach (var association in serviceObject.Associations)
				{
					AssociationDefinition authAssociation = ConvertServiceObjectAssociation(association);
					result.Associations.Add(authAssociation);
				}
			ExtendPropertyType value;
			if (serviceObject.Properties != null)
				foreach (var serviceObjectProperty in serviceObject.Properties)
				{
					// ExtendType text that EnumLookupCache cannot parse becomes
					// ExtendPropertyType.None instead of failing, while SoType is read through
					// Value and cast straight to the property type.
					var toAdd = new Authoring.ServiceObjectProperty {Name = serviceObjectProperty.Name, ExtendType = (ExtendPropertyType)(EnumLookupCache<ExtendPropertyType>.TryParse(serviceObjectProperty.ExtendType, out value) ? value : ExtendPropertyType.None), Metadata = ConvertToAuthMetaData(serviceObjectProperty.Metadata), Type = (PropertyDefinitionType)serviceObjectProperty.SoType.Value, ServicePropertyType = serviceObjectProperty.Type};
					result.Properties.Add(toAdd);
				}
			if (serviceObject.Methods == null)
				return result;
			foreach (var serviceObjectMethod in serviceObject.Methods)
			{
				var author = new Authoring.ServiceObjectMethod {DisplayName = serviceObjectMethod.Name, Name = serviceObjectMethod.Name, Metadata = ConvertToAuthMetaData(serviceObjectMethod.Metadata), Type = EnumLookupCache<MethodDefinitionType>.Parse(serviceObjectMethod.Type)};
				if (serviceObjectMethod.Input != null)
					foreach (var input in serviceObjectMethod.Input)
					{
						var index = result.Properties.GetIndexByName(input.Name);
						if (index != -1)
						{
							var property = result.Properties[index];
							author.InputProperties.Add(property);
						}
					}
				if (serviceObjectMethod.Return != null)
					foreach (var @return in serviceObjectMethod.Return)
					{
						var index = result.Properties.GetIndexByName(@return.Name);
						if (index != -1)
						{
							var property = result.Properties[index];
							author.ReturnProperties.Add(property);
						}
					}
				// Validation itself is dereferenced without a check, so the store method must
				// carry one; only its RequiredProperties list may be null.
				if (serviceObjectMethod.Validation.RequiredProperties != null)
					foreach (var requiredProperty in serviceObjectMethod.Validation.RequiredProperties)
					{
						var index = result.Properties.GetIndexByName(requiredProperty.Name);
						if (index != -1)
						{
							var property = result.Properties[index];
							author.Validation.RequiredProperties.Add(property);
						}
					}
				if (serviceObjectMethod.Parameters != null)
					foreach (var parameter in (List<ServiceBrokerStore.Model.ServiceObjectMethodParameter>)serviceObjectMethod.Parameters)
					{
						var param = new Authoring.ServiceObjectMethodParameter {Name = parameter.Name, Type = EnumLookupCache<PropertyDefinitionType>.Parse(parameter.SoType), DisplayName = parameter.Name, Metadata = ConvertToAuthMetaData(parameter.Metadata), ServicePropertyType = parameter.Type};
						if (parameter.IsRequired.HasValue)
							param.IsRequired = parameter.IsRequired.Value;
						author.Parameters.Add(param);
					}
				result.Methods.Add(author);
			}
			return result;
		}

		/// <summary>
		/// The association's display name and description go into AssociationDisplay, and the
		/// target service object name becomes SmartObjectName; each associated property keeps its
		/// MapTo text unchanged.
		/// </summary>
		private static AssociationDefinition ConvertServiceObjectAssociation(ServiceObjectAssociation serviceObjectAssociation)
		{
			var result = new AssociationDefinition
				{
					Name = serviceObjectAssociation.Name,
					AssociationType = EnumLookupCache<Authoring.AssociationType>.Parse(serviceObjectAssociation.AssociationType),
					Metadata = ConvertToAuthMetaData(serviceObjectAssociation.Metadata),
					AssociationDisplay = new Display {DisplayName = serviceObjectAssociation.DisplayName, Description = serviceObjectAssociation.Description},
					SmartObjectName = serviceObjectAssociation.ServiceObjectName,
				};
			if (serviceObjectAssociation.Properties != null)
				foreach (var soAssociationProperty in serviceObjectAssociation.Properties)
				{
					var definition = new AssociatedProperty {Name = soAssociationProperty.Name, MapTo = soAssociationProperty.MapTo, Metadata = ConvertToAuthMetaData(soAssociationProperty.Metadata)};
					result.AssociatedProperties.Add(definition);
				}
			return result;
		}

		/// <summary>
		/// Matches names with string.Equals, which is ordinal and case-sensitive. The first object
		/// with a given name wins, names with no match are skipped, and each match is converted
		/// afresh through ConvertToAuthServiceObject.
		/// </summary>
		private static void ConvertToAuthFolderServiceObjects(ServiceInstance serviceInstance, Authoring.Folder folder)
		{
			foreach (var objectName in folder.ObjectNames)
			{
				var serviceObject = serviceInstance.ServiceObject.Objects.FirstOrDefault(x => x.Name.Equals(objectName));
				if (serviceObject != null)
					folder.ServiceObjects.Add(ConvertToAuthServiceObject(serviceObject));
			}
		}
	}
}
