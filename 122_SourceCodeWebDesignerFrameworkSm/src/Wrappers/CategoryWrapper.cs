/*
 * Adapts one Category to ICategoryWrapper so category trees can be walked through interfaces.
 * Simple properties read and write the wrapped Category directly. CategoryManager, ParentCategory,
 * DataList, CategoryDataList and GetChildCategories wrap whatever the Category returns in new
 * wrapper objects at call time. The XML methods pass straight through to the Category's own
 * serializers.
 */
using SourceCode.Categories.Client;
using SourceCode.WebDesigner.Framework.SmartForms.Interfaces;
using System;
using System.Collections.Generic;
using System.Xml;
// ReSharper disable UnusedMember.Global

namespace SourceCode.WebDesigner.Framework.SmartForms.Wrappers
{
    /// <summary>
    /// Wrapper for <see cref="SourceCode.Categories.Client.Category"/>
    /// </summary>
    public class CategoryWrapper : ICategoryWrapper
    {
        /// <summary>
        /// Stored by reference, so setters such as Name or IsRoot change the same Category the rest
        /// of the program holds.
        /// </summary>
        private readonly Category _category;

        public CategoryWrapper(Category category)
        {
            _category = category;
        }

        public long ObjectRights { get { return _category.ObjectRights; } }
        public bool HasLoadedData { get { return _category.HasLoadedData; } }
        public bool IsRoot { get { return _category.IsRoot; } set { _category.IsRoot = value; } }
        public CategoryExplorer CategoryExplorer { get { return _category.CategoryExplorer; } }
        public ICategoryManagerWrapper CategoryManager { get { return _category.CategoryManager.ToCategoryManagerWrapper(); } }
        public CategoryServer.CategoryFlags CategoryFlags { get { return _category.CategoryFlags; } }
        /// <summary>
        /// Not cached, so each read builds a new wrapper around the parent the Category currently
        /// reports.
        /// </summary>
        public ICategoryWrapper ParentCategory { get { return _category.ParentCategory.ToCategoryWrapper(); } }
        public CategoryIdCollection ChildCategoryIds { get { return _category.ChildCategoryIds; } set { _category.ChildCategoryIds = value; } }
        public string Name { get { return _category.Name; } set { _category.Name = value; } }
        public int Id { get { return _category.Id; } }
        public Guid Guid { get { return _category.Guid; } }
        public int ParentCatId { get { return _category.ParentCatId; } set { _category.ParentCatId = value; } }
        public string Path { get { return _category.Path; } }
        public MetaData Metadata { get { return _category.Metadata; } set { _category.Metadata = value; } }
        public ICategoryDataCollectionWrapper DataList { get { return _category.DataList.ToCategoryDataCollectionWrapper(); } set { throw new NotImplementedException("Setter of CategoryDataCollectionWrapper not implemented. Use CategoryDataCollection directly to set."); } }
        /// <summary>
        /// Enumerating this wraps each CategoryData of the category's DataList on the fly, creating
        /// one new CategoryDataWrapper per item.
        /// </summary>
        public IEnumerable<ICategoryDataWrapper> CategoryDataList { get { return _category.DataList.ToCategoryDataWrapperList() ?? new System.Collections.Generic.List<ICategoryDataWrapper>(); } }
        /// <summary>
        /// Array.ConvertAll returns an array of the same length as the Category's child array,
        /// converted element by element in order.
        /// </summary>
        public ICategoryWrapper[] GetChildCategories() { return _category.GetChildCategories().ToCategoryWrapperArray(); }
        public void SetParentCategory(ICategoryWrapper category) { throw new NotImplementedException("Method not abstracted, use Category class directly"); }
        public string ToXml(bool isComplete) { return _category.ToXml(isComplete); }
        public XmlDocument ToXmlDocument(bool isComplete) { return _category.ToXmlDocument(isComplete); }
        public XmlDocument ToXmlDocumentWithChildren() { return _category.ToXmlDocumentWithChildren(); }
        public XmlDocument ToXmlDocumentWithRoot() { return _category.ToXmlDocumentWithRoot(); }
        public string ToXmlWithChildren() { return _category.ToXmlWithChildren(); }
    }
}
