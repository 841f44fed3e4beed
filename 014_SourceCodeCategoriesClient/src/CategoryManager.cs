/*
 * Owns the Categories collection, a root category and a system id for one category tree. It
 * creates categories already attached to this manager and loads data entries in bulk into the
 * categories it holds. CopyCategoryData first gives every category an empty data list, then fills
 * the lists from the supplied dictionary by matching category ids.
 */
using System.Collections;
using System.Collections.Generic;

using SourceCode.HostClientAPI;

namespace SourceCode.Categories.Client {
    public class CategoryManager {

        public CategoryManager()
        {
        }
        public CategoryManager(int systemId) {
            SystemId = systemId;
        }


        private int _systemId;

        /// <summary>
        /// Gets the system id.
        /// </summary>
        /// <value></value>
        public int SystemId {
            get { return _systemId; }
            internal set { _systemId = value; }
        }

        private CategoryCollection _categories;

        public CategoryCollection Categories {
            get {
                if (_categories == null)
                    _categories = new CategoryCollection(this);
                return _categories;
            }
            internal set {
                _categories = value;
            }
        }

        private Category _rootCategory;

        public Category RootCategory {
            get {
                // A root created here has no CategoryManager and Id 0, so RootCatId is 0 until a
                // root is assigned.
                if (_rootCategory == null)
                    _rootCategory = new Category();
                return _rootCategory;
            }
            internal set {
                _rootCategory = value;
            }
        }

        internal int RootCatId {
            get {
                return RootCategory.Id;
            }
        }

        /// <summary>
        /// List that contains this item instance
        /// </summary>
        protected IEnumerable ContainedList {
            get {
                return null;
            }
        }

        public Category NewCategory() {
            // Attaching the manager lets GetChildCategories and the XML-with-children methods
            // resolve child ids. The new category is not added to Categories here.
            return new Category { CategoryManager = this };
        }

        internal void CopyCategoryData(IDictionary<Category, CategoryDataCollection> categoryDataCollection) {
            var catList = new Dictionary<int, Category>();
            foreach (var cat in this.Categories)
            {
                // Two categories with the same Id make Dictionary.Add throw ArgumentException.
                // Every category is marked loaded and given an empty list, including ones that get
                // no entries below.
                catList.Add(cat.Id, cat);
                cat.HasLoadedData = true;
                cat.DataList = new CategoryDataCollection(cat);
            }

            Category cat1 = null;
            Category preCat = null;

            foreach (KeyValuePair<Category, CategoryDataCollection> catData in categoryDataCollection)
            {
                // Consecutive entries with the same category id reuse the lookup; data from every
                // entry for a category is added to its DataList.
                if (preCat != null && preCat.Id == catData.Key.Id)
                {
                    //in case different categorydata belongs to the same category, it's added to the existing category
                    cat1 = preCat;
                }
                else
                {
                    // Keys are matched by Id, not by object identity, and entries whose id is not
                    // in Categories are skipped.
                    if (!catList.TryGetValue(catData.Key.Id, out cat1))
                        cat1 = null;
                    preCat = cat1;
                }
                if (cat1 != null)
                {
                    // The first entry for a category installs the caller's collection object
                    // itself, and later entries add into that same object, so the caller's
                    // collection grows. For example, entries (1:[a]), (1:[b]), (9:[c]) leave
                    // category 1 with [a, b] in the first collection and ignore c.
                    if (cat1.DataList.Count == 0)
                        cat1.DataList = catData.Value;
                    else
                        foreach (var data in catData.Value)
                            cat1.DataList.Add(data);
                }
            }
        }
    }
}
