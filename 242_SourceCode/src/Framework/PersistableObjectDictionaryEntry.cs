namespace SourceCode.Framework
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;

    using SourceCode.Framework.Collections;
    /// <summary>
    /// Represents a persistable dictionary entry.
    /// </summary>
    public sealed class PersistableObjectDictionaryEntry : PersistableContainerObject
    {
        #region Fields

        private string _key;
        private PersistableObject _value;

        #endregion

        #region Constructors

        public PersistableObjectDictionaryEntry() : base()
        {
        }

        public PersistableObjectDictionaryEntry( string key, PersistableObject value ) : this()
        {
            // The key can only be set here or during load, so an entry keeps its key for its
            // lifetime.
            this.Key = key;
            this.Value = value;
        }

        #endregion

        #region Public Properties

        public string Key
        {
            get { return this._key; }
            private set { this._key = value; }
        }

        public PersistableObject Value
        {
            get { return this._value; }
            set
            {
                //Fire notification and assign new value
                this.OnNotifyPropertyChanged("Value", ref this._value, value, true);
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Called when object is being saved.
        /// </summary>
        /// <param name="content">Serialization information.</param>
        protected internal override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            content.SetProperty("Key", this.Key);
            content.SetProperty("Value", this.Value);
        }

        /// <summary>
        /// Called when object is being loaded.
        /// </summary>
        /// <param name="content">Serialization information.</param>
        protected internal override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            this.Key = content.GetPropertyAsString("Key");
            this.Value = content.GetPropertyAsPersistableObject("Value");
        }

        /// <summary>
        /// Gets the enumerable container of this entry, or else of its value.
        /// </summary>
        protected internal override IEnumerable ContainedList
        {
            get
            {
                // An enumerable container of the entry takes priority; otherwise the value's own
                // enumerable container is used, and null means neither exists.
                if( Container is IEnumerable )
                    return (IEnumerable)((object)Container);

                if( Value != null &&
                    (Value.Container as IEnumerable) != null )
                    return (IEnumerable) ((object)Value.Container);

                return null;
            }
        }

        #endregion

        #region Overriden Methods

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._value != null)
                    this._value.Dispose();
            }

            this._key = null;
            this._value = null;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Returns a clone of the object.
        /// </summary>
        /// <typeparam name="T">Type of the object.</typeparam>
        public override T Clone<T>()
        {
            PersistableObjectDictionaryEntry clone = base.Clone<PersistableObjectDictionaryEntry>();

            clone.Key = this.Key;
            // Value is cloned rather than shared, and a null Value stays null in the clone.
            clone.Value = this.Value != null ? this.Value.Clone<PersistableObject>() : null;

            return clone as T;
        }

        #endregion

       protected override ValidationErrorCollection Validate()
        {
            ValidationErrorCollection errors = base.Validate();

            if (this._value == null)
            return errors;

            IValidationContainer container = this._value as IValidationContainer;

            // Only a value that lives in the same container as this entry is validated from here,
            // which avoids validating a value that belongs elsewhere.
            if (container != null && this._value.Container == this.Container)
            errors.AddRange(container.Validate());

            container = null;

            return errors;


        }
    }
}
