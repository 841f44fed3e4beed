using System;
using System.Collections;
using System.Globalization;
using System.Xml;

using SourceCode.Forms.Authoring.Properties;
using SourceCode.Framework;
using SourceCode.Framework.Collections;

namespace SourceCode.Forms.Authoring.Eventing
{
	/// <summary>
	/// Describes one source in an event mapping. Identity comes from the base Guid; SourceID,
	/// SourcePath and the sub-form and instance Guids point at other designer items and are
	/// remapped when a copy is made with new Guids.
	/// </summary>
	public sealed class SourceMapping : BaseObject, ISource<MappingSourceType>
	{
		private Guid _sourceSubFormGuid;
		private Guid _sourceInstanceGuid;
		private Guid _sourceSubFormInstanceGuid;
		private string _sourceID;
		private string _sourceName;
		private string _sourceValue;
		private MappingSourceType _sourceType;
		private string _sourcePath;
		private string _sourcePathName;
		private ResourceStringsCollection _resourceStrings;

		public SourceMapping()
		{
		}

		#region Source

		public Guid SourceSubFormGuid
		{
			get { return _sourceSubFormGuid; }
			set { OnNotifyPropertyChanged("SourceSubFormGuid", ref _sourceSubFormGuid, value); }
		}

		public Guid SourceInstanceGuid
		{
			get { return _sourceInstanceGuid; }
			set { OnNotifyPropertyChanged("SourceInstanceGuid", ref _sourceInstanceGuid, value); }
		}

		public Guid SourceSubFormInstanceGuid
		{
			get { return _sourceSubFormInstanceGuid; }
			set { OnNotifyPropertyChanged("SourceSubFormInstanceGuid", ref _sourceSubFormInstanceGuid, value); }
		}

		public string SourceID
		{
			get
			{
				return _sourceID;
			}
			set
			{
				OnNotifyPropertyChanged("SourceID", ref _sourceID, value);
			}
		}

		public string SourceName
		{
			get { return _sourceName; }
			set
			{
				OnNotifyPropertyChanged("SourceName", ref _sourceName, value);
			}
		}

		/// <summary>
		/// Gets or sets the name of the source display used to identify the source within the form designer.
		/// </summary>
		/// <value>The name of the source display.</value>
		/// <remarks>
		/// <para>
		/// The SourceDisplayName property is used within the Form Designer to characterise and describe the chosen
		/// source. This property is automatically managed by the designer and should not be set directly.
		/// </para>
		/// <para>
		/// Use the <see cref="SourceName"/> property to get or set the value of the source.
		/// </para>
		/// <para>
		/// The dislay name of a source should not be confused with its user interface representation a 
		/// form control. The display name is simply a 'friendly' description of the source used throughout the 
		/// form designer.
		/// </para>
		/// </remarks>
		public string SourceDisplayName
		{
			// Display names are stored per culture, keyed by CurrentUICulture.Name, so reading
			// under another UI culture returns that culture's entry rather than the one set
			// earlier.
			get { return ResourceStrings[CultureInfo.CurrentUICulture.Name, "SourceDisplayName"]; }
			set { ResourceStrings[CultureInfo.CurrentUICulture.Name, "SourceDisplayName"] = value; }
		}

		public string SourceValue
		{
			get
			{
				return _sourceValue;
			}
			set
			{
				OnNotifyPropertyChanged("SourceValue", ref _sourceValue, value);
			}
		}

		public MappingSourceType SourceType
		{
			get { return _sourceType; }
			set { OnNotifyPropertyChanged("SourceType", ref _sourceType, value); }
		}

		public string SourcePath
		{
			get { return _sourcePath; }
			set { OnNotifyPropertyChanged("SourcePath", ref _sourcePath, value); }
		}

		public string SourcePathName
		{
			get { return _sourcePathName; }
			set { OnNotifyPropertyChanged("SourcePathName", ref _sourcePathName, value); }
		}

		/// <summary>
		/// Gets or sets the source path display name.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Sets the display name of the source path retrieved via <see cref="SourcePath"/>.
		/// </para>
		/// <para>
		/// This property is automatically managed by the designer and should not be set directly.
		/// </para>
		/// </remarks>
		/// <value>The source path display name.</value>
		public string SourcePathDisplayName
		{
			get { return ResourceStrings[CultureInfo.CurrentUICulture.Name, "SourcePathDisplayName"]; }
			set { ResourceStrings[CultureInfo.CurrentUICulture.Name, "SourcePathDisplayName"] = value; }
		}

		#endregion

		#region Internal

