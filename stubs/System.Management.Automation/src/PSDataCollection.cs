// Stand-in for a PowerShell output stream: a collection that tells when an item is added.
using System.Collections.ObjectModel;

namespace System.Management.Automation
{
    public class PSDataCollection<T> : Collection<T>
    {
        public event EventHandler<DataAddedEventArgs> DataAdded;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            DataAdded?.Invoke(this, new DataAddedEventArgs(index));
        }

        /// <summary>
        /// Takes out all the items the collection holds.
        /// </summary>
        public Collection<T> ReadAll()
        {
            var items = new Collection<T>(new System.Collections.Generic.List<T>(this));
            Clear();
            return items;
        }
    }
}
