/*
 * Maps deployment item kinds, and the root namespace strings that name them, to concrete
 * DeploymentItemBase subclasses. A single kind or a parsed FormalNamespace yields one handler. A
 * TypeRef, which may carry wildcards, yields one handler per matching root namespace. For that
 * path, base types fetched from the runtime service are recorded in a static set of (root
 * namespace, (base type name, base type namespace)) entries. The set is filled on demand, kept for
 * the life of the process, and consulted before falling back to the service's list of root
 * namespaces.
 */
using System;
using System.Collections.Generic;
using SourceCode.ComponentModel;

namespace SourceCode.Runtime.Services.SmartObjects
{
    class Factory
	{
		private static readonly List<string> _rootNamespaces = new List<string>();
		private static readonly HashSet<Tuple<string, KeyValuePair<string, string>>> _rootNsToBTMappings = new HashSet<Tuple<string, KeyValuePair<string, string>>>();
	
		static Factory()
		{
		}

		/// <summary>
		/// Each listed enum value gets a new handler bound to the given runtime service; a value
		/// with no case throws ArgumentOutOfRangeException.
		/// </summary>
		public static DeploymentItemBase CreateDeploymentItem(RuntimeService runtimeService, DeploymentItemType type)
		{
			switch (type)
			{
				case DeploymentItemType.SmartObject:
					return new SmartObjectDeploymentItem(runtimeService);

				case DeploymentItemType.ServiceInstance:
					return new ServiceInstanceDeploymentItem(runtimeService);

				case DeploymentItemType.Service:
					return new ServiceDeploymentItem(runtimeService);

				case DeploymentItemType.Association:
					return new AssociationDeploymentItem(runtimeService);

				case DeploymentItemType.SmartObjectDataRow:
					return new SmartObjectDataRowDeploymentItem(runtimeService);

				case DeploymentItemType.SmartObjectData:
					return new SmartObjectDataDeploymentItem(runtimeService);

				case DeploymentItemType.ServiceObject:
					return new ServiceObjectDeploymentItem(runtimeService);
			}

			throw new ArgumentOutOfRangeException("type");
		}

		public static DeploymentItemBase CreateDeploymentItem(RuntimeService runtimeService, FormalNamespace fns)
		{
			DeploymentItemType type;

			// A string switch compares exactly and with case, so only one of the seven literal
			// root namespaces selects a kind; anything else throws, with the namespace used as the
			// parameter name.
			switch (fns.RootNamespace)
			{
				case "urn:SourceCode/SmartObjects/SmartObject":
					type = DeploymentItemType.SmartObject;
					break;

				case "urn:SourceCode/SmartObjects/ServiceInstance":
					type = DeploymentItemType.ServiceInstance;
					break;

				case "urn:SourceCode/SmartObjects/Service":
					type = DeploymentItemType.Service;
					break;

				case "urn:SourceCode/SmartObjects/Association":
					type = DeploymentItemType.Association;
					break;

				case "urn:SourceCode/SmartObjects/SmartObjectDataRow":
					type = DeploymentItemType.SmartObjectDataRow;
					break;

				case "urn:SourceCode/SmartObjects/SmartObjectData":
					type = DeploymentItemType.SmartObjectData;
					break;

				case "urn:SourceCode/SmartObjects/ServiceObject":
					type = DeploymentItemType.ServiceObject;
					break;

				default:
					throw new ArgumentOutOfRangeException(fns.RootNamespace);
			}

			return Factory.CreateDeploymentItem(runtimeService, type);
		}

		/// <summary>
		/// Handlers are produced lazily, so nothing is parsed or queried until enumeration. The
		/// name set ignores case under the current culture, so root namespaces that differ only in
		/// case produce a single handler.
		/// </summary>
		public static IEnumerable<DeploymentItemBase> CreateDeploymentItems(RuntimeService runtimeService, TypeRef itemRef)
		{
			HashSet<string> deploymentItemTypeNames = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase);
			FormalNamespace fns = FormalNamespace.Parse(itemRef.Namespace);

			// The base type narrows the search only when it is present and is not the full
			// wildcard pair; a base type with name "*" and namespace "*" is treated like no base
			// type, while "*" in just one part still filters.
			if (itemRef.BaseType != null && (!itemRef.BaseType.Name.Equals("*", StringComparison.OrdinalIgnoreCase) || !itemRef.BaseType.Namespace.Equals("*", StringComparison.OrdinalIgnoreCase)))
			{
				FormalNamespace btNamespace = FormalNamespace.Parse(itemRef.BaseType.Namespace);

				string typeName = itemRef.BaseType.Name;

				// The mappings are rebuilt each time a base type filter is used; repeats collapse
				// in the set because tuples and key-value pairs compare by value.
				Factory.BuildBaseTypeMappings(runtimeService);

				foreach (Tuple<string, KeyValuePair<string, string>> mappingInfo in _rootNsToBTMappings)
				{
					// An entry contributes its root namespace only when the recorded base type
					// name, the recorded base type namespace and the root namespace all
					// wildcard-compare with the requested base type name, base type namespace and
					// the reference's root namespace.
					if (mappingInfo.Item2.Key.WildcardCompare(typeName))
					{
						if (mappingInfo.Item2.Value.WildcardCompare(btNamespace.ToString()) && mappingInfo.Item1.WildcardCompare(fns.RootNamespace))
						{
							deploymentItemTypeNames.Add(mappingInfo.Item1);
						}
					}
				}
			}

