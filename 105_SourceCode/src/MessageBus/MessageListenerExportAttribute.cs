using System;
using System.ComponentModel.Composition;

namespace SourceCode.MessageBus
{
    /// <summary>
    /// Exports a listener with its priority; listeners get messages from the lowest priority up.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class MessageListenerExportAttribute : ExportAttribute, IMessageListenerMetadata
    {
        public MessageListenerExportAttribute() : base(typeof(IMessageListener)) { }

        public MessageListenerExportAttribute(Type contractType) : base(contractType) { }

        public int Priority { get; set; }
    }
}
