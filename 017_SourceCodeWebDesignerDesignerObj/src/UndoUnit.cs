/*
 * One recorded change. The first constructor describes a property modification with old and new
 * values. The second describes a list change with a key, a value, an index and the caller's
 * action. Fields that a kind does not use stay null, or 0 for the index. Values are read-only
 * after construction, and Dispose only clears the references.
 */
using System;

namespace SourceCode.WebDesigner.Designer.ObjectModel
{
    public class UndoUnit : IDisposable
    {
        private MVCBaseObject _object;
        private string _propertyName;
        private object _oldValue;
        private object _newValue;
        private string _description;

        /// <summary>
        /// UndoGroup checks this to choose between the property and the list overloads of Undo and
        /// Redo.
        /// </summary>
        private UndoUnitActions _action;
        private object _listObjectKey;
        private object _listObjectValue;
        /// <summary>
        /// Used only when undoing list changes; redo does not pass it.
        /// </summary>
        private int _listObjectValueIndex;

        /// <summary>
        /// The action is always PropertyWasModified here; the list fields stay null and the index
        /// stays 0.
        /// </summary>
        public UndoUnit(string description, MVCBaseObject @object, string propertyName, object oldValue, object newValue)
        {
            _action = UndoUnitActions.PropertyWasModified;
            _description = description;
            _object = @object;
            _propertyName = propertyName;
            _oldValue = oldValue;
            _newValue = newValue;
        }

        /// <summary>
        /// Any action may be passed. UndoGroup treats every action other than PropertyWasModified
        /// as a list change, and OldValue and NewValue stay null.
        /// </summary>
        public UndoUnit(string description, MVCBaseObject @object, string propertyName, object listObjectKey, object listObjectValue, int listObjectValueIndex,  UndoUnitActions action)
        {
            _listObjectValueIndex = listObjectValueIndex;
            _action = action;
            _description = description;
            _object = @object;
            _propertyName = propertyName;
            _listObjectKey = listObjectKey;
            _listObjectValue = listObjectValue;
        }

        public string Description
        {
            get { return _description; }
        }

        public MVCBaseObject Object
        {
            get { return _object; }
        }

        public string PropertyName
        {
            get { return _propertyName; }
        }

        public object OldValue
        {
            get { return _oldValue; }
        }

        public object NewValue
        {
            get { return _newValue; }
        }

        public object ListObjectKey
        {
            get { return _listObjectKey; }
        }

        public object ListObjectValue
        {
            get { return _listObjectValue; }
        }

        public UndoUnitActions Action
        {
            get { return _action; }
        }

        public int ListObjectValueIndex
        {
            get { return _listObjectValueIndex; }
        }

        #region IDisposable Members

        /// <summary>
        /// Only reference fields are cleared. The action and the index keep their values.
        /// </summary>
        public void Dispose()
        {
            _object = null;
            _propertyName = null;
            _oldValue = null;
            _newValue = null;
            _description = null;
            _listObjectKey = null;
            _listObjectValue = null;
        }

        #endregion
    }
}
