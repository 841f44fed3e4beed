/*
 * Represents a mail attachment as a file name, a MIME content type and its whole body held in
 * memory as a byte array, whether it was given bytes or a stream. For runtime serialization it
 * stores the content type as its string form and parses that string back into a ContentType when
 * read.
 */
using System;
using System.IO;
using System.Net.Mime;
using System.Runtime.Serialization;

namespace SourceCode.Forms.Client.Email
{
  internal class MailAttachment : ISerializable
  {
    public MailAttachment()
    { }

    public MailAttachment(byte[] content, string fileName, string contentType)
    {
      FileName = fileName;
      Content = content;
      ContentType = new ContentType(contentType);
    }

    public MailAttachment(Stream content, string fileName, string contentType)
    {
      FileName = fileName;
      ContentType = new ContentType(contentType);

      // The stream is copied from its current position to its end into a buffer, so the attachment
      // keeps its own bytes. The caller's stream is not disposed here.
      using(var memoryStream = new MemoryStream())
      {
        content.CopyTo(memoryStream);
        Content = memoryStream.ToArray();
      }
    }

    protected MailAttachment(SerializationInfo info, StreamingContext context)
    {
      FileName = info.GetString("FileName");
      Content = (byte[])info.GetValue("Content", typeof(byte[]));
      ContentType = new ContentType(info.GetString("ContentType"));
    }

    public string FileName { get; set; }
    public byte[] Content { get; set; }
    public ContentType ContentType { get; set; }


    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
      if(info == null)
        throw new ArgumentNullException("info");

      info.AddValue("FileName", FileName);
      info.AddValue("Content", Content);
      info.AddValue("ContentType", ContentType.ToString());
    }

    internal static string ITEM_NODE_NAME = "file";
  }
}
