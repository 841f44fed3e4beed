using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using SourceCode.Forms.Authoring.Properties;
using SourceCode.Framework;
using SourceCode.Framework.Collections;
using SourceCode.Framework.Deployment;
using SourceCode.Json;
using Resources = SourceCode.Forms.Authoring.Properties.Resources;

namespace SourceCode.Forms.Authoring
{
   /// <summary>
   /// Contains the style profile's configuration.
   /// </summary>
   public sealed class StyleProfile : BaseControlObject, IStyleProfile, IBaseNamedObject, IXmlSerializableObject, IJsonSerilizableObject, IProjectFileContent, IServiceProvider, IValidationContainer, IDeploymentContainer, IDeployable, IRepairValidationError, ICloneable
   {
      #region Constant Declarations

      internal const string COLLECTION_NODE_NAME = "StyleProfiles";
      internal const string ITEM_NODE_NAME = "StyleProfile";

      #endregion Constant Declarations

      #region Private Fields

      private string _name;
      private Guid? _previewFormId;
      private StyleProfileVariableCollection _variables;
      private ResourceStringsCollection _resourceStrings;
      private StyleProfileFlags _flags;
      private CustomFileCollection _files;

      /// <remarks>
      /// Used to format all style profiles and no other file types.
      /// </remarks>
      const string FILE_EXTENSION = ".ssdx";

      #endregion Private Fields

      #region Constructors

      /// <summary>
      /// Constructor for a new style profile.
      /// </summary>
      public StyleProfile()
      {
      }

      /// <summary>
      /// Constructor for a style profile from existing content.
      /// </summary>
      /// <param name="definition">A string representation of the style profile's content.</param>
      public StyleProfile(string definition)
      {
         FromXml(definition);
      }

      /// <summary>
      /// Constructor for a style profile from existing content.
      /// </summary>
      /// <param name="definition">A string representation of the style profile's content.</param>
      /// <param name="isJson">A JSON content flag.</param>
      public StyleProfile(string definition, bool isJson)
      {
         FromJson(definition);
      }

      /// <summary>
      /// Constructor for a style profile from a name and description.
      /// </summary>
      /// <param name="name">The name of the style profile.</param>
      /// <param name="description">The description of the style profile.</param>
      public StyleProfile(string name, string description)
      {
         if (name == null)
         {
            // Only null and empty names are rejected; a whitespace name is accepted.
            throw new ArgumentNullException(nameof(name), string.Format(Resources.ErrorArgumentNull, nameof(name)));
         }

         if (name.Length == 0)
         {
            throw new ArgumentException(string.Format(Resources.ErrorArgumentEmpty, nameof(name)));
         }

         Name = name;
         Description = description;
         // Setting the name and description raises change notifications. Resetting the modified
         // flag makes a newly built profile start out unmodified.
         SetModified(false);
      }

      #endregion Constructors

      #region Public Properties

      /// <summary>
      /// A boolean flag, indicating whether or not this is a system included style profile.
      /// </summary>
      public bool IsSystem
      {
         get => (_flags & StyleProfileFlags.IsSystem) == StyleProfileFlags.IsSystem;
         set => FlagSetter(nameof(IsSystem), StyleProfileFlags.IsSystem, value);
      }

      /// <summary>
      /// A boolean flag, indicating whether or not this is an internal style profile.
      /// </summary>
      public bool IsInternal
      {
         get => (_flags & StyleProfileFlags.IsInternal) == StyleProfileFlags.IsInternal;
         set => FlagSetter(nameof(IsInternal), StyleProfileFlags.IsInternal, value);
      }

      /// <summary>
      /// The flags that IsSystem and IsInternal read; saved and loaded under this name.
      /// </summary>
      internal StyleProfileFlags Flags => _flags;

      /// <summary>
      /// The style profile's name property.
      /// </summary>
      public string Name
      {
         get => _name;
         set => OnNotifyPropertyChanged(nameof(Name), ref _name, value);
      }

      /// <summary>
      /// The Id of a form associated for previewing the profile.
      /// </summary>
      public Guid? PreviewFormId
      {
         get => _previewFormId;
         set => OnNotifyPropertyChanged(nameof(PreviewFormId), ref _previewFormId, value);
      }

      /// <summary>
      /// A localized string that indicates the style profile's display name.
      /// </summary>
      public string DisplayName
      {
         // The display name and description are stored per culture under the current UI culture.
         // Reading them under another culture returns that culture's entry, not the one that was
         // set.
         get => ResourceStrings[CultureInfo.CurrentUICulture.Name, nameof(DisplayName)];
         set => ResourceStrings[CultureInfo.CurrentUICulture.Name, nameof(DisplayName)] = value;
      }

      /// <summary>
      /// The description for the style profile.
      /// </summary>
      public string Description
      {
         get => ResourceStrings[CultureInfo.CurrentUICulture.Name, nameof(Description)];
         set => ResourceStrings[CultureInfo.CurrentUICulture.Name, nameof(Description)] = value;
      }

