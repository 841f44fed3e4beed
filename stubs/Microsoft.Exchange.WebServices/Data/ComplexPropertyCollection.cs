// Stand-in for the Exchange Web Services managed API (see Microsoft.Exchange.WebServices.csproj).
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Exchange.WebServices.Data
{
    /// <summary>A list property of an item that notes when it is changed, so an update sends it.</summary>
    public class ComplexPropertyCollection<TItem> : Collection<TItem>, IChangeTracked
    {
        bool IChangeTracked.IsChanged { get; set; }

        public void AddRange(IEnumerable<TItem> items)
        {
            foreach (var item in items)
                Add(item);
        }

        protected override void InsertItem(int index, TItem item)
        {
            base.InsertItem(index, item);
            ((IChangeTracked)this).IsChanged = true;
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            ((IChangeTracked)this).IsChanged = true;
        }

        protected override void SetItem(int index, TItem item)
        {
            base.SetItem(index, item);
            ((IChangeTracked)this).IsChanged = true;
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            ((IChangeTracked)this).IsChanged = true;
        }
    }
}
