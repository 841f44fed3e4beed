/*
 * Models a service instance that is filled from XML (a full or a compact form) or from a database
 * row, and that can then be compared, checksummed and cloned in parts. Authentication properties
 * read and write through the ServiceAuthentication object, while Description, DisplayName and
 * ServiceKeys come from Metadata and stay null until Metadata is set. The XML readers hand each
 * child element to a helper, and the helpers that loop over children read their own start and end
 * tags, so the outer loop resumes on the next sibling. Parse reads plain columns directly and
 * passes XML-valued columns through XmlHelper.FromXml into those same helpers.
 */
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
using SourceCode.SmartObjects.ServiceBrokerStore.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Xml;

namespace SourceCode.SmartObjects.ServiceBrokerStore.Model
{
	/// <summary>
	/// The service instance model.
	/// </summary>
	public class ServiceInstance : IBaseXmlSerializable, IServiceInstance, ISettingKeyContainer, IEquatable<ServiceInstance>, ICheckSum
	{
		/// <inheritdoc/>
		public string Description => Metadata?.Description;
		/// <inheritdoc/>
		public string DisplayName => Metadata?.DisplayName;
		/// <inheritdoc/>
		public bool EnforceImpersonation => ServiceAuthentication.EnforceImpersonation;
		/// <inheritdoc/>
		public bool CacheOAuthTokenForServiceAccount => ServiceAuthentication.CacheOAuthTokenForServiceAccount;
		/// <inheritdoc/>
		public string Extra => ServiceAuthentication.Extra;
		/// <inheritdoc/>
		public Guid Guid { get; internal set; }
		/// <inheritdoc/>
		public bool? HasPassword { get => ServiceAuthentication.HasPassword; internal set => ServiceAuthentication.HasPassword = value; }
		/// <inheritdoc/>
		public bool Impersonate => ServiceAuthentication.Impersonate;
		/// <inheritdoc/>
		public bool IsRequired => ServiceAuthentication.IsRequired;
		/// <inheritdoc/>
		public MetadataSchemas MetadataSchemas { get; internal set; }
		/// <inheritdoc/>
		public string Name { get; internal set; }
		/// <inheritdoc/>
		public string OAuthResourceAudience => ServiceAuthentication.OAuthResourceAudience;
		/// <inheritdoc/>
		public string OAuthResourceId => ServiceAuthentication.OAuthResourceId;
		/// <inheritdoc/>
		public string OAuthToken => ServiceAuthentication.OAuthToken;
		/// <inheritdoc/>
		public string Password { get => ServiceAuthentication.Password; internal set => ServiceAuthentication.Password = value; }
		/// <inheritdoc/>
		public string SecurityProvider => ServiceAuthentication.SecurityProvider;
		/// <inheritdoc/>
		public IEnumerable<ExtendObject> ServiceExtendObjects { get; internal set; }
		/// <inheritdoc/>
		public ServiceFolder ServiceFolder { get; internal set; }
		/// <inheritdoc/>
		public IEnumerable<ServiceKey> ServiceKeys => Metadata?.ServiceKeyCollection;
		/// <inheritdoc/>
		public string ServiceMetadataXml { get; internal set; }
		/// <inheritdoc/>
		public IEnumerable<ServiceObject> ServiceObjects { get; internal set; }
		/// <inheritdoc/>
		public string ServiceType { get; internal set; }
		/// <inheritdoc/>
		public string ServiceTypeName { get; internal set; }
		/// <inheritdoc/>
		public Guid ServiceTypeGuid { get; internal set; }
		/// <inheritdoc/>
		public IReadOnlyCollection<ISettingKey> SettingKeys { get; internal set; }
		/// <inheritdoc/>
		public bool UseOAuth => ServiceAuthentication.UseOAuth;

		/// <inheritdoc/>
		public string UserName
		{
			get => ServiceAuthentication.UserName;
			set => ServiceAuthentication.UserName = value;
		}

		/// <inheritdoc/>
		IReadOnlyDictionary<string, string> IServiceInstance.ServiceKeys => Metadata?.ReadOnlyServiceKeyCollection;
		/// <summary>
		/// Created up front so the delegating properties work on a new instance; ReadServiceConfig
		/// and Clone replace the object, so a reference taken earlier can go stale.
		/// </summary>
		internal ServiceAuthentication ServiceAuthentication { get; set; } = new ServiceAuthentication();
		/// <summary>
		/// Null until ReadXml, ReadXmlCompact, Parse or Clone assigns it.
		/// </summary>
		internal Metadata Metadata { get; set; }

