using System;

namespace SourceCode.Azure.ActiveDirectory.Models
{
    /// <summary>
    /// A property of a user or group: the key callers search and read it under, the name of the
    /// directory model property it comes from, and the Graph property name that filters use (null
    /// where it cannot be filtered on).
    /// </summary>
    public class AADProperty
    {
        public AADProperty(string propertyKey, string modelPropertyName, string graphPropertyName)
        {
            PropertyKey = propertyKey;
            ModelPropertyName = modelPropertyName;
            GraphPropertyName = graphPropertyName;
            PropertyType = typeof(string);
        }

        public string PropertyKey { get; private set; }

        public string ModelPropertyName { get; private set; }

        public string GraphPropertyName { get; private set; }

        public Type PropertyType { get; set; }
    }
}
