using System;
using System.Collections.Generic;
using System.Xml;
using System.Collections;

using SourceCode.Framework;
using SourceCode.SmartObjects.Authoring.Extensions;

namespace SourceCode.SmartObjects.Authoring
{
	/// <summary>
	/// Represents a Parameter in <see cref="SmartMethodDefinition"/>s.
	/// </summary>
	public class SmartMethodParameterDefinition : PersistableContainerObjectXmlTextSerializable, IMetadata
	{
		/// <summary>
		/// Service element name that records, on a renamed service parameter, the name of the smart
		/// method parameter created from it.
		/// </summary>
		internal const string SMARTMETHODPARAMETERNAME = "smartmethodparameter";

		private PropertyDefinitionType _type;
		private MetaDataDefinition _metadata;
		private string _defaultValue;
		private RequiredType _userRequired;

		/// <summary>
		/// Constructor
		/// </summary>
		public SmartMethodParameterDefinition()
		{
			_type = PropertyDefinitionType.Text;
			_defaultValue = null;
		}

		#region IDisposable implementation

		protected override void Dispose(bool disposing)
		{
			// A repeated call returns at once. Metadata is disposed only when disposing, but the
			// references are dropped either way.
			if (IsDisposed)
				return;
			if (disposing)
			{
				if (_metadata != null)
					_metadata.Dispose();
			}
			_metadata = null;
			_defaultValue = null;

			base.Dispose(disposing);
		}

		#endregion // IDisposable implementation

		public PropertyDefinitionType Type
		{
			get
			{
				return _type;
			}
			set
			{
				OnNotifyPropertyChanged("Type", ref _type, value);
			}
		}

		/// <summary>
		/// Created on first read with this parameter passed in, so reads never see null, including
		/// those from ToString and WriteXml. OnSave checks the field instead, so metadata that was
		/// never used is not stored.
		/// </summary>
		public MetaDataDefinition Metadata
		{
			get
			{
				if (_metadata == null)
				{
					_metadata = new MetaDataDefinition(this);
				}
				return _metadata;
			}
			internal set
			{
				OnNotifyPropertyChanged("Metadata", ref _metadata, value);
			}
		}

		/// <summary>
		/// Null when the parameter is not held by a SmartMethodDefinition, which makes
		/// ContainedList, IsMapped and CheckDisplayName skip their method lookups.
		/// </summary>
		public SmartMethodDefinition SmartMethodDefinition
		{
			get
			{
				return Container as SmartMethodDefinition;
			}
		}

		public string DefaultValue
		{
			get
			{
				return _defaultValue;
			}
			set
			{
				OnNotifyPropertyChanged("DefaultValue", ref _defaultValue, value);
			}
		}

		public RequiredType UserRequired
		{
			get
			{
				return _userRequired;
			}
			set
			{
				OnNotifyPropertyChanged("UserRequired", ref _userRequired, value);
			}
		}

		protected override IEnumerable ContainedList
		{
			get
			{
				if (this.SmartMethodDefinition != null)
				{
					return this.SmartMethodDefinition.Parameters;
				}
				else
				{
					return null;
				}
			}
		}

		public override string ToString()
		{
			return this.Metadata.DisplayName;
		}

		/// <summary>
		/// Returns true at the first reference to this Name in any execution block's service
		/// objects. A reference is a property or method parameter whose Map is a Parameter mapping
		/// with that name, or a matching entry in an XML property's or XML method parameter's
		/// Mappings. XML property mappings match on name alone, while XML method parameter mappings
		/// must also be of Parameter type. Names compare case-sensitively.
		/// </summary>
		public bool IsMapped()
		{
			bool isMapped = false;
			if (this.SmartMethodDefinition != null)
			{
				foreach (ExecutionBlock eb in this.SmartMethodDefinition.ExecutionBlocks)
				{
					foreach (ServiceObject svObject in eb.ServiceInstance.ServiceObjects)
					{
						foreach (ServiceObjectProperty svProp in svObject.Properties)
						{
							if (svProp != null)
							{
								if (svProp.Map.MappingType == PropertyMappingType.Parameter)
								{
									if (svProp.Map.Name == this.Name)
									{
										isMapped = true;
										return isMapped;
									}
								}
							}

							if (svProp is XmlServiceObjectProperty)
							{
								foreach (Mapping map in (svProp as XmlServiceObjectProperty).Mappings)
								{
									if (map.Name == this.Name)
									{
										isMapped = true;
										return isMapped;
									}
								}
							}
						}

						foreach (ServiceObjectMethod svMethod in svObject.Methods)
						{
							foreach (ServiceObjectMethodParameter svMethodParam in svMethod.Parameters)
							{
								if (svMethodParam.Map.MappingType == PropertyMappingType.Parameter)
								{
									if (svMethodParam.Map.Name == this.Name)
									{
										isMapped = true;
										return isMapped;
									}
								}
								if (svMethodParam is XmlServiceObjectMethodParameter)
								{
									foreach (Mapping map in (svMethodParam as XmlServiceObjectMethodParameter).Mappings)
									{
										if (map.MappingType == PropertyMappingType.Parameter && map.Name == this.Name)
										{
											isMapped = true;
											return isMapped;
										}
									}
								}

							}
						}
					}
				}
			}

			return isMapped;
		}

