/*
 * Describes one state belonging to a Form or View, with its properties, events and child states,
 * and converts it between memory, ArchiveX, XML and a DataTable row. The constructor attaches the
 * state to its container through the Form or View setter, which also sets the context Guid. Read
 * rebuilds a tree from IDataReader rows. Each row goes under its parent state when ParentID is
 * set, or into its container otherwise, and is also added to a flat StateCollection that Read
 * returns. CreateTable and AsTable produce rows with the column names that Read looks up.
 */
using System;
using System.Xml;
using System.Data;

using SourceCode.Serialization;

namespace SourceCode.Forms.Runtime.Eventing
{
  internal sealed class State
  {
    internal const string COLLECTION_NODE_NAME = "States";
    internal const string ITEM_NODE_NAME = "State";

    #region Members

    /// <summary>
    /// Parent object in the state tree; null for a top-level state.
    /// </summary>
    private State _parent;

    private Guid _guid;
    /// <summary>
    /// Guid of the owning Form or View. The Form and View setters keep it in step, and Read
    /// overwrites it from ContextID.
    /// </summary>
    private Guid _contextGuid;
    /// <summary>
    /// Parent Guid used for XML and table output, kept separately from _parent, which holds the
    /// object.
    /// </summary>
    private Guid _parentGuid;

    private string _name;
    private string _displayName;
    private string _description;
    private bool _isBase;
    private bool _isDefault;

    private Form _form;
    private View _view;

    private PropertyCollection _properties;
    private EventCollection _events;
    private StateCollection _states;

    #endregion

    internal const string DATA_TABLE_TYPE_NAME = "Form.StateTableType";

    #region Constructors

    /// <summary>
    /// Only one of Form or View is set, and Form is tested first. A container of any other type
    /// leaves both null and the context Guid empty.
    /// </summary>
    internal State(IStateContainer container)
    {
      Form form = container as Form;
      if (form != null)
      {
        Form = form;
        return;
      }

      View view = container as View;
      if (view != null)
      {
        View = view;
        return;
      }
    }

    internal State(IStateContainer container, State parent)
      : this(container)
    {
      _parent = parent;
    }

    #endregion

    #region Internal properties

    internal State Parent
    {
      get { return this._parent; }
    }

    internal Guid Guid
    {
      get { return this._guid; }
    }

    internal string Name
    {
      get { return this._name; }
    }

    internal string DisplayName
    {
      get { return this._displayName; }
    }

    internal string Description
    {
      get { return this._description; }
    }

    internal bool IsBase
    {
      get { return this._isBase; }
      set { this._isBase = value; }
    }

    internal bool IsDefault
    {
      get { return this._isDefault; }
    }

    internal Form Form
    {
      get { return this._form; }
      // Setting Form does not clear View, and setting View does not clear Form, so the context
      // Guid follows whichever was set last.
      set
      {
        this._form = value;
        if (this._form == null)
        {
          this._contextGuid = Guid.Empty;
          return;
        }
        this._contextGuid = this._form.Guid;
      }
    }

    internal View View
    {
      get { return this._view; }
      set
      {
        this._view = value;
        if (this._view == null)
        {
          this._contextGuid = Guid.Empty;
          return;
        }
        this._contextGuid = this._view.Guid;
      }
    }

    internal PropertyCollection Properties
    {
      // Created on first access, so the getter never returns null. WriteXml reads the fields
      // directly, so a collection that was never touched stays null and writes nothing.
      get
      {
        if (this._properties == null)
          this._properties = new PropertyCollection();
        return this._properties;
      }
    }

    internal EventCollection Events
    {
      get
      {
        if (this._events == null)
          this._events = new EventCollection();
        return this._events;
      }
      set { this._events = value; }
    }

    internal StateCollection States
    {
      get
      {
        if (this._states == null)
          this._states = new StateCollection();
        return this._states;
      }
    }

    #endregion

    #region Internal methods

    /// <summary>
    /// Only these scalar fields and the property and child-state collections are archived, in this
    /// fixed order, and that order is the format. The Properties getter creates an empty collection
    /// if none exists before saving it.
    /// </summary>
    internal void Save(ArchiveX ax)
    {
      if (ax == null)
        throw new ArgumentNullException("ax");

      ax.AddGuid(this._guid);
      ax.AddString(this._name);
      ax.AddString(this._displayName);
      ax.AddString(this._description);
      ax.AddBool(this._isBase);
      ax.AddBool(this._isDefault);
      Properties.Save(ax);
      this.States.Save(ax);
    }

