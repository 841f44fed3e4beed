/*
 * Holds a field value with an optional name and display name; the one-argument constructor leaves
 * both names null.
 */
namespace SourceCode.Runtime.Services.WebDesigner
{
    public class SmartObjectFieldPart
    {
        public string Value { get; set; }
        public string DisplayName { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Note the argument order: the name comes before the display name.
        /// </summary>
        public SmartObjectFieldPart(string value, string name, string displayname)
        {
            Value = value;
            DisplayName = displayname;
            Name = name;
        }

        public SmartObjectFieldPart(string value)
        {
            Value = value;
        }
    }
}