			// With no usable base type, or no mapping that matched, every root namespace reported
			// by the runtime service that wildcard-compares with the reference's root namespace is
			// used instead.
			if (deploymentItemTypeNames.Count == 0)
			{
				foreach (string rootNamespace in runtimeService.GetRootNamespaces())
				{
					if (rootNamespace.WildcardCompare(fns.RootNamespace))
					{
						deploymentItemTypeNames.Add(rootNamespace);
					}
				}
			}

			foreach (string name in deploymentItemTypeNames)
			{
				DeploymentItemType deploymentItemType;

				switch (name)
				{
					case "urn:SourceCode/SmartObjects/SmartObject":
						deploymentItemType = DeploymentItemType.SmartObject;
						break;

					case "urn:SourceCode/SmartObjects/ServiceInstance":
						deploymentItemType = DeploymentItemType.ServiceInstance;
						break;

					case "urn:SourceCode/SmartObjects/Service":
						deploymentItemType = DeploymentItemType.Service;
						break;

					case "urn:SourceCode/SmartObjects/Association":
						deploymentItemType = DeploymentItemType.Association;
						break;

					case "urn:SourceCode/SmartObjects/SmartObjectDataRow":
						deploymentItemType = DeploymentItemType.SmartObjectDataRow;
						break;

					case "urn:SourceCode/SmartObjects/SmartObjectData":
						deploymentItemType = DeploymentItemType.SmartObjectData;
						break;

					case "urn:SourceCode/SmartObjects/ServiceObject":
						deploymentItemType = DeploymentItemType.ServiceObject;
						break;

					// A name outside the seven known strings is parsed as an enum member name,
					// ignoring case; a name that is not a member makes Enum.Parse throw.
					default:
						deploymentItemType = (DeploymentItemType)Enum.Parse(typeof(DeploymentItemType), name, true);
						break;
				}

				yield return Factory.CreateDeploymentItem(runtimeService, deploymentItemType);
			}
		}

		/// <summary>
		/// Records base types by exact name under their root namespaces. The names "SmartObject
		/// Association" and "Service Instance" contain spaces, although their root namespaces do
		/// not.
		/// </summary>
		private static void BuildBaseTypeMappings(RuntimeService runtimeService)
		{
			foreach (ComplexType baseType in runtimeService.GetBaseTypes())
			{
				switch (baseType.Name)
				{
					case "SmartObject":
						_rootNsToBTMappings.Add(new Tuple<string, KeyValuePair<string, string>>("urn:SourceCode/SmartObjects/SmartObject", new KeyValuePair<string, string>(baseType.Name, baseType.Namespace)));
						break;

					case "SmartObject Association":
						_rootNsToBTMappings.Add(new Tuple<string, KeyValuePair<string, string>>("urn:SourceCode/SmartObjects/Association", new KeyValuePair<string, string>(baseType.Name, baseType.Namespace)));
						break;

					case "SmartObjectDataRow":
						_rootNsToBTMappings.Add(new Tuple<string, KeyValuePair<string, string>>("urn:SourceCode/SmartObjects/SmartObjectDataRow", new KeyValuePair<string, string>(baseType.Name, baseType.Namespace)));
						break;

					case "SmartObjectData":
						_rootNsToBTMappings.Add(new Tuple<string, KeyValuePair<string, string>>("urn:SourceCode/SmartObjects/SmartObjectData", new KeyValuePair<string, string>(baseType.Name, baseType.Namespace)));
						break;

					case "ServiceObject":
						_rootNsToBTMappings.Add(new Tuple<string, KeyValuePair<string, string>>("urn:SourceCode/SmartObjects/ServiceObject", new KeyValuePair<string, string>(baseType.Name, baseType.Namespace)));
						break;

					case "Service":
						_rootNsToBTMappings.Add(new Tuple<string, KeyValuePair<string, string>>("urn:SourceCode/SmartObjects/Service", new KeyValuePair<string, string>(baseType.Name, baseType.Namespace)));
						break;

					case "Service Instance":
						_rootNsToBTMappings.Add(new Tuple<string, KeyValuePair<string, string>>("urn:SourceCode/SmartObjects/ServiceInstance", new KeyValuePair<string, string>(baseType.Name, baseType.Namespace)));
						break;
					default:
						// Any other base type is recorded under the ServiceInstance root namespace
						// when its own namespace equals the Service root namespace (ignoring case)
						// and it has a base type of its own.
						if (baseType.Namespace.Equals("urn:SourceCode/SmartObjects/Service", StringComparison.OrdinalIgnoreCase) && baseType.BaseType != null)
						{
							_rootNsToBTMappings.Add(new Tuple<string, KeyValuePair<string, string>>("urn:SourceCode/SmartObjects/ServiceInstance", new KeyValuePair<string, string>(baseType.Name, baseType.Namespace)));
						}
						break;
				}
			}
		}
	}
}