      /// <summary>
      /// Returns the collection of style profile variables.
      /// </summary>
      public StyleProfileVariableCollection Variables
      {
         get
         {
            // All three lazy collections refuse access after Dispose rather than quietly creating
            // a new, empty collection.
            if (IsDisposed)
            {
               throw new ObjectDisposedException(GetType().FullName);
            }

            if (_variables == null)
            {
               _variables = new StyleProfileVariableCollection(this);
            }

            return _variables;
         }
      }

      /// <summary>
      /// Returns a collection of custom files.
      /// </summary>
      public CustomFileCollection Files
      {
         get
         {
            if (IsDisposed)
            {
               throw new ObjectDisposedException(GetType().FullName);
            }

            if (_files == null)
            {
               _files = new CustomFileCollection(this);
            }

            return _files;
         }
      }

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

      /// <summary>
      /// The method by which the form has been created.
      /// </summary>
      public CreationMethod CreationMethod => Global.GetCreationMethod(false, true);

      #endregion Public Properties

      #region Private Methods

      /// <summary>
      /// The flag setter to useful for all flag settings on this type.
      /// </summary>
      /// <param name="propertyName">The name of the property being set.</param>
      /// <param name="flagType">The flags that are being set.</param>
      /// <param name="propertyValue">True to set the flag.</param>
      private void FlagSetter(string propertyName, StyleProfileFlags flagType, bool propertyValue)
      {
         StyleProfileFlags newValue;
         if (propertyValue)
         {
            // OR sets the flag and AND-NOT clears it, leaving every other bit alone; for example,
            // None OR IsSystem gives IsSystem.
            newValue = _flags | flagType;
         }
         else
         {
            newValue = _flags & ~flagType;
         }

         // The change goes through the notifying setter, so IsSystem and IsInternal report changes
         // under their own property names.
         OnNotifyPropertyChanged(propertyName, ref _flags, newValue);
      }

      #endregion Private Methods

      /// <summary>
      /// Gets the collection of objects that are contained by this persitable object.
      /// </summary>
      protected override IEnumerable ContainedList => null;

      #region PersistableObject Members

      /// <summary>
      /// Initializes this objectvby loading the serialization information from the supplied content.
      /// </summary>
      /// <param name="content">The serialization information to load.</param>
      protected override void OnLoad(ISerializationInfo content)
      {
         base.OnLoad(content);

         // The flags start from none, so a property bag without Flags loads as neither system nor
         // internal.
         _flags = StyleProfileFlags.None;
         if (content.HasProperty(nameof(Name)))
         {
            Name = content.GetPropertyAsString(nameof(Name));
         }

         if (content.HasProperty(nameof(DisplayName)))
         {
            DisplayName = content.GetPropertyAsString(nameof(DisplayName));
         }

         if (content.HasProperty(nameof(Description)))
         {
            Description = content.GetPropertyAsString(nameof(Description));
         }

         if (content.HasProperty(nameof(Variables)))
         {
            content.GetListProperty(nameof(Variables), Variables);
         }

         if (content.HasProperty(nameof(Files)))
         {
            content.GetListProperty(nameof(Files), Files);
         }

         if (content.HasProperty(nameof(Flags)))
         {
            // The integer is cast to the enum without checking, so bits with no defined flag are
            // kept as they are.
            _flags = (StyleProfileFlags)content.GetPropertyAsInteger(nameof(Flags));
         }
      }

      /// <summary>
      /// Persists this object by saving all its properties and child collections to the supplied serialization info.
      /// </summary>
      /// <param name="content">The serialization info to save.</param>
      protected override void OnSave(ISerializationInfo content)
      {
         base.OnSave(content);

         // Empty values are not saved, and OnLoad leaves the matching members untouched when a
         // property is absent.
         if (!string.IsNullOrEmpty(Name))
         {
            content.SetProperty(nameof(Name), Name);
         }

         if (!string.IsNullOrEmpty(DisplayName))
         {
            content.SetProperty(nameof(DisplayName), DisplayName);
         }

         if (!string.IsNullOrEmpty(Description))
         {
            // The description is saved as a body property rather than as an inline value.
            content.SetProperty(nameof(Description), Description, true);
         }

         if (_variables != null && _variables.Count > 0)
         {
            content.SetListProperty(nameof(Variables), Variables);
         }

         if (_files != null && _files.Count > 0)
         {
            content.SetListProperty(nameof(Files), Files);
         }

         if (_flags != 0)
         {
            content.SetProperty(nameof(Flags), (int)_flags);
         }
      }
      #endregion

      #region ICustomSerialization Members

      /// <summary>
      /// Reads the contents of the custom serializable object from the provided string.  It is the inverse operation of <see cref="PersistableObject.ToXml"/>.
      /// </summary>
      /// <param name="xml">The Xml version of this object.</param>
      public void FromXml(string xml)
      {
         FromXml(xml, false, out _);
      }

