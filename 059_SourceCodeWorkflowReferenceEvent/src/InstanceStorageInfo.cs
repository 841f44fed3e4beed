/*
 * Pairs an instance store's name with its runtime type information. Equality, hashing and ToString
 * use the name alone, so two entries with the same name are equal whatever their types.
 */
using System;

namespace SourceCode.Workflow.ReferenceEvent
{
    public class InstanceStorageInfo
    {
        private string _storeName;
        private RuntimeTypeInformation _runtimeTypeInformation;

        public string StoreName
        {
            get { return _storeName; }
        }

        public RuntimeTypeInformation RuntimeTypeInformation
        {
            get { return _runtimeTypeInformation; }
        }

        public InstanceStorageInfo(string storeName, RuntimeTypeInformation runtimeTypeInformation)
        {
            _storeName = storeName;
            _runtimeTypeInformation = runtimeTypeInformation;
        }

        public override int GetHashCode()
        {
            return _storeName.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;

            InstanceStorageInfo instanceInfo = obj as InstanceStorageInfo;
            if (instanceInfo == null) return false;
            // This is an ordinal comparison, and the name must be non-null for both Equals and
            // GetHashCode.
            return _storeName.Equals(instanceInfo._storeName);
        }

        public override string ToString()
        {
            return _storeName;
        }

        public bool InheritsFrom(RuntimeTypeInformation typeInformation)
        {
            Type thisType = this.RuntimeTypeInformation.CreateType();
            Type otherType = typeInformation.CreateType();
        
            // When either type cannot be created, the check passes instead of rejecting.
            if (thisType == null || otherType == null) return true;
            // This type must be assignable to the given one, so a store of a derived type
            // satisfies a base-type requirement.
            return otherType.IsAssignableFrom(thisType);
        }
    }
}
