using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;

namespace SourceCode.Categories.Client {
    /// <summary>
    /// Read-only to callers; contents change only through the internal Add and Remove.
    /// </summary>
    public class CategoryDataCollection : ReadOnlyCollection<CategoryData> {

        public CategoryDataCollection(Category category)
            : base(new Collection<CategoryData>()) {
        }

        /// <summary>
        /// To get the categorydata using data instance
        /// </summary>
        /// <value></value>
        public CategoryData this[string objID] {
            get {
                foreach (CategoryData catdata in this) {
                    // Data values match ordinal and case-insensitive, so Guid strings match in
                    // either case. An item whose Data is null throws NullReferenceException here.
                    if (catdata.Data.Equals(objID, StringComparison.OrdinalIgnoreCase))
                        return catdata;
                }
                return null;
            }
        }

        /// <summary> 
        /// To XML Document 
        /// </summary> 
        /// <returns></returns>
        public XmlDocument ToXmlDocument() {
            #region To XML Document
            XmlDocument dataDoc = new XmlDocument();

            XmlElement rootNode = dataDoc.CreateElement("datalist");
            dataDoc.AppendChild(rootNode);

            foreach (CategoryData catData in this) {
                rootNode.AppendChild(catData.ToXmlElement(dataDoc));
            }
            return dataDoc;
            #endregion To XML Document
        }

        /// <summary>
        /// To the XML.
        /// </summary>
        /// <returns></returns>
        public String ToXml() {
            #region To XML 

            return ToXmlDocument().OuterXml;

            #endregion To XML 
        }

        /// <summary>
        /// To the category data.
        /// </summary>
        /// <param name="categoryId">The category id.</param>
        /// <returns></returns>
        internal CategoryData GetDataByCategoryId(int categoryId) {
            //find the categorydata blongs to specified category
            foreach (CategoryData catData in this) {
                // Returns only the first item for the category, or null when none belongs to it.
                if (catData.CategoryId == categoryId)
                    return catData;
            }
            return null;
        }

        /// <summary>
        /// Gets the category by data.
        /// </summary>
        /// <param name="dataValue">The data value.</param>
        /// <returns></returns>
        internal CategoryData GetCategoryByData(string dataValue) {
            //find the categorydata with the specified data value
            foreach (CategoryData catData in this) {
                // Same matching as the indexer, including the throw when an item's Data is null.
                if (catData.Data.Equals(dataValue, StringComparison.OrdinalIgnoreCase))
                    return catData;
            }
            return null;
        }

        /// <summary>
        /// Adds the specified category data.
        /// </summary>
        /// <param name="categoryData">The category data.</param>
        internal void Add(CategoryData categoryData) {
            Items.Add(categoryData);
        }

        /// <summary>
        /// Removes the specified category data.
        /// </summary>
        /// <param name="categoryData">The category data.</param>
        internal void Remove(CategoryData categoryData) {
            Items.Remove(categoryData);
        }

        /// <summary>
        /// Gets the index of the item by name.
        /// </summary>
        /// <param name="dataValue">The data value.</param>
        /// <returns>Index of the item by name</returns>
        protected int GetItemIndexByName(string dataValue) {
            // Despite the name, this compares Data and not Name.
            for (int i = 0; i < Items.Count; i++) {
                if (String.Equals(Items[i].Data, dataValue, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }
    }
}
