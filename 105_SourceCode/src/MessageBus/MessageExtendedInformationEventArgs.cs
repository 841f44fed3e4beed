/*
 * Event data carrying one MessageExtendedInformation, set once through the constructor; handlers
 * cannot change it because its setter is private.
 */
using System;

namespace SourceCode.MessageBus
{
    public class MessageExtendedInformationEventArgs : EventArgs
    {
        public MessageExtendedInformationEventArgs(MessageExtendedInformation messageExtendedInformation)
        {
            MessageExtendedInformation = messageExtendedInformation;
        }

        public MessageExtendedInformation MessageExtendedInformation { get; private set; }
    }
}
