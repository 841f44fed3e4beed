/*
 * Extends the designer list with lookup by item name and a rule that names are unique. Adding or
 * inserting first checks that no item already has the name, then hands off to the base methods,
 * which run their own checks, set the parent and raise the events. Name lookups use string
 * equality on Name and take the first match.
 */
namespace SourceCode.Workflow.Design.InfoPath.FormTemplate
{
    using System;
    using SourceCode.Workflow.Design.InfoPath.FormTemplate.Core;
    using SourceCode.Workflow.Design.InfoPath.FormTemplate.Validation;

    public class DesignerNameObjectCollection<T> : DesignerCollection<T> where T : IDesignerNameObject
    {
        public DesignerNameObjectCollection(IDesignerObject parent) 
            : base(parent)
        {
        }

        /// <summary>
        /// The getter returns the first item with the name, or default(T) when none matches. The
        /// setter replaces the first match straight through the list indexer, so no check, parent
        /// change or event runs, and an unknown name changes nothing.
        /// </summary>
        public new T this[string name]
        {
            get 
            { 
                return this.Find(delegate(T item) 
                {
                    return (item.Name == name);
                }); 
            }
            set
            {
                int index = this.FindIndex(delegate(T item)
                {
                    return (item.Name == name);
                });
                if (index >= 0)
                    base[index] = value;
            }
        }

        /// <summary>
        /// The name is first resolved through the indexer, and the item found is then tested for
        /// membership in the list.
        /// </summary>
        protected bool Contains(string name)
        {
            return base.Contains(this[name]);
        }

        protected void Add(T item)
        {
            ValidateArgument(ValidateThat.IsNotNull, "item", item);
            ValidateArgument(ValidateThat.NameNotExists, "item", item.Name);

            base.Add(item);
        }

        protected void Insert(int index, T item)
        {
            ValidateArgument(ValidateThat.IsNotNull, "item", item);
            ValidateArgument(ValidateThat.ValidIndex, "index", index);
            ValidateArgument(ValidateThat.NameNotExists, "item", item.Name);

            base.Insert(index, item);
        }

        /// <summary>
        /// After the name check, the item found by name goes through the base Remove, which still
        /// requires it to be editable and free of dependencies.
        /// </summary>
        protected void Remove(string name)
        {
            ValidateArgument(ValidateThat.NameExists, "name", name);

            base.Remove(this[name]);
        }

        /// <summary>
        /// Handles the two name keys here and passes every other key to the base class.
        /// </summary>
        protected override void ValidateArgument(string key, string name, object value)
        {
            if (key.CompareTo("NameNotExists") == 0)
            {
                if (Contains((string)value))
                    throw new ArgumentException("An item with this name already exists in the collection.", name);

            }
            else if (key.CompareTo("NameExists") == 0)
            {
                if (!Contains((string)value))
                    throw new ArgumentException("An item with this name does not exist in the collection.", name);
            }
            else
            {
                base.ValidateArgument(key, name, value);
            }
        }
    }
}
