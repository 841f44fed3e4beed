namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
    #region Using Directives

    using System;
    using SourceCode.Workflow.Design.InfoPath.FormTemplate.Core;

    #endregion Using Directives

    /// <summary>
    /// Defines a collection of <see cref="DesignerNameObject"/> objects.
    /// </summary>
    public abstract class DesignerNameCollection : DesignerCollection
    {
        /// <summary>
        /// The name index and the name checks rely on every element being an IDesignerNameObject.
        /// </summary>
        internal DesignerNameCollection(IDesignerObject parent)
            : base(parent) { }

        /// <summary>
        /// Gets or sets a <see cref="DesignerNameObject"/> object at the specified index.
        /// </summary>
        public IDesignerNameObject this[int index]
        {
            get { return base[index] as DesignerNameObject; }
            // The cast throws InvalidCastException if value is not a DesignerObject.
            set { base[index] = (DesignerObject)value; }
        }

        /// <summary>
        /// Gets or sets a <see cref="DesignerNameObject"/> object with a specified name.
        /// </summary>
        public IDesignerNameObject this[string name]
        {
            get
            {
                if (string.IsNullOrEmpty(name))
                    return null;

                // Names are compared with CompareTo, which is culture-sensitive, while
                // DesignerNameObject.Equals uses ordinal ==.
                foreach (IDesignerNameObject o in List)
                    if (o.Name.CompareTo(name) == 0)
                        return o;
                    
                return null;
            }

            // An unknown name turns into a null key, and the base setter then does nothing.
            set { base[(DesignerObject)this[name]] = (DesignerObject)value; }
        }
        
        /// <summary>
        /// Adds a new <see cref="DesignerNameObject"/> object to the collection.
        /// </summary>
        protected new int Add(DesignerNameObject item)
        {
            ValidateArgument("IsNotNull", "item", item);
            // The null check has to come first because item.Name would throw on a null item.
            ValidateArgument("NameNotExists", "item", item.Name);
            return base.Add(item);
        }

        /// <summary>
        /// Inserts a new <see cref="DesignerNameObject"/> object at a specified index of the collection.
        /// </summary>
        protected new void Insert(int index, DesignerNameObject item)
        {
            ValidateArgument("IsNotNull", "item", item);
            ValidateArgument("ValidIndex", "index", index);
            // This throws before base.Insert, so a duplicate name is rejected even when the index
            // is valid.
            ValidateArgument("NameNotExists", "item", item.Name);
            base.Insert(index, item);
        }

        /// <summary>
        /// Checks whether a <see cref="DesignerNameObject"/> object already exists in the collection.
        /// </summary>
        protected bool Contains(string name)
        {
            // An unknown name gives a null lookup, and Contains(null) returns false.
            return Contains(this[name] as DesignerObject);
        }

        /// <summary>
        /// Gets the index of the specified <see cref="DesignerNameObject"/> object.
        /// </summary>
        protected int IndexOf(string name)
        {
            return IndexOf(this[name] as DesignerObject);
        }

        /// <summary>
        /// Removes the <see cref="DesignerNameObject"/> object with the specified name.
        /// </summary>
        protected new void Remove(string name)
        {
            // This throws ArgumentException for an unknown or empty name before the base removal
            // runs its own checks.
            ValidateArgument("NameExists", "name", name);
            Remove(this[name] as DesignerObject);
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
            // Name keys are handled here, and every other key is passed on to the base collection
            // rules.
            if (key.CompareTo("NameNotExists") == 0)
            {
                if (Contains(value as string))
                    throw new ArgumentException("An item with this name already exists in the collection.", name);
            }
            else if (key.CompareTo("NameExists") == 0)
            {
                if (!Contains(value as string))
                    throw new ArgumentException("An item with this name does not exist in the collection.", name);
            }
            else
                base.ValidateArgument(key, name, value);
        }

        #endregion Helpers
    }
}
