/*
 * Adapts a CategoryDataCollection to ICategoryDataCollectionWrapper, either around an existing
 * collection or around a new one built for a given Category. Indexing by object id wraps the found
 * item in a new CategoryDataWrapper, and the XML methods pass straight through.
 */
using SourceCode.Categories.Client;
using SourceCode.WebDesigner.Framework.SmartForms.Interfaces;
using System.Xml;
// ReSharper disable UnusedMember.Global

namespace SourceCode.WebDesigner.Framework.SmartForms.Wrappers
{
    /// <summary>
    /// Wrapper for <see cref="SourceCode.Categories.Client.CategoryDataCollection"/>
    /// </summary>
    public class CategoryDataCollectionWrapper : ICategoryDataCollectionWrapper
    {
        private readonly CategoryDataCollection _categoryDataCollection;

        public CategoryDataCollectionWrapper(CategoryDataCollection categoryDataCollection)
        {
            _categoryDataCollection = categoryDataCollection;
        }
        /// <summary>
        /// Builds its own CategoryDataCollection from the category instead of reusing that
        /// category's DataList.
        /// </summary>
        public CategoryDataCollectionWrapper(Category category)
        {
            _categoryDataCollection = new CategoryDataCollection(category);
        }

        public ICategoryDataWrapper this[string objID] { get { return _categoryDataCollection[objID].ToCategoryDataWrapper(); } }
        public string ToXml() { return _categoryDataCollection.ToXml(); }
        public XmlDocument ToXmlDocument() { return _categoryDataCollection.ToXmlDocument(); }
    }
}
