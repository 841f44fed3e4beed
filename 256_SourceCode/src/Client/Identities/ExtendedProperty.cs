/*
 * Holds a named extended property whose value is kept as its ToString text, with null staying
 * null.
 */
namespace SourceCode.Client.Identities
{
    internal class ExtendedProperty : IExtendedProperty
    {
        public string Name { get; private set; }

        public string Value { get; set; }

        public ExtendedProperty(string name, object value)
        {
            this.Name = name;
            this.Value = value == null ? null : value.ToString();
        }
    }
}
