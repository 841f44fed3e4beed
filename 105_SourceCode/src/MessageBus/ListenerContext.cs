using System;
using System.IO;
using System.Linq;
using System.Net.Mime;

namespace SourceCode.MessageBus
{
    /// <summary>
    /// What each listener gets for one received message: the message, the identities its sender
    /// may be, and the error a reply should report.
    /// </summary>
    public class ListenerContext
    {
        private string _firstWord;

        public ListenerContext(MessageReceivedEventArgs e, AlternativeCollection[] candidates)
        {
            ReceivedInformation = e;
            AlternateIdentities = candidates ?? new AlternativeCollection[0];
        }

        public ListenerContext(MessageReceivedEventArgs e)
            : this(e, null)
        {
        }

        public ListenerContext(ListenerContext info)
            : this(info.ReceivedInformation, info.AlternateIdentities)
        {
            Exception = info.Exception;
        }

        public MessageReceivedEventArgs ReceivedInformation { get; private set; }
        public AlternativeCollection[] AlternateIdentities { get; private set; }
        public Exception Exception { get; set; }

        /// <summary>
        /// The first word of the reply: the first non-empty line of the plain text body, or else of
        /// the title.
        /// </summary>
        public string FirstWord
        {
            get
            {
                if (_firstWord == null)
                {
                    string line = null;
                    var view = ReceivedInformation.Message.OpenView(new ContentType("text/plain"));
                    if (view != null)
                    {
                        using (var reader = new StreamReader(view))
                        {
                            while ((line = reader.ReadLine()) != null && line.Trim().Length == 0) { }
                        }
                    }
                    if (line == null)
                        line = ReceivedInformation.Message.Title ?? string.Empty;
                    _firstWord = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? string.Empty;
                }
                return _firstWord;
            }
        }
    }
}
