using System;

// Stand-in for the managed package framework's attribute naming the type converter a property page shows a property with.
namespace Microsoft.VisualStudio.Project
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class PropertyPageTypeConverterAttribute : Attribute
    {
        public PropertyPageTypeConverterAttribute(Type converterType)
        {
            ConverterType = converterType;
        }

        public Type ConverterType { get; }
    }
}
