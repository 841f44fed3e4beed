/*
 * Defines one property of a SmartObject definition: its data type, flags, default value and
 * metadata, with round-tripping through XML and ISerializationInfo. Most queries climb to the
 * containing SmartObjectDefinition through Container, then search its methods, execution blocks
 * and associations for references to this property's Name. The SmartBox flag is not stored on its
 * own. It is recomputed from whether the container's ExtendingObject lists an entry with this
 * Name, and setting it adds or removes that entry. Renames and display-name changes are checked
 * for clashes, and a clashing change is rolled back before the error is rethrown.
 */
using System;
using SourceCode.Framework;
using System.ComponentModel;
using System.Xml;
using System.Collections;
using SourceCode.SmartObjects.Authoring.Properties;
using CategoryAttribute = System.ComponentModel.CategoryAttribute;
using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;

namespace SourceCode.SmartObjects.Authoring
{
	public class SmartPropertyDefinition : PersistableContainerObjectXmlTextSerializable, IMetadata
	{
		private string _defaultValue;
		private bool _isSmartBox;
		private bool _isSystem;
		private bool _isUnique;
		private MetaDataDefinition _metadata;
		private PropertyDefinitionType _type;
		private bool _userRequired;

		public SmartPropertyDefinition()
		{
			_defaultValue = null;
			_type = PropertyDefinitionType.Text;
		}

		
		/// <summary>
		/// Collects the names of the container's associations that have an associated property
		/// whose MapTo equals this Name. A name is added once per matching associated property, so
		/// two matching entries give it twice. The list is empty when the container is not a
		/// SmartObjectDefinition.
		/// </summary>
		internal ArrayList Associations
		{
			get
			{
			    ArrayList associations = new ArrayList();

			    if (this.Container is SmartObjectDefinition)
			    {
			        foreach (AssociationDefinition association in ((SmartObjectDefinition) this.Container).Associations)
			        {
			            if ((association != null))
			            {
			                foreach (AssociatedProperty property in association.AssociatedProperties)
			                {
			                    if (this.Name == property.MapTo)
			                    {
			                        associations.Add(association.Name);
			                    }
			                }
			            }
			        }
			    }
			    return associations;
			}
		}

		/// <summary>
		/// Gives the base class the sibling list, which is the container's Properties, or null when
		/// this property is detached.
		/// </summary>
		protected override IEnumerable ContainedList
		{
			get
			{
				if ((this.SmartObjectDefinition != null))
				{
					return this.SmartObjectDefinition.Properties;
				}
				return null;
			}
		}

		[DefaultValue(null), Category("Load"), Description("The value used to initialize the object of the Default Method.")]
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

		[DefaultValue(false), Category("Options"), Description("Whether or not this property is a Smart Box property.")]
		public bool IsSmartBox
		{
			get
			{
				// The field is overwritten from the extending object on every read, so it only
				// mirrors IsSmartBoxProperty() and is never the source of truth.
				_isSmartBox = IsSmartBoxProperty();
				return _isSmartBox;
			}
			set
			{
				// Setting the current state again does nothing. SetIsSmartBoxProperty can also
				// leave things unchanged when there is no container, no extending object or an
				// empty base service instance guid. The change is therefore announced only when
				// the extending object really shows the new value afterwards.
				if (IsSmartBoxProperty() == value)
				{
					return;
				}
				SetIsSmartBoxProperty(value);
				if (IsSmartBoxProperty() == value)
				{
					OnNotifyPropertyChanged("IsSmartBox", ref _isSmartBox, value);
				}
			}
		}

		[DefaultValue(false), Category("Options"), Description("Whether or not this property is a System property, and is used for internel functionality.")]
		public bool IsSystem
		{
			get
			{
				return _isSystem;
			}
			set
			{
				OnNotifyPropertyChanged("IsSystem", ref _isSystem, value);
			}
		}

