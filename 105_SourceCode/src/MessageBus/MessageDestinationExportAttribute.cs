/*
 * Putting this attribute on a class exports it through MEF under the IMessageDestination contract
 * type, at most once per class.
 */
using System;
using System.ComponentModel.Composition;

namespace SourceCode.MessageBus
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class MessageDestinationExportAttribute : ExportAttribute
    {
        public MessageDestinationExportAttribute() : base(typeof(IMessageDestination)) { }
    }
}
