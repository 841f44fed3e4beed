/*
 * Pairs an email address with a To, Cc or Bcc kind; the constructor leaves Name unset, and every
 * member is internal.
 */
using System;

namespace SourceCode.SmartObjects.Services.Exchange.Client
{
    public class Recipient
    {
        internal Recipient(string emailAddress, RecipientType type)
        {
            this.Address = emailAddress;
            this.Type = type;
        }

        internal string Name { get; set; }
        internal string Address { get; set; }
        internal RecipientType Type { get; set; }
    }
}