		[DefaultValue(false), Category("Options"), Description("Whether or not the property value is unique across all instances of that SmartObject.")]
		public bool IsUnique
		{
			get
			{
				return _isUnique;
			}
			set
			{
				OnNotifyPropertyChanged("IsUnique", ref _isUnique, value);
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Category("Misc")]
		public MetaDataDefinition Metadata
		{
			get
			{
				// Created on first access, with this property as its owner. WriteXml and OnSave
				// test the field rather than this getter, so metadata that was never touched is
				// not persisted.
				if (_metadata == null)
				{
					_metadata = new MetaDataDefinition(this);
				}
				return _metadata;
			}
		}
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public SmartObjectDefinition SmartObjectDefinition
		{
			get
			{
				return this.Container as SmartObjectDefinition;
			}
		}

		[Description("The underlying data type of this property."), DefaultValue(PropertyDefinitionType.Text), Category("Options")]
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

		[DefaultValue(false), Category("Options"), Description("Whether or not the user is prompted for this property during Create load operations.")]
		public bool UserRequired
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

		/// <summary>
		/// Returns true at the first reference found, and false when detached or when nothing
		/// matches. It scans each method's service object properties and method parameters. A
		/// reference is a Property-type mapping whose Name equals this Name, checked on the single
		/// Map and, for the Xml variants, on every entry in Mappings.
		/// </summary>
		public bool IsMapped()
		{
			bool IsMapped = false;
			
			if (this.SmartObjectDefinition != null)
			{
				foreach (SmartMethodDefinition M in this.SmartObjectDefinition.Methods)
				{
					foreach (ServiceObjectProperty p in M.ServiceObjectProperties)
					{
						if ( (p != null) && p.Map.MappingType == PropertyMappingType.Property && p.Map.Name == this.Name)
						{
							IsMapped = true;
							return IsMapped;
						}
						
						if (p is XmlServiceObjectProperty)
						{
							foreach (Mapping map in ((XmlServiceObjectProperty)p).Mappings)
							{
								if (map.MappingType == PropertyMappingType.Property && map.Name == this.Name)
								{
									IsMapped = true;
									return IsMapped;
								}
							}
						}
					}
					
					foreach (ServiceObjectMethodParameter p in M.ServiceObjectMethodParameters)
					{
						if (p.Map.MappingType == PropertyMappingType.Property && p.Map.Name == this.Name)
						{
							IsMapped = true;
							return IsMapped;
						}
						
						if (p is XmlServiceObjectMethodParameter)
						{
							foreach (Mapping map in ((XmlServiceObjectMethodParameter)p).Mappings)
							{
								if (map.MappingType == PropertyMappingType.Property && map.Name == this.Name)
								{
									IsMapped = true;
									return IsMapped;
								}
							}
						}
					}
				}
			}

			return IsMapped;
		}

		/// <summary>
		/// True only when the container has an ExtendingObject whose Properties contain this Name.
		/// </summary>
		public bool IsSmartBoxProperty()
		{
			if ((this.SmartObjectDefinition != null) && (this.SmartObjectDefinition.ExtendingObject != null) && this.SmartObjectDefinition.ExtendingObject.Properties.Contains(Name))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Finds the container's methods in which the first service object of some execution block
		/// has a method whose validation requires a property mapped to this Name. A method is added
		/// once per match, so it can appear several times. The result is null, not an empty array,
		/// when there are no matches.
		/// </summary>
		public SmartMethodDefinition[] MappedToMethodWithRequiredProperty()
		{
			ArrayList getMethods = new ArrayList();

			if (this.SmartObjectDefinition != null)
			{
				foreach (SmartMethodDefinition  M in this.SmartObjectDefinition.Methods)
				{
					foreach (ExecutionBlock eb in M.ExecutionBlocks)
					{
						// only one service object per exection block supported atm
						foreach (ServiceObjectMethod sOM in eb.ServiceInstance.ServiceObjects[0].Methods)
						{
							foreach (ServiceObjectProperty p in sOM.Validation.RequiredProperties)
							{
								if (p.Map != null && p.Map.MappingType == PropertyMappingType.Property && p.Map.Name == this.Name)
								{
									getMethods.Add(M);
								}
							}
						}
					}
				}
			}

			if (getMethods.Count > 0)
			{
				return getMethods.ToArray(typeof(SmartMethodDefinition)) as SmartMethodDefinition[];
			}

			return null;
		}

        /// <summary>
        /// Expects a &lt;property&gt; element carrying name, type, unique, system and required
        /// attributes. Type is parsed case-insensitively, so the lower-case "text" written by
        /// WriteXml maps back to PropertyDefinitionType.Text. A missing boolean attribute reaches
        /// Convert.ToBoolean as null and yields false. A missing type attribute makes Enum.Parse
        /// throw.
        /// </summary>
        public override void ReadXml(XmlTextReader reader)
        {
            if (reader.IsStartElement("property"))
            {
                this.Name = reader.GetAttribute("name");
                this.Type = (PropertyDefinitionType)Enum.Parse(typeof(PropertyDefinitionType), reader.GetAttribute("type"), true);
                this.IsUnique = Convert.ToBoolean(reader.GetAttribute("unique"));
                this.IsSystem = Convert.ToBoolean(reader.GetAttribute("system"));
                this.UserRequired = Convert.ToBoolean(reader.GetAttribute("required"));
                // Attributes must be read here, while the reader still sits on the start tag,
                // before ReadStartElement moves past it.
                ReadXmlAttributes(reader);
                reader.ReadStartElement("property");

                // Metadata is read before <defaultvalue>, the same order WriteXml writes them.
                this.Metadata.ReadXml(reader);

                // A self-closing <defaultvalue/> is skipped and leaves DefaultValue unchanged,
                // which is null on a new instance. An open/close pair with no text sets it to the
                // empty string.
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
                        reader.Skip();
                    }
                }

                reader.ReadEndElement();
            }
        }