		public void ReadXml(XmlReader reader)
		{
			reader.ThrowIfNull(nameof(reader));

			// Attributes are read first; names not listed below are ignored.
			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				do
				{
					switch (reader.Name)
					{
						case "name":
							Name = reader.Value;
							break;
						case "guid":
							// XmlConvert.ToGuid throws a FormatException for a malformed guid
							// attribute.
							Guid = XmlConvert.ToGuid(reader.Value);
							break;
						case "type":
							ServiceType = reader.Value;
							break;
						case "servicename":
							ServiceTypeName = reader.Value;
							break;
					}
				} while (reader.MoveToNextAttribute());

				// Returns the reader from the last attribute to the element, so IsEmptyElement and
				// ReadStartElement below act on the element itself.
				reader.MoveToElement();
			}

			// Name and emptiness are captured before ReadStartElement moves past the start tag; a
			// self-closing element has no end tag, so it returns early and ReadEndElement is never
			// called.
			var currentName = reader.Name;
			var isEmptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (isEmptyElement)
				return;

			// Every branch must advance the reader or this loop never ends; Skip passes over
			// unknown children and text nodes.
			while (reader.NodeType != XmlNodeType.EndElement || reader.Name != currentName)
			{
				switch (reader.Name)
				{
					case "metadata":
						Metadata = reader.ReadObject<Metadata>();
						break;
					case "serviceobject":
						ReadServiceObject(reader);
						break;
					case "servicefolder":
						ServiceFolder = reader.ReadObject<ServiceFolder>();
						break;
					case "serviceextend":
						ReadServiceExtend(reader);
						break;
					case "serviceconfig":
						ReadServiceConfig(reader);
						break;
					case "serviceMetadataXML":
						ReadServiceMetadataXml(reader);
						break;
					case "webSeriveMetadataStream":
						ReadWebServiceMetadataStream(reader);
						break;
					default:
						reader.Skip();
						break;
				}
			}

			// Consumes this element's end tag so the caller's loop continues on the next sibling.
			reader.ReadEndElement();
		}

		/// <summary>
		/// Reads only the name, guid and type attributes and the metadata and serviceconfig
		/// children; servicename and all other children are skipped, so those properties keep their
		/// current values.
		/// </summary>
		public void ReadXmlCompact(XmlReader reader)
		{
			reader.ThrowIfNull(nameof(reader));

			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				do
				{
					switch (reader.Name)
					{
						case "name":
							Name = reader.Value;
							break;
						case "guid":
							Guid = XmlConvert.ToGuid(reader.Value);
							break;
						case "type":
							ServiceType = reader.Value;
							break;
					}
				} while (reader.MoveToNextAttribute());

				reader.MoveToElement();
			}

			var currentName = reader.Name;
			var isEmptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (isEmptyElement)
				return;

			while (reader.NodeType != XmlNodeType.EndElement || reader.Name != currentName)
			{
				switch (reader.Name)
				{
					case "metadata":
						Metadata = reader.ReadObject<Metadata>();
						break;
					case "serviceconfig":
						ReadServiceConfig(reader);
						break;
					default:
						reader.Skip();
						break;
				}
			}

