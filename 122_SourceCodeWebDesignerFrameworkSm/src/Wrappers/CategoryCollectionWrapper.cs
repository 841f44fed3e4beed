/*
 * Exposes a CategoryCollection through ICategoryCollectionWrapper while also serving as a
 * read-only list of the raw Category items. Lookups go to the wrapped collection, and each
 * Category found is wrapped in a new CategoryWrapper. XML output passes straight through.
 */
using SourceCode.Categories.Client;
using SourceCode.WebDesigner.Framework.SmartForms.Interfaces;
using System.Collections.ObjectModel;
using System.Xml;
// ReSharper disable UnusedMember.Global

namespace SourceCode.WebDesigner.Framework.SmartForms.Wrappers
{
    /// <summary>
    /// Wrapper for <see cref="SourceCode.Categories.Client.CategoryCollection"/>
    /// </summary>
    public class CategoryCollectionWrapper : ReadOnlyCollection<Category>, ICategoryCollectionWrapper
    {
        private readonly CategoryCollection _categoryCollection;

        /// <summary>
        /// The base ReadOnlyCollection is a view over the same collection, not a copy, so
        /// enumeration and Count reflect the wrapped collection's current contents.
        /// </summary>
        public CategoryCollectionWrapper(CategoryCollection categoryCollection)
            : base(categoryCollection)
        {
            _categoryCollection = categoryCollection;
        }

        /// <summary>
        /// Each call builds a new CategoryWrapper, so separate calls never return the same wrapper
        /// instance; compare results by Id or Guid.
        /// </summary>
        public ICategoryWrapper this[string name] { get { return _categoryCollection[name].ToCategoryWrapper(); } }
        public ICategoryWrapper GetCategoryById(CategoryId categoryId) { return _categoryCollection.GetCategoryById(categoryId).ToCategoryWrapper(); }
        public ICategoryWrapper GetCategoryById(int id) { return _categoryCollection.GetCategoryById(id).ToCategoryWrapper(); }
        public ICategoryWrapper GetRootCategory() { return _categoryCollection.GetRootCategory().ToCategoryWrapper(); }
        public string ToXml(bool isComplete) { return _categoryCollection.ToXml(isComplete); }
        public XmlDocument ToXmlDocument(bool isComplete) { return _categoryCollection.ToXmlDocument(isComplete); }
    }
}