		/// <summary>
		/// Syncs the existing extend entry first. It then returns early when detached, when there
		/// is no ExtendingObject, or when the requested state already holds. Turning the flag on
		/// asks the container to add this property, looked up by Name, to the extending object, but
		/// only when the base service instance guid is not empty. Turning it off removes the
		/// matching extend entry.
		/// </summary>
		public void SetIsSmartBoxProperty(bool isSmartBoxProperty)
		{
			UpdateSmartBoxProperty();
			if ((this.SmartObjectDefinition == null) || ((this.SmartObjectDefinition.ExtendingObject == null) ||(IsSmartBoxProperty() == isSmartBoxProperty)))
			{
				return;
			}
			if (isSmartBoxProperty)
			{
				if (!this.SmartObjectDefinition.ExtendingObject.Properties.Contains(this.Name))
				{
					if (!this.SmartObjectDefinition.GetBaseServiceInstanceGuid().Equals(Guid.Empty))
					{
						SmartPropertyDefinition[] propertyToAdd = new SmartPropertyDefinition[] { this.SmartObjectDefinition.Properties[this.Name] };
                        this.SmartObjectDefinition.AddSmartObjectProperties(propertyToAdd);
					}
				}
			}
			else if (this.SmartObjectDefinition.ExtendingObject.Properties.Contains(this.Name))
			{
				this.SmartObjectDefinition.ExtendingObject.Properties.Remove(this.SmartObjectDefinition.ExtendingObject.Properties[this.Name]);
			}
		}

