using System;
using System.Text;
using System.Xml;

namespace SourceCode.Forms.Client.Email
{
  /// <summary>
  /// An e-mail the forms server sends on a client's behalf. Serialize writes it as the XML that
  /// the SendEmail call carries: the addresses, subject and body, and the attachments under
  /// "files", one "file" element each with its content in base64.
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

    public string Serialize()
    {
      var builder = new StringBuilder();
      using(XmlWriter writer = XmlHelper.CreateXmlWriter(builder))
      {
        writer.WriteStartElement("MailMessage");
        writer.WriteAttributeString("IsBodyHtml", XmlConvert.ToString(IsBodyHtml));
        if(From != null)
          WriteAddresses(writer, "From", new MailAddressCollection { From });
        WriteAddresses(writer, "To", To);
        WriteAddresses(writer, "CC", CC);
        WriteAddresses(writer, "Bcc", Bcc);
        writer.WriteElementString("Subject", Subject ?? String.Empty);
        writer.WriteElementString("Body", Body ?? String.Empty);

        writer.WriteStartElement(MailAttachmentCollection.ITEM_NODE_NAME);
        foreach(var attachment in Attachments)
        {
          writer.WriteStartElement(MailAttachment.ITEM_NODE_NAME);
          writer.WriteAttributeString("FileName", attachment.FileName);
          writer.WriteAttributeString("ContentType", attachment.ContentType.ToString());
          writer.WriteString(Convert.ToBase64String(attachment.Content ?? new byte[0]));
          writer.WriteEndElement();
        }
        writer.WriteEndElement();

        writer.WriteEndElement();
      }
      return builder.ToString();
    }

    private static void WriteAddresses(XmlWriter writer, string name, MailAddressCollection addresses)
    {
      foreach(var address in addresses)
      {
        writer.WriteStartElement(name);
        writer.WriteAttributeString("Address", address.Address);
        if(address.DisplayName != null)
          writer.WriteAttributeString("DisplayName", address.DisplayName);
        writer.WriteEndElement();
      }
    }
  }
}
