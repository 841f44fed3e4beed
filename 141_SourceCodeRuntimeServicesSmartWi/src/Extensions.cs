/*
 * Adds an extension method on ComplexType that builds one namespace string from the type's
 * Namespace and Name.
 */
using System;

using SourceCode.ComponentModel;
using SourceCode.PersistableObjects.Dom;

namespace SourceCode.Runtime.Services.SmartWizards
{
    static class Extensions
    {
        public static string CreateNamespace(this ComplexType ct)
        {
            if (ct == null)
            {
                throw new ArgumentNullException(nameof(ct));
            }

            // The parsed Namespace is combined with Name, and the text of that combination is
            // returned.
            var formal = new FormalNamespace(FormalNamespace.Parse(ct.Namespace), ct.Name);

            return formal.ToString();
        }
    }
}
