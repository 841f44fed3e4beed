/*
 * Holds one node of a category tree: its identity fields, metadata and data list (both created on
 * demand), a list of child ids, a parent link, and the CategoryManager whose Categories collection
 * turns child ids back into Category objects. The two links are kept in different ways. The parent
 * is an object reference, while children are stored only as CategoryId values. So
 * GetChildCategories and the XML-with-children methods need CategoryManager to be set and to hold
 * every child. XML output always wraps one category element in a categories root. ToXml and the
 * with-children variants build on ToXmlDocument, which builds on ToXmlElement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using static SourceCode.Categories.Client.CategoryServer;

namespace SourceCode.Categories.Client {
    public class Category {
        #region Properties(22)

        #region Private Fields
        private Category _parentCategory;
        private bool _hasLoadedData;
        private String _name;
        private Int32 _id;
        private Guid _guid;
        private long _objectRights;
        private MetaData _metaData;
        private CategoryDataCollection _dataList;
        private CategoryIdCollection _childCategoryIds;
        private bool _isRoot;
        /// <summary>
        /// Set to the parent's Id by the ParentCategory setter, or 0 when the parent is null.
        /// ParentCatId also has its own public setter, so it can be changed without touching
        /// _parentCategory.
        /// </summary>
        private int _parentCatId;
        private CategoryId _myCategoryId;
        private CategoryManager _categoryManager;
        private CategoryExplorer _categoryExplorer;

        private CategoryFlags _categoryFlags;
        private string _path;
        #endregion Private Fields

        internal Category() { }

        /// <summary>
        /// Category name is the name of the category
        /// </summary>
        public String Name {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// catid is the category identifier.
        /// </summary>
        public int Id {
            get { return _id; }
            internal set { _id = value; }
        }
        /// <summary>
        /// guid is the category guid.
        /// </summary>
        public Guid Guid {
            get { return this._guid; }
            internal set { _guid = value; }
        }
        /// <summary>
        /// objectrights is the role assignment
        /// </summary>
        public long ObjectRights {
            get { return this._objectRights; }
            internal set { this._objectRights = value; }
        }
        /// <summary>
        /// Category path is the path to the root category
        /// </summary>
        public String Path {
            get { return _path; }
            internal set { _path = value; }
        }
        /// <summary>
        /// Metadata, DataList and ChildCategoryIds create an empty instance on first read, so reads
        /// never return null. Assigning null only causes a fresh empty instance on the next read.
        /// </summary>
        public MetaData Metadata {
            get {
                if (_metaData == null)
                    _metaData = new MetaData();
                return _metaData;
            }
            set { _metaData = value; }
        }
        public CategoryDataCollection DataList {
            get {
                if (_dataList == null)
                    _dataList = new CategoryDataCollection(this);

                return _dataList;
            }
            set {
                _dataList = value;
            }
        }
        public CategoryIdCollection ChildCategoryIds {
            get {
                if (_childCategoryIds == null)
                    _childCategoryIds = new CategoryIdCollection(this);
                return _childCategoryIds;
            }
            set { _childCategoryIds = value; }
        }


        public Category ParentCategory {
            get { return _parentCategory; }
            // Setting the parent also records its Id in ParentCatId, or 0 for null. The parent's
            // ChildCategoryIds is not changed here; SetParentCategory does that.
            internal set { _parentCategory = value; ParentCatId = _parentCategory != null ? _parentCategory.Id : 0; }
        }
        public CategoryFlags CategoryFlags {
            get { return _categoryFlags; }
            internal set { _categoryFlags = value; }
        }
        public CategoryManager CategoryManager {
            get { return _categoryManager; }
            internal set { _categoryManager = value; }
        }
        public CategoryExplorer CategoryExplorer {
            get { return _categoryExplorer; }
            internal set { _categoryExplorer = value; }

        }
        public bool IsRoot {
            get { return _isRoot; }
            set { _isRoot = value; }
        }
        public bool HasLoadedData {
            get { return _hasLoadedData; }
            internal set { _hasLoadedData = value; }
        }

        #endregion Properties

        /// <summary>
        /// To the parent.
        /// </summary>
        /// <param name="category">The category.</param>
        public void SetParentCategory(Category category) {
            // category must not be null, because its ChildCategoryIds is dereferenced below. A new
            // CategoryId is created on each call and no existing entry is checked, so calling this
            // twice with the same parent adds this Id twice.
            ParentCategory = category;            
            // The child entry copies the current Id value, so Id must be set before this call;
            // changing Id later leaves the parent's entry as it was.
            var id = new CategoryId(Id);
            category.ChildCategoryIds.Add(id);
        }

        public int ParentCatId {
            get { return _parentCatId; }
            set { _parentCatId = value; }
        }

        /// <summary>
        /// Displays the contents of the Categoryname.
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            // Reading Metadata creates an empty MetaData if none exists, so this returns
            // DisplayName without a null Metadata.
            return Metadata.DisplayName;
        }

        internal CategoryId MyCategoryId {
            get {
                // Built from Id on first read only; later changes to Id do not update a CategoryId
                // that was already created.
                if (_myCategoryId == null)
                    _myCategoryId = new CategoryId(Id);
                return _myCategoryId;
            }
            set { _myCategoryId = value; }
        }

        /// <summary>
        /// Gets the child categories.
        /// </summary>
        /// <returns>Child Categories</returns>
        public Category[] GetChildCategories() {
            // Each child id is found by a linear search in CategoryManager.Categories, so
            // CategoryManager must be set. An id with no match leaves a null slot in the returned
            // array rather than throwing.
            var child = new Category[ChildCategoryIds.Count];
            for (int i = 0; i < child.Length; i++) {
                child[i] = CategoryManager.Categories.GetCategoryById(ChildCategoryIds[i]);
            }
            return child;
        }

        /// <summary>
        /// To XML Document 
        /// </summary>
        /// <param name="isComplete">if set to <c>true</c> [is complete].</param>
        /// <returns></returns>
        public XmlDocument ToXmlDocument(bool isComplete) {
            #region To XML Document

            var xmlDocument = new XmlDocument();

            // The categories element becomes the document root and this category's element is its
            // first child, which ToXmlDocumentWithChildren reaches through FirstChild.
            xmlDocument.AppendChild(xmlDocument.CreateElement("categories"));
            xmlDocument.DocumentElement.AppendChild(ToXmlElement(xmlDocument, isComplete));

            return xmlDocument;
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
        /// To the XML element.
        /// </summary>
        /// <param name="categoriesDoc">The categories doc.</param>
        /// <param name="isComplete">if set to <c>true</c> [is complete].</param>
        /// <returns></returns>
        internal XmlElement ToXmlElement(XmlDocument categoriesDoc, bool isComplete) {
            // All six attributes are always written. For example, Name "Docs", Id 7 and a null
            // Path give name="Docs" id="7" and path="", and flags is written as the enum's integer
            // value.
            XmlElement categoryEl = categoriesDoc.CreateElement("category");
            categoryEl.SetAttribute("name", Name);
            categoryEl.SetAttribute("id", Id.ToString());
            categoryEl.SetAttribute("flags", ((int)CategoryFlags).ToString());
            categoryEl.SetAttribute("guid", Guid.ToString());
            categoryEl.SetAttribute("objectrights", ObjectRights.ToString());
            categoryEl.SetAttribute("path", Path != null? Path: String.Empty);

            // Only complete output adds the metadata element and a parentcategories element. The
            // parentcategories element is always present, but it holds a parentcategory child only
            // when ParentCategory is set, so a category without a parent gets an empty one.
            if (isComplete) {
                categoryEl.AppendChild(Metadata.ToXml(categoriesDoc));
                XmlElement parentCatsEl = categoriesDoc.CreateElement("parentcategories");
                XmlElement parentCatEl = categoriesDoc.CreateElement("parentcategory");

                if (ParentCategory != null) {
                    parentCatEl.SetAttribute("id", ParentCategory.Id.ToString());
                    parentCatEl.SetAttribute("guid", ParentCategory.Guid.ToString());
                    parentCatsEl.AppendChild(parentCatEl);
                }
                categoryEl.AppendChild(parentCatsEl);
            }
            return categoryEl;
        }


        /// <summary>
        /// To the XML document with children.
        /// </summary>
        /// <returns></returns>
        public XmlDocument ToXmlDocumentWithChildren() {
            #region To XML Document With Children


            // Children are added as complete category elements inside this category's element, one
            // level deep; their own children are not included. An unresolved child id makes
            // GetCategoryById return null, and the ToXmlElement call on it then throws
            // NullReferenceException.
            XmlDocument doc = ToXmlDocument(true);
            foreach (CategoryId childCatId in ChildCategoryIds) {
                doc.DocumentElement.FirstChild.AppendChild(CategoryManager.Categories.GetCategoryById(childCatId).ToXmlElement(doc, true));
            }
            return doc;
            #endregion To XML Document With Children
        }
        /// <summary>
        /// To XML Document With Root. Returns the category XML with the root categories element
        /// as the parent instead of the category element.
        /// </summary>
        /// <returns></returns>
        public XmlDocument ToXmlDocumentWithRoot() {
            // Same output as ToXmlDocument(true), because that method already places the category
            // element under a categories root.
            return ToXmlDocument(true);
        }

        /// <summary>
        /// Converts the category and its child categories to an XML string, marked as complete
        /// </summary>
        /// <returns></returns>
        public String ToXmlWithChildren() {

            // Builds the same document as ToXmlDocumentWithChildren and returns its OuterXml.
            XmlDocument doc = ToXmlDocument(true);
            foreach (CategoryId childCatId in ChildCategoryIds) {
                doc.DocumentElement.FirstChild.AppendChild(CategoryManager.Categories.GetCategoryById(childCatId).ToXmlElement(doc, true));
            }
            return doc.OuterXml;

        }

        /// <summary>
        /// List that contains this item instance
        /// </summary>
        protected IEnumerable ContainedList {
            get {
                // Null when no CategoryManager is attached. Otherwise it is the manager's whole
                // Categories collection, not a list of siblings.
                return CategoryManager == null ? null : CategoryManager.Categories;
            }
        }
    }
}
