/*
 * Describes one event with its identifiers and event type, the source that raises it, its subform
 * and instance Guids, flags, name and display name, its properties and the handlers that respond
 * to it. Everything is read once from an ArchiveX stream by Load and exposed through getters only.
 * Handlers created for it get this event as their owner, which is how a handler reaches back to
 * its event.
 */
using System;
using System.Text;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client.Eventing
{
  public sealed class Event : IClientObject, IClientObjectWithGuid, IClientObjectWithName
  {
    Guid _guid = Guid.Empty;
    Guid _definitionGuid = Guid.Empty;
    EventType _eventType;
    Guid _sourceGuid = Guid.Empty;
    string _sourceName;
    string _sourceDisplayName;
    EventSourceType _sourceType;
    Guid _instanceGuid = Guid.Empty;
    Guid _subFormGuid = Guid.Empty;
    Guid _subFormInstanceGuid = Guid.Empty;
    bool _isEnabled;
    bool _isReference;
    bool _isInherited;
    bool _isExternal;
    bool _isExtended;

    bool _isSubForm;
    bool _isSubView;

    string _name;
    string _displayName;

    PropertyCollection _properties;

    HandlerCollection _handlers;

    /// <summary>
    /// Only code in this assembly can create events; EventCollection does so just before calling
    /// Load.
    /// </summary>
    internal Event() { }

    public Guid Guid { get { return this._guid; } }
    public Guid DefinitionGuid { get { return this._definitionGuid; } }
    public EventType EventType { get { return this._eventType; } }
    public Guid SourceGuid { get { return this._sourceGuid; } }
    public string SourceName { get { return this._sourceName; } }
    public string SourceDisplayName { get { return this._sourceDisplayName; } }
    public EventSourceType SourceType { get { return this._sourceType; } }
    public Guid InstanceGuid { get { return this._instanceGuid; } }
    public Guid SubFormGuid { get { return this._subFormGuid; } }
    public Guid SubFormInstanceGuid { get { return this._subFormInstanceGuid; } }
    public bool IsEnabled { get { return this._isEnabled; } }
    public bool IsReference { get { return this._isReference; } }
    public bool IsInherited { get { return this._isInherited; } }
    public bool IsExternal { get { return this._isExternal; } }
    public string Name { get { return this._name; } }
    public string DisplayName { get { return this._displayName; } }

    public PropertyCollection Properties
    {
      get
      {
        if(this._properties == null) this._properties = new PropertyCollection();
        return this._properties;
      }
    }
    public HandlerCollection Handlers
    {
      get
      {
        if(this._handlers == null) this._handlers = new HandlerCollection(this);
        return this._handlers;
      }
    }

    /// <summary>
    /// Reads in a fixed stream order: identity and definition Guids, event type as Int32, source
    /// Guid, source name and display name, source type, then three Guids. Seven flags follow, with
    /// the sub view flag read before the sub form flag, then name, display name, properties and
    /// handlers. Any change here must be mirrored by the writer, or every later value is read from
    /// the wrong place.
    /// </summary>
    internal void Load(ArchiveX ax)
    {
      if(ax == null) throw new ArgumentNullException("ax");
      this._guid = ax.GetGuid();
      this._definitionGuid = ax.GetGuid();
      this._eventType = (EventType)ax.GetInt32();
      this._sourceGuid = ax.GetGuid();
      this._sourceName = ax.GetString();
      this._sourceDisplayName = ax.GetString();
      this._sourceType = (EventSourceType)ax.GetInt32();
      this._instanceGuid = ax.GetGuid();
      this._subFormGuid = ax.GetGuid();
      this._subFormInstanceGuid = ax.GetGuid();
      this._isEnabled = ax.GetBool();
      this._isReference = ax.GetBool();
      this._isInherited = ax.GetBool();
      this._isExternal = ax.GetBool();
      this._isExtended = ax.GetBool();
      this._isSubView = ax.GetBool();
      this._isSubForm = ax.GetBool();
      this._name = ax.GetString();
      this._displayName = ax.GetString();
      this._properties = new PropertyCollection();
      this._properties.Load(ax);
      this._handlers = new HandlerCollection(this);
      this._handlers.Load(ax);
    }
  }
}