      internal void FromXml(string xml, bool readVersion, out int version)
      {
         if (IsDisposed)
         {
            throw new ObjectDisposedException(GetType().Name, Resources.ErrorObjectDisposed);
         }
         // An empty string is rejected here as well as null, so the XML reader is never created
         // over nothing.
         if (string.IsNullOrEmpty(xml))
         {
            throw new ArgumentOutOfRangeException(nameof(xml));
         }

         using (StringReader reader = new StringReader(xml))
         using (XmlReader xmlReader = XmlHelper.CreateXmlReader(reader))
         {
            if (readVersion)
            {
               // The version is read from the root element before looking for the item node,
               // because ReadToFollowing only moves forward.
               Global.ReadVersion(xmlReader, out version);
            }
            else
            {
               version = 0;
            }
            // The reader may already sit on the StyleProfile element, for example once the version
            // has been read. Otherwise it moves forward to the first one, which skips the
            // SourceCode.Forms and StyleProfiles wrappers that ToXml writes. If no such element
            // exists, nothing is loaded and no error is raised.
            if (string.Equals(xmlReader.Name, ITEM_NODE_NAME) || xmlReader.ReadToFollowing(ITEM_NODE_NAME))
            {
               ReadXml(xmlReader);
            }
         }
      }

      /// <summary>
      /// Converts the PersistableObject object to its Xml format.  It is the inverse operation of <see cref="PersistableObject.FromXml"/>.
      /// </summary>
      /// <returns>A string that represent the Xml version of this object.</returns>
      public string ToXml()
      {
         StringBuilder buffer = new StringBuilder();
         using (XmlWriter writer = XmlHelper.CreateXmlWriter(buffer))
         {
            // The wrapper SourceCode.Forms, StyleProfiles, StyleProfile is the same shape
            // StyleProfileCollection.ToXml writes, so a single-profile document can also be loaded
            // as a collection with one item.
            writer.WriteStartElement("SourceCode.Forms");
            // With the format "0.#", the version is written with at most one decimal place; for
            // example 4.25 is written as "4.3" and 4.0 as "4".
            writer.WriteAttributeString("Version", Global.VERSION.ToString("0.#"));

            writer.WriteStartElement(StyleProfile.COLLECTION_NODE_NAME);
            writer.WriteStartElement(StyleProfile.ITEM_NODE_NAME);
            WriteXml(writer);
            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndElement();
         }
         return buffer.ToString();
      }

      /// <summary>
      /// Reads the contents of the object from the provided Xml reader.  It is the inverse operation of <see cref="WriteXml"/>.
      /// </summary>
      /// <param name="reader">The Xml reader to use when reading the contents of the custom serializable object.</param>
      internal void ReadXml(XmlReader reader)
      {
         if (IsDisposed)
         {
            throw new ObjectDisposedException(GetType().Name, Resources.ErrorObjectDisposed);
         }
         if (reader == null)
         {
            throw new ArgumentNullException(nameof(reader));
         }

         // Attributes must be read before ReadStartElement, because that call moves the reader
         // past the element's attributes.
         if (reader.HasAttributes)
         {
            reader.MoveToFirstAttribute();

            // Flags are rebuilt only from the attributes present. A profile written without
            // IsSystem or IsInternal reads back with those flags cleared. An element with no
            // attributes at all leaves the current flags unchanged.
            _flags = StyleProfileFlags.None;
            do
            {
               switch (reader.Name)
               {
                  case "ID":
                     Guid = new Guid(reader.Value);
                     break;
                  case "IsSystem":
                     // The value is lowered first because XmlConvert.ToBoolean accepts only
                     // "true", "false", "1" and "0". WriteXml writes bool.ToString(), which gives
                     // "True", so this lower-casing is what makes a written file read back.
                     if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
                     {
                        _flags |= StyleProfileFlags.IsSystem;
                     }
                     break;
                  case "IsInternal":
                     if (XmlConvert.ToBoolean(reader.Value.ToLowerInvariant()))
                     {
                        _flags |= StyleProfileFlags.IsInternal;
                     }
                     break;
                  default:
                     // Any other attribute, for example those from WriteXmlAttributes, goes to the
                     // base class.
                     ReadXmlAttribute(reader);
                     break;
               }
            } while (reader.MoveToNextAttribute());
            // This returns the reader from the last attribute to the element node, so
            // IsEmptyElement and ReadStartElement below act on the element.
            reader.MoveToElement();
         }

         string containerName = reader.Name;
         // IsEmptyElement must be captured before ReadStartElement moves past the start tag. For a
         // self-closing element there is no end tag, so ReadEndElement must not be reached.
         bool isEmpty = reader.IsEmptyElement;
         reader.ReadStartElement();
         if (isEmpty)
         {
            return;
         }

         // The loop stops only at this element's own end tag, found by matching its name. Every
         // branch below has to consume its node, through ReadElementString, a child ReadXml or
         // Skip, or the loop never moves forward.
         while ((reader.NodeType != XmlNodeType.EndElement) || (reader.Name != containerName))
         {
            switch (reader.Name)
            {
               case nameof(Name):
                  Name = reader.ReadElementString();
                  break;
               case nameof(PreviewFormId):
                  // The value is cleared before reading, so an empty PreviewFormId element leaves
                  // no Id rather than the previous one. A non-empty value that is not a Guid
                  // throws FormatException.
                  PreviewFormId = null;
                  string formId = reader.ReadElementString();
                  if (string.IsNullOrEmpty(formId))
                  {
                     break;
                  }
                  PreviewFormId = new Guid(formId);
                  break;
               case nameof(DisplayName):
                  DisplayName = reader.ReadElementString();
                  break;
               case nameof(Description):
                  Description = reader.ReadElementString();
                  break;
               case nameof(Variables):
                  // A fresh collection replaces any existing one, so loading into an object that
                  // already has variables does not merge them.
                  _variables = new StyleProfileVariableCollection(this);
                  _variables.ReadXml(reader);
                  break;
               case nameof(Files):
                  _files = new CustomFileCollection(this);
                  _files.ReadXml(reader);
                  break;
               default:
                  // Unknown elements are skipped whole, children included, so newer content does
                  // not break loading.
                  reader.Skip();
                  break;
            }
         }
         reader.ReadEndElement();
      }

