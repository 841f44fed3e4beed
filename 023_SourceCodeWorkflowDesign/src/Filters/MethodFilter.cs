/*
 * Holds a complete filter: an ordered list of MethodFilterItem entries and an optional GroupData
 * tree. Load, save and clone each handle Items first and then Groups, and Dispose releases both.
 * The constructor creates the item collection with this filter as its parent. OnLoad fills that
 * existing collection instead of replacing it, while Groups is replaced by the loaded object.
 */
using System.Collections;
using SourceCode.Framework;
using SourceCode.Workflow.Design.SmartFormat.Filters;

namespace SourceCode.Workflow.Design.Filters
{
    public class MethodFilter : PersistableContainerObject
    {
        private GroupData _groups;

        private MethodFilterItemCollection _items;

        public MethodFilter()
        {
            // Items is non-null from here until Dispose, which OnSave and Clone rely on when they
            // read Count or enumerate it.
            Items = new MethodFilterItemCollection(this);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("Items"))
            {
                content.GetListProperty("Items", Items);
            }

            if (content.HasProperty("Groups"))
            {
                Groups = (GroupData)content.GetPropertyAsPersistableObject("Groups");
            }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // An empty list is not written, and on load a missing "Items" leaves the collection
            // empty.
            if (Items.Count > 0)
            {
                content.SetListProperty("Items", Items);
            }

            if (Groups != null)
            {
                content.SetProperty("Groups", Groups);
            }
        }

        public override T Clone<T>()
        {
            var filter = base.Clone<MethodFilter>();
            // Each item is cloned by its own override and appended to the copy's Items, keeping
            // the original order.
            foreach (MethodFilterItem item in Items)
            {
                filter.Items.Add(item.Clone<MethodFilterItem>());
            }

            if (Groups != null)
            {
                filter.Groups = Groups.Clone<GroupData>();
            }

            return filter as T;
        }

        public GroupData Groups
        {
            get
            {
                return this._groups;
            }
            set
            {
                OnNotifyPropertyChanged("Groups", ref _groups, value);
            }
        }

        public MethodFilterItemCollection Items
        {
            get
            {
                return this._items;
            }
            set
            {
                OnNotifyPropertyChanged("Items", ref _items, value);
            }
        }

        protected override IEnumerable ContainedList
        {
            get
            {
                // Returns the container this filter sits in when that container is enumerable,
                // otherwise null.
                return Container as IEnumerable;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Children are disposed only on an explicit dispose, but the references are dropped in
            // both cases.
            if (disposing)
            {
                if (_groups != null) _groups.Dispose();
                if (_items != null) _items.Dispose();
            }

            _groups = null;
            _items = null;

            base.Dispose(disposing);
        }
    }
}
