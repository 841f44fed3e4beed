/*
 * Keyed collection of states, indexed by Guid, with a name search that reaches into nested child
 * states plus archive and XML conversion. FindState walks the states in order and descends into
 * child collections. ReadXml builds each State with the given container, and WriteXml emits only
 * the "State" item elements.
 */
using System;
using System.Xml;
using System.Collections.ObjectModel;

using SourceCode.Serialization;
using System.Linq;

namespace SourceCode.Forms.Runtime.Eventing
{
  internal sealed class StateCollection : KeyedCollection<Guid, State>
  {
    internal const string STATE_BASE_NAME = "_base";

    internal StateCollection() { }

    /// <summary>
    /// Keys are state Guids, so two states with the same Guid cannot both be added.
    /// </summary>
    protected override Guid GetKeyForItem(State item)
    {
      return item.Guid;
    }

    /// <summary>
    /// With an empty name, the first base state is kept as a fallback, and the first default state
    /// found replaces it and ends the search. With a name, the first Name match ignoring case wins,
    /// and "_base" also matches any base state. Child states are searched while nothing is held or
    /// only a non-default base state is held, and a hit there ends the search. For example, an
    /// empty name over [B base with no children, D default] returns D.
    /// </summary>
    internal State FindState(string stateName)
    {
      State result = null;
      foreach (State state in this)
      {
        if (string.IsNullOrEmpty(stateName))
        {
          if (state.IsBase && string.IsNullOrEmpty(stateName) && result == null)
            result = state;

          if (state.IsDefault && string.IsNullOrEmpty(stateName))
          {
            result = state;
            break;
          }
        }
        else
        {
          if (!string.IsNullOrEmpty(state.Name) && state.Name.Equals(stateName, StringComparison.OrdinalIgnoreCase))
          {
            result = state;
            break;
          }
          else if (!string.IsNullOrEmpty(stateName) && stateName.Equals(StateCollection.STATE_BASE_NAME, StringComparison.OrdinalIgnoreCase) && state.IsBase)
          {
            result = state;
            break;
          }
        }

        if (result == null || (result.IsBase && !result.IsDefault))
        {
          if (state.States.Count > 0)
          {
            State foundState = state.States.FindState(stateName);
            if (foundState != null)
            {
              result = foundState;
              break;
            }
          }
        }
      }
      return result;
    }

    internal void Save(ArchiveX ax)
    {
      if (ax == null)
        throw new ArgumentNullException("ax");

      // The count comes first, so a reader knows how many states follow.
      ax.AddInt32(this.Count);

      foreach (State state in this.Items)
      {
        state.Save(ax);
      }
    }

    internal void ReadXml(XmlReader reader, IStateContainer container)
    {
      if (reader == null)
        throw new ArgumentNullException("reader", SR.GetString("ErrorArgumentNull", "reader"));

      // Clearing makes the read replace the current contents. Elements other than "State" are
      // skipped with their subtrees.
      Clear();

      bool isEmpty = reader.IsEmptyElement;
      reader.ReadStartElement();

      if (isEmpty) return;

      while (reader.NodeType != XmlNodeType.EndElement)
      {
        if (reader.Name.Equals(State.ITEM_NODE_NAME))
        {
          State state = new State(container);
          state.ReadXml(reader);
          Add(state);
        }
        else
          reader.Skip();
      }

      reader.ReadEndElement();
    }

    internal void WriteXml(XmlWriter writer)
    {
      if (writer == null)
        throw new ArgumentNullException("writer", SR.GetString("ErrorArgumentNull", "writer"));

      foreach (State state in this)
      {
        writer.WriteStartElement(State.ITEM_NODE_NAME);
        state.WriteXml(writer);
        writer.WriteEndElement();
      }
    }
  }
}