      /// <summary>
      /// Writes the contents of the object to the provided Xml writer.  It is the inverse operation of <see cref="ReadXml"/>.
      /// </summary>
      /// <param name="writer">The Xml writer to use when writing the contents of the custom serializable object.</param>
      internal void WriteXml(XmlWriter writer)
      {
         if (IsDisposed)
         {
            throw new ObjectDisposedException(GetType().Name, Resources.ErrorObjectDisposed);
         }
         if (writer == null)
         {
            throw new ArgumentNullException(nameof(writer));
         }

         // ID is always written, even when the Guid is empty. IsSystem and IsInternal are written
         // only when set, which matches the reader clearing flags before it reads attributes.
         writer.WriteAttributeString("ID", Guid.ToString());
         if (IsSystem)
         {
            writer.WriteAttributeString(nameof(IsSystem), IsSystem.ToString());
         }
         if (IsInternal)
         {
            writer.WriteAttributeString(nameof(IsInternal), IsInternal.ToString());
         }
         WriteXmlAttributes(writer);

         // Null or empty strings and empty collections are omitted, and the reader leaves the
         // matching members untouched when their elements are absent.
         if (!string.IsNullOrEmpty(Name))
         {
            writer.WriteElementString(nameof(Name), Name);
         }

         if (PreviewFormId != null)
         {
            writer.WriteElementString(nameof(PreviewFormId), PreviewFormId.ToString());
         }

         if (!string.IsNullOrEmpty(DisplayName))
         {
            writer.WriteElementString(nameof(DisplayName), DisplayName);
         }

         if (!string.IsNullOrEmpty(Description))
         {
            writer.WriteElementString(nameof(Description), Description);
         }

         if (_variables != null && _variables.Count > 0)
         {
            writer.WriteStartElement(nameof(Variables));
            _variables.WriteXml(writer);
            writer.WriteEndElement();
         }

         if (_files != null && _files.Count > 0)
         {
            writer.WriteStartElement(nameof(Files));
            _files.WriteXml(writer);
            writer.WriteEndElement();
         }

         if (PreviewFormId != null)
         {
            writer.WriteElementString(nameof(PreviewFormId), PreviewFormId.ToString());
         }
      }
      #endregion ICustomSerialization Members

      #region IJsonSerilizableObject Members

      /// <summary>
      /// Deserializes the style profile from its JSON representation.
      /// </summary>
      /// <param name="definition">The definition.</param>
      public void FromJson(string definition)
      {
         if (IsDisposed)
         {
            throw new ObjectDisposedException(GetType().Name, Resources.ErrorObjectDisposed);
         }
         if (string.IsNullOrEmpty(definition))
         {
            throw new ArgumentOutOfRangeException(nameof(definition));
         }

         using (JsonReader jsonReader = new JsonReader(definition))
         {
            ReadJson(jsonReader);
         }
      }

      /// <summary>
      /// Returns the JSON representation of this object.
      /// </summary>
      /// <returns>
      /// The JSON representation of this object.
      /// </returns>
      public string ToJson()
      {
         StringBuilder buffer = new StringBuilder();
         using (JsonWriter jsonWriter = new JsonWriter(buffer))
         {
            WriteJson(jsonWriter);
         }
         return buffer.ToString();
      }

