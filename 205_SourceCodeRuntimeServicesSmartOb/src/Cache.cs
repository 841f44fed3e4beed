/*
 * Caches SmartObject XML read from the service broker store, keyed by SmartObject name, and
 * service instance names and type names read from the data service, keyed by GUID. Definition XML
 * is rewritten before it is stored: each serviceinstance element gets its service type and
 * instance name filled in from the GUID caches, which fill themselves on first lookup. Name keys
 * ignore case under the current culture. The expire methods clear only the name-keyed entries, so
 * GUID lookups stay cached for the life of the instance.
 */
namespace SourceCode.Runtime.Services.SmartObjects
{
	using System;
	using System.Collections.Generic;
	using System.Xml.Linq;
	using System.Xml.XPath;

	using SourceCode.Runtime.Services.SmartObjects.Data;
	using SourceCode.SmartObjects.Client;

	internal class Cache
	{
		/// <summary>
		/// Keyed case-insensitively, so "Orders" and "ORDERS" share one entry and one store call.
		/// </summary>
		private readonly Dictionary<String, String> _directSmartObjectXmlDictionary = new Dictionary<String, String>(StringComparer.CurrentCultureIgnoreCase);
		private readonly ISmartObjectDataService _dataAccessLayer;
		/// <summary>
		/// Filled only by AddServiceInstanceTypeAndName, together with _serviceInstanceTypes, so
		/// both dictionaries always hold the same GUIDs.
		/// </summary>
		private readonly Dictionary<Guid, String> _serviceInstanceNames = new Dictionary<Guid, String>();
		private readonly Dictionary<Guid, String> _serviceInstanceTypes = new Dictionary<Guid, String>();
		private readonly ServiceBrokerStoreAccessLayer _serviceBrokerStoreAccessLayer;
		private readonly Dictionary<String, String> _smartObjectDefitionXmlDictionary = new Dictionary<String, String>(StringComparer.CurrentCultureIgnoreCase);

		public Cache(ISmartObjectDataService dataAccessLayer, ServiceBrokerStoreAccessLayer serviceBrokerStoreAccessLayer)
		{
			if (dataAccessLayer == null)
			{
				throw new ArgumentNullException(nameof(dataAccessLayer));
			}

			if (serviceBrokerStoreAccessLayer == null)
			{
				throw new ArgumentNullException(nameof(serviceBrokerStoreAccessLayer));
			}

			this._dataAccessLayer = dataAccessLayer;
			this._serviceBrokerStoreAccessLayer = serviceBrokerStoreAccessLayer;
		}

		/// <summary>
		/// Removes the entry from both name-keyed caches so the next get reads from the store
		/// again; an unknown name does nothing.
		/// </summary>
		public void ExpireSmartObjectCache(string smartObjectName)
		{
			if (this._directSmartObjectXmlDictionary.ContainsKey(smartObjectName))
			{
				this._directSmartObjectXmlDictionary.Remove(smartObjectName);
			}

			if (this._smartObjectDefitionXmlDictionary.ContainsKey(smartObjectName))
			{
				this._smartObjectDefitionXmlDictionary.Remove(smartObjectName);
			}
		}

		public void ExpireAllSmartObjectCache()
		{
			this._directSmartObjectXmlDictionary.Clear();
			this._smartObjectDefitionXmlDictionary.Clear();
		}

		/// <summary>
		/// A null or empty store result is returned as null and not cached, so each later call for
		/// that name queries the store again.
		/// </summary>
		public string GetDirectSmartObjectXml(string smartObjectName)
		{
			if (!this._directSmartObjectXmlDictionary.ContainsKey(smartObjectName))
			{
				string directSmartObjectXml = this._serviceBrokerStoreAccessLayer.GetDirectSmartObject(smartObjectName);
				if (!string.IsNullOrEmpty(directSmartObjectXml))
				{
					this._directSmartObjectXmlDictionary.Add(smartObjectName, directSmartObjectXml);
				}
				else
				{
					return null;
				}
			}

			return this._directSmartObjectXmlDictionary[smartObjectName];
		}

