/*
 * Holds one named value, which the constructor sets and either property can change later.
 */
namespace SourceCode.Runtime.Services.WebDesigner
{
    public class Variable
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public Variable(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