      /// <summary>
      /// Reads the contents of the object from the provided json reader.  It is the inverse operation of <see cref="WriteJson"/>.
      /// </summary>
      /// <param name="reader">The Json reader to use when reading the contents of the serializable object.</param>
      public void ReadJson(JsonReader reader)
      {
         if (reader == null)
         {
            throw new ArgumentNullException(nameof(reader));
         }

         // If the reader has nothing to read, the profile is left unchanged and no error is
         // raised.
         if (reader.Read())
         {
            reader.ReadStartObject();
            while (reader.JsonType != JsonReaderTypes.ObjectEnd)
            {
               // Property names are compared in upper case, so "Name", "name" and "NAME" all
               // match.
               string propertyName = reader.ReadName().ToUpperInvariant();
               switch (propertyName)
               {
                  case "ID":
                     Guid = new Guid(reader.ReadString());
                     break;
                  case "ISSYSTEM":
                     // Convert.ToBoolean accepts only "true" or "false", in any case, so "1" would
                     // throw here even though the XML reader accepts it.
                     if (Convert.ToBoolean(reader.ReadString().ToLowerInvariant()))
                     {
                        _flags |= StyleProfileFlags.IsSystem;
                     }
                     break;
                  case "ISINTERNAL":
                     if (Convert.ToBoolean(reader.ReadString().ToLowerInvariant()))
                     {
                        _flags |= StyleProfileFlags.IsInternal;
                     }
                     break;
                  case "NAME":
                     Name = reader.ReadString();
                     break;
                  case "PREVIEWFORMID":
                     string formId = reader.ReadString();
                     if (string.IsNullOrEmpty(formId))
                     {
                        break;
                     }
                     PreviewFormId = new Guid(formId);
                     break;
                  case "DISPLAYNAME":
                     DisplayName = reader.ReadString();
                     break;
                  case "DESCRIPTION":
                     Description = reader.ReadString();
                     break;
                  case "VARIABLES":
                     reader.ReadStartArray();
                     // Each element is read into a new item and then added. Unlike ReadXml,
                     // existing variables and files are kept, and the read items are appended to
                     // them.
                     while (reader.JsonType != JsonReaderTypes.ArrayEnd)
                     {
                        StyleProfileVariable styleProfileVariable = new StyleProfileVariable();
                        styleProfileVariable.ReadJson(reader);
                        Variables.Add(styleProfileVariable);
                     }
                     reader.ReadEndArray();
                     break;
                  case "FILES":
                     reader.ReadStartArray();
                     while (reader.JsonType != JsonReaderTypes.ArrayEnd)
                     {
                        CustomFile customFile = new CustomFile();
                        customFile.ReadJson(reader);
                        Files.Add(customFile);
                     }
                     reader.ReadEndArray();
                     break;
                  default:
                     reader.Skip();
                     break;
               }
            }
         }
      }

      /// <summary>
      /// Writes the contents of the object to the provided json writer.  It is the inverse operation of <see cref="ReadJson"/>.
      /// </summary>
      /// <param name="writer">The json writer to use when writing the contents of the serializable object.</param>
      public void WriteJson(JsonWriter writer)
      {
         if (writer == null)
         {
            throw new ArgumentNullException("writer");
         }

         writer.WriteStartObject();

         // Unlike WriteXml, empty strings are still written here; only null values are left out.
         writer.WriteNameValue("ID", Guid.ToString());
         if (IsSystem)
         {
            writer.WriteNameValue("IsSystem", IsSystem.ToString());
         }
         if (IsInternal)
         {
            writer.WriteNameValue("IsInternal", IsInternal.ToString());
         }

         if (Name != null)
         {
            writer.WriteNameValue("Name", Name);
         }
         if (PreviewFormId != null)
            writer.WriteNameValue("PreviewFormId", PreviewFormId.ToString());
         if (DisplayName != null)
         {
            writer.WriteNameValue("DisplayName", DisplayName);
         }
         if (Description != null)
         {
            writer.WriteNameValue("Description", Description);
         }

         // Reading Variables and Files through their getters creates empty collections on a
         // profile that had none, so writing can allocate them.
         if (Variables.Count > 0)
         {
            writer.WriteName("Variables");
            writer.WriteStartArray();
            foreach (StyleProfileVariable styleProfileVariable in Variables)
            {
               styleProfileVariable.WriteJson(writer);
            }
            writer.WriteEndArray();
         }

         if (Files.Count > 0)
         {
            writer.WriteName("Files");
            writer.WriteStartArray();
            foreach (CustomFile customFile in Files)
            {
               customFile.WriteJson(writer);
            }
            writer.WriteEndArray();
         }
         if (PreviewFormId != null)
            writer.WriteNameValue("PreviewFormId", PreviewFormId.ToString());
         writer.WriteEndObject();
      }

      #endregion IJsonSerilizableObject Members

      #region IDisposable Members

      /// <summary>
      /// Disposes this instance.
      /// </summary>
      /// <param name="disposing">The disposing.</param>
      protected override void Dispose(bool disposing)
      {
         // The guard makes a second Dispose call skip releasing the children. Base Dispose still
         // runs every time.
         if (!IsDisposed)
         {
            // only remove references to managed resources, close, release, or dispose of unmanaged resources, then remove the reference
            _name = null;
            // Child collections are disposed only on an explicit Dispose. During finalization they
            // may already have been finalized, so only the references are dropped.
            if (disposing)
            {
               // remove references to other objects here
               _variables?.Dispose();

               _files?.Dispose();
            }

            _resourceStrings = null;
            _variables = null;
            _files = null;
         }

         base.Dispose(disposing);
      }

