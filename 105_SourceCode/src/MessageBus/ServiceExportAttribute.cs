using System;
using System.ComponentModel.Composition;

namespace SourceCode.MessageBus
{
    /// <summary>
    /// Exports a class as the one shared service of the contract type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ServiceExportAttribute : ExportAttribute
    {
        public ServiceExportAttribute(Type contractType) : base(contractType) { }
    }
}
