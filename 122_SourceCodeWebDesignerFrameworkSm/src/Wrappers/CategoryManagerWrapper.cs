/*
 * Adapts a CategoryManager to ICategoryManagerWrapper. It forwards the system id and wraps the
 * categories, the root and each newly created category in wrapper objects built on each access.
 */
using SourceCode.Categories.Client;
using SourceCode.WebDesigner.Framework.SmartForms.Interfaces;
using System.Collections.Generic;
// ReSharper disable UnusedMember.Global

namespace SourceCode.WebDesigner.Framework.SmartForms.Wrappers
{
    /// <summary>
    /// Wrapper for <see cref="SourceCode.Categories.Client.CategoryManager"/>
    /// </summary>
    public class CategoryManagerWrapper : ICategoryManagerWrapper
    {
        private readonly CategoryManager _categoryManager;

        public CategoryManagerWrapper(CategoryManager categoryManager)
        {
            _categoryManager = categoryManager;
        }

        public int SystemId { get { return _categoryManager.SystemId; } }
        public ICategoryCollectionWrapper Categories { get { return _categoryManager.Categories.ToCategoryCollectionWrapper(); } }
        /// <summary>
        /// The collection is read when the property is read, but Select is deferred. Each
        /// enumeration walks that collection and creates fresh CategoryWrapper objects, whereas
        /// Categories returns a single collection wrapper.
        /// </summary>
        public IEnumerable<ICategoryWrapper> CategoryList { get { return _categoryManager.Categories.ToCategoryWrapperList() ?? new List<ICategoryWrapper>(); } }
        public ICategoryWrapper RootCategory { get { return _categoryManager.RootCategory.ToCategoryWrapper(); } }
        public ICategoryWrapper NewCategory() { return _categoryManager.NewCategory().ToCategoryWrapper(); }
    }
}