      #endregion

      #region IProjectFileContent Members

      private IEngineProxy _buildLogger;

      private IEngineProxy BuildLogger
      {
         get => _buildLogger;
         set => _buildLogger = value;
      }

      /// <summary>
      /// Compiles the content and converts it to deployable package which can then be deployed to any <see cref="IDeploymentContainer"></see>.
      /// </summary>
      /// <remarks>Call <see cref="Deploy"/> to deploy the compiled package.</remarks>
      /// <returns>An instance of <see cref="DeploymentResults"/> containing the results of the compiling using a default <see cref="DeploymentPackage"/>.</returns>
      DeploymentResults IProjectFileContent.Compile()
      {
         return new DeploymentResults();
      }

      /// <summary>
      /// Gets a value indicating whether this instance is contained within a <see cref="IProjectFile" />.
      /// </summary>
      bool IProjectFileContent.ContainedByProjectFile => ((IProjectFileContent)this).ProjectFile != null;

      /// <summary>
      /// Deletes the content in a way that <see cref="IProjectFile.Delete()" /> never gets called, it is an internal method on the interface that should only be called from <see cref="IProjectFile" />.
      /// </summary>
      void IProjectFileContent.Delete()
      {
      }

      /// <summary>
      /// Called when project files are excluded or included in the project, this method is invoked so that the content can clean up as necessary.
      /// </summary>
      /// <param name="excluded"></param>
      void IProjectFileContent.ExcludedChanged(bool excluded)
      {
      }

      /// <summary>
      /// Gets the filename of the content, if <see cref="IProjectFileContent.ProjectFile"/> is not null, it is going to get it from there, otherwise the abstract implementation is going to create a unique name instead.
      /// </summary>
      string IProjectFileContent.FileName
      {
         get
         {
            // When the profile sits in a project file, that file's name wins. Otherwise the name
            // is built from Name plus .ssdx, and a profile with no name gets an empty string.
            if (((IProjectFileContent)this).ProjectFile is IProjectFile container)
            {
               return container.FileName;
            }
            if (!string.IsNullOrEmpty(Name))
            {
               return Name + FILE_EXTENSION;
            }
            return string.Empty;
         }
      }

      /// <summary>
      /// Gets the folder where this instance is contained within a project.
      /// </summary>
      IProjectFolder IProjectFileContent.Folder
      {
         get
         {
            if (((IProjectFileContent)this).ProjectFile is IProjectFile container)
            {
               return container.ParentFolder;
            }
            return null;
         }
      }

      string IProjectFileContent.FolderPath
      {
         get
         {
            if (((IProjectFileContent)this).ProjectFile is IProjectFile container)
            {
               return container.FolderPath;
            }
            return null;
         }
      }

      /// <summary>
      /// Gets the full file name (the FolderName and FileName together) of the content.
      /// </summary>
      string IProjectFileContent.FullFileName
      {
         get
         {
            if (((IProjectFileContent)this).ProjectFile is IProjectFile container)
            {
               return container.FullFileName;
            }
            return null;
         }
      }

      /// <summary>
      /// Gets or sets the name of the content.
      /// </summary>
      string IProjectFileContent.Name
      {
         get
         {
            if (((IProjectFileContent)this).ProjectFile != null)
            {
               // Inside a project, the name comes from the file name, not from Name, so the two
               // can differ until the setter below brings them in line.
               return Path.GetFileNameWithoutExtension(((IProjectFileContent)this).ProjectFile.FileName);
            }
            return Name;
         }

         set
         {
            if (((IProjectFileContent)this).ProjectFile != null)
            {
               // Renaming inside a project also renames the file, keeping the .ssdx extension in
               // step with the new name.
               Name = value;
               ((IProjectFileContent)this).ProjectFile.FileName = value + FILE_EXTENSION;
            }
            else
            {
               Name = value;
            }
         }
      }

      /// <summary>
      /// Gets the project where this instance is contained within.
      /// </summary>
      IBuildProject IProjectFileContent.Project
      {
         get
         {
            if (((IProjectFileContent)this).ProjectFile is IProjectFile container)
            {
               return container.Project;
            }
            return null;
         }
      }

      IProjectFile IProjectFileContent.ProjectFile
      {
         // The project file is just the container. Setting a value that is not a
         // PersistableContainerObject stores null.
         get => Container as IProjectFile;
         set => Container = value as PersistableContainerObject;
      }

      /// <summary>
      /// Saves the content to a file on disk using the <see cref="FolderPath"/> and <see cref="FileName"/>.
      /// </summary>
      void IProjectFileContent.Save()
      {
         ((IProjectFileContent)this).SaveAs(Path.Combine(((IProjectFileContent)this).FolderPath, ((IProjectFileContent)this).FileName));
      }

