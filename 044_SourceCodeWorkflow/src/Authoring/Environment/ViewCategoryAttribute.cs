using System;

namespace SourceCode.Workflow.Authoring.Environment
{
    /// <summary>
    /// Marks a class as a category of views that a workflow project can hold.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ViewCategoryAttribute : Attribute
    {
    }
}
