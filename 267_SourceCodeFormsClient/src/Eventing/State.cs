/*
 * Describes a state with its Guid, name, display name, description, base and default flags,
 * properties and nested sub-states. A state is owned by a form, a view or a parent state,
 * depending on which constructor built it, and only that owner property is set. Load reads the
 * state and, through SubStates, every state beneath it from an ArchiveX stream.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.Serialization;

namespace SourceCode.Forms.Client.Eventing
{
  public sealed class State : IClientObject, IClientObjectWithGuid, IClientObjectWithName
  {
    Guid _guid;
    string _name;
    string _displayName;
    string _description;
    bool _isBase;
    bool _isDefault;
    Form _form;
    State _parent;
    View _view;
    PropertyCollection _properties;
    StateCollection _subStates;

    private State() { }

    internal State(Form form)
    {
      if(form == null) throw new ArgumentNullException("form");
      this._form = form;
    }

    /// <summary>
    /// Sub-states get only their parent, so their Form and View are null; reach those by walking
    /// ParentState up to the top.
    /// </summary>
    internal State(State state)
    {
      if(state == null) throw new ArgumentNullException("state");
      this._parent = state;
    }

    internal State(View view)
    {
      if(view == null) throw new ArgumentNullException("view");
      this._view = view;
    }

    public Guid Guid { get { return this._guid; } }
    public string Name { get { return this._name; } }
    public string DisplayName { get { return this._displayName; } }
    public string Description { get { return this._description; } }
    public bool IsBase { get { return this._isBase; } }
    public bool IsDefault { get { return this._isDefault; } }
    public Form Form { get { return this._form; } }
    public State ParentState { get { return this._parent; } }
    public View View { get { return this._view; } }

    public PropertyCollection Properties
    {
      get
      {
        if(this._properties == null) this._properties = new PropertyCollection();
        return this._properties;
      }
    }
    public StateCollection SubStates
    {
      get
      {
        if(this._subStates == null)
          this._subStates = new StateCollection(this);
        return this._subStates;
      }
    }

    /// <summary>
    /// Always returns None, whatever data was loaded.
    /// </summary>
    [Obsolete]
    public StatePermissions Permissions
    {
      get { return StatePermissions.None; }
    }

    /// <summary>
    /// Reads the scalar fields, then properties, then the sub-state list. That list loads each
    /// child's own sub-states in turn, so a whole tree is read depth first.
    /// </summary>
    internal void Load(ArchiveX ax)
    {
      if(ax == null) throw new ArgumentNullException("ax");
      this._guid = ax.GetGuid();
      this._name = ax.GetString();
      this._displayName = ax.GetString();
      this._description = ax.GetString();
      this._isBase = ax.GetBool();
      this._isDefault = ax.GetBool();
      this._properties = new PropertyCollection();
      this._properties.Load(ax);
      this._subStates = new StateCollection(this);
      this._subStates.Load(ax);
    }
  }
}
