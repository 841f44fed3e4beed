/*
 * Round-trips an e-mail through XML. Serialize writes one element per address, named after its
 * field, then Subject, Body and the attachments; Deserialize rebuilds a message from those bytes.
 * The three address collections and Attachments are created once in the constructor, and only
 * their contents change after that.
 */
using System;
using System.Text;
using System.Xml;

namespace SourceCode.Forms.Client.Email
{
  /// <summary>
  /// An e-mail the forms server sends on a client's behalf. Serialize writes it as the XML that
  /// the SendEmail call carries, as UTF-8 bytes: the addresses, subject and body, and the
  /// attachments under "files", one "file" element each with its content in base64. The forms
  /// server reads it back with Deserialize.
  /// </summary>
  internal class MailMessage
  {
    public MailMessage()
    {
      To = new MailAddressCollection();
      CC = new MailAddressCollection();
      Bcc = new MailAddressCollection();
      Attachments = new MailAttachmentCollection();
    }

    public MailAddress From { get; set; }
    public MailAddressCollection To { get; private set; }
    public MailAddressCollection CC { get; private set; }
    public MailAddressCollection Bcc { get; private set; }
    public string Subject { get; set; }
    public string Body { get; set; }
    public bool IsBodyHtml { get; set; }
    public MailAttachmentCollection Attachments { get; private set; }

    public byte[] Serialize()
    {
      var builder = new StringBuilder();
      // The writer is disposed before builder.ToString() below, so all pending output has been
      // flushed into the builder.
      using(XmlWriter writer = XmlHelper.CreateXmlWriter(builder))
      {
        writer.WriteStartElement("MailMessage");
        // XmlConvert writes "true" or "false", which Deserialize reads back with
        // XmlConvert.ToBoolean.
        writer.WriteAttributeString("IsBodyHtml", XmlConvert.ToString(IsBodyHtml));
        // A null sender writes no From element; otherwise the single address is wrapped in a
        // collection and written like the others.
        if(From != null)
          WriteAddresses(writer, "From", new MailAddressCollection { From });
        WriteAddresses(writer, "To", To);
        WriteAddresses(writer, "CC", CC);
        WriteAddresses(writer, "Bcc", Bcc);
        // A null subject or body is written empty, so it comes back as an empty string, not null.
        writer.WriteElementString("Subject", Subject ?? String.Empty);
        writer.WriteElementString("Body", Body ?? String.Empty);

        writer.WriteStartElement(MailAttachmentCollection.ITEM_NODE_NAME);
        foreach(var attachment in Attachments)
        {
          writer.WriteStartElement(MailAttachment.ITEM_NODE_NAME);
          writer.WriteAttributeString("FileName", attachment.FileName);
          writer.WriteAttributeString("ContentType", attachment.ContentType.ToString());
          // Null content is written as no data; bytes 01 02 03 become "AQID".
          writer.WriteString(Convert.ToBase64String(attachment.Content ?? new byte[0]));
          writer.WriteEndElement();
        }
        writer.WriteEndElement();

        writer.WriteEndElement();
      }
      return Encoding.UTF8.GetBytes(builder.ToString());
    }

    public static MailMessage Deserialize(byte[] data)
    {
      var message = new MailMessage();
      var root = new XmlDocument();
      root.LoadXml(Encoding.UTF8.GetString(data));
      var element = root.DocumentElement;
      // Throws when the attribute is missing or is not an XML boolean.
      message.IsBodyHtml = XmlConvert.ToBoolean(element.GetAttribute("IsBodyHtml"));
      // Repeated To, CC or Bcc elements accumulate in document order, a later From replaces an
      // earlier one, and unknown names are ignored.
      foreach(XmlElement child in element.ChildNodes)
      {
        // HasAttribute keeps an absent display name null, matching WriteAddresses, which omits it
        // when null.
        var address = new MailAddress(child.GetAttribute("Address"), child.HasAttribute("DisplayName") ? child.GetAttribute("DisplayName") : null);
        switch(child.Name)
        {
          case "From": message.From = address; break;
          case "To": message.To.Add(address); break;
          case "CC": message.CC.Add(address); break;
          case "Bcc": message.Bcc.Add(address); break;
          case "Subject": message.Subject = child.InnerText; break;
          case "Body": message.Body = child.InnerText; break;
        }
      }
      // Searches the whole tree for attachment elements, in document order.
      foreach(XmlElement file in element.GetElementsByTagName(MailAttachment.ITEM_NODE_NAME))
        message.Attachments.Add(new MailAttachment(Convert.FromBase64String(file.InnerText), file.GetAttribute("FileName"), file.GetAttribute("ContentType")));
      return message;
    }

    private static void WriteAddresses(XmlWriter writer, string name, MailAddressCollection addresses)
    {
      foreach(var address in addresses)
      {
        writer.WriteStartElement(name);
        writer.WriteAttributeString("Address", address.Address);
        // Only a null display name is omitted; an empty one is written and restored as empty.
        if(address.DisplayName != null)
          writer.WriteAttributeString("DisplayName", address.DisplayName);
        writer.WriteEndElement();
      }
    }
  }
}
