/*
 * Keeps a list of MailAddress items that survives runtime serialization, stored as a Count value
 * plus one entry per item keyed by its position. It also splits a delimited string into separate
 * addresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SourceCode.Forms.Client.Email
{
  internal class MailAddressCollection : List<MailAddress>, ISerializable
  {
    public MailAddressCollection()
    { }

    protected MailAddressCollection(SerializationInfo info, StreamingContext context)
    {
      int count = info.GetInt32("Count");
      Type addressType = typeof(MailAddress);

      for(int i = 0; i < count; i++)
      {
        Add((MailAddress)info.GetValue(i.ToString(), addressType));
      }
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      if(info == null)
        throw new System.ArgumentNullException("info");

      info.AddValue("Count", this.Count());

      int index = 0;
      foreach(var address in this)
      {
        info.AddValue(index.ToString(), address);
        index++;
      }
    }

    public void Add(string addresses)
    {
      var arrayOfAddresses = addresses.Replace(",", ";").Split(new char[] { ';' });

      foreach(var address in arrayOfAddresses)
      {
        this.Add(new MailAddress(address));
      }
    }
  }
}
