using System;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Edm;

namespace SourceCode.SmartObjects.Services.Endpoints.OData.Extensions
{
    internal static class IEdmSchemaElementMethods
    {
        /// <summary>
        /// Maps the EDM namespace onto the assembly name. For example, "Model.Customer" in assembly
        /// "Proxy" becomes "Proxy.Customer".
        /// </summary>
        internal static Type GetResolvedTypeFromAssembly(this IEdmSchemaElement schemaElement, Assembly assembly)
        {
            // Get the namespace and assembly name.
            var sourceNamespace = schemaElement.Namespace + ".";
            var targetNamespace = assembly.GetName().Name + ".";

            // Get the full name and replace the namespace.
            var elementName = schemaElement.FullName().Replace(sourceNamespace, targetNamespace);

            // Find element type by full name or just by name.
            var elementType = assembly.GetType(elementName);
            if (elementType is null)
            {
                // Falls back to the first type with the same simple name, in whatever order
                // GetTypes returns them. Returns null when none matches.
                elementType = assembly.GetTypes().FirstOrDefault(x => x.Name == schemaElement.Name);
            }

            return elementType;
        }
    }
}
