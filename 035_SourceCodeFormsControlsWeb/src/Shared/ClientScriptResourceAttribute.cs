namespace SourceCode.Forms.Controls.Web.Shared
{
    using System;

    /// <summary>
    /// Names the client component type of an extender and the embedded script that defines it.
    /// </summary>
    [AttributeUsageAttribute(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ClientScriptResourceAttribute : Attribute
    {
        public ClientScriptResourceAttribute(string componentType, string fullResourceName)
        {
            ComponentType = componentType;
            ResourcePath = fullResourceName;
        }

        public string ComponentType { get; private set; }

        public string ResourcePath { get; private set; }
    }
}
