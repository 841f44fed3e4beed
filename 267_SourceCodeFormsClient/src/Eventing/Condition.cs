/*
 * Describes one condition of an event handler: its identifiers, flags, properties and a collection
 * of logical expressions from the Filters namespace. Load fills everything from an ArchiveX
 * stream. The properties and expressions are created empty on first access if they are read before
 * loading.
 */
using System;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.Forms.Client.Eventing
{
  public class Condition : IClientObjectWithGuid
  {
    Guid _guid;
    Guid _definitionGuid;
    bool _isEnabled;
    bool _isReference;
    bool _isInherited;
    bool _isExternal;
    Handler _handler;
    PropertyCollection _properties;
    Filters.LogicalExpressionCollection _expressions;

    internal Condition(Handler handler)
    {
      if(handler == null) throw new ArgumentNullException("handler");
      this._handler = handler;
    }

    public Guid Guid { get { return this._guid; } }
    public Guid DefinitionGuid { get { return this._definitionGuid; } }
    public bool IsEnabled { get { return this._isEnabled; } }
    public bool IsReference { get { return this._isReference; } }
    public bool IsInherited { get { return this._isInherited; } }
    public bool IsExternal { get { return this._isExternal; } }
    public Handler Handler { get { return this._handler; } }

    public PropertyCollection Properties
    {
      get
      {
        if(this._properties == null) this._properties = new PropertyCollection();
        return this._properties;
      }
    }
    public Filters.LogicalExpressionCollection Expressions
    {
      get
      {
        if(this._expressions == null) this._expressions = new Filters.LogicalExpressionCollection();
        return this._expressions;
      }
    }

    /// <summary>
    /// Reads two Guids, then four flags in the order enabled, reference, inherited, external, then
    /// the properties and the expressions. The writer must emit them in the same order because each
    /// Get call takes the next value without a key. The collections are rebuilt, so a repeated load
    /// starts clean.
    /// </summary>
    internal void Load(Serialization.ArchiveX ax)
    {
      if(ax == null) throw new ArgumentNullException("ax");
      this._guid = ax.GetGuid();
      this._definitionGuid = ax.GetGuid();
      this._isEnabled = ax.GetBool();
      this._isReference = ax.GetBool();
      this._isInherited = ax.GetBool();
      this._isExternal = ax.GetBool();
      this._properties = new PropertyCollection();
      this._properties.Load(ax);
      this._expressions = new Filters.LogicalExpressionCollection();
      this._expressions.Load(ax);
    }
  }
}
