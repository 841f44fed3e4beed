using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;
using SourceCode.Categories.Client.Properties;
using System.Globalization;

namespace SourceCode.Categories.Client {

    /// <summary>
    /// Read-only to callers; only this assembly changes the contents, through the internal Add and
    /// Remove. The owner passed to either constructor is not stored.
    /// </summary>
    public class CategoryCollection:ReadOnlyCollection<Category> {

        public CategoryCollection(CategoryManager manager):base(new Collection<Category>()) {
        }

        public CategoryCollection(CategoryExplorer explorer)
            : base(new Collection<Category>()) {
        }

        /// <summary>
        /// Gets the category by id.
        /// </summary>
        /// <param name="categoryId">The category id.</param>
        /// <returns></returns>
        public Category GetCategoryById(CategoryId categoryId) {
            return GetCategoryById(categoryId.Value);
        }

        /// <summary>
        /// Gets the category by id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public Category GetCategoryById(int id) {
            // Linear scan that returns the first match, or null when no category has this id, so
            // duplicate ids hide all but the first.
            foreach (Category cat in this) {
                if (cat.Id == id)
                    return cat;
            }
            return null;
        }

        /// <summary>
        /// Gets the root category.
        /// </summary>
        /// <returns></returns>
        public Category GetRootCategory() {
            // Returns the first category flagged IsRoot, or null when none is flagged.
            foreach (Category cat in this) {
                if (cat.IsRoot)
                    return cat;
            }
            return null;
        }

        /// <summary>
        /// To the XML document.
        /// </summary>
        /// <param name="isComplete">if set to <c>true</c> [is complete].</param>
        /// <returns></returns>
        public XmlDocument ToXmlDocument(bool isComplete) {
            #region To XML Document
            XmlDocument doc = new XmlDocument();
            XmlElement rootNode = doc.CreateElement("categories");
            doc.AppendChild(rootNode);

            // The root category is left out, so a collection holding only the root yields an empty
            // "categories" element.
            foreach (Category cat in this) {
                if (!cat.IsRoot)
                    rootNode.AppendChild(cat.ToXmlElement(doc, isComplete));
            }
            return doc;
            #endregion To XML Document
        }

        /// <summary>
        /// To the XML.
        /// </summary>
        /// <param name="isComplete">if set to <c>true</c> [is complete].</param>
        /// <returns></returns>
        public String ToXml(bool isComplete) {
            #region To XML 

            return ToXmlDocument(isComplete).OuterXml;
            #endregion To XML 
        }

        /// <summary>
        /// Adds the specified category.
        /// </summary>
        /// <param name="category">The category.</param>
        internal void Add(Category category) {
            Items.Add(category);
        }

        /// <summary>
        /// Removes the specified category.
        /// </summary>
        /// <param name="category">The category.</param>
        internal void Remove(Category category) {
            Items.Remove(category);
        }

        /// <summary>
        /// Gets the <see cref="Category"/> with the specified category name.
        /// </summary>
        /// <value></value>
        public Category this[string name] {
            get {
                // A null or empty name returns null, while a non-empty name with no match throws
                // KeyNotFoundException; callers must handle both outcomes.
                if (string.IsNullOrEmpty(name))
                    return null;
                int index = this.GetItemIndexByName(name);
                if (index == -1)
                    throw new KeyNotFoundException(
                        string.Format(
                            CultureInfo.CurrentCulture, 
                            Resources.errorItemNotFoundInCollection, 
                            name));
                else
                    return base[index];
            }
        }

        /// <summary>
        /// Gets the index of the item by name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>Index of the item by name</returns>
        protected int GetItemIndexByName(string name) {
            for (int i = 0; i < Items.Count; i++) {
                // Names match ordinal and case-insensitive, so "Sales" and "SALES" find the same
                // entry, and the first one wins.
                if (String.Equals(Items[i].Name, name, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

    }
}
