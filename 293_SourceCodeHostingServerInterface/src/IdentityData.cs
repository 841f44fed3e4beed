/*
 * Identity reference extended with a string-keyed property dictionary and custom serialization.
 * Constructors build it empty, from a cached identity, or from a name, type and optional
 * properties; the copying constructors put the entries into a fresh dictionary, so entries later
 * added to or removed from the source do not show here. Equality adds to the base comparison a
 * check that both dictionaries hold the same keys with equal values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SourceCode.Hosting.Server.Interfaces
{
    [Serializable]
    public class IdentityData : IdentityReference
    {
        private IDictionary<string, object> _properties;

        public IdentityData()
        {
            _properties = new Dictionary<string, object>();
        }

        protected IdentityData(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The deserialized dictionary itself is kept: its entries are filled in only once the
            // whole graph is deserialized.
            IDictionary<string, object> properties = (IDictionary<string, object>)info.GetValue("Properties", typeof(IDictionary<string, object>));

            _properties = properties;
        }

        public IdentityData(ICachedIdentity identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }

            FullyQualifiedName = identity.FullyQualifiedName;
            Type = identity.Type;

            _properties = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> kvp in identity.Properties)
            {
                _properties[kvp.Key] = kvp.Value;
            }
        }

        public IdentityData(FQName fqn, IdentityType type)
            : base(fqn, type)
        {
            _properties = new Dictionary<string, object>();
        }

        /// <summary>
        /// properties must not be null; its entries are copied, so later additions to the caller's
        /// dictionary are not seen.
        /// </summary>
        public IdentityData(FQName fqn, IdentityType type, IDictionary<string, object> properties)
        {
            FullyQualifiedName = fqn;
            Type = type;

            _properties = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> kvp in properties)
            {
                _properties[kvp.Key] = kvp.Value;
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Stored under the name "Properties", which the protected constructor reads back;
            // renaming one side breaks deserialization.
            info.AddValue("Properties", _properties, typeof(IDictionary<string, object>));

            base.GetObjectData(info, context);
        }

        public IDictionary<string, object> Properties
        {
            set { _properties = value; }
            get { return _properties; }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ _properties.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            IdentityData rhs = obj as IdentityData;

            if (rhs != null && base.Equals(obj))
            {
                // Equal counts plus every key of this one found in rhs with an equal value means
                // both hold the same entries; {a:1} against {a:1,b:2} fails here, against {b:1}
                // fails below.
                if (_properties.Count != rhs.Properties.Count)
                {
                    return false;
                }

                foreach (KeyValuePair<string, object> kvp in _properties)
                {
                    object rhsValue;

                    // object.Equals tolerates null values, so two nulls under the same key match.
                    if (!rhs.Properties.TryGetValue(kvp.Key, out rhsValue) || !object.Equals(rhsValue, kvp.Value))
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }
    }
}
