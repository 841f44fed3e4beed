/*
 * Property-level attribute carrying an optional client-side property name; it counts as the
 * default attribute when that name is null or empty, as it is after the parameterless constructor.
 */
namespace SourceCode.Forms.Controls.Web.Shared
{
    using System;

    [AttributeUsageAttribute(AttributeTargets.Property)]
    public sealed class ClientPropertyNameAttribute : Attribute
    {
        private string _propertyName;

        public ClientPropertyNameAttribute() { }

        public ClientPropertyNameAttribute(string propertyName)
        {

            _propertyName = propertyName;
        }

        public string PropertyName
        {
            get
            {
                return _propertyName;
            }
        }

        public override bool IsDefaultAttribute()
        {
            return string.IsNullOrEmpty(PropertyName);
        }
    }
}