			// Runs only when the element has content; a self-closing element returns earlier and
			// leaves ServiceFolder unchanged.
			ServiceFolder = new ServiceFolder();
			reader.ReadEndElement();
		}

		/// <summary>
		/// ServiceObjects is not compared, so two instances that differ only in their service
		/// objects count as equal.
		/// </summary>
		public bool Equals(ServiceInstance other)
		{
			if (other == null)
				return false;

			return Guid == other.Guid &&
				   Name == other.Name &&
				   ServiceTypeGuid == other.ServiceTypeGuid &&
				   Metadata.EqualsWithNullCheck(other.Metadata) &&
				   ServiceType == other.ServiceType &&
				   ServiceTypeName == other.ServiceTypeName &&
				   ServiceAuthentication.EqualsWithNullCheck(other.ServiceAuthentication) &&
				   SettingKeys.SequenceEqualWithNullCheck(other.SettingKeys) &&
				   ServiceExtendObjects.SequenceEqualWithNullCheck(other.ServiceExtendObjects) &&
				   ServiceFolder.EqualsWithNullCheck(other.ServiceFolder) &&
				   ServiceMetadataXml == other.ServiceMetadataXml &&
				   MetadataSchemas.EqualsWithNullCheck(other.MetadataSchemas);
		}

		public override bool Equals(object other)
		{
			return Equals(other as ServiceInstance);
		}

		/// <summary>
		/// Starts from 17 and folds in the same fields, in the same order, that Equals compares;
		/// reordering the calls changes the result. The Cast throws InvalidCastException if any
		/// setting key is not a SettingKey.
		/// </summary>
		public int GetCheckSum()
		{
			var code = 17.Hash(Guid)
						 .Hash(Name)
						 .Hash(ServiceTypeGuid)
						 .CheckSum(Metadata)
						 .Hash(ServiceType)
						 .Hash(ServiceTypeName)
						 .CheckSum(ServiceAuthentication)
						 .CheckSumEnumerable(SettingKeys?.Cast<SettingKey>())
						 .CheckSumEnumerable(ServiceExtendObjects)
						 .CheckSum(ServiceFolder)
						 .Hash(ServiceMetadataXml)
						 .CheckSum(MetadataSchemas);

			return code;
		}

		/// <summary>
		/// Hashes Guid, which Equals also compares, so equal instances share a hash code. The
		/// checksum is not used, as its authentication part counts HasPassword, which Equals leaves
		/// out.
		/// </summary>
		public override int GetHashCode()
		{
			return 17.Hash(Guid);
		}

		/// <summary>
		/// Fills the instance from one row; ServiceObjects is not read here and keeps its current
		/// value.
		/// </summary>
		internal void Parse(IDataReader dataReader)
		{
			// A null Guid column becomes Guid.Empty through GetValueOrDefault.
			Guid = dataReader.GetGuid("Guid").GetValueOrDefault();
			Name = dataReader.GetString("Name");
			ServiceTypeGuid = dataReader.GetGuid("ServiceTypeGuid").GetValueOrDefault();
			// A new Metadata is created for each call, so nothing from an earlier parse is kept.
			Metadata = new Metadata();
			Metadata.Parse(dataReader);
			ServiceAuthentication.Parse(dataReader);

			// Each XML column is handed to a callback that reads it; the lambdas assign the result
			// to the matching property.
			XmlHelper.FromXml(xmlReader => SettingKeys = xmlReader.ReadCollection<SettingKey>("key"), dataReader.GetString("SettingKeysXML"));
			XmlHelper.FromXml(xmlReader => ServiceFolder = xmlReader.ReadObject<ServiceFolder>(), dataReader.GetString("FoldersXML"));
			XmlHelper.FromXml(ReadServiceExtend, dataReader.GetString("ServiceExtendXML"));
			ServiceMetadataXml = dataReader.GetString("ServiceMetadataXML");
			// This column may hold either a MetadataSchemas root or a wrapper element;
			// ReadWebServiceMetadataStream accepts both.
			XmlHelper.FromXml(ReadWebServiceMetadataStream, dataReader.GetString("WebServiceMetadataStream"));
		}

		/// <summary>
		/// Used by both XML readers. SettingKeys and ServiceAuthentication are replaced only when
		/// their child elements are present; if a child is absent, the existing value is kept (for
		/// example, the default authentication object).
		/// </summary>
		internal void ReadServiceConfig(XmlReader reader)
		{
			reader.ThrowIfNull(nameof(reader));

			var currentName = reader.Name;
			var isEmptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (isEmptyElement)
				return;

			while (reader.NodeType != XmlNodeType.EndElement || reader.Name != currentName)
			{
				switch (reader.Name)
				{
					case "settings":
						SettingKeys = reader.ReadCollection<SettingKey>("key");
						break;
					case "serviceauthentication":
						ServiceAuthentication = reader.ReadObject<ServiceAuthentication>();
						break;
					default:
						reader.Skip();
						break;
				}
			}

			reader.ReadEndElement();
		}

		private void ReadServiceExtend(XmlReader reader)
		{
			var currentName = reader.Name;
			var isEmptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (isEmptyElement)
				return;

			while (reader.NodeType != XmlNodeType.EndElement || reader.Name != currentName)
			{
				switch (reader.Name)
				{
					case "objects":
						// A later objects element replaces the collection from an earlier one.
						ServiceExtendObjects = reader.ReadCollection<ExtendObject>("objectdata");
						break;
					default:
						reader.Skip();
						break;
				}
			}

			reader.ReadEndElement();
		}

		private void ReadServiceMetadataXml(XmlReader reader)
		{
			reader.ThrowIfNull(nameof(reader));

			var currentName = reader.Name;
			var isEmptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (isEmptyElement)
				return;

			while (reader.NodeType != XmlNodeType.EndElement || reader.Name != currentName)
			{
				switch (reader.Name)
				{
					case "string":
						// ReadElementString returns the text and moves past the end tag; if there
						// are several string children, the last one wins.
						ServiceMetadataXml = reader.ReadElementString();
						break;
					default:
						reader.Skip();
						break;
				}
			}

			reader.ReadEndElement();
		}

		private void ReadServiceObject(XmlReader reader)
		{
			var currentName = reader.Name;
			var isEmptyElement = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (isEmptyElement)
				return;

			while (reader.NodeType != XmlNodeType.EndElement || reader.Name != currentName)
			{
				switch (reader.Name)
				{
					case "objects":
						// Assigned each time an objects child appears, so the last one wins.
						ServiceObjects = reader.ReadCollection<ServiceObject>("object");
						break;
					default:
						reader.Skip();
						break;
				}
			}

			reader.ReadEndElement();
		}

		private void ReadWebServiceMetadataStream(XmlReader reader)
		{
			reader.ThrowIfNull(nameof(reader));

			// Handles both shapes: the reader may sit directly on MetadataSchemas, or on a wrapper
			// element whose child is MetadataSchemas.
			if (reader.Name == "MetadataSchemas")
			{
				MetadataSchemas = reader.ReadObject<MetadataSchemas>();
			}
			else
			{
				var currentName = reader.Name;
				var isEmptyElement = reader.IsEmptyElement;
				reader.ReadStartElement();
				if (isEmptyElement)
					return;

				while (reader.NodeType != XmlNodeType.EndElement || reader.Name != currentName)
				{
					switch (reader.Name)
					{
						case "MetadataSchemas":
							MetadataSchemas = reader.ReadObject<MetadataSchemas>();
							break;
						default:
							reader.Skip();
							break;
					}
				}

				reader.ReadEndElement();
			}
		}

		/// <summary>
		/// Guid, Name and a Metadata copy are always carried over; every other part is copied only
		/// when its flag is set in option. ServiceObjects is never copied.
		/// </summary>
		internal ServiceInstance Clone(ServiceInstanceCloneOption option, IServiceType serviceType = null)
		{
			var clone = new ServiceInstance()
			{
				Guid = Guid,
				Name = Name,
				Metadata = Metadata?.Clone()
			};

			// Each check is independent, so a combination such as Config and Folders copies both.
			if (option.HasFlag(ServiceInstanceCloneOption.ServiceTypeGuid))
				clone.ServiceTypeGuid = ServiceTypeGuid;

			// Taken from the serviceType argument, not from this instance; a null serviceType
			// leaves the value null.
			if (option.HasFlag(ServiceInstanceCloneOption.ServiceType))
				clone.ServiceType = serviceType?.TypeFullName;

			if (option.HasFlag(ServiceInstanceCloneOption.ServiceTypeName))
				clone.ServiceTypeName = serviceType?.Name;

			if (option.HasFlag(ServiceInstanceCloneOption.Config))
			{
				// ToArray gives the clone its own array of cloned keys. The Cast throws
				// InvalidCastException if any key is not a SettingKey.
				clone.SettingKeys = SettingKeys?.Cast<SettingKey>().Select(i => i.Clone()).ToArray();
				// This replaces the clone's authentication object, so it must run before the
				// HasPassword and Password steps below; otherwise those values would be written to
				// an object that is then thrown away.
				clone.ServiceAuthentication = ServiceAuthentication.Clone();
			}

			// Derived from this instance's Password: for example, a null password sets HasPassword
			// to false on the clone.
			if (option.HasFlag(ServiceInstanceCloneOption.HasPassword))
				clone.HasPassword = !string.IsNullOrEmpty(Password);

			// Copies the password as is; when both password flags are set, HasPassword and
			// Password are both written onto the same authentication object.
			if (option.HasFlag(ServiceInstanceCloneOption.Password))
				clone.Password = Password;

			if (option.HasFlag(ServiceInstanceCloneOption.Folders))
				clone.ServiceFolder = ServiceFolder?.Clone();

			if (option.HasFlag(ServiceInstanceCloneOption.ServiceExtend))
				clone.ServiceExtendObjects = ServiceExtendObjects?.Select(i => i.Clone()).ToArray();

			if (option.HasFlag(ServiceInstanceCloneOption.ServiceMetadata))
				clone.ServiceMetadataXml = ServiceMetadataXml;

			// MetadataSchemas is cloned rather than shared.
			if (option.HasFlag(ServiceInstanceCloneOption.WebServiceMetadataStream))
				clone.MetadataSchemas = MetadataSchemas?.Clone();

			return clone;
		}
	}
}
