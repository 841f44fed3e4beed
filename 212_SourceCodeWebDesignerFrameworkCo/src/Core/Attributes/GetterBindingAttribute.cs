using System;

namespace SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes
{
    /// <summary>
    /// Adds a getter that reads TargetProperty of the object that ReferenceProperty points to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = true)]
    public sealed class GetterBindingAttribute : Attribute
    {
        public GetterBindingAttribute(string referenceProperty, string targetProperty, TypeScriptTypes type, string getterName)
        {
            ReferenceProperty = referenceProperty;
            TargetProperty = targetProperty;
            Type = type;
            GetterName = getterName;
        }

        public string ReferenceProperty { get; }

        public string TargetProperty { get; }

        public TypeScriptTypes Type { get; }

        /// <summary>
        /// Null gives the getter the name of the target property.
        /// </summary>
        public string GetterName { get; }

        public bool IsPropertyReference { get; set; }

        public bool TypeScriptOptional { get; set; } = true;

        public bool TypeScriptSetter { get; set; }
    }
}
