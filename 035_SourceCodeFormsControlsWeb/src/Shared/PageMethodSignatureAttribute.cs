namespace SourceCode.Forms.Controls.Web.Shared
{
    using System;

    /// <summary>
    /// Marks a delegate as the signature of the page method an extender calls: the friendly name
    /// of the call, and the names of the extender properties that hold its service path and method.
    /// </summary>
    [AttributeUsage(AttributeTargets.Delegate)]
    public sealed class PageMethodSignatureAttribute : Attribute
    {
        public PageMethodSignatureAttribute(string friendlyName, string servicePathProperty, string serviceMethodProperty)
        {
            FriendlyName = friendlyName;
            ServicePathProperty = servicePathProperty;
            ServiceMethodProperty = serviceMethodProperty;
        }

        public string FriendlyName { get; private set; }

        public string ServicePathProperty { get; private set; }

        public string ServiceMethodProperty { get; private set; }
    }
}
