using System.Collections.Generic;

namespace SourceCode.Designer.ComponentModel
{
    /// <summary>
    /// A model item that holds other items by identifier and writes them to their streams on Flush.
    /// </summary>
    public interface IModelItemContainer : IModelItem, IEnumerable<IModelItem>
    {
        IModelItem GetItem(string itemId);

        bool AddItem(string itemId, IModelItem item);

        void Flush();
    }
}