    internal void ReadXml(XmlReader reader)
    {
      if (reader == null)
        throw new ArgumentNullException("reader");

      // Unknown attributes are ignored. The boolean attributes are lowercased before parsing
      // because WriteXml writes "True".
      if (reader.HasAttributes)
      {
        reader.MoveToFirstAttribute();
        do
        {
          switch (reader.Name)
          {
            case "ID":
              this._guid = new Guid(reader.Value);
              break;

            case "ParentID":
              _parentGuid = new Guid(reader.Value);
              break;

            case "IsBase":
              this._isBase = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
              break;

            case "IsDefault":
              this._isDefault = XmlConvert.ToBoolean(reader.Value.ToLowerInvariant());
              break;
          }
        } while (reader.MoveToNextAttribute());

        reader.MoveToElement();
      }

      // The element's own name is kept, so the loop stops at this element's end tag.
      string ownerName = reader.Name;
      bool isEmpty = reader.IsEmptyElement;
      reader.ReadStartElement();

      if (isEmpty) return;

      while (!(reader.NodeType == XmlNodeType.EndElement && reader.Name == ownerName))
      {
        switch (reader.Name)
        {
          case "Name":
            // ReadElementString returns the element's text, moves past its end tag, and throws if
            // the element contains child elements.
            this._name = reader.ReadElementString();
            break;
          case "DisplayName":
            this._displayName = reader.ReadElementString();
            break;
          case "Description":
            this._description = reader.ReadElementString();
            break;
          case "Properties":
            // A new collection replaces any earlier one rather than merging into it. The events
            // receive this state as their owner.
            _properties = new PropertyCollection();
            _properties.ReadXml(reader);
            break;
          case "Events":
            _events = new EventCollection();
            _events.ReadXml(reader, this);
            break;
          default:
            reader.Skip();
            break;
        }
      }

      reader.ReadEndElement();
    }

    internal void WriteXml(XmlWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException("writer");
      // ID is always written, even when it is empty. The Name element is written whenever _name is
      // not null, so an empty name still appears, whereas an empty DisplayName or Description is
      // left out.
      writer.WriteAttributeString("ID", this._guid.ToString());

      if (!this._parentGuid.Equals(Guid.Empty))
        writer.WriteAttributeString("ParentID", this._parentGuid.ToString());

      if (this.IsBase)
        writer.WriteAttributeString("IsBase", this.IsBase.ToString());

      if (this.IsDefault)
        writer.WriteAttributeString("IsDefault", this.IsDefault.ToString());

      if (this._name != null)
        writer.WriteElementString("Name", this._name);

      if (!string.IsNullOrEmpty(this._displayName))
        writer.WriteElementString("DisplayName", this._displayName);

      if (!string.IsNullOrEmpty(this._description))
        writer.WriteElementString("Description", this._description);

      if (this._properties != null && this._properties.Count > 0)
      {
        writer.WriteStartElement("Properties");
        this._properties.WriteXml(writer);
        writer.WriteEndElement();
      }

      if (this._events != null && this._events.Count > 0)
      {
        writer.WriteStartElement("Events");
        this._events.WriteXml(writer);
        writer.WriteEndElement();
      }
    }