		/// <summary>
		/// Created lazily on first access, so a mapping with no display names never allocates the
		/// collection. Throws once the object is disposed.
		/// </summary>
		internal ResourceStringsCollection ResourceStrings
		{
			get
			{
				if (IsDisposed)
				{
					throw new ObjectDisposedException(GetType().FullName);
				}

				if (_resourceStrings == null)
				{
					_resourceStrings = new ResourceStringsCollection(this);
				}

				return _resourceStrings;
			}
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Returns null whether or not a container is set, so a mapping never exposes contained
		/// items.
		/// </summary>
		protected override IEnumerable ContainedList
		{
			get
			{
				if (Container == null)
					return null;

				return null;
			}
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);
            
			//Source
			if (content.HasProperty("SourceSubFormGuid")) { SourceSubFormGuid = content.GetPropertyAsGuid("SourceSubFormGuid"); }
			if (content.HasProperty("SourceInstanceGuid")) { SourceInstanceGuid = content.GetPropertyAsGuid("SourceInstanceGuid"); }
			if (content.HasProperty("SourceSubFormInstanceGuid")) { SourceSubFormInstanceGuid = content.GetPropertyAsGuid("SourceSubFormInstanceGuid"); }
			// Parsing ignores case, so stored text such as "control" still resolves to the enum
			// value.
			if (content.HasProperty("SourceType")) { SourceType = EnumParser<MappingSourceType>.Parse(content.GetPropertyAsString("SourceType"), true); }
			if (content.HasProperty("SourceID")) { SourceID = content.GetPropertyAsString("SourceID"); }
			if (content.HasProperty("SourceName")) { SourceName = content.GetPropertyAsString("SourceName"); }
			if (content.HasProperty("SourceDisplayName")) { SourceDisplayName = content.GetPropertyAsString("SourceDisplayName"); }
			if (content.HasProperty("SourcePath")) { SourcePath = content.GetPropertyAsString("SourcePath"); }
			if (content.HasProperty("SourcePathName")) { SourcePathName = content.GetPropertyAsString("SourcePathName"); }
			if (content.HasProperty("SourcePathDisplayName")) { SourcePathDisplayName = content.GetPropertyAsString("SourcePathDisplayName"); }
			if (content.HasProperty("SourceValue")) { SourceValue = content.GetPropertyAsString("SourceValue"); }
		}

		/// <summary>
		/// SourceType is always written. The Guids and SourceID are written only when SourceID is
		/// non-empty, and SourcePath is written whenever it is non-empty.
		/// </summary>
		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			//Source
			content.SetProperty("SourceType", SourceType.ToString());
			if (!string.IsNullOrEmpty(SourceID))
			{
				if (SourceSubFormGuid != Guid.Empty) { content.SetProperty("SourceSubFormGuid", SourceSubFormGuid); }
				if (SourceInstanceGuid != Guid.Empty) { content.SetProperty("SourceInstanceGuid", SourceInstanceGuid); }
				if (SourceSubFormInstanceGuid != Guid.Empty) { content.SetProperty("SourceSubFormInstanceGuid", SourceSubFormInstanceGuid); }
				content.SetProperty("SourceID", SourceID);
			}
			if (!string.IsNullOrEmpty(SourceName)) { content.SetProperty("SourceName", SourceName); }
			if (!string.IsNullOrEmpty(SourceDisplayName)) { content.SetProperty("SourceDisplayName", SourceDisplayName); }
			if (!string.IsNullOrEmpty(SourcePath)) { content.SetProperty("SourcePath", SourcePath); }
			if (!string.IsNullOrEmpty(SourcePathName)) { content.SetProperty("SourcePathName", SourcePathName); }
			if (!string.IsNullOrEmpty(SourcePathDisplayName)) { content.SetProperty("SourcePathDisplayName", SourcePathDisplayName); }
			if (!string.IsNullOrEmpty(SourceValue)) { content.SetProperty("SourceValue", SourceValue); }
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="T:SourceCode.Framework.PersistableObject"/> and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			// Fields are cleared only on the first call. Later calls still reach the base Dispose.
			if (!IsDisposed)
			{
				if (disposing)
				{
					if (_resourceStrings != null) { _resourceStrings.Dispose(); }
				}

				_sourceID = null;
				_sourceName = null;
				_sourcePath = null;
				_sourcePathName = null;
				_sourceValue = null;
				_resourceStrings = null;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Converts an XML stream into a <see cref="SourceMapping"/> instance.
		/// </summary>
		/// <param name="reader">XML reader.</param>
		/// <exception cref="T:System.ArgumentNullException">Thrown if the <paramref name="reader"/> parameter content is null.</exception>
		/// <exception cref="T:System.ObjectDisposedException">Thrown if the <see cref="SourceMapping"/> is disposed.</exception>
		internal void ReadXml(XmlReader reader)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			if (reader == null)
			{
				throw new ArgumentNullException("reader");
			}

			// Known attributes are stored straight into fields, so no change notifications fire
			// while reading. The two display names go through their properties into the current
			// culture's resource strings. Any other attribute is handed to ReadXmlAttribute.
			if (reader.HasAttributes)
			{
				reader.MoveToFirstAttribute();
				do
				{
					switch (reader.Name)
					{
						case "SourceSubFormID":
							// new Guid throws FormatException when the attribute text is not a
							// valid Guid.
							_sourceSubFormGuid = new Guid(reader.Value);
							break;

						case "SourceInstanceID":
							_sourceInstanceGuid = new Guid(reader.Value);
							break;

						case "SourceSubFormInstanceID":
							_sourceSubFormInstanceGuid = new Guid(reader.Value);
							break;

						case "SourceID":
							_sourceID = reader.Value;
							break;

						case "SourceName":
							_sourceName = reader.Value;
							break;

						case "SourceDisplayName":
							SourceDisplayName = reader.Value;
							break;

						case "SourceType":
							_sourceType = EnumParser<MappingSourceType>.Parse(reader.Value, true);
							break;

						case "SourcePath":
							_sourcePath = reader.Value;
							break;

						case "SourcePathName":
							_sourcePathName = reader.Value;
							break;

						case "SourcePathDisplayName":
							SourcePathDisplayName = reader.Value;
							break;

						default:
							ReadXmlAttribute(reader);
							break;
					}
				} while (reader.MoveToNextAttribute());

				// Move the reader back to the element node.
				reader.MoveToElement();
			}

			// An empty element has no content to read. ReadStartElement moves past it so the
			// caller's loop lands on the next sibling.
			if (reader.IsEmptyElement)
			{
				reader.ReadStartElement();
				return;
			}

			// ReadInnerXml also moves the reader past the end tag. The content is kept only for
			// Value sources, and for every other type it is read and then discarded.
			var innerXml = reader.ReadInnerXml();

			// Load value if mapping type is value and there is text content
			if (_sourceType == MappingSourceType.Value)
			{
				_sourceValue = innerXml;
			}
		}

