/*
 * Defines one category node: its identity (Id, Guid, Name, Path), rights and flags, links to its
 * parent and child ids, metadata, attached data and several XML renderings. Name, IsRoot,
 * ParentCatId, ChildCategoryIds, Metadata and DataList have setters, while Id, Guid and Path are
 * read-only.
 */
using System;
using System.Collections.Generic;
using SourceCode.Categories.Client;
using System.Xml;

namespace SourceCode.WebDesigner.Framework.SmartForms.Interfaces
{
    public interface ICategoryWrapper
    {
        long ObjectRights { get; }
        bool HasLoadedData { get; }
        bool IsRoot { get; set; }
        CategoryExplorer CategoryExplorer { get; }
        ICategoryManagerWrapper CategoryManager { get; }
        CategoryServer.CategoryFlags CategoryFlags { get; }
        ICategoryWrapper ParentCategory { get; }
        CategoryIdCollection ChildCategoryIds { get; set; }
        string Name { get; set; }
        int Id { get; }
        Guid Guid { get; }
        int ParentCatId { get; set; }
        string Path { get; }
        MetaData Metadata { get; set; }
        ICategoryDataCollectionWrapper DataList { get; set; }
        /// <summary>
        /// In the shown implementation, DataList and CategoryDataList both read the category's same
        /// underlying data list. DataList exposes it as a keyed collection and CategoryDataList as
        /// an enumerable of item wrappers.
        /// </summary>
        IEnumerable<ICategoryDataWrapper> CategoryDataList { get; }

        ICategoryWrapper[] GetChildCategories();

        void SetParentCategory(ICategoryWrapper category);

        string ToXml(bool isComplete);

        XmlDocument ToXmlDocument(bool isComplete);

        XmlDocument ToXmlDocumentWithChildren();

        XmlDocument ToXmlDocumentWithRoot();

        /// <summary>
        /// Return XML from itself and all children categories.
        /// </summary>
        string ToXmlWithChildren();
    }
}
