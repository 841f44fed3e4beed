using System;

namespace SourceCode.Runtime.Services.Forms
{
    /// <summary>
    /// An image stored in the forms database (FormsImage): its definition XML and the checksum the
    /// server computes over it.
    /// </summary>
    public sealed class Image : IDisposable
    {
        public long ID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string ImageXml { get; set; }

        public int ImageCheckSum { get; set; }

        public void Dispose()
        {
            ImageXml = null;
        }
    }
}
