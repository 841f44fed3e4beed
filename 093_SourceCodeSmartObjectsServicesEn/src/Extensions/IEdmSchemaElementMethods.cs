#region Imports

using Microsoft.OData.Edm;
using System;
using System.Linq;
using System.Reflection;

#endregion Imports

namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4.Extensions
{
    #region Member Classes

    internal static class IEdmSchemaElementMethods
    {
        #region Methods

        /// <summary>
        /// Find return type inside domain model assembly.
        /// </summary>
        /// <param name="schemaElement">The type.</param>
        /// <param name="assembly">assembly</param>
        /// <returns>Return type</returns>
        internal static Type GetResolvedTypeFromAssembly(this IEdmSchemaElement schemaElement, Assembly assembly)
        {
            // Check if the schemaElement is declared the specific assembly
            // we should look for the element in the assembly but this are changed namespace will thrown an error.
            // so we replace the schemaElement namespace declared in the EDM with the assembly name.
            string oldNamespacePrefix = schemaElement.Namespace + ".";
            // The generated types live under the assembly name rather than the EDM namespace. For
            // example "Model.Order" becomes "MyAssembly.Order".
            string newNamespacePrefix = assembly.GetName().Name + ".";
            string originalNameWithNewPrefix = schemaElement.FullName().
           Replace(oldNamespacePrefix, newNamespacePrefix);

            // Get the type.
            var retVal = assembly.GetType(originalNameWithNewPrefix);

            // do a wider search, since key parameters seems to have functions/entityType namespace instead Model.
            if (retVal == null)
            {
                // The fallback matches on the simple name only and takes the first match, so two
                // types with the same name in different namespaces can resolve to the wrong one.
                retVal = assembly.GetTypes().FirstOrDefault(x => x.Name == schemaElement.Name);
            }

            return retVal;
        }

        #endregion Methods
    }

    #endregion Member Classes
}
