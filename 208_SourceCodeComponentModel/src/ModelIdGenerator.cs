using System;
using System.Collections.Generic;

namespace SourceCode.ComponentModel
{
  /// <summary>
  /// Model id generator.
  /// </summary>
  internal sealed class ModelIdGenerator : IVisitor, IDisposable
  {
    private Boolean _assignId;
    private Boolean _rootHasModel;
    private Model _rootModel;
    private HashSet<UInt32> _visitedItems;

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    public ModelIdGenerator(Boolean assignId)
    {
      // True hands out new ids; false releases the ids of visited items.
      _assignId = assignId;
      _visitedItems = new HashSet<UInt32>();
    }

    /// <summary>
    /// Begins the generation of ids.
    /// </summary>
    /// <param name="root">The parent item to start from.</param>
    public void Begin(ModelItemBase root)
    {
      _rootModel = root.Model;
      _rootHasModel = _rootModel != null;

      // Calls BeginLoad only when the model is already loading.
      if (_rootHasModel && _rootModel.Loading)
        _rootModel.BeginLoad();

      if (_rootHasModel)
        Visit(root);
    }

    /// <summary>
    /// Generates new ids for a model item.
    /// </summary>
    public void Visit(IVisitable item)
    {
      lock (this)
      {
        if (item == null || _rootModel == null)
          return;

        if (item is ModelItemBase)
        {
          var modelItem = (ModelItemBase)item;

          // Ids already visited are skipped, which stops cycles and repeated work on shared items.
          if (_visitedItems.Contains(modelItem.Id))
            return;

          if (!_rootModel.Loading)
          {
            if (_assignId)
            {
              // The item's new id is recorded after it is assigned, so the set holds the new id.
              _rootModel.GetNextId(modelItem);
              _visitedItems.Add(modelItem.Id);
            }
            else
            {
              // The id is recorded before it is released, while it is still the item's current id.
              _visitedItems.Add(modelItem.Id);
              _rootModel.ReleaseId(modelItem);
            }
          }
          else
            _rootModel.LoadId(modelItem);

          ((IVisitable)modelItem).Accept(this);
        }
      }
    }

    /// <summary>
    /// Disposes the generator.
    /// </summary>
    public void Dispose()
    {
      _rootModel = null;
      _visitedItems.Clear();
    }
  }
}