		/// <summary>
		/// Copies display name, description and type onto the extend entry with this Name, then
		/// derives ExtendType. A unique property gets UniqueID, or UniqueIdAuto for
		/// Autonumber/AutoGuid. A non-unique one gets Default, or UniqueAuto for AutoGuid, so a
		/// non-unique Autonumber stays Default. Finally the container recomputes its extend object
		/// name.
		/// </summary>
		public void UpdateSmartBoxProperty()
		{
			if ((this.SmartObjectDefinition == null) || ((this.SmartObjectDefinition.ExtendingObject == null) || !this.SmartObjectDefinition.ExtendingObject.Properties.Contains(this.Name)))
			{
				return;
			}
			
			ExtendObjectProperty prop = this.SmartObjectDefinition.ExtendingObject.Properties[this.Name];
			
			prop.Metadata.DisplayName = this.Metadata.DisplayName;
			prop.Metadata.Description = this.Metadata.Description;
			prop.Type = this.Type;

			if (this.IsUnique)
			{
				prop.ExtendType = ExtendPropertyType.UniqueID;
				if (prop.Type == PropertyDefinitionType.Autonumber || prop.Type == PropertyDefinitionType.AutoGuid)
				{
					prop.ExtendType = ExtendPropertyType.UniqueIdAuto;
				}
			}
			else
			{
				prop.ExtendType = ExtendPropertyType.Default;
				if (prop.Type == PropertyDefinitionType.AutoGuid)
				{
					prop.ExtendType = ExtendPropertyType.UniqueAuto;
				}
			}
			this.SmartObjectDefinition.SetExtendObjectName();
		}

		/// <summary>
		/// Writes type and flags as lower-case text, for example type="text" unique="false", which
		/// ReadXml parses back. Metadata and defaultvalue are written only when set, in the order
		/// ReadXml reads them.
		/// </summary>
		public override void WriteXml(XmlTextWriter writer)
		{
            writer.WriteStartElement("property");
			writer.WriteAttributeString("name", this._name);
			writer.WriteAttributeString("type", _type.ToString().ToLowerInvariant());
			writer.WriteAttributeString("unique", _isUnique.ToString().ToLowerInvariant());
			writer.WriteAttributeString("system", _isSystem.ToString().ToLowerInvariant());
			writer.WriteAttributeString("required", _userRequired.ToString().ToLowerInvariant());
            WriteXmlAttributes(writer);

			if (_metadata != null)
			{
				_metadata.WriteXml(writer);
			}
			if (_defaultValue != null)
			{
				writer.WriteStartElement("defaultvalue");
				writer.WriteString(_defaultValue);
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// A second call does nothing. Metadata is disposed only on explicit disposal, but both
		/// references are cleared in either case before the base class runs.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (this.IsDisposed)
			{
				return;
			}
			if (disposing && (_metadata != null))
			{
				_metadata.Dispose();
			}
			_metadata = null;
			_defaultValue = null;
			base.Dispose(disposing);
		}

		/// <summary>
		/// Reacts only to DisplayName changes raised by a Display or a MetaDataDefinition; every
		/// other change goes straight to the base. The owner of the changed metadata is checked for
		/// clashes. On a clash the display name is put back to e.OldValue and the error is
		/// rethrown, so the base handler is not reached.
		/// </summary>
		protected override void OnAnyItemPropertyChanged(SourceCode.Framework.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "DisplayName")
			{
				MetaDataDefinition metadata;
				if (e.Item is Display)
				{
					metadata = ((Display) e.Item).Metadata;
				}
				else
				{
					if (!(e.Item is MetaDataDefinition))
					{
						return;
					}
					metadata = e.Item as MetaDataDefinition;
				}

				PersistableContainerObjectXmlTextSerializable PCO = metadata.Parent as PersistableContainerObjectXmlTextSerializable;
				
				SmartPropertyDefinition spd = PCO as SmartPropertyDefinition;
				
				try
				{
					CheckDisplayName(spd);
				}
				catch (Exception exception)
				{
					metadata.DisplayName = (string) e.OldValue;
					throw exception;
				}
			}
			base.OnAnyItemPropertyChanged(e);
		}
		
