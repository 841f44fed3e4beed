// Stand-in for the data tools' DataParameter: a parameter whose type is named by a string that
// the provider checks and maps.
using System;

namespace Microsoft.VisualStudio.Data
{
    public abstract class DataParameter
    {
        public string Type
        {
            get { return GetTypeImpl(); }
            set
            {
                if (!IsValidType(value))
                    throw new ArgumentException(value);
                SetTypeImpl(value);
            }
        }

        public abstract object Value { get; set; }

        public virtual bool IsNullable
        {
            get { return GetIsNullableImpl(); }
        }

        public virtual bool IsOptional
        {
            get { return false; }
        }

        public abstract void Parse(string value);

        protected abstract string GetTypeImpl();

        protected abstract void SetTypeImpl(string value);

        protected virtual bool IsValidType(string type)
        {
            return true;
        }

        protected virtual bool GetIsNullableImpl()
        {
            return true;
        }
    }
}
