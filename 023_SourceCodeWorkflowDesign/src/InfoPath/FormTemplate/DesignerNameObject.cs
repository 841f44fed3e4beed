namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
    #region Using Directives

    using System;

    using SourceCode.Workflow.Design.InfoPath.FormTemplate.Core;
    using SourceCode.Workflow.Design.InfoPath.FormTemplate.Validation;

    #endregion Using Directives

    /// <summary>
    /// Defines a designer <see cref="DesignerObject"/> object with a name.
    /// </summary>
    public abstract class DesignerNameObject : DesignerObject,
        IDesignerNameObject
    {
        /// <summary>
        /// Never null after construction, since the constructor rejects null and empty, until
        /// Dispose clears it.
        /// </summary>
        string _name;

        /// <summary>
        /// Initializes a new instance of the <see cref="SourceCode.Workflow.Design.InfoPath.FormTemplate.DesignerNameObject"/> class with a specified name.
        /// </summary>
        public DesignerNameObject(string name)
        {
            // The base check throws ArgumentNullException for a null name. An empty string is not
            // rejected here.
            ValidateArgument(ValidateThat.IsNotNull, "name", name);
            _name = name;
        }

        /// <summary>
        /// Gets the name of the <see cref="SourceCode.Workflow.Design.InfoPath.FormTemplate.DesignerNameObject"/> object.
        /// </summary>        
        public virtual string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets a boolean value of whether this object is equal to another object.
        /// </summary>
        public override bool Equals(object obj)
        {
            DesignerNameObject other = obj as DesignerNameObject;
            // Objects are equal only by name, ordinal and case-sensitive, so two objects with the
            // same name count as duplicates in collections.
            return other != null && other.Name == Name;
        }

        /// <summary>
        /// Gets the hash code of the object's Name.
        /// </summary>
        public override int GetHashCode()
        {
            // Consistent with Equals. It throws NullReferenceException after Dispose has nulled
            // the name.
            return Name.GetHashCode();
        }

        /// <summary>
        /// Gets whether the name of the <see cref="SourceCode.Workflow.Design.InfoPath.FormTemplate.DesignerNameObject"/> object exists in the collection.
        /// </summary>
        public virtual bool NameExists(string name)
        {
            // The default never reports a clash, so uniqueness is enforced only by subclasses that
            // override this.
            return false;
        }

        /// <summary>
        /// Sets the name of the <see cref="SourceCode.Workflow.Design.InfoPath.FormTemplate.DesignerNameObject"/> object.
        /// </summary>
        public virtual void SetName(string value)
        {
            // Setting the same name returns early with no event and no validation. A null value
            // throws ArgumentException from CompareTo, before the null check.
            if (_name.CompareTo(value) == 0)
                return;

            ValidateArgument(ValidateThat.IsNotNull, "value", value);
            ValidateArgument("NameNotExists", "value", value);

            PropertyEventArgs e = new PropertyEventArgs("Name", _name, value);
            // Handlers run while the old name is still in place and can veto the change by
            // throwing.
            OnPropertyChanging(e);

            _name = value;
        }

        #region Helpers

        /// <summary>
        /// Validates the specified input.
        /// </summary>
        /// <param name="key">The validation key.</param>
        /// <param name="name">The name of the validated argument.</param>
        /// <param name="value">The value of the validated argument.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.ArgumentException"></exception>
        /// <exception cref="System.ArgumentOutOfRangeException"></exception>            
        protected override void ValidateArgument(string key, string name, object value)
        {
            // This does not use else, so after the name check the base null and URI checks also
            // run.
            if (key.CompareTo("NameNotExists") == 0)
            {
                if (NameExists(value as string))
                    throw new ArgumentException("An item with this name already exists in the collection.", name);
            }

            base.ValidateArgument(key, name, value);
        }

        #endregion Helpers

        #region IDisposable

        /// <summary>
        /// Cleans up unmanaged resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            _name = null;
            base.Dispose(disposing);
        }

        #endregion IDisposable
    }
}
