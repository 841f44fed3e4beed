using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.MessageBus
{
    /// <summary>
    /// A message with no content of its own that carries the extended information it was built
    /// with, for mail the bus sends rather than receives.
    /// </summary>
    public class AnonymousMessage : IMessage
    {
        private readonly Dictionary<Type, MessageExtendedInformation> _information = new Dictionary<Type, MessageExtendedInformation>();
        private readonly MessageExtendedInformation _extendedInformation;

        public AnonymousMessage(MessageExtendedInformation extendedInformation)
        {
            _extendedInformation = extendedInformation;
            _information[extendedInformation.GetType()] = extendedInformation;
        }

        public string Title { get; set; }
        public bool IsReply { get { return false; } }
        public bool HasHtml { get { return false; } }
        public IEnumerable<IViewInformation> Views { get { return Enumerable.Empty<IViewInformation>(); } }
        public IEnumerable<IAttachmentInformation> Attachments { get { return Enumerable.Empty<IAttachmentInformation>(); } }

        /// <summary>
        /// Another type of information is created once and initialized with the same addresses.
        /// </summary>
        public T GetExtendedInformation<T>(Func<T> constructor) where T : MessageExtendedInformation
        {
            lock (_information)
            {
                MessageExtendedInformation information;
                if (!_information.TryGetValue(typeof(T), out information))
                {
                    information = constructor();
                    information.Initialize(this, _extendedInformation.FromAddress, _extendedInformation.ToAddress);
                    _information[typeof(T)] = information;
                }
                return (T)information;
            }
        }
    }
}
