/*
 * Translates service instances held by ServerLayer into typed ComplexType and TypeRef descriptors,
 * and deploys them back. DeployItem reads an instance definition from the stream and overwrites
 * its identity, authentication and configuration settings with member values of the incoming
 * ComplexType. It then hands the instance to ServerLayer together with the parent service's Guid
 * and Path. Find, GetPropertyRef and GetComplexItem each pick one of two namespace forms. The
 * legacy form is keyed by service name and is chosen when the parsed namespace carries an object
 * name. The other is the SmartObjects "/ServiceInstance" form, whose base type comes from
 * RuntimeService.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Data;
using SourceCode.IO;
using SourceCode.SmartObjects.Client;
using SourceCode.SmartObjects.Configuration;
using SourceCode.SmartObjects.Packaging;
using SourceCode.SmartObjects.ServiceBroker.Design;

namespace SourceCode.Runtime.Services.SmartObjects
{
	/// <summary>
	/// Handles the ServiceInstance deployment item type; lookups go to ServerLayer by instance
	/// name, search pattern or Guid, and the parent service type is resolved through
	/// RuntimeService.
	/// </summary>
	internal class ServiceInstanceDeploymentItem : DeploymentItemBase
	{
		public ServiceInstanceDeploymentItem(RuntimeService runtimeService)
			: base(runtimeService, DeploymentItemType.ServiceInstance)
		{

		}

		/// <summary>
		/// Rebuilds a service instance from its serialized definition plus the values in
		/// complexType, which is expected to carry the members and Service reference that
		/// GetComplexItem produces; member names such as UserName and Password must match on both
		/// sides.
		/// </summary>
		public override DeploymentResult DeployItem(IQueryContext queryContext, Stream stream, ComplexType complexType)
		{
			// Rewinds so the whole definition is read even if the stream was consumed earlier;
			// disposing the StreamReader below also disposes the stream.
			stream.Seek(0, SeekOrigin.Begin);

			ServiceInstance serviceInstance;
			using (var streamReader = new StreamReader(stream))
			{
				serviceInstance = ServiceInstance.Create(streamReader.ReadToEnd());
			}

			// The parent service is the first reference whose base type derives from Service in
			// the SmartObjects namespace; an item without one cannot be deployed and throws rather
			// than returning a Fail result.
			var serviceRef = complexType.References.OfType<TypeRef>().Where(x => x.BaseType.IsInheritedFrom("Service", Namespaces.SmartObjects)).FirstOrDefault();
			if (serviceRef == null)
			{
				throw new ArgumentNullException("serviceRef");
			}

			// Resolves the full service ComplexType so its default Guid and Path members can be
			// passed to DeployServiceInstance.
			var getItemResult = RuntimeService.GetItem(GetItemOptions.Create(serviceRef));
			var service = getItemResult.Result as ComplexType;
			if (service == null)
			{
				throw new ArgumentNullException("service");
			}

			var serviceName = service.Name;
			var serviceGuid = service.GetDefaultMemberValue<Guid>("Guid");
			var serviceGuidFolderPath = service.GetDefaultMemberValue<string>("Path");

			//Service Instance properties
			serviceInstance.Name = complexType.Name;
			// Identity and authentication values come from member defaults of the incoming type
			// and replace whatever the serialized definition held.
			serviceInstance.Guid = complexType.GetDefaultMemberValue<Guid>("Guid");
			serviceInstance.DisplayName = complexType.DisplayName;
			serviceInstance.ServiceConfiguration.ServiceAuthentication.Impersonate = complexType.GetDefaultMemberValue<bool>("Impersonate");
			serviceInstance.ServiceConfiguration.ServiceAuthentication.UserName = complexType.GetDefaultMemberValue<string>("UserName");
			serviceInstance.ServiceConfiguration.ServiceAuthentication.Password = complexType.GetDefaultMemberValue<string>("Password");
			serviceInstance.ServiceConfiguration.ServiceAuthentication.SecurityProvider = complexType.GetDefaultMemberValue<string>("SecurityProvider");
			serviceInstance.ServiceConfiguration.ServiceAuthentication.Extra = complexType.GetDefaultMemberValue<string>("Extra");

			//Configuration properties
			foreach (var key in serviceInstance.ServiceConfiguration.Settings.Keys.ToArray())
			{
				// The configuration namespace is derived from the namespace of Members[0];
				// GetComplexItem adds the Guid property before any other member, so the items it
				// builds meet this.
				serviceInstance.ServiceConfiguration.Settings[key] = complexType.GetValue<string>(key.Key, Namespaces.GetServiceInstanceConfigurationNamespace(FormalNamespace.Parse(complexType.Members[0].Namespace)));
			}

			// Only the server call is caught: its exception message becomes a Fail result, while
			// failures in the lookups above propagate to the caller.
			try
			{
				ServerLayer.DeployServiceInstance(serviceInstance, serviceGuid, serviceGuidFolderPath);
				return new DeploymentResult(DeploymentResultStatus.Success);
			}
			catch (Exception ex)
			{
				return new DeploymentResult(DeploymentResultStatus.Fail, ex.Message);
			}
		}

		/// <summary>
		/// Yields lazily, so ServerLayer and RuntimeService are queried only as the caller
		/// enumerates.
		/// </summary>
		public override IEnumerable<TypeRef> Find(TypeRef typeRef)
		{
			var serviceInstanceName = string.Empty;
			var oldNamespace = false;

			//get SO with no namespace
			FormalNamespace parsedNamespace = FormalNamespace.Parse(typeRef.Namespace);
			// A namespace carrying an object name marks the legacy form: that name becomes the
			// search pattern and results keep the legacy namespace.
			if (!string.IsNullOrEmpty(parsedNamespace.ObjectName))
			{
				serviceInstanceName = parsedNamespace.ObjectName;
				oldNamespace = true;
			}

			//get all SO's and filter by base type if no namespace is specified.
			if (string.IsNullOrEmpty(serviceInstanceName))
			{
				//find by base type
				if (typeRef.BaseType != null && !typeRef.BaseType.Name.Equals("Service Instance", StringComparison.OrdinalIgnoreCase))
				{
					// Without an object name, a specific base type narrows the search to that
					// name.
					serviceInstanceName = typeRef.BaseType.Name;
				}
				else
				{
					// The generic "Service Instance" base type, or a missing one, gives "*", so
					// the search is not narrowed by base type.
					serviceInstanceName = "*";
				}
			}

			//find by namespace
			if (!string.IsNullOrEmpty(serviceInstanceName))
			{
				var serviceInstances = ServerLayer.FindServiceInstances(serviceInstanceName, typeRef.Name);
				foreach (var serviceInstance in serviceInstances)
				{
					if (oldNamespace)
					{
						yield return new TypeRef(serviceInstance.Name, Namespaces.GetServiceInstanceOldNamespace(serviceInstance.ServiceName), serviceInstance.DisplayName, new TypeRef("Service Instance", Namespaces.SmartObjects));
					}
					else
					{
						//get service base typeref
						TypeRef service = RuntimeService.FindItems(QueryItemOptions.CreateInclude(new TypeRef(serviceInstance.ServiceName, Namespaces.SmartObjects + "/Service", new TypeRef("Service", Namespaces.SmartObjects)), QueryItemOptionFlags.None))
							.Result.FirstOrDefault() as TypeRef;

						// New-form results need the parent service TypeRef from RuntimeService;
						// instances whose service cannot be found there are skipped rather than
						// reported in the legacy form.
						if (service != null)
						{
							yield return new TypeRef(serviceInstance.Name, Namespaces.SmartObjects + "/ServiceInstance", serviceInstance.DisplayName, RuntimeService.GetServiceInstanceBaseTypeOfService(service.Name));
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns null when ServerLayer has no instance with the TypeRef's name; the namespace
		/// only matters later, to choose the legacy or the new form.
		/// </summary>
		public override ComplexType GetItem(GetItemOptions getOptions)
		{
			TypeRef typeRef = (TypeRef)getOptions.Item;

			IServiceInstance serviceInstance = ServerLayer.GetServiceInstance(typeRef.Name);

			return serviceInstance != null ? GetComplexItem(serviceInstance, getOptions) : null;
		}

		/// <summary>
		/// Returns the instance's own definition stream, whose SHA GetComplexItem records as the
		/// Definition; null when the name is unknown.
		/// </summary>
		public override Stream GetItemDefinition(TypeRef typeRef)
		{
			IServiceInstance serviceInstance = ServerLayer.GetServiceInstance(typeRef.Name);

			if (serviceInstance == null)
			{
				return null;
			}

			return serviceInstance.GetItemDefinition();
		}

		/// <summary>
		/// Builds a reference to the Guid property of the instance with that Guid, scoped to the
		/// instance's TypeRef; returns null when no instance has the Guid.
		/// </summary>
		public override PropertyRef GetPropertyRef(Guid guid, TypeRef targetItem)
		{
			if (targetItem != null && !string.IsNullOrEmpty(FormalNamespace.Parse(targetItem.Namespace).ObjectName))
			{
				// A legacy-form target yields a legacy-form scope without consulting
				// RuntimeService.
				var oldServiceInstance = ServerLayer.FindServiceInstance(guid);

				if (oldServiceInstance == null)
				{
					return null;
				}

				var serviceInstanceref = new TypeRef(oldServiceInstance.Name, Namespaces.GetServiceInstanceOldNamespace(oldServiceInstance.ServiceName), new TypeRef("Service Instance", Namespaces.SmartObjects));
				// The display name falls back to the instance name when it is null or empty.
				serviceInstanceref.DisplayName = !string.IsNullOrEmpty(oldServiceInstance.DisplayName) ? oldServiceInstance.DisplayName : oldServiceInstance.Name;

				return new PropertyRef(serviceInstanceref, "Guid", new TypeRef(DataType.Guid), new ValueRef(guid));
			}

			var serviceInstance = ServerLayer.FindServiceInstance(guid);

			if (serviceInstance == null)
			{
				return null;
			}


			TypeRef scopeTypeRef = null;
			// Outside the legacy case, the form depends on whether RuntimeService knows the parent
			// service: if found, the "/ServiceInstance" form is used; if missing, it falls back to
			// the legacy namespace.
			TypeRef service = RuntimeService.FindItems(QueryItemOptions.CreateInclude(new TypeRef(serviceInstance.ServiceName, Namespaces.SmartObjects + "/Service", new TypeRef("Service", Namespaces.SmartObjects)), QueryItemOptionFlags.None))
				.Result.FirstOrDefault() as TypeRef;

			if (service != null)
			{
				scopeTypeRef = new TypeRef(serviceInstance.Name, Namespaces.SmartObjects + "/ServiceInstance", RuntimeService.GetServiceInstanceBaseTypeOfService(service.Name));
			}
			else
			{
				scopeTypeRef = new TypeRef(serviceInstance.Name, Namespaces.GetServiceInstanceOldNamespace(serviceInstance.ServiceName), new TypeRef("Service Instance", Namespaces.SmartObjects));
			}

			scopeTypeRef.DisplayName = !string.IsNullOrEmpty(serviceInstance.DisplayName) ? serviceInstance.DisplayName : serviceInstance.Name;

			return new PropertyRef(scopeTypeRef, "Guid", new TypeRef(DataType.Guid), new ValueRef(guid));
		}

		/// <summary>
		/// Builds the ComplexType for an instance, adding members, the service reference and the
		/// definition hash only when the matching GetOptionFlags are requested.
		/// </summary>
		private ComplexType GetComplexItem(IServiceInstance serviceInstance, GetItemOptions getOptions)
		{
			var typeRef = ((TypeRef)getOptions.Item);
			bool isOldNamespace = false;

			// Same legacy test as Find: any object name in the requested namespace selects the
			// legacy namespaces for the type and for all its members.
			if (!string.IsNullOrEmpty(FormalNamespace.Parse(typeRef.Namespace).ObjectName))
			{
				isOldNamespace = true;
			}

			ComplexType serviceInstanceComplexItem = null;

			if (!isOldNamespace)
			{
				serviceInstanceComplexItem = new ComplexType(serviceInstance.Name, Namespaces.SmartObjects + "/ServiceInstance", RuntimeService.GetServiceInstanceBaseTypeOfService(serviceInstance.ServiceName));
			}
			else
			{
				serviceInstanceComplexItem = new ComplexType(serviceInstance.Name, Namespaces.GetServiceInstanceOldNamespace(serviceInstance.ServiceName), new TypeRef("Service Instance", Namespaces.SmartObjects));
			}

			serviceInstanceComplexItem.DisplayName = serviceInstance.DisplayName;

			if (getOptions.Contains(GetOptionFlags.Members))
			{
				// The member names added below (Impersonate, UserName, Password, SecurityProvider,
				// Extra) are the ones DeployItem reads by default value, and they are ReadWrite so
				// edited values can flow back.
				serviceInstanceComplexItem.AddGuidProperty(serviceInstance.Guid, isOldNamespace ? Namespaces.GetOldServiceInstanceMemberNamespace(serviceInstance.Name, serviceInstance.ServiceName) : Namespaces.GetServiceInstanceMemberNamespace(serviceInstance.Name));

				//IsExtendible
				var isExtendible = new Property(Resources.IsExtendibleProperty, isOldNamespace ? Namespaces.GetOldServiceInstanceMemberNamespace(serviceInstance.Name, serviceInstance.ServiceName) : Namespaces.GetServiceInstanceMemberNamespace(serviceInstance.Name), new TypeRef(DataType.Boolean), AssignableModifiers.ReadOnly, new ValueRef(serviceInstance.IsExtendible));
				// Type scope and read-only, so this value is reported but not deployed back.
				isExtendible.Scope = MemberScope.Type;
				serviceInstanceComplexItem.Members.Add(isExtendible);

				//ServiceAuth.
				//Impersonate
				var impersonateProperty = new Property("Impersonate", isOldNamespace ? Namespaces.GetOldServiceInstanceMemberNamespace(serviceInstance.Name, serviceInstance.ServiceName) : Namespaces.GetServiceInstanceMemberNamespace(serviceInstance.Name), new TypeRef(DataType.Boolean), AssignableModifiers.ReadWrite, new ValueRef(DataType.Boolean, serviceInstance.ServiceConfiguration.ServiceAuthentication.Impersonate));
				serviceInstanceComplexItem.Members.Add(impersonateProperty);

				//UserName
				var userNameProperty = new Property("UserName", isOldNamespace ? Namespaces.GetOldServiceInstanceMemberNamespace(serviceInstance.Name, serviceInstance.ServiceName) : Namespaces.GetServiceInstanceMemberNamespace(serviceInstance.Name), new TypeRef(DataType.Text), AssignableModifiers.ReadWrite, new ValueRef(DataType.Text, serviceInstance.ServiceConfiguration.ServiceAuthentication.UserName));
				serviceInstanceComplexItem.Members.Add(userNameProperty);

				//Password
				var passwordProperty = new Property("Password", isOldNamespace ? Namespaces.GetOldServiceInstanceMemberNamespace(serviceInstance.Name, serviceInstance.ServiceName) : Namespaces.GetServiceInstanceMemberNamespace(serviceInstance.Name), new TypeRef(DataType.Text), AssignableModifiers.ReadWrite, new ValueRef(DataType.Text, serviceInstance.ServiceConfiguration.ServiceAuthentication.Password));
				serviceInstanceComplexItem.Members.Add(passwordProperty);

				//SecProv
				var secProvProperty = new Property("SecurityProvider", isOldNamespace ? Namespaces.GetOldServiceInstanceMemberNamespace(serviceInstance.Name, serviceInstance.ServiceName) : Namespaces.GetServiceInstanceMemberNamespace(serviceInstance.Name), new TypeRef(DataType.Text), AssignableModifiers.ReadWrite, new ValueRef(DataType.Text, serviceInstance.ServiceConfiguration.ServiceAuthentication.SecurityProvider));
				serviceInstanceComplexItem.Members.Add(secProvProperty);

				//Extra
				var extraProperty = new Property("Extra", isOldNamespace ? Namespaces.GetOldServiceInstanceMemberNamespace(serviceInstance.Name, serviceInstance.ServiceName) : Namespaces.GetServiceInstanceMemberNamespace(serviceInstance.Name), new TypeRef(DataType.Text), AssignableModifiers.ReadWrite, new ValueRef(DataType.Text, serviceInstance.ServiceConfiguration.ServiceAuthentication.Extra));
				serviceInstanceComplexItem.Members.Add(extraProperty);

				//Configuration properties
				foreach (var setting in serviceInstance.ServiceConfiguration.Settings)
				{
					// Each setting becomes a Text member named by its key in the configuration
					// namespace; line breaks and tabs are stripped, so on Windows "a\r\n\tb" is
					// exposed as "ab" while a lone "\n" stays, and DeployItem writes the stripped
					// value back.
					Property configurationProperty = new Property(setting.Key.Key, isOldNamespace ? Namespaces.GetOldServiceInstanceConfigurationNamespace(serviceInstance.Name, serviceInstance.ServiceName) : Namespaces.GetServiceInstanceConfigurationNamespace(serviceInstance.Name), new TypeRef(DataType.Text), AssignableModifiers.ReadWrite, new ValueRef(DataType.Text, setting.Value.Replace(Environment.NewLine, "").Replace("\t", "")));
					serviceInstanceComplexItem.Members.Add(configurationProperty);
				}

			}

			if (getOptions.Contains(GetOptionFlags.References))
			{
				// Reference to the parent service by name; DeployItem finds it again through its
				// Service base type.
				var serviceRef = new TypeRef(serviceInstance.ServiceName, Namespaces.SmartObjects + "/Service", new TypeRef("Service", Namespaces.SmartObjects));
				if (serviceInstance != null)
				{
					serviceInstanceComplexItem.AddReference(serviceRef);
				}
			}

			if (getOptions.Contains(GetOptionFlags.Definition))
			{
				using (var ms = serviceInstance.GetItemDefinition())
				{
					// The file item sits under a FileDefinitions namespace nested below this
					// item's namespace and name, and stores only a SHA of the definition stream,
					// which is disposed afterward.
					FormalNamespace fileDefinitionNamespace = new FormalNamespace(new FormalNamespace(serviceInstanceComplexItem.Namespace, serviceInstanceComplexItem.Name), "FileDefinitions");
					serviceInstanceComplexItem.Definition = new FileItem(serviceInstanceComplexItem.Name, fileDefinitionNamespace.ToString(), ms.ComputeSHA());
				}
			}

			// Instances whose service type is in ExcludedServiceInstances are still returned, but
			// without the Serializable flag.
			if (!ExcludedServiceInstances.Contains(serviceInstance.ServiceType))
			{
				serviceInstanceComplexItem.Flags |= ComplexTypeFlags.Serializable;
			}

			return serviceInstanceComplexItem;
		}

		/// <summary>
		/// Finds all objects that use this SI as the current SI.
		/// </summary>
		public override IEnumerable<TypeRef> FindUsingCurrentItem(TypeRef itemRef)
		{
			//Service Objects
			var serviceObjects = ServerLayer.FindServiceObjects("*", itemRef.Name);
			// Service objects are searched with a "*" pattern restricted to this instance's name,
			// and each is placed in a namespace derived from the instance name.
			foreach (var serviceObject in serviceObjects)
			{
				yield return new TypeRef(serviceObject.Name, Namespaces.GetServiceObjectNamespace(itemRef.Name), serviceObject.DisplayName, new TypeRef("ServiceObject", Namespaces.SmartObjects));
			}

			var serviceInstanceSmartObjects = ServerLayer.FindServiceInstanceSmartObjects("*", itemRef.Name);
			// Each tuple carries the smart object's name, display name and a flag that marks it as
			// System.
			foreach (var serviceInstanceSmartObject in serviceInstanceSmartObjects)
			{
				TypeRef smartObjectTypeRef = new TypeRef(serviceInstanceSmartObject.Item1, Namespaces.SmartObjects + "/SmartObject", serviceInstanceSmartObject.Item2, new TypeRef("SmartObject", Namespaces.SmartObjects));

				if (serviceInstanceSmartObject.Item3)
				{
					smartObjectTypeRef.Flags |= ComplexTypeFlags.System;
				}

				yield return smartObjectTypeRef;
			}
		}
	}
}
