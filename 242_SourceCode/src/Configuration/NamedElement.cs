/*
 * Provides configuration collections keyed by a required name attribute.
 * NamedElementCollectionBase supplies typed indexers, element creation and keying by Name for any
 * NamedElement subtype. NamedElementCollection is the concrete form for plain named items.
 */
#region Using Directives

using System;
using System.Configuration;

#endregion // Using Directives

namespace SourceCode.Configuration
{
    public class NamedElement : ConfigurationElement
    {
        public NamedElement() { }
        public NamedElement(string name) { this.Name = name; }

        /// <summary>
        /// IsKey makes the name the element's identity within a collection, and IsRequired makes
        /// loading fail when the name is missing.
        /// </summary>
        [ConfigurationProperty("name", IsKey = true, IsRequired = true)]
        public string Name
        {
            get { return ((string)(base["name"])); }
            set { base["name"] = value; }
        }
    }

    public class NamedElementCollection : NamedElementCollectionBase<NamedElement>
    {
        protected override string ElementName
        {
            get { return "item"; }
        }

        public void Add(string name)
        {
            Add(new NamedElement(name));
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            // Overrides the base's BasicMap so this collection accepts add, remove and clear
            // directives.
            get { return ConfigurationElementCollectionType.AddRemoveClearMap; }
        }
    }

    public abstract class NamedElementCollectionBase<T> : ConfigurationElementCollection where T : NamedElement
    {
        protected abstract override string ElementName
        {
            get;
        }

        public T this[int index]
        {
            get { return (this.BaseGet(index) as T); }
        }

        public T this[string name]
        {
            // Returns null when no element has that name.
            get { return (this.BaseGet(name) as T); }
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            // T needs a public parameterless constructor, or Activator throws when the collection
            // loads an element.
            return (ConfigurationElement)Activator.CreateInstance(typeof(T));
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((T)element).Name;
        }

        public void Add(T item)
        {
            BaseAdd(item);
        }
    }
}
