using System;
using System.IO;

namespace SourceCode.Workflow.Common.SharePoint.Document.InfoPath
{
    /// <summary>
    /// Writes a file in the encoding an InfoPath file attachment control binds: a fixed header
    /// (signature, header size, version, reserved, file size, file name length), the file name in
    /// UTF-16 with its terminating null, then the file's bytes, all in base64.
    /// </summary>
    public class IPAttachment
    {
        internal static readonly byte[] Signature = { 0xC7, 0x49, 0x46, 0x41 };
        internal const int HeaderSize = 20;

        public string CreateIPAttachment(string fileName, byte[] file)
        {
            byte[] name = System.Text.Encoding.Unicode.GetBytes(fileName + "\0");
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(Signature);
                writer.Write((uint)HeaderSize);
                writer.Write((uint)1);
                writer.Write((uint)0);
                writer.Write((uint)file.Length);
                writer.Write((uint)(fileName.Length + 1));
                writer.Write(name);
                writer.Write(file);
                writer.Flush();
                return Convert.ToBase64String(stream.ToArray());
            }
        }
    }
}
