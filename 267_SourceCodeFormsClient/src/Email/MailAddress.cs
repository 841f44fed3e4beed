/*
 * Holds one e-mail address and an optional display name. Both values are written to and read back
 * from a SerializationInfo under the keys Address and DisplayName, so the object can pass through
 * .NET runtime serialization.
 */
using System;
using System.Runtime.Serialization;

namespace SourceCode.Forms.Client.Email
{
  internal class MailAddress : ISerializable
  {
    public MailAddress()
    {
      Address = null;
      DisplayName = null;
    }

    public MailAddress(string address)
    {
      Address = address;
      DisplayName = null;
    }

    public MailAddress(string address, string displayName)
    {
      Address = address;
      DisplayName = displayName;
    }

    /// <summary>
    /// Reads back the two keys that GetObjectData writes, so a key renamed on only one side breaks
    /// deserialization.
    /// </summary>
    protected MailAddress(SerializationInfo info, StreamingContext context)
    {
      Address = info.GetString("Address");
      DisplayName = info.GetString("DisplayName");
    }

    public string Address { get; set; }
    public string DisplayName { get; set; }

    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      if(info == null)
        throw new ArgumentNullException("info");

      info.AddValue("Address", Address);
      info.AddValue("DisplayName", DisplayName);
    }
  }
}