      /// <summary>
      /// Saves the content to a <see cref="TextWriter"/>, this way the underlying content can be written to a location other than a file.
      /// </summary>
      /// <param name="writer">The <see cref="TextWriter"/> where the underlying content needs to be written to.</param>
      void IProjectFileContent.Save(TextWriter writer)
      {
         using (SerializationInfoProvider info = new SerializationInfoProvider())
         {
            // The version is included so that the saved file can be read back with readVersion.
            info.IncludeVersion = true;
            info.Save(this, writer, false);
            // The modified flag is cleared only after Save returns, so a save that throws leaves
            // the profile marked as modified.
            SetModified(false);
         }
      }

      /// <summary>
      /// Saves the content to a file on disk using the specified <paramref name="fileName"/>.
      /// </summary>
      /// <param name="fileName">The file where the content needs to be saved to.</param>
      void IProjectFileContent.SaveAs(string fileName)
      {
         if (string.IsNullOrEmpty(fileName))
         {
            throw new ArgumentNullException(nameof(fileName));
         }
         // If the file is open in an editor window, the window saves it instead, so its unsaved
         // state is not overwritten by this object's contents.
         if (((IServiceProvider)this).GetService(typeof(IDocumentService)) is IDocumentService service && service.IsWindowOpen(fileName))
         {
            service.SaveWindow(fileName);
         }
         else
         {
            // An existing file is overwritten, not appended to, and the text is written as UTF-8.
            using (StreamWriter writer = new StreamWriter(fileName, false, Encoding.UTF8))
            {
               ((IProjectFileContent)this).Save(writer);
            }
         }
      }
      /// <summary>
      /// Sets the logger used for output.
      /// </summary>
      /// <param name="logger">The logger.</param>
      void IProjectFileContent.SetOutputLogger(IEngineProxy logger)
      {
         BuildLogger = logger;
      }

      #endregion

      #region IServiceProvider Members

      /// <summary>
      /// Gets the <see cref="object"/> that implements the service indicated by the provided type.
      /// </summary>
      /// <param name="serviceType">The <see cref="Type"/> indicating the service.</param>
      object IServiceProvider.GetService(Type serviceType)
      {
         // The designer site is asked first, then the owning project. With neither, the result is
         // null.
         if (Site != null)
         {
            return Site.GetService(serviceType);
         }
         if (((IProjectFileContent)this).Project is IServiceProvider serviceProvider)
         {
            return serviceProvider.GetService(serviceType);
         }
         return null;
      }

      #endregion

      #region IDeploymentContainer Members

      void IDeploymentContainer.CreateDeploymentPackage(DeploymentPackage package)
      {
         ((IDeployable)this).PrepareForDeployment(package);
      }

      DeploymentPackage IDeploymentContainer.CreateDeploymentPackage()
      {
         DeploymentPackage result = new DeploymentPackage();
         ((IDeploymentContainer)this).CreateDeploymentPackage(result);
         return result;
      }

      DeploymentResults IDeploymentContainer.Deploy(DeploymentPackage package)
      {
         // A package with no environments gets one called Default, which is also made the selected
         // one, so Execute always has an environment to run in.
         if (package.Environments.Count == 0)
         {
            DeploymentEnvironment environment = package.AddEnvironment("Default");
            package.SelectedEnvironment = environment.Name;
         }

         return package.Execute(BuildLogger);
      }

      DeploymentResults IDeploymentContainer.Deploy()
      {
         DeploymentPackage package = ((IDeploymentContainer)this).CreateDeploymentPackage();
         return ((IDeploymentContainer)this).Deploy(package);
      }
      #endregion

      #region IDeployable Members

