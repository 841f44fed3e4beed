/*
 * Serializable list of MailAttachment items using the same layout as the address list. It writes a
 * Count value followed by one entry per attachment keyed "0", "1" and so on, and the protected
 * constructor reads them back in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SourceCode.Forms.Client.Email
{
  internal class MailAttachmentCollection : List<MailAttachment>, ISerializable
  {
    public MailAttachmentCollection()
    { }

    protected MailAttachmentCollection(SerializationInfo info, StreamingContext context)
    {
      int count = info.GetInt32("Count");
      Type attachmentType = typeof(MailAttachment);

      for(int i = 0; i < count; i++)
      {
        Add((MailAttachment)info.GetValue(i.ToString(), attachmentType));
      }
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      if(info == null)
        throw new System.ArgumentNullException("info");

      // Count is written first because the deserializing constructor needs it to know how many
      // numbered keys to read.
      info.AddValue("Count", this.Count());

      int index = 0;
      foreach(var address in this)
      {
        info.AddValue(index.ToString(), address);
        index++;
      }
    }

    internal static string ITEM_NODE_NAME = "files";
  }
}
