using System;
using System.ComponentModel;

namespace SourceCode.Workflow.Authoring.Environment
{
    /// <summary>
    /// A description read from the resources of a strongly-typed resource class; the resource
    /// name itself is shown when the resources do not hold it.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        private readonly Type _resourceType;
        private readonly string _resourceName;

        public LocalizedDescriptionAttribute(Type resourceType, string resourceName)
            : base(resourceName)
        {
            _resourceType = resourceType;
            _resourceName = resourceName;
        }

        public override string Description
        {
            get { return LocalizedDisplayNameAttribute.GetString(_resourceType, _resourceName); }
        }
    }
}
