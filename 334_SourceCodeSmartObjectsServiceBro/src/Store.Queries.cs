/*
 * Answers read-only queries for the store in two ways: database lookups through stored procedures,
 * and in-memory lookups of service instances. The database lookups turn wildcard filters into SQL
 * LIKE patterns and build SmartObject models from reader rows, grouping rows by smart object name.
 * GetSmartObject keeps a per-Guid (and per-version) cache of definitions, plus name-to-Guid and
 * Guid-to-name maps, so that a later name-only request can reuse an entry loaded by Guid. The
 * service instance queries read ServiceInstanceCache and ServiceTypeCache and return clones whose
 * content depends on ServiceInstanceCloneOption flags. Static helpers read and RSA-decrypt the
 * password held in service configuration XML.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.Data.DacClient;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
using SourceCode.SmartObjects.ServiceBrokerStore.Model;
using SourceCode.SmartObjects.ServiceBrokerStore.Tools;

namespace SourceCode.SmartObjects.ServiceBrokerStore
{
	public partial class Store : IHostableType, ISmartObjectProvider
	{
		/// <summary>
		/// Both filters are turned into case-insensitive SQL LIKE patterns; each result row yields
		/// one SmartObject, and column 2 holds XML whose "type" names become the Types array.
		/// </summary>
		public IEnumerable<SmartObject> FindServiceInstanceSmartObjects(string smartObjectName, string serviceInstanceName)
		{
			using (var cmd = DacSettings.CreateCommand("[SmartBroker].[FindServiceInstanceSmartObjects]", CommandType.StoredProcedure))
			{
				cmd.Parameters.AddWithValue("@SmartObjectName", Text.RegularExpressions.Wildcard.WildcardToSqlLike(smartObjectName, SourceCode.Text.RegularExpressions.WildcardOptions.IgnoreCase));
				cmd.Parameters.AddWithValue("@ServiceInstanceName", Text.RegularExpressions.Wildcard.WildcardToSqlLike(serviceInstanceName, SourceCode.Text.RegularExpressions.WildcardOptions.IgnoreCase));

				var results = new List<SmartObject>();
				using (var reader = cmd.ExecuteReader())
				{
					// With no rows, an empty sequence is returned at once; otherwise the do-while
					// starts on the row already read here, so the first row is not skipped.
					if (!reader.Read())
						return Enumerable.Empty<SmartObject>();

					do
					{
						var smartObject = new SmartObject
						{
							Name = reader.GetString(0),
							DisplayName = reader.GetString(1)
						};
						var xml = reader.GetString(2);
						// FromXml runs the callback over the XML text, and each name in the "type"
						// collection is parsed into a SmartObjectType through EnumLookupCache.
						XmlHelper.FromXml(r =>
						{
							smartObject.Types = r.ReadNameCollection("type").Select(
								i => EnumLookupCache<SmartObjectType>.Parse(i)
							).ToArray();
						}, xml);
						results.Add(smartObject);
					} while (reader.Read());
				}

				return results;
			}
		}
		/// <summary>
		/// Rows come one per method, so they are grouped by the name in column 0 with ordinal
		/// comparison; for example rows (A, m1), (A, m2), (B, m3) give two SmartObjects, A holding
		/// two methods and B one, and names that differ only by case stay separate.
		/// </summary>
		public IEnumerable<SmartObject> FindSmartObjectMethods(string smartObjectName, string methodName, string methodReturnTypeName)
		{
			using (var cmd = DacSettings.CreateCommand("[SmartBroker].[FindSmartObjectMethods]", CommandType.StoredProcedure))
			{
				cmd.Parameters.AddWithValue("@SmartObjectName", Text.RegularExpressions.Wildcard.WildcardToSqlLike(smartObjectName, SourceCode.Text.RegularExpressions.WildcardOptions.IgnoreCase));
				cmd.Parameters.AddWithValue("@MethodName", Text.RegularExpressions.Wildcard.WildcardToSqlLike(methodName, SourceCode.Text.RegularExpressions.WildcardOptions.IgnoreCase));
				cmd.Parameters.AddWithValue("@ReturnType", Text.RegularExpressions.Wildcard.WildcardToSqlLike(methodReturnTypeName, SourceCode.Text.RegularExpressions.WildcardOptions.IgnoreCase));
				
				using (var reader = cmd.ExecuteReader())
				{
					var objects = new Dictionary<string, SmartObject>(StringComparer.Ordinal);

					while (reader.Read())
					{
						var som = reader.GetString(0);

						SmartObject smartObject;
						if (!objects.TryGetValue(som, out smartObject))
						{
							smartObject = new SmartObject { Name = som };
							objects[som] = smartObject;
						}

						var methodStruct = new SmartObjectMethod
						{
							Name = reader.GetString(1),
							Type = EnumLookupCache<MethodType>.Parse(reader.GetString(2)),
						};
						// Methods is added to with no null check, unlike Properties in
						// FindSmartObjectProperties, which is created on demand.
						smartObject.Methods.Add(methodStruct);
					}

					return objects.Values;
				}
			}
		}
		/// <summary>
		/// Groups property rows by smart object name the same way; the type XML in column 3 is
		/// parsed only on the first row seen for each name, so later rows' column 3 is ignored.
		/// </summary>
		public IEnumerable<SmartObject> FindSmartObjectProperties(string smartObjectName, string propertyName)
		{
			using (var cmd = DacSettings.CreateCommand("[SmartBroker].[FindSmartObjectProperties]", CommandType.StoredProcedure))
			{
				cmd.Parameters.AddWithValue("@SmartObjectName", Text.RegularExpressions.Wildcard.WildcardToSqlLike(smartObjectName, SourceCode.Text.RegularExpressions.WildcardOptions.IgnoreCase));
				cmd.Parameters.AddWithValue("@PropertyName", Text.RegularExpressions.Wildcard.WildcardToSqlLike(propertyName, SourceCode.Text.RegularExpressions.WildcardOptions.IgnoreCase));

				using (var reader = cmd.ExecuteReader())
				{
					var objects = new Dictionary<string, SmartObject>(StringComparer.Ordinal);

					while (reader.Read())
					{
						SmartObject smartObject;
						var som = reader.GetString(0);
						if (!objects.TryGetValue(som, out smartObject))
						{
							smartObject = new SmartObject { Name = som };
							var xml = reader.GetString(3);
							XmlHelper.FromXml(r =>
							{
								smartObject.Types = r.ReadNameCollection("type").Select(
									i => EnumLookupCache<SmartObjectType>.Parse(i)
								).ToArray();
							}, xml);
							objects[som] = smartObject;
						}

						// Column 1 is the property name, column 2 its data type name parsed
						// through EnumLookupCache, and column 4 its display name.
						var propStruct = new SmartObjectProperty
										 {
											 Name = reader.GetString(1),
											 Type = EnumLookupCache<SmartObjectDataType>.Parse(reader.GetString(2)),
											 DisplayName = reader.GetString(4),
										 };

						// If Properties is null or is any collection other than a
						// List<SmartObjectProperty>, it is replaced with a new empty list before
						// the first add; later rows for the same object reuse that list.
						var properties = (smartObject.Properties as List<SmartObjectProperty>);
						if (properties == null)
						{
							properties = new List<SmartObjectProperty>();
							smartObject.Properties = properties;
						}

						properties.Add(propStruct);
					}

					return objects.Values;
				}
			}
		}
		/// <summary>
		/// The association name is passed as given, with no wildcard conversion, and the first
		/// column of the first row is returned.
		/// </summary>
		public string GetAssociationSmartObjectName(string associationName)
		{
			using (var cmd = DacSettings.CreateCommand("[SmartBroker].[GetAssociationSmartObjectName]", CommandType.StoredProcedure))
			{
				cmd.Parameters.AddWithValue("@AssociationName", associationName);
				return cmd.ExecuteScalar<string>();
			}
		}
		public SmartObject GetAssociationSmartObjectInfo(Guid SOid)
		{
			using (var cmd = DacSettings.CreateCommand("[SmartBroker].[GetAssociationSmartObjectInfo]", CommandType.StoredProcedure))
			{
				cmd.Parameters.AddWithValue("@SmartObjectGUID", SOid);
				return ReadAssociationSmartObjectInfo(cmd);
			}
		}
		public SmartObject GetAssociationSmartObjectInfo(string systemName)
		{
			using (var cmd = DacSettings.CreateCommand("[SmartBroker].[GetAssociationSmartObjectInfo]", CommandType.StoredProcedure))
			{
				cmd.Parameters.AddWithValue("@SystemName", systemName);
				return ReadAssociationSmartObjectInfo(cmd);
			}
		}
		/// <summary>
		/// Returns the stored graph string for the given key as a single scalar value.
		/// </summary>
		public string GetCachedSmartObjectGraph(string smartObjectsKey)
		{
			using (var cmd = DacSettings.CreateCommand("[SmartBroker].[GetCachedSmartObjectGraph]", CommandType.StoredProcedure))
			{
				cmd.Parameters.AddWithValue("@SmartObjects", smartObjectsKey);
				return cmd.ExecuteScalar<string>();
			}
		}
		/// <summary>
		/// Filters by the smart object authorization class, the current identity's ID and the Read
		/// right, cast to long for the parameter.
		/// </summary>
		public string GetCompareSmartObjects()
		{
			using (var cmd = DacSettings.CreateCommand("[SmartBroker].[GetCompareSmartObjects]", CommandType.StoredProcedure))
			{
				cmd.Parameters.AddWithValue("@AuthorizationClassID", AUTHORIZATION_SMARTOBJECT_CLASS);
				cmd.Parameters.AddWithValue("@IdentityID", IdentityReference.ID);
				cmd.Parameters.AddWithValue("@Rights", (long)Authorization.Interfaces.GeneralRights.Read);
				return cmd.ExecuteScalar<string>();
			}
		}

		public int GetCheckSum()
		{
			using (var cmd = DacSettings.CreateCommand("[SmartBroker].[GetCheckSum]", CommandType.StoredProcedure))
			{
				return cmd.ExecuteScalar<int>();
			}
		}

		public IDictionary<Guid, DateTime> GetSmartObjectChanges(IEnumerable<Guid> smartObjectGuids)
		{
			var results = new Dictionary<Guid, DateTime>();

			var checkSmartObjectGuids = smartObjectGuids != null;
			if (checkSmartObjectGuids && !smartObjectGuids.Any())
				return results;

			// The table-valued parameter needs a sequence even when unfiltered, so null becomes an
			// empty array.
			smartObjectGuids = smartObjectGuids ?? new Guid[0];

			using (var table = CreateSmartObjectGuidsTable(smartObjectGuids))
			{
				using (var cmd = DacSettings.CreateCommand("[SmartBroker].[GetSmartObjectChanges]", CommandType.StoredProcedure))
				{
					// The Guids go to the procedure as one table parameter of type
					// [SmartBroker].[GuidTableType].
					cmd.Parameters.AddWithValue("@SmartObjectGuids", SourceCode.Data.DbArrayValue.FromTable("[SmartBroker].[GuidTableType]", table));
					cmd.Parameters.AddWithValue("@CheckSmartObjectGuids", checkSmartObjectGuids);

					using (IDataReader reader = cmd.ExecuteReader())
					{
						// Ordinals are resolved once by column name rather than per row.
						var guidColumn = reader.GetOrdinal("Guid");
						var lastUpdatedColumn = reader.GetOrdinal("LastModified");

						while (reader.Read())
						{
							// Rows missing either value are skipped rather than read as defaults.
							if (reader.IsDBNull(guidColumn) || reader.IsDBNull(lastUpdatedColumn))
								continue;

							var guid = reader.GetGuid(guidColumn);
							var lastModified = reader.GetDateTime(lastUpdatedColumn);

							// Dictionary.Add throws if the procedure returns the same Guid twice.
							results.Add(guid, lastModified);
						}

						return results;
					}
				}
			}
		}

		public DirectSmartObject GetDirectSmartObject(string systemName)
		{
			return GetSmartObjectForExecute(systemName);
		}

		public DirectSmartObject GetDirectSmartObject(Guid smartobjectGuid)
		{
			return GetSmartObjectForExecute(smartobjectGuid);
		}

		public DirectSmartObject GetSmartObjectForExecute(Guid smartObjectGuid, long version = -1)
		{
			return GetSmartObjectForExecute(smartObjectGuid, null, version);
		}

		/// <summary>
		/// Both null and empty names are rejected, each with ArgumentNullException.
		/// </summary>
		public DirectSmartObject GetSmartObjectForExecute(string smartObjectName, long version = -1)
		{
			if (string.IsNullOrEmpty(smartObjectName))
			{
				throw new ArgumentNullException("smartObjectName");
			}

			return GetSmartObjectForExecute(Guid.Empty, smartObjectName, version);
		}

		/// <summary>
		/// Loads the definition through GetSmartObject, with its caching, and wraps it in a new
		/// DirectSmartObject.
		/// </summary>
		DirectSmartObject GetSmartObjectForExecute(Guid smartObjectGuid, string smartObjectName, long version = -1)
		{
			var so = GetSmartObject(smartObjectGuid, smartObjectName, version);
			var smartObject = new DirectSmartObject();
			smartObject.Load(so);

			return smartObject;
		}

		/// <summary>
		/// Builds a cache key of the Guid text, with "|version" appended when a version is given;
		/// for example Guid G with version 3 gives "G|3" and version -1 gives "G". A name-only
		/// request uses a Guid found in _smartObjectResolvedGuid; with no mapping the key stays
		/// null and the database is always queried.
		/// </summary>
		public SmartObject GetSmartObject(Guid smartObjectGuid, string smartObjectName, long version)
		{
			string key = null;
			if (smartObjectGuid == Guid.Empty && !string.IsNullOrEmpty(smartObjectName))
			{
				// Check to see if we have resolved the Guid for name before...
				Guid guidKey;
				if (_smartObjectResolvedGuid.TryGetValue(smartObjectName, out guidKey))
				{
					key = guidKey.ToString();
				}
			}
			else
			{
				key = smartObjectGuid.ToString();
			}

			if (!string.IsNullOrEmpty(key) && version > -1)
			{
				key = string.Format("{0}|{1}", key, version);
			}

			var value = default(SmartObject);
			// The database is queried when there is no key or the key is not cached.
			if (string.IsNullOrEmpty(key) || !_smartObjectForExecuteCollection.TryGetValue(key, out value))
			{
				using (var cmd = DacSettings.CreateCommand("[SmartBroker].[GetSmartObject]", CommandType.StoredProcedure))
				{
					// Only a non-empty Guid, a non-empty name and a version above -1 are sent, so
					// each parameter the caller leaves out is omitted from the call.
					var emptyKey = new Guid();
					if (!emptyKey.Equals(smartObjectGuid))
					{
						cmd.Parameters.AddWithValue("@SmartObjectGUID", smartObjectGuid);
					}

					if (!string.IsNullOrEmpty(smartObjectName))
					{
						cmd.Parameters.AddWithValue("@SystemName", smartObjectName);
					}

					if (version > -1)
					{
						cmd.Parameters.AddWithValue("@Version", version);
					}

					value = ReadSmartObject(cmd);

					if (value != null)
					{
						// The entry is stored under the key built from the returned Guid, not from
						// the request, so name and Guid requests for the same object share one
						// entry.
						key = value.Guid.ToString();

						if (!string.IsNullOrEmpty(key) && version > -1)
						{
							key = string.Format("{0}|{1}", key, version);
						}

						_smartObjectForExecuteCollection.SetValue(key, value);

						// Records the mapping both ways; the name-to-Guid map is what lets the
						// next name-only call build a key at the top of this method.
						_smartObjectResolvedSystemName.SetValue(value.Guid, value.Name);
						_smartObjectResolvedGuid.SetValue(value.Name, value.Guid);
					}
				}
			}

			return value;
		}

		/// <summary>
		/// An empty Guid returns null, not an empty sequence.
		/// </summary>
		public IEnumerable<SmartObject> GetGeneratedSmartObjects(Guid serviceInstanceGuid)
		{
			if (serviceInstanceGuid == Guid.Empty)
				return null;

			using (var directives = new DacParameterCollection())
			{
				directives.AddWithValue("@ServiceInstanceGUID", serviceInstanceGuid);
				return GetSmartObjectsCompact("[SmartBroker].[GetGeneratedSmartObjects]", directives, true);
			}
		}

		/// <summary>
		/// Parses the XML, lets AppendAssociations change the document, then serializes the result
		/// back to a string.
		/// </summary>
		public string GetGraphSmartObject(string directSmartObjectXml)
		{
			XDocument baseXml = null;
			try
			{
				baseXml = XmlHelper.CreateXDocument(directSmartObjectXml);

				AppendAssociations(baseXml);

				return baseXml.OuterXml();
			}
			finally { baseXml = null; }
		}
		/// <summary>
		///		Gets the decrypted password.
		/// </summary>
		/// <param name="xmlDocServiceInstance"></param>
		/// <param name="XMLKeyPair"></param>
		/// <param name="KeySize"></param>
		/// <returns>Returns a string containing the decrypted password.</returns>
		public static string GetPasswordFromConfiguration(XDocument xmlDocServiceInstance, string XMLKeyPair, int KeySize)
		{
			if (xmlDocServiceInstance == null)
			{
				throw new ArgumentNullException("xmlDocServiceInstance");
			}

			// The leading // matches the first password element at this path anywhere in the
			// document.
			var passwordElement = xmlDocServiceInstance.XPathSelectElement("//serviceconfig/serviceauthentication/password");

			// Configuration with no password element yields an empty string, not null.
			if (passwordElement == null)
				return string.Empty;

			var password = DecryptPassword(passwordElement.Value, XMLKeyPair, KeySize);
			// Clears the element in the caller's document after decryption, so the returned string
			// is the only copy of the plain value.
			passwordElement.SetValue(string.Empty);

			return password;
		}
		/// <summary>
		/// Decrypts a password using the supplied <see cref="RSACryptoServiceProvider"/> key-pair.
		/// </summary>
		/// <param name="password"></param>
		/// <param name="XMLKeyPair"></param>
		/// <param name="KeySize"></param>
		/// <returns></returns>
		/// <exception cref="System.Security.Cryptography.CryptographicException"></exception>
		internal static string DecryptPassword(string password, string XMLKeyPair, int KeySize)
		{
			// An empty stored value yields an empty string.
			if (string.IsNullOrEmpty(password))
				return string.Empty;

			// With no key pair or a key size of zero, the stored value is returned unchanged.
			if (string.IsNullOrEmpty(XMLKeyPair) || KeySize == 0)
				return password;

			var param = new CspParameters();
			// Uses the machine key store rather than the current user's profile store.
			param.Flags = CspProviderFlags.UseMachineKeyStore;

			using (var rsa = new RSACryptoServiceProvider(KeySize, param))
			{
				// Replaces the provider's generated key with the supplied key pair.
				rsa.FromXmlString(XMLKeyPair);

				// The stored value must be Base64 and is decrypted with PKCS#1 v1.5 padding (fOAEP
				// false); bad Base64 throws FormatException, and a wrong key or padding throws
				// CryptographicException.
				byte[] decrypted = rsa.Decrypt(Convert.FromBase64String(password), false);

				// The decrypted bytes are read as UTF-8.
				string passwordDecrypted = System.Text.Encoding.UTF8.GetString(decrypted);
				return passwordDecrypted;
			}
		}

		public IEnumerable<SmartObject> GetReportableSmartObjects(bool All)
		{
			using (var directives = new DacParameterCollection())
			{
				// The All flag is passed as @AllVersions.
				directives.AddWithValue("@AllVersions", All);
				return GetSmartObjectsCompact("[SmartBroker].[GetReportableSmartObjects]", directives, true);
			}
		}

		/// <summary>
		/// Determines if the specified password should be retained.
		/// </summary>
		/// <param name="xmlDocServiceInstance"></param>
		/// <returns>true if retention is specified; otherwise false.</returns>
		public static bool GetRetainPassword(XDocument xmlDocServiceInstance)
		{
			// Returns false when the element, the retainpassword attribute or a parsable value is
			// missing; bool.TryParse accepts "true" in any case, while "1" fails and leaves false.
			var passwordElement = xmlDocServiceInstance.XPathSelectElement("//serviceconfig/serviceauthentication");
			var retainPassword = false;
			if (passwordElement != null)
			{
				var xAttribute = passwordElement.GetAttribute("retainpassword");
				if (xAttribute != null)
				{
					bool.TryParse(xAttribute.Value, out retainPassword);
				}
			}
			return retainPassword;
		}

		/// <summary>
		/// Returns null for an unknown Guid. The Read right is checked before cloning, and the
		/// clone carries only the service type name; serviceType is passed as null when the type is
		/// not cached.
		/// </summary>
		public IServiceInstance FindServiceInstance(Guid serviceInstanceGuid)
		{
			IServiceInstance serviceInstance;
			if (!ServiceInstanceCache.TryGetValue(serviceInstanceGuid, out serviceInstance))
				return null;
			CheckObjectAuthorization(serviceInstanceGuid, serviceInstance.Name, Authorization.Interfaces.GeneralRights.Read, "ServiceInstance", true);

			IServiceType serviceType;
			ServiceTypeCache.TryGetValue(serviceInstance.ServiceTypeGuid, out serviceType);

			var clone = (serviceInstance as Model.ServiceInstance).Clone(ServiceInstanceCloneOption.ServiceTypeName, serviceType);

			return clone;
		}
		/// <summary>
		/// The join is an inner join, so instances whose service type is not in ServiceTypeCache
		/// are left out; both filters match case-insensitively.
		/// </summary>
		public IReadOnlyCollection<IServiceInstance> FindServiceInstances(string serviceName, string serviceInstanceName)
		{
			var serviceFilter = SourceCode.Text.RegularExpressions.Wildcard.Create(serviceName, SourceCode.Text.RegularExpressions.WildcardOptions.IgnoreCase);
			var serviceInstanceFilter = SourceCode.Text.RegularExpressions.Wildcard.Create(serviceInstanceName, SourceCode.Text.RegularExpressions.WildcardOptions.IgnoreCase);
			return (
				from serviceInstance in ServiceInstanceCache.Values.OfType<Model.ServiceInstance>()
				join serviceType in ServiceTypeCache.Values on serviceInstance.ServiceTypeGuid equals serviceType.Guid
				where serviceFilter.IsMatch(serviceType.Name) && serviceInstanceFilter.IsMatch(serviceInstance.Name)
				select new { serviceInstance, serviceType }
			).Select(a => (a.serviceInstance.Clone(ServiceInstanceCloneOption.ServiceTypeName, a.serviceType))).ToArray();
		}

		public Model.ServiceFolder GetServiceFolders(Guid serviceInstanceGuid)
		{
			IServiceInstance serviceInstance;
			if (!ServiceInstanceCache.TryGetValue(serviceInstanceGuid, out serviceInstance))
				return null;

			// Returns null when the instance is missing, is not a Model.ServiceInstance, or has no
			// folder; otherwise it returns a folder clone.
			return (serviceInstance as Model.ServiceInstance)?.ServiceFolder?.Clone();
		}
		public IServiceInstance GetServiceInstanceCompact(Guid serviceInstanceGuid)
		{
			IServiceInstance serviceInstance;
			if (!ServiceInstanceCache.TryGetValue(serviceInstanceGuid, out serviceInstance))
				return null;

			IServiceType serviceType;
			ServiceTypeCache.TryGetValue(serviceInstance.ServiceTypeGuid, out serviceType);

			// Includes HasPassword but not Password, so the compact clone shows whether a password
			// exists without carrying it.
			var target = (serviceInstance as Model.ServiceInstance).Clone(ServiceInstanceCloneOption.ServiceTypeGuid | ServiceInstanceCloneOption.ServiceType | ServiceInstanceCloneOption.Config | ServiceInstanceCloneOption.HasPassword | ServiceInstanceCloneOption.ServiceExtend, serviceType);

			return target;
		}
		/// <summary>
		/// The cache must hold the instance before the database is queried; its service objects are
		/// then read and combined with a clone that has folders but no config.
		/// </summary>
		public IServiceInstance GetServiceInstanceCompactForObjects(Guid serviceInstanceGuid)
		{
			IServiceInstance serviceInstance;
			if (!ServiceInstanceCache.TryGetValue(serviceInstanceGuid, out serviceInstance))
				return null;

			const ServiceInstanceCloneOption option =
				ServiceInstanceCloneOption.ServiceTypeGuid |
				ServiceInstanceCloneOption.ServiceType |
				ServiceInstanceCloneOption.Folders |
				ServiceInstanceCloneOption.ServiceExtend;

			IEnumerable<ServiceObject> serviceObjects;
			using (var cmd = DacSettings.CreateCommand("[SmartBroker].[GetServiceObjectsCompactByServiceInstanceGuid]", CommandType.StoredProcedure))
			{
				cmd.Parameters.AddWithValue("@ServiceInstanceGuid", serviceInstanceGuid);

				using (var reader = cmd.ExecuteReader())
				{
					serviceObjects = ReadServiceObjects(reader);
				}
			}

			return CloneAndCombine(serviceInstance as Model.ServiceInstance, option, serviceObjects);
		}
		public IServiceInstance GetServiceInstanceConfig(Guid serviceInstanceGuid)
		{
			IServiceInstance serviceInstance;
			if (!ServiceInstanceCache.TryGetValue(serviceInstanceGuid, out serviceInstance))
				return null;

			IServiceType serviceType;
			ServiceTypeCache.TryGetValue(serviceInstance.ServiceTypeGuid, out serviceType);

			// Unlike the compact form, this clone carries Config together with Password.
			var target = (serviceInstance as Model.ServiceInstance).Clone(ServiceInstanceCloneOption.ServiceTypeGuid | ServiceInstanceCloneOption.ServiceType | ServiceInstanceCloneOption.Config | ServiceInstanceCloneOption.Password, serviceType);

			return target;
		}
		public IReadOnlyCollection<IServiceInstance> GetServiceInstanceForExecuteCollection(IEnumerable<Guid> serviceInstanceGuids)
		{
			if (serviceInstanceGuids == null)
				throw new ArgumentNullException("serviceInstanceGuids");

			var results = new List<IServiceInstance>();
			// Duplicate Guids are removed first, and Guids not in the cache are skipped silently,
			// so the result can be shorter than the input.
			foreach (var serviceInstanceGuid in serviceInstanceGuids.Distinct())
			{
				IServiceInstance serviceInstance;
				if (!ServiceInstanceCache.TryGetValue(serviceInstanceGuid, out serviceInstance))
					continue;

				IServiceType serviceType;
				ServiceTypeCache.TryGetValue(serviceInstance.ServiceTypeGuid, out serviceType);

				var clone = (serviceInstance as Model.ServiceInstance).Clone(
				    ServiceInstanceCloneOption.ServiceTypeGuid | ServiceInstanceCloneOption.ServiceType | ServiceInstanceCloneOption.Config | ServiceInstanceCloneOption.Password |
				    ServiceInstanceCloneOption.Folders | ServiceInstanceCloneOption.ServiceExtend | ServiceInstanceCloneOption.ServiceMetadata | ServiceInstanceCloneOption.WebServiceMetadataStream,
				    serviceType);

				results.Add(clone);
			}
			return results;
		}
		/// <summary>
		/// Unlike the other getters, throws for an unknown Guid, with the resource message
		/// formatted with that Guid.
		/// </summary>
		public IServiceInstance GetServiceInstanceFull(Guid serviceInstanceGuid)
		{
			IServiceInstance serviceInstance;
			if (!ServiceInstanceCache.TryGetValue(serviceInstanceGuid, out serviceInstance))
				throw new Exception(string.Format(global::ServiceBrokerStore.Properties.Resources.ErrorServiceInstanceGUIDDoesNotExist, serviceInstanceGuid));
			IServiceType serviceType;
			ServiceTypeCache.TryGetValue(serviceInstance.ServiceTypeGuid, out serviceType);

			var target = (serviceInstance as Model.ServiceInstance).Clone(ServiceInstanceCloneOption.ServiceTypeGuid | ServiceInstanceCloneOption.ServiceType | ServiceInstanceCloneOption.Config | ServiceInstanceCloneOption.Password | ServiceInstanceCloneOption.Folders | ServiceInstanceCloneOption.ServiceExtend | ServiceInstanceCloneOption.ServiceMetadata | ServiceInstanceCloneOption.WebServiceMetadataStream, serviceType);

			return target;
		}
		public IServiceInstance GetServiceInstanceConfigAndExtend(string serviceInstanceName)
		{
			// Matches the name with invariant-culture case-insensitive comparison and takes the
			// first match in the cache's value order.
			var serviceInstance = ServiceInstanceCache.Values.OfType<Model.ServiceInstance>().FirstOrDefault(i => i.Name.Equals(serviceInstanceName, System.StringComparison.InvariantCultureIgnoreCase));
			if (serviceInstance == null)
				return null;
			IServiceType serviceType;
			ServiceTypeCache.TryGetValue(serviceInstance.ServiceTypeGuid, out serviceType);
			return serviceInstance.Clone(ServiceInstanceCloneOption.ServiceTypeGuid | ServiceInstanceCloneOption.ServiceType | ServiceInstanceCloneOption.ServiceTypeName | ServiceInstanceCloneOption.Config | ServiceInstanceCloneOption.ServiceExtend, serviceType);
		}
	}
}