		internal void UpdateWithServiceMethodParameter(ServiceObjectMethodParameter serviceParameter, SmartObjectDefinition smartObjectDefinition, SmartMethodDefinition smartMethodDefinition)
		{
			if (serviceParameter == null)
			{
				throw new System.ArgumentNullException("serviceParameter");
			}
			if (smartObjectDefinition == null)
			{
				throw new System.ArgumentNullException("smartObjectDefinition");
			}
			if (smartMethodDefinition == null)
			{
				throw new System.ArgumentNullException("smartMethodDefinition");
			}

			string name = serviceParameter.Name;
			MetaDataDefinition metadata = serviceParameter.Metadata.Clone<MetaDataDefinition>();

			// Every name and display name of the smart object's properties and of the method's
			// parameters is off limits for the new parameter, compared ignoring case.
			int i = 1;
			HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			for (int j = 0; j < smartObjectDefinition.Properties.Count; j++)
			{
				names.Add(smartObjectDefinition.Properties[j].Name);
				names.Add(smartObjectDefinition.Properties[j].DisplayName);
			}
			for (int j = 0; j < smartMethodDefinition.Parameters.Count; j++)
			{
				names.Add(smartMethodDefinition.Parameters[j].Name);
				names.Add(smartMethodDefinition.Parameters[j].DisplayName);
			}
			// Each pass rebuilds from the service parameter's original values with the next
			// number. Example: Id with display name ID, where Id is taken, becomes Id_1 and ID
			// (1); if either of those is taken too, it becomes Id_2 and ID (2).
			while (names.Contains(name) || names.Contains(metadata.DisplayName))
			{
				name = string.Format("{0}_{1}", serviceParameter.Name, i);
				metadata.DisplayName = string.Format("{0} ({1})", serviceParameter.DisplayName, i);
				++i;
			}

			this.Name = name;
			this.Metadata = metadata;

			// When the parameter was renamed, the service parameter's metadata gets one element
			// named by SMARTMETHODPARAMETERNAME that holds the new name, replacing any earlier
			// one.
			if (serviceParameter.Name != this.Name)
			{
				ServiceElementDefinition svcElement = (ServiceElementDefinition)serviceParameter.Metadata.GetServiceElement(SMARTMETHODPARAMETERNAME);
				if (svcElement != null)
				{
					serviceParameter.Metadata.ServiceElements.RemoveSilent(svcElement);
				}
				svcElement = new ServiceElementDefinition();
				svcElement.Name = SMARTMETHODPARAMETERNAME;
				serviceParameter.Metadata.ServiceElements.AddSilent(svcElement);
				svcElement.Value = this.Name;
			}

			if (serviceParameter is XmlServiceObjectMethodParameter)
			{
				this.Type = PropertyDefinitionType.Text;
			}
			else
			{
				this.Type = serviceParameter.Type;
			}

			// The clone was taken before that element was added. Any such element the service
			// parameter already had was copied into it, though, so it is dropped from this
			// parameter's metadata.
			ServiceElementDefinition elem = this.Metadata.GetServiceElement(SMARTMETHODPARAMETERNAME);
			if (elem != null)
			{
				this.Metadata.ServiceElements.RemoveSilent(elem);
			}
		}

		#region Serialization & Storage

		/// <summary>
		/// Only values present in the content are applied; absent ones keep their current values,
		/// such as the constructor's Text type. Metadata loads into the existing object rather than
		/// replacing it.
		/// </summary>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
			if (content.HasProperty("Type"))
			{
				this.Type = (PropertyDefinitionType)content.GetPropertyAsEnum("Type", typeof(PropertyDefinitionType));
			}
			if (content.HasProperty("Metadata"))
			{
				content.GetPropertyAsPersistableObject("Metadata", this.Metadata);
			}
			if (content.HasProperty("DefaultValue"))
			{
				this.DefaultValue = content.GetPropertyAsString("DefaultValue");
			}
			if (content.HasProperty("UserRequired"))
			{
				this.UserRequired = (RequiredType)content.GetPropertyAsEnum("UserRequired", typeof(RequiredType));
			}
			// Object is no longer dirty
			SetModified(false);
		}

		/// <summary>
		/// Type is always saved. Metadata is saved only if it was created, the default value only
		/// if it is non-empty, and UserRequired only if it is not Default.
		/// </summary>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// Save the specific properties for this
			// object to the serialization info.
			content.SetProperty("Type", this.Type);
			if (_metadata != null)
			{
				content.SetProperty("Metadata", _metadata);
			}
			if (!string.IsNullOrEmpty(_defaultValue))
			{
				content.SetProperty("DefaultValue", _defaultValue);
			}
			if (_userRequired != RequiredType.Default)
			{
				content.SetProperty("UserRequired", _userRequired);
			}

