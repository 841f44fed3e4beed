namespace SourceCode.Forms.Controls.Web.Shared
{
    using System;

    /// <summary>
    /// Names the type of control an extender, or its designer, applies to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class TargetControlTypeAttribute : Attribute
    {
        public TargetControlTypeAttribute(Type targetControlType)
        {
            TargetControlType = targetControlType;
        }

        public Type TargetControlType { get; private set; }
    }
}
