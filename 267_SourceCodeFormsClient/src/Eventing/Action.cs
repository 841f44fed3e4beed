/*
 * Describes one action inside an event handler: its identifiers, type, execution type and flags,
 * plus its properties, its parameter and result mappings and the nested handlers it owns. Values
 * come only from an ArchiveX stream through Load, and apart from ActionType they have no public
 * setter. Each mapping collection and the nested handler collection is given this action as its
 * owner.
 */
using System;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client.Eventing
{
  public sealed class Action : IClientObjectWithGuid
  {
    Guid _guid = Guid.Empty;
    Guid _definitionGuid = Guid.Empty;
    Handler _handler;
    Guid _instanceGuid = Guid.Empty;
    Guid _subFormGuid = Guid.Empty;
    Guid _subFormInstanceGuid = Guid.Empty;
    ActionType _actionType;
    ActionExecutionType _executionType;
    ActionItemState _itemState;
    bool _isReference;
    bool _isInherited;
    bool _isEnabled;
    bool _isExternal;
    PropertyCollection _properties;
    MappingCollection _parameters;
    MappingCollection _results;
    HandlerCollection _handlers;

    /// <summary>
    /// Every action must belong to a handler, so Handler is never null for an action built here.
    /// </summary>
    internal Action(Handler handler)
    {
      if(handler == null) throw new ArgumentNullException("handler");
      this._handler = handler;
    }

    public Guid Guid { get { return this._guid; } }
    public Guid DefinitionGuid { get { return this._definitionGuid; } }
    public Guid InstanceGuid { get { return this._instanceGuid; } }
    public Guid SubFormGuid { get { return this._subFormGuid; } }
    public Guid SubFormInstanceGuid { get { return this._subFormInstanceGuid; } }
    public bool IsEnabled { get { return this._isEnabled; } }
    public bool IsReference { get { return this._isReference; } }
    public bool IsInherited { get { return this._isInherited; } }
    public bool IsExternal { get { return this._isExternal; } }
    public Handler Handler { get { return this._handler; } }
    public ActionType ActionType { get { return this._actionType; } internal set { this._actionType = value; } }
    public ActionExecutionType ExecutionType { get { return this._executionType; } }
    public ActionItemState ItemState { get { return this._itemState; } }

    /// <summary>
    /// Reading a collection before Load creates an empty one, so callers never get null. Load later
    /// replaces it with a freshly filled instance.
    /// </summary>
    public PropertyCollection Properties
    {
      get
      {
        if(this._properties == null) this._properties = new PropertyCollection();
        return this._properties;
      }
    }
    public MappingCollection Parameters
    {
      get
      {
        if(this._parameters == null) this._parameters = new MappingCollection(this);
        return this._parameters;
      }
    }
    public MappingCollection Results
    {
      get
      {
        if(this._results == null) this._results = new MappingCollection(this);
        return this._results;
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
    /// Each Get call takes the next value without a key, so the writer must follow this exact
    /// order. The order is two Guids, three Int32 enum values, three more Guids and four flags,
    /// followed by properties, parameters, results and handlers. Moving, adding or removing one
    /// read shifts every later value.
    /// </summary>
    internal void Load(ArchiveX ax)
    {
      if(ax == null) throw new ArgumentNullException("ax");
      this._guid = ax.GetGuid();
      this._definitionGuid = ax.GetGuid();
      this._actionType = (ActionType)ax.GetInt32();
      this._executionType = (ActionExecutionType)ax.GetInt32();
      this._itemState = (ActionItemState)ax.GetInt32();
      this._instanceGuid = ax.GetGuid();
      this._subFormGuid = ax.GetGuid();
      this._subFormInstanceGuid = ax.GetGuid();
      this._isEnabled = ax.GetBool();
      this._isReference = ax.GetBool();
      this._isInherited = ax.GetBool();
      this._isExternal = ax.GetBool();
      // New collections are built here instead of reusing the lazy ones, so loading twice does not
      // mix old and new entries.
      this._properties = new PropertyCollection();
      this._properties.Load(ax);
      this._parameters = new MappingCollection(this);
      this._parameters.Load(ax);
      this._results = new MappingCollection(this);
      this._results.Load(ax);
      this._handlers = new HandlerCollection(this);
      this._handlers.Load(ax);
    }
  }
}
