using System;
using System.Linq;

namespace SourceCode.MessageBus
{
    /// <summary>
    /// The sender and recipients of a message, as collections of alternative identities (Email,
    /// Fqn, DisplayName and the like).
    /// </summary>
    public class MessageExtendedInformation
    {
        /// <summary>
        /// Raised each time an instance is initialized, so the bus can resolve its addresses.
        /// </summary>
        public static event EventHandler<MessageExtendedInformationEventArgs> MessageExtendedInformationCreated;

        public IMessage Message { get; private set; }
        public AlternativeCollection FromAddress { get; private set; }
        public AlternativeCollection[] ToAddress { get; private set; }
        public MessageOption Options { get; set; }

        public MessageExtendedInformation()
        {
            FromAddress = new AlternativeCollection();
            ToAddress = new AlternativeCollection[0];
        }

        public virtual void Initialize(IMessage message, AlternativeCollection fromAddress, AlternativeCollection[] toAddress)
        {
            Message = message;
            FromAddress = fromAddress ?? new AlternativeCollection();
            ToAddress = toAddress ?? new AlternativeCollection[0];
            MessageExtendedInformationCreated?.Invoke(this, new MessageExtendedInformationEventArgs(this));
        }

        /// <summary>
        /// The information of a reply: it goes to this sender, from the given address or else from
        /// the first direct recipient.
        /// </summary>
        public MessageExtendedInformation Invert(AlternativeCollection fromAddress = null)
        {
            var from = fromAddress ?? ToAddress.FirstOrDefault(x => !x.IsCarbonCopy && !x.IsBlindCarbonCopy) ?? ToAddress.FirstOrDefault();
            var result = new MessageExtendedInformation { Options = Options };
            result.Initialize(Message, from == null ? new AlternativeCollection() : new AlternativeCollection(from), new[] { new AlternativeCollection(FromAddress) });
            return result;
        }
    }
}
