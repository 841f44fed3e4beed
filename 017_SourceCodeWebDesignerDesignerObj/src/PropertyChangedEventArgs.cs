/*
 * Event data for one property change on an MVCBaseObject: the object, the property name, and the
 * values after and before the change, all fixed at construction and read-only.
 */
using System;

namespace SourceCode.WebDesigner.Designer.ObjectModel
{
    public class PropertyChangedEventArgs : EventArgs
    {
        private MVCBaseObject _item;
        private string _propertyName;
        private object _newValue;
        private object _oldValue;

        /// <summary>
        /// The new value comes before the old one, the reverse of UndoUnit's constructor order.
        /// </summary>
        public PropertyChangedEventArgs(MVCBaseObject item, string propertyName, object newValue, object oldValue)
        {
            _item = item;
            _propertyName = propertyName;
            _newValue = newValue;
            _oldValue = oldValue;
        }

        public MVCBaseObject Item
        {
            get { return _item; }
        }

        public object NewValue
        {
            get { return _newValue; }
        }

        public object OldValue
        {
            get { return _oldValue; }
        }

        public string PropertyName
        {
            get { return _propertyName; }
        }
    }
}
