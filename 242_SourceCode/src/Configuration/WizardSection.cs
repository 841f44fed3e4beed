/*
 * Defines two configuration sections, binders and environments, each holding its elements directly
 * under the section element as its default collection. Binder entries are keyed by name and add
 * required text and description attributes to what TypeElementBase provides. Environment entries
 * reuse the named element collection base.
 */
#region Using Directives

using System.Configuration;

#endregion // Using Directives

namespace SourceCode.Configuration
{
    #region BinderSection

    public sealed class BinderSection : ConfigurationSection
    {
        /// <summary>
        /// The empty property name with IsDefaultCollection lets binder elements sit straight
        /// inside the section element with no wrapper.
        /// </summary>
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public BinderCollection Binders
        {
            get { return (BinderCollection)base[""]; }
        }
    }

    public sealed class BinderCollection : ConfigurationElementCollection
    {
        protected override string ElementName
        {
            get { return "binder"; }
        }

        public BinderElement this[string name]
        {
            // Returns null for an unknown name.
            get { return this.BaseGet(name) as BinderElement; }
        }

        public BinderElement this[int index]
        {
            get { return this.BaseGet(index) as BinderElement; }
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            // Keys each binder by Name, so string lookups use the name attribute.
            return ((BinderElement)element).Name;
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new BinderElement();
        }
    }

    public sealed class BinderElement : TypeElementBase
    {
        public BinderElement()
        {
        }

        public BinderElement(string name, string type, string assembly) : base(name, type, assembly)
        {
        }

        /// <summary>
        /// Required, so a binder element without text fails to load with a configuration error;
        /// description below is required the same way.
        /// </summary>
        [ConfigurationProperty("text", IsRequired = true)]
        public string Text
        {
            get { return (string)base["text"]; }
            set { base["text"] = value; }
        }

        [ConfigurationProperty("description", IsRequired = true)]
        public string Description
        {
            get { return (string)base["description"]; }
            set { base["description"] = value; }
        }
    }

    #endregion // BinderSection

    #region EnvironmentsSection

    public sealed class EnvironmentsSection : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public EnvironmentCollection Environments
        {
            get { return (EnvironmentCollection)base[""]; }
        }
    }

    public sealed class EnvironmentCollection : NamedElementCollectionBase<EnvironmentElement>
    {
        protected override string ElementName
        {
            // Child elements are named environment and are keyed by name through
            // NamedElementCollectionBase.
            get { return "environment"; }
        }
    }

    #endregion // EnvironmentsSection
}
