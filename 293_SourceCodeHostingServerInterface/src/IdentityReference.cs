using System;
using System.Runtime.Serialization;

namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Names an identity by its fully qualified name and type. GetObjectData and the protected
    /// constructor use the keys "FQN" and "Type".
    /// </summary>
    [Serializable]
    public class IdentityReference : ISerializable
    {
        private FQName _fqn;
        private IdentityType _type;

        public IdentityReference() { }

        public IdentityReference(FQName fqn, IdentityType type)
        {
            _fqn = fqn;
            _type = type;
        }

        protected IdentityReference(SerializationInfo info, StreamingContext context)
        {
            _fqn = (FQName)info.GetValue("FQN", typeof(FQName));
            _type = (IdentityType)info.GetValue("Type", typeof(IdentityType));
        }

        public FQName FullyQualifiedName
        {
            set { _fqn = value; }
            get { return _fqn; }
        }

        public IdentityType Type
        {
            set { _type = value; }
            get { return _type; }
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("FQN", _fqn, typeof(FQName));
            info.AddValue("Type", _type, typeof(IdentityType));
        }

        public override int GetHashCode()
        {
            return (_fqn == null ? 0 : _fqn.GetHashCode()) ^ (int)_type;
        }

        /// <summary>
        /// Equal when the types match and the names match ignoring case.
        /// </summary>
        public override bool Equals(object obj)
        {
            IdentityReference rhs = obj as IdentityReference;

            return rhs != null && _type == rhs.Type && object.Equals(_fqn, rhs.FullyQualifiedName);
        }
    }
}
