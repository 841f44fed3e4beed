using System;

namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Allowed once per class and not inherited by derived classes. InterfaceType is stored as
    /// given.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ServiceInterfaceTypeAttribute : Attribute
    {
        public Type InterfaceType { get; private set; }

        public ServiceInterfaceTypeAttribute(Type type)
        {
            InterfaceType = type;
        }
    }
}
