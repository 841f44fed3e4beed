using System;
using System.Collections.Generic;
using SourceCode.Workflow.Design.InfoPath.FormTemplate.Core;

namespace SourceCode.Workflow.Design.InfoPath.FormTemplate.Views {
    /// <summary>
    /// A collection of Views, which is either an XSL file or an HTML template file
    /// (either type is a transform used to create the UI that end users view).
    /// </summary>
    public class ViewCollection : DesignerNameCollection {
        #region constructor
        internal ViewCollection(Solution parent)
            : base(parent) { }
        #endregion

        #region Public Properties

        /// <summary>
        /// Returns a list of views sorted by Name
        /// </summary>
        public List<View> SortedByName {
            get {
                List<View> list = new List<View>();

                // Copies into a new list so sorting never reorders the collection itself; each
                // call builds a fresh list.
                foreach (View view in this)
                    list.Add(view);

                list.Sort(CompareCollectionByName);
                return list;
            }
        }

        /// <summary>
        /// Returns a list of views sorted by Caption
        /// </summary>
        public List<View> SortedByCaption {
            get {
                List<View> list = new List<View>();

                foreach (View view in this)
                    list.Add(view);

                list.Sort(CompareCollectionByCaption);
                return list;
            }
        }

        /// <summary>
        /// Indexer
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public new View this[int index] {
            get { return base[index] as View; }
            set { base[index] = value; }
        }

        /// <summary>
        /// Indexer
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public new View this[string name] {
            get { return base[name] as View; }
            set { base[name] = value; }
        }

        #endregion

        #region Internal Methods

        internal int Add(View item) {
            return base.Add(item);
        }

        #endregion

        #region Public Methods
        public bool Contains(string name) {
            return base.Contains(name);
        }

        public int IndexOf(string name) {
            return base.IndexOf(name);
        }

        #endregion

        #region Private Methods


        /// <summary>
        /// compare two views by their Name
        /// </summary>
        private int CompareCollectionByName(View obj1, View obj2) {
            // Null views sort before non-null ones and two nulls compare equal, so the sort never
            // dereferences a null.
            if(obj1 == null) {
                if(obj2 == null)
                    return 0;

                return -1;
            }

            if(obj2 == null)
                return 1;

            // Comparison ignores case, so names differing only in case sort as equal and keep no
            // guaranteed relative order.
            return string.Compare(obj1.Name, obj2.Name, true);
        }

        /// <summary>
        /// compare two views by their Caption
        /// </summary>
        private int CompareCollectionByCaption(View obj1, View obj2) {
            if(obj1 == null) {
                if(obj2 == null)
                    return 0;

                return -1;
            }

            if(obj2 == null)
                return 1;

            // Captions fall back to the view name when empty, so this ordering never sees an empty
            // caption from a named view.
            return string.Compare(obj1.Caption, obj2.Caption, true);
        }
        #endregion
    }
}
