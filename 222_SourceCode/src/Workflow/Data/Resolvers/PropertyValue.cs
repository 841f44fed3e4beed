/*
 * Pairs a property name with its PropertyType; SmartObjectPropertyFieldPartResolver returns it as
 * its resolved value.
 */
using SourceCode.SmartObjects.Client;

namespace SourceCode.Workflow.Data.Resolvers
{
    internal sealed class PropertyValue
    {
        public PropertyValue()
        {
        }

        public string Name { get; set; }

        public PropertyType Type { get; set; }
    }
}
