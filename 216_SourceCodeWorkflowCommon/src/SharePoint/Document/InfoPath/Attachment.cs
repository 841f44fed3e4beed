using System;
using System.IO;

namespace SourceCode.Workflow.Common.SharePoint.Document.InfoPath
{
    /// <summary>
    /// Reads the base64 value of an InfoPath file attachment control (the encoding IPAttachment
    /// writes) back into its file name and bytes.
    /// </summary>
    public class Attachment
    {
        public Attachment(string base64Attachment)
        {
            using (BinaryReader reader = new BinaryReader(new MemoryStream(Convert.FromBase64String(base64Attachment))))
            {
                reader.ReadBytes(16);
                int fileSize = (int)reader.ReadUInt32();
                int nameLength = (int)reader.ReadUInt32();
                FileName = System.Text.Encoding.Unicode.GetString(reader.ReadBytes(nameLength * 2)).TrimEnd('\0');
                File = reader.ReadBytes(fileSize);
            }
        }

        public string FileName { get; private set; }

        public byte[] File { get; private set; }
    }
}
