using System;
using System.Collections.Generic;
using System.Text;

namespace SourceCode.Hosting.Client.BaseAPI
{
    /// <summary>
    /// Wire format for discovery packets: a 4-byte command, a 4-byte byte count, then that many
    /// UTF-8 bytes of message, with integers in the machine's byte order.
    /// </summary>
    public class DiscoveryData
    {
        private List<string> messageItems;
        private string message;
        private DiscoveryCommand discoveryCommand;
        /// <summary>
        /// Initialized a new instance of the DiscoveyData object using a byte array.
        /// </summary>
        /// <param name="data">The data that was sent.</param>
        public DiscoveryData(byte[] data)
        {
            this.messageItems = new List<string>();

            // Fewer than 8 bytes cannot hold the command and length header, so the packet is read
            // as a Null command with no message.
            if (data != null && data.Length < 8)
            {
                this.discoveryCommand = DiscoveryCommand.Null;
                this.message = null;
                return;
            }

            // The command is cast from the raw integer without checking it against the enum, so an
            // unknown value passes through unchanged.
            this.discoveryCommand = (DiscoveryCommand)BitConverter.ToInt32(data, 0);
            int length = BitConverter.ToInt32(data, 4);

            // A declared length larger than the bytes after the header marks the packet as Null.
            // For example, 20 bytes of data allow a length of at most 12.
            if (length > data.Length - 8)
            {
                this.discoveryCommand = DiscoveryCommand.Null;
                this.message = null;
            }
            else if (length > 0)
                this.message = Encoding.UTF8.GetString(data, 8, length);
            else
                this.message = null;
        }

        /// <summary>
        /// Initializes a new instance of the DiscoveryData
        /// </summary>
        public DiscoveryData()
        {
            this.discoveryCommand = DiscoveryCommand.Null;
            this.messageItems = new List<string>();
        }

        /// <summary>
        /// Returns a byte array.
        /// </summary>
        /// <returns></returns>
        public byte[] ToByte()
        {
            List<byte> results = new List<byte>();

            // Output is 8 header bytes plus the message bytes. For example, the message "ab" gives
            // 4 + 4 + 2 = 10 bytes.
            results.AddRange(BitConverter.GetBytes((int)this.discoveryCommand));

            if (this.message != null)
            {
                // The length is a UTF-8 byte count, not a character count, so it matches what the
                // constructor reads back.
                results.AddRange(BitConverter.GetBytes(Encoding.UTF8.GetByteCount(this.message)));
            }
            else
                results.AddRange(BitConverter.GetBytes((int)0));

            if (this.message != null)
            {
                results.AddRange(Encoding.UTF8.GetBytes(this.message));
            }

            return results.ToArray();
        }

        /// <summary>
        /// Each added item rebuilds Message, so Message always reflects all items added since the
        /// last clear.
        /// </summary>
        public void AddMessageItem(string messageItem)
        {
            this.messageItems.Add(messageItem);
            this.BuildMessage();
        }
        
        /// <summary>
        /// Items are recovered by splitting Message on '|', so an item that itself contains '|'
        /// comes back as more than one item.
        /// </summary>
        public string GetMessageItem(int index)
        {
            return this.message.Split(new Char[]{'|'})[index];
        }

        /// <summary>
        /// This builds the actual string used for the Message property. This is only needed when 
        /// message items have been added.
        /// </summary>
        public void BuildMessage()
        {
            string tmpMessage = "";

            foreach (string item in this.messageItems)
            {
                tmpMessage += item + "|";

            }

            // With no items Message keeps its earlier value. Otherwise the trailing separator is
            // dropped, so "a|b|" becomes "a|b".
            if(!string.IsNullOrEmpty(tmpMessage))
                this.message = tmpMessage.Substring(0, tmpMessage.LastIndexOf('|'));
        }

        /// <summary>
        /// Clears the current message.
        /// </summary>
        public void ClearMessage()
        {
            this.messageItems.Clear();
            // The message becomes empty rather than null, so ToByte still writes a zero length for
            // it.
            this.message = "";
        }

        /// <summary>
        /// The command that accompanies the data
        /// </summary>
        public DiscoveryCommand Command
        {
            get
            {
                return this.discoveryCommand;
            }
            set
            {
                this.discoveryCommand = value;
            }
        }

        /// <summary>
        /// The message that is being sent.
        /// </summary>
        public string Message
        {
            get
            {
                return this.message;
            }
            set
            {
                this.message = value;
            }
        }
    }
}
