/*
 * Events for an item added, an item removing and a property changed, with ItemChangeEventArgs for
 * items.
 */
using SourceCode.Framework;
using System;

namespace SourceCode.Workflow.Authoring
{
  public interface IProvideEvents
  {
    event EventHandler<ItemChangeEventArgs> ItemAdded;
    event EventHandler<ItemChangeEventArgs> ItemRemoving;
    event EventHandler<System.ComponentModel.PropertyChangedEventArgs> PropertyChanged;
  }
}