		internal void WriteXml(XmlWriter writer)
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			// The test here is null, not empty, unlike OnSave, so an empty SourceID still writes
			// SourceID and the Guid attributes.
			if (_sourceID != null)
			{
				if (_sourceSubFormGuid != Guid.Empty) { writer.WriteAttributeString("SourceSubFormID", _sourceSubFormGuid.ToString()); }
				if (_sourceInstanceGuid != Guid.Empty) { writer.WriteAttributeString("SourceInstanceID", _sourceInstanceGuid.ToString()); }
				if (_sourceSubFormInstanceGuid != Guid.Empty) { writer.WriteAttributeString("SourceSubFormInstanceID", _sourceSubFormInstanceGuid.ToString()); }
				writer.WriteAttributeString("SourceID", _sourceID);
			}
			if (!string.IsNullOrEmpty(_sourceName)) { writer.WriteAttributeString("SourceName", _sourceName); }
			if (!string.IsNullOrEmpty(SourceDisplayName)) { writer.WriteAttributeString("SourceDisplayName", SourceDisplayName); }
			// Every attribute, including those from WriteXmlAttributes, has to be written before
			// WriteRaw, because raw content closes the start tag.
			writer.WriteAttributeString("SourceType", _sourceType.ToString());
			if (!string.IsNullOrEmpty(_sourcePath)) { writer.WriteAttributeString("SourcePath", _sourcePath); }
			if (!string.IsNullOrEmpty(_sourcePathName)) { writer.WriteAttributeString("SourcePathName", _sourcePathName); }
			if (!string.IsNullOrEmpty(SourcePathDisplayName)) { writer.WriteAttributeString("SourcePathDisplayName", SourcePathDisplayName); }

			WriteXmlAttributes(writer);

			if (_sourceValue != null)
			{
				// Written unescaped, so the value must already be well-formed XML or text. This
				// matches ReadXml, which reads it back with ReadInnerXml.
				writer.WriteRaw(_sourceValue);
			}
		}

