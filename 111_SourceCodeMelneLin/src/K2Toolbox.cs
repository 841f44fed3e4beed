/*
 * Holds toolbox items in named categories and tracks the item selected for the next drop. Items
 * are added to and removed from per-category lists, and the parameterless add goes into the
 * selected category. The overloads that take a designer host ignore the host. Serialization
 * round-trips an item through a BinaryFormatter byte array, and the IsSupported and IsToolboxItem
 * checks accept any byte array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

namespace SourceCode.MelneLin
{
    /// <summary>
    /// The studio's toolbox service: the toolbox items of each category, in the order they are added, and the item
    /// selected for the next drop on a designer.
    /// </summary>
    public class K2Toolbox : IToolboxService
    {
        /// <summary>
        /// Each list keeps its items in the order they were added. Categories are created on first
        /// use and never removed, even when empty.
        /// </summary>
        private readonly Dictionary<string, List<ToolboxItem>> _categories = new Dictionary<string, List<ToolboxItem>>();
        /// <summary>
        /// Used only as the default category for AddToolboxItem without a category; null maps to
        /// the empty-string category.
        /// </summary>
        private string _selectedCategory;
        private ToolboxItem _selectedItem;

        public CategoryNameCollection CategoryNames
        {
            // A fresh array copy, so later changes to the categories do not alter a collection
            // already returned.
            get { return new CategoryNameCollection(_categories.Keys.ToArray()); }
        }

        public string SelectedCategory
        {
            get { return _selectedCategory; }
            set { _selectedCategory = value; }
        }

        public void AddToolboxItem(ToolboxItem toolboxItem, string category)
        {
            List<ToolboxItem> items;
            // The out variable receives the new list in the same expression, so the item goes into
            // a newly created category at once.
            if (!_categories.TryGetValue(category, out items)) _categories.Add(category, items = new List<ToolboxItem>());
            // Duplicates are blocked only within a category, by Contains' equality; the same item
            // can sit in several categories.
            if (!items.Contains(toolboxItem)) items.Add(toolboxItem);
        }

        public void AddToolboxItem(ToolboxItem toolboxItem)
        {
            AddToolboxItem(toolboxItem, _selectedCategory ?? string.Empty);
        }

        public void AddLinkedToolboxItem(ToolboxItem toolboxItem, IDesignerHost host)
        {
            AddToolboxItem(toolboxItem);
        }

        public void AddLinkedToolboxItem(ToolboxItem toolboxItem, string category, IDesignerHost host)
        {
            AddToolboxItem(toolboxItem, category);
        }

        public void RemoveToolboxItem(ToolboxItem toolboxItem)
        {
            // Removes the item from every category but leaves all category keys in place.
            foreach (List<ToolboxItem> items in _categories.Values) items.Remove(toolboxItem);
        }

        public void RemoveToolboxItem(ToolboxItem toolboxItem, string category)
        {
            List<ToolboxItem> items;
            if (_categories.TryGetValue(category, out items)) items.Remove(toolboxItem);
        }

        public ToolboxItemCollection GetToolboxItems()
        {
            // Concatenates all categories, so an item filed under two categories appears twice.
            return new ToolboxItemCollection(_categories.Values.SelectMany(items => items).ToArray());
        }

        public ToolboxItemCollection GetToolboxItems(string category)
        {
            List<ToolboxItem> items;
            // An unknown category yields an empty collection rather than an error.
            return new ToolboxItemCollection(_categories.TryGetValue(category, out items) ? items.ToArray() : new ToolboxItem[0]);
        }

        public ToolboxItemCollection GetToolboxItems(IDesignerHost host)
        {
            return GetToolboxItems();
        }

        public ToolboxItemCollection GetToolboxItems(string category, IDesignerHost host)
        {
            return GetToolboxItems(category);
        }

        public ToolboxItem GetSelectedToolboxItem()
        {
            return _selectedItem;
        }

        public ToolboxItem GetSelectedToolboxItem(IDesignerHost host)
        {
            return _selectedItem;
        }

        public void SetSelectedToolboxItem(ToolboxItem toolboxItem)
        {
            _selectedItem = toolboxItem;
        }

        public void SelectedToolboxItemUsed()
        {
            // Clearing after a drop means the next drop needs a new selection.
            _selectedItem = null;
        }

        public bool SetCursor()
        {
            // Returning false tells the caller that the toolbox did not set a cursor.
            return false;
        }

        public void Refresh()
        {
        }

        public object SerializeToolboxItem(ToolboxItem toolboxItem)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, toolboxItem);
                // The byte array is the only serialized form this service produces, and it matches
                // the byte[] checks in the methods below.
                return stream.ToArray();
            }
        }

        public ToolboxItem DeserializeToolboxItem(object serializedObject)
        {
            return DeserializeToolboxItem(serializedObject, null);
        }

        public ToolboxItem DeserializeToolboxItem(object serializedObject, IDesignerHost host)
        {
            byte[] data = serializedObject as byte[];
            // Anything other than a byte array gives null instead of an exception.
            if (data == null) return null;
            using (MemoryStream stream = new MemoryStream(data))
                return (ToolboxItem)new BinaryFormatter().Deserialize(stream);
        }

        public bool IsSupported(object serializedObject, IDesignerHost host)
        {
            // Any byte array counts as supported; its contents are not inspected until
            // deserialization.
            return serializedObject is byte[];
        }

        public bool IsSupported(object serializedObject, ICollection filterAttributes)
        {
            return serializedObject is byte[];
        }

        public bool IsToolboxItem(object serializedObject)
        {
            return serializedObject is byte[];
        }

        public bool IsToolboxItem(object serializedObject, IDesignerHost host)
        {
            return serializedObject is byte[];
        }

        public void AddCreator(ToolboxItemCreatorCallback creator, string format)
        {
        }

        public void AddCreator(ToolboxItemCreatorCallback creator, string format, IDesignerHost host)
        {
        }

        public void RemoveCreator(string format)
        {
        }

        public void RemoveCreator(string format, IDesignerHost host)
        {
        }
    }
}