		/// <summary>
		/// Each value is applied only when present, so absent keys keep the constructor defaults
		/// (Text, false, null). Values go through the setters, which notify changes, so
		/// SetModified(false) at the end keeps loading from marking the object modified.
		/// </summary>
		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
			if (content.HasProperty("Type"))
			{
				Type = (PropertyDefinitionType) content.GetPropertyAsEnum("Type", typeof (PropertyDefinitionType));
			}
			if (content.HasProperty("Metadata"))
			{
				content.GetPropertyAsPersistableObject("Metadata", Metadata);
			}
			if (content.HasProperty("IsUnique"))
			{
				IsUnique = content.GetPropertyAsBoolean("IsUnique");
			}
			if (content.HasProperty("IsSystem"))
			{
				IsSystem = content.GetPropertyAsBoolean("IsSystem");
			}
			if (content.HasProperty("UserRequired"))
			{
				UserRequired = content.GetPropertyAsBoolean("UserRequired");
			}
			if (content.HasProperty("DefaultValue"))
			{
				DefaultValue = content.GetPropertyAsString("DefaultValue");
			}
			this.SetModified(false);
		}

		/// <summary>
		/// A rename is validated for clashes. On failure, Name is set back to e.OldValue and the
		/// error is rethrown before the base handler runs.
		/// </summary>
		protected override void OnPropertyChanged(SourceCode.Framework.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Name")
			{
				SmartPropertyDefinition spd = e.Item as SmartPropertyDefinition;
				
				try
				{
					//For name change, check DisplayName for uniqueness..
					CheckDisplayName(spd);
				}
				catch (Exception exception)
				{
					spd.Name = (string) e.OldValue;
					throw exception;
				}
			}
			base.OnPropertyChanged(e);
		}

		/// <summary>
		/// Type is always saved. Flags are saved only when true, and the default value only when it
		/// is non-empty, matching the defaults OnLoad falls back to, so an empty-string default
		/// value is not kept.
		/// </summary>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);
			content.SetProperty("Type", _type);
			if (_metadata != null)
			{
				content.SetProperty("Metadata", _metadata);
			}
			if (_isUnique)
			{
				content.SetProperty("IsUnique", _isUnique);
			}
			if (_isSystem)
			{
				content.SetProperty("IsSystem", _isSystem);
			}
			if (_userRequired)
			{
				content.SetProperty("UserRequired", _userRequired);
			}
			if (!string.IsNullOrEmpty(_defaultValue))
			{
				content.SetProperty("DefaultValue", _defaultValue);
			}
			this.SetModified(false);
		}

		/// <summary>
		/// Does nothing for an unnamed item or a detached property. Otherwise it throws on the
		/// first clash, in this order: a method parameter with the same display name, one with the
		/// same name, another property with the same display name, then one with the same name. The
		/// message includes the SmartObject's display name and the clashing value.
		/// </summary>
		private void CheckDisplayName(SmartPropertyDefinition item)
		{
			string name = item.Name;
			if (string.IsNullOrEmpty(name))
			{
				return;
			}

			if (SmartObjectDefinition != null)
			{
				SmartObjectDefinition container = SmartObjectDefinition;

				string displayName = item.Metadata.DisplayName;
				
				foreach (SmartMethodDefinition M in container.Methods)
				{
					//Check DisplayName against parameters
					if (M.Parameters.ContainsDisplayName(item))
					{
						throw new Exception(
							string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorParameterNameExists,
							              container.Metadata.DisplayName, displayName));
					}

					//Check name against parameters
					if (M.Parameters.ContainsName(item))
					{
						throw new Exception(
							string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorParameterNameExists,
							              container.Metadata.DisplayName, name));
					}
				}

				SmartPropertyDefinitionCollection properties = container.Properties;


				//Check DisplayName against other properties
				if (properties.ContainsDisplayName(item))
				{
					throw new Exception(
						string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorPropertyNameExists,
						              container.Metadata.DisplayName, displayName));
				}

				//Check Name against other properties
				if (properties.ContainsName(item))
				{
					throw new Exception(
						string.Format(SourceCode.SmartObjects.Authoring.Properties.Resources.ErrorPropertyNameExists,
						              container.Metadata.DisplayName, name));
				}
			}
		}
	}
}