		protected override ValidationErrorCollection Validate()
		{
			if (IsDisposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			var validationErrors = base.Validate();

			// Checks this mapping's own base Guid, not any of the source Guids.
			if (Guid.Equals(Guid.Empty))
			{
				validationErrors.Add(new ValidationError(Resources.ValidationMappingGuidNullOrEmpty, false, this, "ValidationMappingGuidNullOrEmpty"));
			}

			return validationErrors;
		}

		/// <summary>
		/// Points each reference at the copy made in the same clone operation. A reference is kept
		/// as it is when GetClonedInstance finds no copy for it. SourceID is remapped only when it
		/// parses as a Guid and its type is one listed here; for example, a Value source with a
		/// Guid-looking SourceID stays unchanged.
		/// </summary>
		private void UpdateGuids()
		{
			Guid id;
			if (!string.IsNullOrEmpty(_sourceID) && GuidHelper.TryParse(_sourceID, out id))
			{
				BaseObject child = null;
				switch (_sourceType)
				{
					case MappingSourceType.ViewField:
						child = GetClonedInstance<Field>(id);
						break;
					case MappingSourceType.Control:
						child = GetClonedInstance<Control>(id);
						break;
					case MappingSourceType.Expression:
						child = GetClonedInstance<ControlExpression>(id);
						break;
					case MappingSourceType.ViewParameter:
						child = GetClonedInstance<ViewParameter>(id);
						break;
					case MappingSourceType.FormParameter:
						child = GetClonedInstance<FormParameter>(id);
						break;
				}

				if (child != null)
				{
					_sourceID = child.Guid.ToString();
				}
			}

			Guid pathId;
			// SourcePath holds a control Guid only for ControlProperty and ControlField sources.
			// For any other type the path is left as it is.
			if (!string.IsNullOrEmpty(_sourcePath) && GuidHelper.TryParse(_sourcePath, out pathId))
			{
				BaseObject child = null;
				switch (_sourceType)
				{
					case MappingSourceType.ControlProperty:
					case MappingSourceType.ControlField:
						child = GetClonedInstance<Control>(pathId);
						break;
				}

				if (child != null)
				{
					_sourcePath = child.Guid.ToString();
				}
			}

			if (_sourceSubFormGuid != Guid.Empty)
			{
				var subFormRef = GetClonedInstance<DefinitionReference>(_sourceSubFormGuid);
				if (subFormRef != null)
				{
					_sourceSubFormGuid = subFormRef.Guid;
				}
			}

			if (_sourceInstanceGuid != Guid.Empty)
			{
				var child = GetClonedInstance<Control>(_sourceInstanceGuid);
				if (child != null)
				{
					_sourceInstanceGuid = child.Guid;
				}
			}

			if (_sourceSubFormInstanceGuid != Guid.Empty)
			{
				var child = GetClonedInstance<Control>(_sourceSubFormInstanceGuid);
				if (child != null)
				{
					_sourceSubFormInstanceGuid = child.Guid;
				}
			}
		}

		internal override void UpdateClonedGuids()
		{
			UpdateGuids();
		}

		/// <summary>
		/// Generics the override of the Clone method.
		/// </summary>
		/// <typeparam name="T">SourceMapping</typeparam>
		/// <returns>Instance of T with new Guids.</returns>
		public override T Clone<T>()
		{
			// A plain Clone always gets new Guids and remapped references.
			return Clone<T>(true);
		}

		/// <summary>
		/// Generic type Clone with optional updating of guids.
		/// </summary>
		/// <typeparam name="T">SourceMapping</typeparam>
		/// <param name="cloneGuids">Overrides the re-assigning of Guids.</param>
		/// <returns>Instance of T (Guids in T will only reassign if parameter 'cloneGuids' is set to true upon call</returns>
		public T Clone<T>(bool cloneGuids) where T : PersistableObject
		{
			var clonedSource = base.Clone<SourceMapping>();

			if (!cloneGuids)
			{
				// SetGuid restores the original identity, so the copy keeps the same Guid as this
				// mapping.
				clonedSource.SetGuid(base.Guid);
			}

			clonedSource._sourceValue = this._sourceValue;
			clonedSource._sourceType = this._sourceType;
			clonedSource._sourcePath = this._sourcePath;
			clonedSource._sourcePathName = this._sourcePathName;
			clonedSource._sourceID = this._sourceID;
			clonedSource._sourceName = this._sourceName;
			clonedSource._sourceSubFormGuid = this._sourceSubFormGuid;
			clonedSource._sourceSubFormInstanceGuid = this._sourceSubFormInstanceGuid;
			clonedSource._sourceInstanceGuid = this._sourceInstanceGuid;

			if (_resourceStrings != null)
			{
				// Clear first so the copy holds only this mapping's cultures. Each culture's
				// strings are cloned rather than shared.
				clonedSource.ResourceStrings.Clear();
				foreach (PersistableObjectDictionaryEntry item in _resourceStrings)
				{
					var strings = (ResourceStrings)item.Value;
					clonedSource.ResourceStrings.Add(strings.Culture, strings.Clone<ResourceStrings>());
				}
			}

			if (cloneGuids)
			{
				// Remapping runs last, after every reference field has been copied, because it
				// rewrites those fields.
				clonedSource.UpdateGuids();
			}

			return clonedSource as T;
		}

		#endregion
	}
}
