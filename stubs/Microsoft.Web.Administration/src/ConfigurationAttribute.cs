// Stand-in for one attribute of an IIS configuration element.
namespace Microsoft.Web.Administration
{
    public sealed class ConfigurationAttribute
    {
        private readonly ConfigurationElement _element;

        internal ConfigurationAttribute(ConfigurationElement element, string name)
        {
            _element = element;
            Name = name;
        }

        public string Name { get; }

        /// <summary>
        /// A string here; IIS gives the schema's typed value.
        /// </summary>
        public object Value
        {
            get { return _element.GetAttributeValue(Name); }
            set { _element.SetAttributeValue(Name, value); }
        }
    }
}
