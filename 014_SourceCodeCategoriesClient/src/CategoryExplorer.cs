/*
 * Holds a system id and a category collection that is created empty on first read of Categories
 * and can be replaced by internal code. ContainedList always returns null.
 */
using System.Collections;

namespace SourceCode.Categories.Client {
    public class CategoryExplorer {
        internal CategoryExplorer() { }
        internal CategoryExplorer(int systemId) {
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
                // Created on first read, so Categories never returns null, even after being set to
                // null internally.
                if (_categories == null)
                    _categories = new CategoryCollection(this);
                return _categories;
            }
            internal set {
                _categories = value;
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
    }
}
