/*
 * Abstract base for a name and value pair whose text form is defined by subclasses through
 * FromValue and ToValue, and ToString simply returns ToValue.
 */
namespace SourceCode.QA.SmartFormsTester.Objects
{
    public abstract class NamedObject
    {
        private string _name;
        private string _value;

        /// <summary>
        /// Visible to subclasses; nothing in this class reads it.
        /// </summary>
        protected const string SCNULL = "scnull";

        #region Constructors
        public NamedObject(string name, string value)
        {
            this._name = name;
            this._value = value;
        }

        /// <summary>
        /// This calls the abstract FromValue from the base constructor. The subclass override
        /// therefore runs before the subclass constructor body, and anything set in that body is
        /// not yet in place.
        /// </summary>
        public NamedObject(string inputValue)
        {
            FromValue(inputValue);
        }
        #endregion

        #region Public Properties
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }
        #endregion

        #region Public Methods
        public override string ToString()
        {
            return this.ToValue();
        }
        #endregion

        #region Public Abstract Methods
        public abstract void FromValue(string inputValue);

        public abstract string ToValue();
        #endregion
    }
}
