using System;
using System.Collections.Generic;

namespace SourceCode.Logging
{
    /// <summary>
    /// This is used internally by Logger, in order to support localization / internalization
    /// </summary>
    public class MessageToken
    {
        public int Index;

        public string Literal;

        /// <summary>
        /// Splits a message into literal text and numbered placeholders, with the message ID and a
        /// space first, so "Disk {0} full" with ID 7 gives "7 ", "Disk ", {0}, " full".
        /// </summary>
        public static MessageToken[] Build(long messageID, string messageString)
        {
            List<MessageToken> messageTokenList = new List<MessageToken>();
            messageTokenList.Add(new MessageToken() { Literal = messageID.ToString() + " " });

            // Do not trim start or end as we need the spaces to still be present.
            // Trim was causing an issue when messages had double spaces.
            int start = 0;
            int index = messageString.IndexOf('{', start);
            while (index >= 0)
            {
                // Two placeholders in a row leave no text between them, so no empty literal is
                // added.
                if (index > start)
                    messageTokenList.Add(new MessageToken() { Literal = messageString.Substring(start, index - start) });
                start = index + 1;
                index = messageString.IndexOf('}', start);
                // A '{' with no '}' after it fails the whole message and does not keep it as
                // literal text.
                if (index == -1)
                    throw new InvalidOperationException("UnclosedToken");

                // The text between the braces must parse as an int, so "{a}" or "{}" throws.
                messageTokenList.Add(new MessageToken() { Index = int.Parse(messageString.Substring(start, index - start)) });
                start = index + 1;
                index = messageString.IndexOf('{', start);
            }
            // Text after the last placeholder is kept, and an empty string yields only the ID
            // token.
            if (start < messageString.Length)
                messageTokenList.Add(new MessageToken() { Literal = messageString.Substring(start) });
            return messageTokenList.ToArray();
        }
    }
}