      void IDeployable.PrepareForDeployment(DeploymentPackage package)
      {
         // The target is looked up by its localized resource name, so lookup and creation must use
         // the same resource string.
         DeploymentTarget styleProfileTarget = null;
         string targetName = Resources.DeploymentStyleProfilesTargetName;
         // The target and task are shared by every profile in the same package, so they are
         // created once and later profiles reuse them.
         if (!package.Targets.Contains(targetName))
         {
            styleProfileTarget = new DeploymentTarget(this);
            styleProfileTarget.Text = targetName;
            styleProfileTarget.Description = Resources.DeploymentStyleProfilesTargetDescription;
            // The target and task use the same execution order of 15 relative to other targets and
            // tasks.
            styleProfileTarget.ExecutionOrder = 15;
            package.Targets.Add(styleProfileTarget);
         }
         else
         {
            styleProfileTarget = package.Targets[Resources.DeploymentStyleProfilesTargetName];
         }

         DeploymentTask styleProfileTask = null;
         string taskName = Resources.DeploymentStyleProfilesTaskName;
         if (!styleProfileTarget.Tasks.Contains(taskName))
         {
            styleProfileTask = new DeploymentTask();
            styleProfileTask.Text = taskName;
            styleProfileTask.Description = Resources.DeploymentStyleProfilesTaskDescription;
            // The task is loaded by assembly path and type name from the configuration folder when
            // the package executes.
            styleProfileTask.AssemblyFile = Path.Combine(Configuration.ConfigurationManager.ConfigurationFolder, "SourceCode.Forms.DeploymentTasks.dll");
            styleProfileTask.Type = "SourceCode.Forms.DeploymentTasks.DeployStyleProfileTask";
            styleProfileTask.ExecutionOrder = 15;
            styleProfileTarget.Tasks.Add(styleProfileTask);
         }
         else
         {
            styleProfileTask = styleProfileTarget.Tasks[taskName];
         }

         package.Resources.Add(new DeploymentPackageResource(COLLECTION_NODE_NAME, Name, ToXml()));
         package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(Configuration.ConfigurationManager.ConfigurationFolder, "SourceCode.HostClientAPI.dll")));
         package.Dependencies.Add(new DeploymentPackageDependency(Path.Combine(Configuration.ConfigurationManager.ConfigurationFolder, "SourceCode.Forms.Management.dll")));
      }

      #endregion IDeployable Members

      #region IValidationContainer Members

      /// <summary>
      /// Validates itself and aggregates the errors of its children during execution.
      /// </summary>
      protected override ValidationErrorCollection Validate()
      {
         if (IsDisposed)
         {
            throw new ObjectDisposedException(GetType().FullName);
         }

         ValidationErrorCollection errors = base.Validate();

         // Only the name is checked here. The false argument is passed to ValidationError
         // unchanged.
         if (string.IsNullOrEmpty(Name))
         {
            errors.Add(new ValidationError(Resources.ValidationStyleProfileNameNullOrEmpty, false, this, "ValidationStyleProfileNameNullOrEmpty"));
         }

         return errors;
      }
      #endregion IValidationContainer Members

      #region IRepairValidationError Members

      private event EventHandler<RepairValidationErrorEventArgs> RepairError;

      event EventHandler<RepairValidationErrorEventArgs> IRepairValidationError.RepairError
      {
         add => RepairError += value;
         remove => RepairError -= value;
      }

      /// <summary>
      /// Repairs the validation error.
      /// </summary>
      /// <param name="error"></param>
      /// <returns></returns>
      bool IRepairValidationError.RepairValidationError(ValidationError error)
      {
         // Before the repair event is raised, the designer selects the error's owner, if a
         // selection service is available.
         if (Site is IServiceProvider serviceProvider)
         {
            if (serviceProvider.GetService(typeof(ISelectionService)) is ISelectionService selectionService)
            {
               selectionService.SetSelectedComponents(new object[] { error.Owner });
            }
         }

         RepairValidationErrorEventArgs eventArgs = new RepairValidationErrorEventArgs(error);
         RepairError?.Invoke(this, eventArgs);

         // The error counts as repaired only if a handler set Handled. With no subscribers this
         // returns false.
         return eventArgs.Handled;
      }
      #endregion

      #region ICloneableObject Members

      /// <summary>
      /// Goes through the entire structure of the current object and replaces the Guids of all the items in the structure recursively
      /// building a unique (cloned) object or type while mainting its semantics.
      /// </summary>
      internal override void UpdateClonedGuids()
      {
         if (_variables != null)
         {
            foreach (StyleProfileVariable parameter in _variables)
            {
               parameter.UpdateClonedGuids();
            }
         }

         if (_files != null)
         {
            foreach (CustomFile parameter in _files)
            {
               parameter.UpdateClonedGuids();
            }
         }
      }

      /// <summary>
      /// Returns a deep clone of this object will calling <see cref="BaseCollection.UpdateClonedGuids"/> to generate new Guids for this object's childrens structurally.
      /// </summary>
      public override T Clone<T>()
      {
         // The profile's own Guid is swapped for a fresh one before the base clone runs, so the
         // clone takes the new identity. It is put back from ControlGuid afterwards, so the source
         // keeps its identity once this method returns.
         Guid = Guid.NewGuid();
         StyleProfile clone = base.Clone<StyleProfile>();
         // The name is copied straight into the field, so the clone gets no property-changed
         // notification for it.
         clone._name = _name;
         // Resource strings hold the localized display name and description, one entry per
         // culture. Each entry is cloned on its own so the clone and the source never share a
         // ResourceStrings instance.
         if (_resourceStrings != null)
         {
            // The getter creates the clone's collection if it has none, and Clear drops anything
            // it already holds, so only the source's cultures remain.
            clone.ResourceStrings.Clear();
            foreach (PersistableObjectDictionaryEntry entry in _resourceStrings)
            {
               ResourceStrings resourceStrings = (ResourceStrings)entry.Value;
               clone.ResourceStrings.Add(resourceStrings.Culture, resourceStrings.Clone<ResourceStrings>());
            }
         }
         // Child Guids are regenerated only after everything has been copied, so the regenerated
         // items are the ones in the clone.
         clone.UpdateClonedGuids();
         // This must run after base.Clone, otherwise the source would keep the throwaway Guid.
         Guid = ControlGuid;
         return clone as T;
      }

      #endregion ICloneableObject Members
   }
}
