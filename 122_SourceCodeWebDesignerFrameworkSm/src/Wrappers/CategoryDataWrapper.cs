/*
 * Adapts one CategoryData item to ICategoryDataWrapper by forwarding each property and XML method
 * to it. The Guid and ObjectRights setters write through to the wrapped item, so anything else
 * holding that CategoryData sees the change. The owning Category comes back as a new
 * CategoryWrapper on each read.
 */
using System;
using System.Collections;
using SourceCode.Categories.Client;
using SourceCode.WebDesigner.Framework.SmartForms.Interfaces;
using System.Xml;
// ReSharper disable UnusedMember.Global

namespace SourceCode.WebDesigner.Framework.SmartForms.Wrappers
{
    /// <summary>
    /// Wrapper for <see cref="SourceCode.Categories.Client.CategoryData"/>
    /// </summary>
    public class CategoryDataWrapper : ICategoryDataWrapper
    {
        private readonly CategoryData _categoryData;

        /// <summary>
        /// Stores the item by reference, and every member reads it on each call, so a null here
        /// fails only at the first member access.
        /// </summary>
        public CategoryDataWrapper(CategoryData categoryData)
        {
            _categoryData = categoryData;
        }

        public string Data { get { return _categoryData.Data; } }
        public string CategoryPath { get { return _categoryData.CategoryPath; } }
        public ICategoryWrapper Category { get { return _categoryData.Category.ToCategoryWrapper(); } }
        public CategoryServer.dataType DataType { get { return _categoryData.DataType; } }
        public string Name { get { return _categoryData.Name; } }
        public Guid Guid { get { return _categoryData.Guid; } set { _categoryData.Guid = value; } }
        /// <summary>
        /// The long rights value passes through in both directions unchanged, with no masking or
        /// range check.
        /// </summary>
        public long ObjectRights { get { return _categoryData.ObjectRights; } set { _categoryData.ObjectRights = value; } }
        public IEnumerable ContainedList { get { throw new NotImplementedException(); } }
        public string ToXml() { return _categoryData.ToXml(); }
        public XmlElement ToXmlElement(XmlDocument dataDoc) { return _categoryData.ToXmlElement(dataDoc); }
        public XmlDocument ToXmlDocument() { return _categoryData.ToXmlDocument(); }
    }
}
