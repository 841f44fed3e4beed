/*
 * Holds the K2Field values entered on the list-item property wizard pages in a persistable
 * dictionary, which is saved and loaded as a single list property named K2Fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.SharePoint.ListItems {
    /// <summary>
    /// Represents the all the fields on the ListItem property wizard pages
    /// </summary>
    public class ListItemFields : PersistableContainerObject {

        #region Fields

        private PersistableObjectDictionary<K2Field> _k2Fields;
        /// <summary>
        /// For persistence of the fields once they have been changed
        /// </summary>
        public PersistableObjectDictionary<K2Field> K2Fields {
            get {
                if (_k2Fields == null) {
                    _k2Fields = new PersistableObjectDictionary<K2Field>();
                }
                return _k2Fields;
            }
        }

        #endregion

        #region Constructors

        public ListItemFields() { }

        #endregion

        #region Overrides

        protected override void OnSave(ISerializationInfo content) {
            base.OnSave(content);
            content.SetListProperty("K2Fields", _k2Fields);
        }

        protected override void OnLoad(ISerializationInfo content) {
            base.OnLoad(content);
            // Loads into the dictionary returned by the getter, creating it first, and passes the
            // dictionary's GetInstanceHandler for the entries.
            content.GetListOfNonPublicPersitableObject("K2Fields", this.K2Fields, PersistableObjectDictionary<K2Field>.GetInstanceHandler);
        }

        protected override void Dispose(bool disposing) {
            // The dictionary is disposed only when disposing, but the reference is cleared either
            // way.
            if (disposing && _k2Fields != null) {
                _k2Fields.Dispose();
            }
            _k2Fields = null;
            base.Dispose(disposing);
        }

        protected override IEnumerable ContainedList {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        #endregion

    }
}
