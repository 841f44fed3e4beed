/*
 * Checks whether any element in a service element collection has exactly the given name, compared
 * ordinally and case-sensitively.
 */
using System.Linq;
using SourceCode.SmartObjects.Client;

namespace SourceCode.Workflow.Design.Common.Extensions
{
    public static class ServiceElementsExtensions
    {
        public static bool ContainsKey(this ServiceElementCollection collection, string key)
        {
            return collection.Cast<ServiceElement>().Any(ele => ele.Name == key);
        }
    }
}
