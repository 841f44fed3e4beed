using System;
using System.ComponentModel.Composition;

namespace SourceCode.MessageBus
{
    /// <summary>
    /// Imports the bus itself, which hands a message on to every destination.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter, AllowMultiple = false)]
    public class PrimaryMessageDestinationImportAttribute : ImportAttribute
    {
        public PrimaryMessageDestinationImportAttribute() : base("Primary", typeof(IMessageDestination)) { }
    }
}
