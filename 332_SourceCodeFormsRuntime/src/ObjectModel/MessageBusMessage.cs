/*
 * Adapts a MailMessage to IMessage. The constructor first builds the extended information and then
 * the body view. The extended information holds one address set for the sender and one per
 * recipient, covering To, then CC, then Bcc. Attachments are wrapped lazily on each enumeration of
 * the Attachments property. The title and HTML flag are read through from the mail message.
 * GetExtendedInformation hands back the instance built in the constructor rather than creating
 * one.
 */
using System;
using System.Collections.Generic;
using SourceCode.Forms.Client.Email;
using SourceCode.MessageBus;

namespace SourceCode.Forms.Runtime.ObjectModel
{
    internal class MessageBusMessage : IMessage, IDisposable
    {
        private readonly MailMessage _mailMessage;
        private MessageExtendedInformation _extendedInformation;
        private IViewInformation _viewInformation;

        public MessageBusMessage(MailMessage mailMessage)
        {
            _mailMessage = mailMessage;
            LoadMessageExtendedInformation();
            LoadViewInformation();
        }

        private void LoadMessageExtendedInformation()
        {
            _extendedInformation = new MessageExtendedInformation();
            // Options must be set before Initialize below, which receives this already-configured
            // instance.
            _extendedInformation.Options = MessageOption.LegacyCompatible;

            // The sender goes through the single-address overload, yielding one collection with
            // neither copy flag set.
            AlternativeCollection sender = FromMailAddress(_mailMessage.From);

            List<AlternativeCollection> recipients = new List<AlternativeCollection>();
            // Recipient order is fixed: To entries first, then CC entries flagged as carbon copy,
            // then Bcc entries flagged as blind carbon copy.
            recipients.AddRange(FromMailAddress(_mailMessage.To));
            recipients.AddRange(FromMailAddress(_mailMessage.CC, true));
            recipients.AddRange(FromMailAddress(_mailMessage.Bcc, false, true));

            // Passes this message along with the sender and all recipients as one array; an empty
            // To, CC and Bcc yields an empty array.
            _extendedInformation.Initialize(this, sender, recipients.ToArray());
        }

        private void LoadViewInformation()
        {
            _viewInformation = new MessageBusBody(_mailMessage.Body, _mailMessage.IsBodyHtml, this);
        }

        /// <summary>
        /// Builds one collection per address, all with the same copy flags, preserving the address
        /// order of the input.
        /// </summary>
        private List<AlternativeCollection> FromMailAddress(MailAddressCollection addresses, bool isCarbonCopy = false, bool isBlindCarbonCopy = false)
        {
            var result = new List<AlternativeCollection>();

            foreach (var mailAddress in addresses)
            {
                result.Add(FromMailAddress(mailAddress, isCarbonCopy, isBlindCarbonCopy));
            }

            return result;
        }

        private AlternativeCollection FromMailAddress(MailAddress address, bool isCarbonCopy = false, bool isBlindCarbonCopy = false)
        {
            AlternativeCollection alternativeCollection = new AlternativeCollection
            {
                IsCarbonCopy = isCarbonCopy,
                IsBlindCarbonCopy = isBlindCarbonCopy
            };

            // Each collection holds a single "Email" entry with the bare address string; display
            // names are not carried over.
            alternativeCollection.Add("Email", address.Address);

            return alternativeCollection;
        }

        public IEnumerable<IAttachmentInformation> Attachments
        {
            get
            {
                // Runs only when enumerated, and each enumeration creates fresh wrappers that
                // point back to this message as their source.
                foreach (var attachment in _mailMessage.Attachments)
                {
                    yield return new MessageBusAttachment(attachment, this);
                }
            }
        }

        public bool HasHtml { get { return _mailMessage.IsBodyHtml; } }

        /// <summary>
        /// Always false; nothing in this adapter tracks replies.
        /// </summary>
        public bool IsReply { get { return false; } }

        public string Title { get { return _mailMessage.Subject; } }

        public IEnumerable<IViewInformation> Views
        {
            get
            {
                // The constructor already loaded the view, so this only rebuilds it if the field
                // has become null.
                if (_viewInformation == null)
                {
                    LoadViewInformation();
                }
                yield return _viewInformation;
            }
        }

        public T GetExtendedInformation<T>(Func<T> constructor) where T : MessageExtendedInformation
        {
            // The constructor argument is never called; the stored instance is cast, so the call
            // succeeds only when that instance is of type T.
            return (T)_extendedInformation;
        }

        public void Dispose()
        {
        }
    }
}
