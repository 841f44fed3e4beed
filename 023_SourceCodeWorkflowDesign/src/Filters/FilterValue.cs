/*
 * Holds one comparison of a filter: a Left field, a Right field and the FilterOperation between
 * them, stored as a MethodFilterItem. OnSave and OnLoad pair up by property name. Clone gives the
 * copy cloned fields rather than the same references. Every setter raises a change notification
 * through the base.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design.Filters
{
    public class FilterValue : MethodFilterItem
    {

        private K2Field _left;

        private FilterOperation _operation;

        /// <summary>
        /// Data store the the comparison value.
        /// </summary>
        private K2Field _right;

        public FilterValue()
        {
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            // Each part is optional on load, and a missing side stays null, which matches OnSave
            // leaving out null sides.
            if (content.HasProperty("Left"))
            {
                Left = (K2Field)content.GetPropertyAsPersistableObject("Left");
            }
            if (content.HasProperty("Right"))
            {
                Right = (K2Field)content.GetPropertyAsPersistableObject("Right");
            }
            if (content.HasProperty("Operation"))
            {
                Operation = (FilterOperation)content.GetPropertyAsEnum("Operation",
                    typeof(FilterOperation));
            }
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Right is written before Left, but OnLoad looks up each one by name, so the write
            // order does not affect loading.
            if (_right != null)
            {
                content.SetProperty("Right", _right);
            }
            if (_left != null)
            {
                content.SetProperty("Left", _left);
            }
            // Operation is always written, even when it holds the enum default.
            content.SetProperty("Operation", Operation);
        }

        public override T Clone<T>()
        {
            var filter = base.Clone<FilterValue>();
            if (Left != null)
            {
                // Each side goes through K2Field.Clone rather than copying the reference, and a
                // null side stays unset on the copy.
                filter.Left = Left.Clone<K2Field>();
            }

            if (Right != null)
            {
                filter.Right = Right.Clone<K2Field>();
            }
            filter.Operation = Operation;
            return filter as T;
        }

        public K2Field Left
        {
            get
            {
                return this._left;
            }
            set
            {
                OnNotifyPropertyChanged("Left", ref _left, value);
            }
        }

        public FilterOperation Operation
        {
            get
            {
                return this._operation;
            }
            set
            {
                OnNotifyPropertyChanged("Operation", ref _operation, value);
            }
        }

        public K2Field Right
        {
            get
            {
                return this._right;
            }
            set
            {
                OnNotifyPropertyChanged("Right", ref _right, value);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only drops the references; the fields are not disposed here, unlike the groups and
            // items in MethodFilter.
            _left = null;
            _right = null;
            base.Dispose(disposing);
        }
    }
}
