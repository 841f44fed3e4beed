using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace SourceCode.SmartObjects.Services.Endpoints.ODataV4
{
    //
    // Summary:
    //     Represents an object that can tell which properties should be serialized and
    //     which should be ignored.
    public class IgnorableSerializerContractResolver : DefaultContractResolver
    {
        private readonly Dictionary<Type, HashSet<string>> _propertyIgnores = new Dictionary<Type, HashSet<string>>();
        private readonly HashSet<Type> _typeIgnores = new HashSet<Type>();

        /// <summary>
        /// Gets a flag determining whether serialization should take entity type 
        /// and property names to be used in conjunction with isIgnored function.
        /// </summary>
        public bool HasIgnoredTypes
        {
            // Counts property-level ignores only; types ignored as a whole are not reflected here.
            get { return _propertyIgnores.Any(); }
        }

        /// <summary>
        /// Causes serialization to ignore type or type and propertyName 
        /// in conjunction with the IsIgnored function.
        /// </summary>
        /// <param name="type"> The type of the entity to ignore.</param>
        /// <param name="propertyNames">(Optional) property propertyNames to be ignored.</param>
        public void Ignore(Type type, params string[] propertyNames)
        {
            if (propertyNames == null)
            {
                throw new ArgumentNullException("propertyName");
            }

            // An empty name list ignores the whole type; otherwise only the named properties are
            // ignored for that type.
            if (!propertyNames.Any())
            {
                _typeIgnores.Add(type);
            }
            else
            {
                // Names are kept in a set, so repeated calls with the same names leave a single
                // entry.
                if (!_propertyIgnores.ContainsKey(type))
                {
                    _propertyIgnores[type] = new HashSet<string>();
                }
                foreach (var propertyName in propertyNames)
                {
                    _propertyIgnores[type].Add(propertyName);
                }
            }
        }

        /// <summary>
        /// A custom Json.Net function that determines whether entity or property 
        /// should be ignored and excluded from serialization.
        /// </summary>
        /// <param name="type">(Optional) The type of the entity.</param>
        /// <param name="propertyName">(Optional) Property propertyName being serialized.</param>
        /// <returns> True/False, whether the specified type/property is being ignored.</returns>
        public bool IsIgnored(Type type, string propertyName)
        {
            if (type == null)
            {
                return false;
            }

            // A whole-type ignore applies only when no property name is given, which is how
            // CreateProperty checks the property's own type.
            if (string.IsNullOrEmpty(propertyName) && _typeIgnores.Contains(type))
            {
                return true;
            }

            if (!_propertyIgnores.ContainsKey(type))
            {
                return false;
            }

            // A null property name reaches this lookup only when the type is not ignored as a
            // whole; it then returns false unless null was itself added.
            return _propertyIgnores[type].Contains(propertyName);
        }

        //
        // Summary:
        //     Creates a Newtonsoft.Json.Serialization.JsonProperty for the given Newtonsoft.Json.Serialization.JsonProperty.
        //
        // Parameters:
        //   member:
        //     The member to create a Newtonsoft.Json.Serialization.JsonProperty for.
        //
        //   memberSerialization:
        //     The member's parent Newtonsoft.Json.MemberSerialization.
        //
        // Returns:
        //     A created Newtonsoft.Json.Serialization.JsonProperty for the given Newtonsoft.Json.Serialization.JsonProperty.
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var jsonProperty = base.CreateProperty(member, memberSerialization);
            // Skipped when either the property's type is ignored as a whole or the property name
            // is ignored on its declaring type.
            if (IsIgnored(jsonProperty.PropertyType, null) || IsIgnored(jsonProperty.DeclaringType, jsonProperty.PropertyName))
            {
                // The property stays in the contract but is never written out.
                jsonProperty.ShouldSerialize = instance => false;
            }

            return jsonProperty;
        }
    }
}
