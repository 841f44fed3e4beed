/*
 * Models one binding target: an Input, a binding name, a required flag with its display text, and
 * an object type. Setting Input or BindingName raises PropertyChanged so bound views refresh,
 * while the other three properties change silently. CompareTo lets a list of targets be sorted by
 * ObjectType, ignoring case.
 */
using System.ComponentModel;

using SourceCode.Workflow.Design;

namespace SourceCode.Workflow.Wizards.References.SmartObject
{
    /// <summary>
    /// Represents a binding target object binding
    /// </summary>
    public class BindingTarget : System.IComparable, INotifyPropertyChanged
    {
        private Input _input;
        private string _bindingName;

        private bool _isRequired;
        private string _isRequiredDisplayName;

        private string _objectType;

        /// <summary>
        /// Constructor
        /// </summary>
        public BindingTarget()
        { }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given property name, and does nothing when no handler is
        /// attached.
        /// </summary>
        public void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

        public Input Input
        {
            get { return _input; }
            set 
            {
                this._input = value;
                NotifyPropertyChanged("Input");
            }
        }

        public string BindingName
        {
            get { return _bindingName; }
            set
            {
                this._bindingName = value;
                NotifyPropertyChanged("BindingName");
            }
        }

        public bool IsRequired
        {
            get { return _isRequired; }
            // No change notification is raised here, so a view already bound to IsRequired will
            // not see later updates; the same holds for IsRequiredDisplayName and ObjectType.
            set { this._isRequired = value; }
        }

        public string IsRequiredDisplayName
        {
            get { return _isRequiredDisplayName; }
            set { this._isRequiredDisplayName = value; }
        }

        /// <summary>
        /// CompareTo so that binding objects get sorted by ObjectType
        /// </summary>
        public int CompareTo(object obj)
        {
            // Any argument that is not a BindingTarget, null included, throws instead of returning
            // an ordering.
            if (!(obj is BindingTarget))
            {
                throw new System.InvalidCastException();
            }

            // Uses the invariant culture, so "Customer" and "CUSTOMER" compare as equal, and a
            // null ObjectType sorts before any non-null one.
            return System.Collections.CaseInsensitiveComparer.DefaultInvariant.Compare(this.ObjectType, (obj as BindingTarget).ObjectType);
        }

        public string ObjectType
        {
            get { return _objectType; }
            set { _objectType = value; }
        }
    }
}
