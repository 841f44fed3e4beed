using System;

namespace SourceCode.Services.ServiceContracts
{
    /// <summary>
    /// Specifies that the InterfaceType indicates to an XSL styler that the XML Serialization should implement IXmlNamespaceResolver and the node names need to be attributed with the specific XML namespace name for navigation
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface, Inherited = true, AllowMultiple = false)]
    public sealed class NavigationServiceAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SourceCode.Services.ServiceContracts.NavigationServiceAttribute"/> attribute
        /// </summary>
        public NavigationServiceAttribute()
            : base()
        {
        }
    }
}