		public string GetServiceInstanceName(Guid serviceInstanceGuid)
		{
			if (!this._serviceInstanceNames.ContainsKey(serviceInstanceGuid))
			{
				this.AddServiceInstanceTypeAndName(serviceInstanceGuid);
			}

			return this._serviceInstanceNames[serviceInstanceGuid];
		}

		public string GetServiceTypeName(Guid serviceInstanceGuid)
		{
			if (!this._serviceInstanceTypes.ContainsKey(serviceInstanceGuid))
			{
				this.AddServiceInstanceTypeAndName(serviceInstanceGuid);
			}

			return this._serviceInstanceTypes[serviceInstanceGuid];
		}

		public string GetSmartObjectDefinitionXml(string smartObjectName)
		{
			string smartObjectDefinition = null;
			// Unlike the direct XML, a missing definition is cached as null and keeps returning
			// null until it is expired.
			if (!this._smartObjectDefitionXmlDictionary.ContainsKey(smartObjectName))
			{
				string dbXml = this._serviceBrokerStoreAccessLayer.GetSmartObjectDefinition(smartObjectName, false);
				if (!string.IsNullOrEmpty(dbXml))
				{
					// The rewrite runs before caching, so the GUID lookups it makes happen only on
					// the first read of each name.
					smartObjectDefinition = UpdateServiceInstances(dbXml);
				}

				this._smartObjectDefitionXmlDictionary.Add(smartObjectName, smartObjectDefinition);
			}
			else
			{
				smartObjectDefinition = this._smartObjectDefitionXmlDictionary[smartObjectName];
			}

			return this._smartObjectDefitionXmlDictionary[smartObjectName];
		}

		/// <summary>
		/// A GUID the data service cannot find is cached with null for both values, so it is not
		/// looked up again and both getters return null for it.
		/// </summary>
		private void AddServiceInstanceTypeAndName(Guid serviceInstanceGuid)
		{
			IServiceInstance serviceInstance = this._dataAccessLayer.FindServiceInstance(serviceInstanceGuid);

			if (serviceInstance != null)
			{
				this._serviceInstanceTypes.Add(serviceInstanceGuid, serviceInstance.ServiceName);
				this._serviceInstanceNames.Add(serviceInstanceGuid, serviceInstance.Name);
			}
			else
			{
				this._serviceInstanceTypes.Add(serviceInstanceGuid, null);
				this._serviceInstanceNames.Add(serviceInstanceGuid, null);
			}
		}

		private string UpdateServiceInstances(string dbXml)
		{
			var doc = XDocument.Parse(dbXml);

			// Matches serviceinstance elements at any depth in the definition.
			var xelems = doc.XPathSelectElements("//serviceinstance");
			foreach (var xelem in xelems) 
			{
				var servicename = xelem.Attribute("servicename");

				if (servicename == null)
				{
					// Adding an empty attribute lets the fill-in below set it, as if it had been
					// present but blank.
					servicename = new XAttribute("servicename", string.Empty);
					xelem.Add(servicename);
				}

				// Every element needs a guid attribute: a missing one throws
				// NullReferenceException and a malformed value throws FormatException, failing the
				// whole definition.
				var serviceguid = new Guid(xelem.Attribute("guid").Value);

				// A service type already present in the XML is kept; only a blank one is replaced.
				if (string.IsNullOrEmpty(servicename.Value))
				{
					var name = GetServiceTypeName(serviceguid);
					if (!string.IsNullOrEmpty(name))
					{
						servicename.SetValue(name);
					}
				}

				// The instance name always comes from the cache and overwrites the stored one,
				// unless the lookup gives null or empty.
				var serviceinstancename = GetServiceInstanceName(serviceguid);
				if (!string.IsNullOrEmpty(serviceinstancename))
				{
					xelem.Attribute("name").SetValue(serviceinstancename);
				}
			}

			// Serialised without indentation.
			return doc.ToString(SaveOptions.DisableFormatting);
		}
	}
}