    /// <summary>
    /// Rows are handled in reader order. A row with a ParentID finds its parent among the states
    /// built so far through the KeyedCollection indexer, so a parent row must come before its
    /// children or KeyNotFoundException is thrown. The containers indexer resolves the ContextID.
    /// </summary>
    public static StateCollection Read(IStateContainerCollection containers, IDataReader reader)
    {
      if (containers == null)
        throw new ArgumentNullException("containers");

      if (reader == null)
        throw new ArgumentNullException("reader");

      int idOrdinal = reader.GetOrdinal("ID");
      int contextIdOrdinal = reader.GetOrdinal("ContextID");
      int parentIdOrdinal = reader.GetOrdinal("ParentID");
      int nameOrdinal = reader.GetOrdinal("Name");
      int displayNameOrdinal = reader.GetOrdinal("DisplayName");
      int descriptionOrdinal = reader.GetOrdinal("Description");
      int isBaseOrdinal = reader.GetOrdinal("IsBase");
      int isDefaultOrdinal = reader.GetOrdinal("IsDefault");
      int propertiesOrdinal = reader.GetOrdinal("Properties");

      StateCollection result = new StateCollection();

      Guid currentContextId = Guid.Empty;
      IStateContainer currentStateContainer = null;

      Guid currentStateParentId = Guid.Empty;
      State currentState = null;

      while (reader.Read())
      {
        currentContextId = reader.GetGuid(contextIdOrdinal);
        // The last container and the last parent are cached and looked up again only when the Guid
        // changes. For example, rows A (context X), B (context X, parent A) and C (context X,
        // parent A) look up X once and A once.
        if (currentStateContainer == null || currentStateContainer.Guid != currentContextId)
          currentStateContainer = containers[currentContextId];

        if (!reader.IsDBNull(parentIdOrdinal))
        {
          currentStateParentId = reader.GetGuid(parentIdOrdinal);
          if (currentState == null || currentState.Guid != currentStateParentId)
            currentState = result[currentStateParentId];
        }
        else
        {
          // A root row resets the cached parent, so the next child row looks its parent up again.
          currentStateParentId = Guid.Empty;
          currentState = null;
        }

        State state = null;
        if (currentState == null)
          state = new State(currentStateContainer);
        else
          state = new State(currentStateContainer, currentState);

        // A null column leaves the field at its default; a null ID, for example, leaves
        // Guid.Empty.
        if (!reader.IsDBNull(idOrdinal))
          state._guid = reader.GetGuid(idOrdinal);

        if (!reader.IsDBNull(parentIdOrdinal))
          state._parentGuid = currentStateParentId;

        if (!reader.IsDBNull(contextIdOrdinal))
          state._contextGuid = currentContextId;

        if (!reader.IsDBNull(nameOrdinal))
          state._name = reader.GetString(nameOrdinal);

        if (!reader.IsDBNull(displayNameOrdinal))
          state._displayName = reader.GetString(displayNameOrdinal);

        if (!reader.IsDBNull(descriptionOrdinal))
          state._description = reader.GetString(descriptionOrdinal);

        if (!reader.IsDBNull(isBaseOrdinal))
          state._isBase = reader.GetBoolean(isBaseOrdinal);

        if (!reader.IsDBNull(isDefaultOrdinal))
          state._isDefault = reader.GetBoolean(isDefaultOrdinal);

        if (!reader.IsDBNull(propertiesOrdinal))
          state._properties = PropertyCollection.FromXml(reader.GetString(propertiesOrdinal));

        // Each state is added twice: once into the tree under its container or parent, and once
        // into the flat result used for parent lookups. The result is keyed by Guid, so a repeated
        // ID throws ArgumentException.
        if (currentState == null)
          currentStateContainer.States.Add(state);
        else
          currentState.States.Add(state);

        result.Add(state);
      }

      return result;
    }

    internal static DataTable CreateTable()
    {
      // The column names match the ordinals Read looks up. AsTable adds values by position, so it
      // depends on this column order.
      DataTable result = new DataTable()
      {
        Columns =
        { 
          { "ID", typeof(Guid) },
          { "ContextID", typeof(Guid) },
          { "ParentID", typeof(Guid) },
          { "IsBase", typeof(bool) },
          { "IsDefault", typeof(bool) },
          { "Name", typeof(string) },
          { "DisplayName", typeof(string) },
          { "Description", typeof(string) },
          { "Properties", typeof(string) },
        }
      };
      return result;
    }

    internal static DataTable AsTable(State item, Guid contextGuid, DataTable table = null)
    {
      // Passing in an existing table appends one more row, so a single table can collect many
      // states.
      DataTable result = table == null ? CreateTable() : table;

      // An empty property set is stored as null rather than as empty XML.
      string properties = item.Properties.Count > 0 ? item.Properties.ToXml(false) : null;

      // An empty parent Guid is stored as a null cell, which Read treats as a top-level state.
      result.Rows.Add(
        item.Guid,
        contextGuid,
        item._parentGuid == Guid.Empty ? null : (Guid?)item._parentGuid,
        item.IsBase,
        item.IsDefault,
        item.Name,
        item.DisplayName,
        item.Description,
        properties
      );
      return result;
    }
    #endregion

  }
}
