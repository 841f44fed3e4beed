/*
 * Holds a tree item's children and sets each added child's Parent to the owning item, so
 * membership and the parent link are kept together.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace SourceCode.Management.Controls
{
    public class TreeItemCollection : ObservableCollection<TreeItem>
    {
        private TreeItem _owner;

        public TreeItemCollection(TreeItem owner)
        {
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }
            _owner = owner;
        }

        public TreeItemCollection(TreeItem owner, List<TreeItem> items) : base(items)
        {
            if (owner == null) throw new ArgumentNullException("owner");
            _owner = owner;
        }

        /// <summary>
        /// This hides the base Add, so calls made through a base-class or interface reference skip
        /// the duplicate check and the Parent assignment. An item already present is silently
        /// ignored.
        /// </summary>
        public new void Add(TreeItem item)
        {
            if (Items.Contains(item) == false)
            {
                item.Parent = _owner;
                base.Add(item);
            }
        }
    }
}
