using System;
using System.Collections.Generic;

namespace SourceCode.MessageBus
{
    /// <summary>
    /// A message that an origin received or that the bus sends: its title, body views and
    /// attachments, and the extended information that names its sender and recipients.
    /// </summary>
    public interface IMessage
    {
        string Title { get; }
        bool IsReply { get; }
        bool HasHtml { get; }
        IEnumerable<IViewInformation> Views { get; }
        IEnumerable<IAttachmentInformation> Attachments { get; }

        /// <summary>
        /// Returns the message's extended information of type T, created with the constructor the
        /// first time it is asked for.
        /// </summary>
        T GetExtendedInformation<T>(Func<T> constructor) where T : MessageExtendedInformation;
    }
}