			// Object is no longer dirty
			SetModified(false);
		}

		#endregion // Serialization & Storage

		#region NotifyPropertyChanged

		/// <summary>
		/// On a name conflict the item's old name is restored and the exception is rethrown, so the
		/// base notification is not raised.
		/// </summary>
		protected override void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Name")
			{
				try
				{
					CheckDisplayName(e.Item as SmartMethodParameterDefinition);
				}
				catch (System.Exception ex)
				{
					(e.Item as SmartMethodParameterDefinition).Name = (string)e.OldValue;
					throw ex;
				}
			}
			base.OnPropertyChanged(e);
		}

		/// <summary>
		/// Handles DisplayName changes from a Display item or from metadata, finding the parameter
		/// through the metadata's Parent. Other sources return without reaching the base handler.
		/// On conflict the old display name is restored and the exception is rethrown.
		/// </summary>
		protected override void OnAnyItemPropertyChanged(PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "DisplayName")
			{
				MetaDataDefinition metadata;
				if (e.Item is Display)
				{
					metadata = ((Display)e.Item).Metadata;
				}
				else if (e.Item is MetaDataDefinition)
				{
					metadata = e.Item as MetaDataDefinition;
				}
				else
				{
					return;
				}

				SmartMethodParameterDefinition smartMethodParameter = metadata.Parent as SmartMethodParameterDefinition;
				try
				{
					CheckDisplayName(smartMethodParameter);
				}
				catch (System.Exception ex)
				{
					metadata.DisplayName = (string)e.OldValue;
					throw ex;
				}
			}
			base.OnAnyItemPropertyChanged(e);
		}

		/// <summary>
		/// Throws if the item's display name or name is already used by a property of the owning
		/// smart object or a parameter of the owning method. The properties are checked before the
		/// parameters, and the display name before the name. Items with no name and parameters with
		/// no owning method pass unchecked.
		/// </summary>
		private void CheckDisplayName(SmartMethodParameterDefinition item)
		{
			string name = item.Name;
			if (string.IsNullOrEmpty(name))
			{
				return;
			}

			string displayName = item.Metadata.DisplayName;

			if (this.SmartMethodDefinition != null)
			{
				SmartMethodDefinition method = this.SmartMethodDefinition;

				if (method.SmartObjectDefinition != null)
				{
					SmartObjectDefinition smartObject = method.SmartObjectDefinition;
					if (smartObject.Properties.ContainsDisplayName(item))
					{
						throw new System.Exception(
							string.Format(Properties.Resources.ErrorPropertyNameExists, smartObject.Metadata.DisplayName, displayName));
					}
					if (smartObject.Properties.ContainsName(item))
					{
						throw new System.Exception(
							string.Format(Properties.Resources.ErrorPropertyNameExists, smartObject.Metadata.DisplayName, name));
					}
				}

				if (method.Parameters.ContainsDisplayName(item))
				{
					throw new System.Exception(
						string.Format(Properties.Resources.ErrorParameterNameExists, method.Metadata.DisplayName, displayName));
				}
				if (method.Parameters.ContainsName(item))
				{
					throw new System.Exception(
						string.Format(Properties.Resources.ErrorParameterNameExists, method.Metadata.DisplayName, name));
				}
			}
		}

		#endregion NotifyPropertyChanged

		public override void ReadXml(XmlTextReader reader)
		{
			if (reader.IsStartElement("parameter"))
			{
				this.Name = reader.GetAttribute("name");
				RequiredType required = RequiredType.Default;
				if (required.TryParse(reader.GetAttribute("required"), out required))
				{
					this.UserRequired = required;
				}

				this.Type = (PropertyDefinitionType)(Enum.Parse(typeof(PropertyDefinitionType), reader.GetAttribute("type"), true));

				base.ReadXmlAttributes(reader);

				reader.ReadStartElement("parameter");

				this.Metadata.ReadXml(reader);

				if (reader.IsStartElement("defaultvalue"))
				{
					if (!reader.IsEmptyElement)
					{
						reader.ReadStartElement("defaultvalue");

						this.DefaultValue = reader.ReadString();

						reader.ReadEndElement();
					}
					else
					{
						// An empty <defaultvalue/> element is skipped, leaving DefaultValue
						// unchanged.
						reader.Skip();
					}
				}

				reader.ReadEndElement();
			}
		}

		/// <summary>
		/// Attributes, including the base ones, are written before Metadata starts writing child
		/// elements. Unlike OnSave, an empty default value is still written; only null is skipped.
		/// </summary>
		public override void WriteXml(XmlTextWriter writer)
		{
			writer.WriteStartElement("parameter");

			writer.WriteAttributeString("name", this.Name);
			writer.WriteAttributeString("type", this.Type.ToString().ToLowerInvariant());

			if (this.UserRequired != RequiredType.Default)
			{
				writer.WriteAttributeString("required", this.UserRequired.ToString().ToLowerInvariant());
			}

			base.WriteXmlAttributes(writer);

			this.Metadata.WriteXml(writer);

			if (this.DefaultValue != null)
			{
				writer.WriteStartElement("defaultvalue");

				writer.WriteString(this.DefaultValue);

				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}
	}
}
