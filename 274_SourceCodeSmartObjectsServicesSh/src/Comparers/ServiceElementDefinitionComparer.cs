/*
 * Treats two service elements as equal when their names and values match under the supplied
 * comparer, with a null value counted as empty. The hash uses only the name, which stays
 * consistent because equal elements always have equal names.
 */
using System;
using System.Collections.Generic;
using SourceCode.SmartObjects.Authoring;

namespace SourceCode.SmartObjects.Services.SharePoint.Integration.Comparers
{
    /// <summary>
    /// Compares two service elements by name and value with the given string comparer.
    /// </summary>
    public class ServiceElementDefinitionComparer : IEqualityComparer<ServiceElementDefinition>
    {
        private readonly StringComparer _comparer;

        public ServiceElementDefinitionComparer(StringComparer comparer)
        {
            _comparer = comparer;
        }

        public bool Equals(ServiceElementDefinition x, ServiceElementDefinition y)
        {
            // Two nulls are equal; one null against a non-null element is not.
            if (x == null || y == null)
                return x == y;
            return _comparer.Equals(x.Name, y.Name) && _comparer.Equals(x.Value ?? string.Empty, y.Value ?? string.Empty);
        }

        public int GetHashCode(ServiceElementDefinition obj)
        {
            return _comparer.GetHashCode(obj.Name ?? string.Empty);
        }
    }
}
