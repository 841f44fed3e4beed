/*
 * Describes an event handler: identifiers, flags, handler type, properties, the conditions that
 * guard it, the actions it runs and an optional function. A handler belongs either to an event or
 * to an action, depending on which constructor built it, and the other owner property stays null.
 * Load reads the whole handler from an ArchiveX stream, including its nested conditions and
 * actions.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client.Eventing
{
  public sealed class Handler : IClientObjectWithGuid
  {
    PropertyCollection _properties;
    ConditionCollection _conditions;
    ActionCollection _actions;

    private Handler() { }

    internal Handler(Event parent)
    {
      if(parent == null) throw new ArgumentNullException("parent");
      this.Event = parent;
    }

    internal Handler(Action parent)
    {
      if(parent == null) throw new ArgumentNullException("parent");
      this.Action = parent;
    }

    public Guid Guid { get; private set; }
    public Guid DefinitionGuid { get; private set; }
    public bool IsEnabled { get; private set; }
    public bool IsReference { get; private set; }
    public bool IsInherited { get; private set; }
    public bool IsExternal { get; private set; }
    public HandlerType HandlerType { get; private set; }
    public Event Event { get; private set; }
    public Action Action { get; private set; }

    public PropertyCollection Properties
    {
      get
      {
        if(this._properties == null)
          this._properties = new PropertyCollection();
        return this._properties;
      }
    }
    public ConditionCollection Conditions
    {
      get
      {
        if(this._conditions == null)
          this._conditions = new ConditionCollection(this);
        return this._conditions;
      }
    }
    public ActionCollection Actions
    {
      get
      {
        if(this._actions == null)
          this._actions = new ActionCollection(this);
        return this._actions;
      }
    }
    public HandlerFunction Function { get; private set; }

    /// <summary>
    /// After the collections, a flag in the stream tells whether a HandlerFunction follows. When it
    /// is false nothing more is read and Function keeps its previous value, which is null for a
    /// newly built handler.
    /// </summary>
    internal void Load(ArchiveX ax)
    {
      if(ax == null) throw new ArgumentNullException("ax");
      this.Guid = ax.GetGuid();
      this.DefinitionGuid = ax.GetGuid();
      this.IsEnabled = ax.GetBool();
      this.IsReference = ax.GetBool();
      this.IsInherited = ax.GetBool();
      this.IsExternal = ax.GetBool();
      this.HandlerType = (HandlerType)ax.GetInt32();
      this._properties = new PropertyCollection();
      this._properties.Load(ax);
      this._conditions = new ConditionCollection(this);
      this._conditions.Load(ax);
      // Conditions and actions are given this handler, so each of their items points back to it.
      this._actions = new ActionCollection(this);
      this._actions.Load(ax);
      if(ax.GetBool())
      {
        this.Function = new HandlerFunction();
        this.Function.Load(ax);
      }
    }
  }
}
