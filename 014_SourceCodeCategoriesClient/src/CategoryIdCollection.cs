/*
 * Keeps a category's child ids read-only to outside callers, while internal code adds and removes
 * entries through Items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SourceCode.Categories.Client.Properties;

namespace SourceCode.Categories.Client {
    public class CategoryIdCollection : ReadOnlyCollection<CategoryId> {

        internal CategoryIdCollection(Category category)
            : base(new Collection<CategoryId>()) {
        }

        internal void Add(CategoryId categoryId) {
            Items.Add(categoryId);
        }
        
        /// <summary>
        /// Removes by reference, so a different CategoryId with the same Value stays in the list;
        /// Remove(int) matches by number instead.
        /// </summary>
        internal bool Remove(CategoryId categoryId) {            
            return Items.Remove(categoryId);
        }

        internal bool Remove(int categoryId) {
            // Only the first id with a matching Value is removed; if none matches, this returns
            // false.
            var catId = this.Items.FirstOrDefault(x => x.Value == categoryId);
           
            return catId != null && Items.Remove(catId);
        }

        /// <summary>
        /// Gets the index of the item by name.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Index of the item by name</returns>
        protected int GetItemIndexByName(string value) {
            for (int i = 0; i < Items.Count; i++) {
                // Matches the decimal text of each value exactly: "12" finds Value 12, but " 12"
                // or "012" does not.
                if (Convert.ToString(Items[i].Value).Equals(value))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
