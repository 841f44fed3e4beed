/*
 * Tests reading a process's stored source file. SelfExtracting builds a file with prefix bytes,
 * then an archive holding one deflated entry, then a trailer giving the archive length.
 * ProcessSourceFile uses the trailer to locate the archive, list its entries and inflate an entry
 * on request. TestProcessSource answers whether a stream holds such a file.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Xunit;

namespace SourceCode.Workflow.Runtime.Management.Tests
{
    /// <summary>
    /// A process's stored source: a self-extracting file whose archive of the project files sits
    /// before a 4-byte little-endian length at its end.
    /// </summary>
    public class ProcessSourceFileTests
    {
        /// <summary>
        /// The layout is prefix bytes, the archive (header fields, name and deflated content), then
        /// the archive length as a four-byte int.
        /// </summary>
        private static byte[] SelfExtracting(string name, string content)
        {
            var deflated = new MemoryStream();
            // leaveOpen is true so the MemoryStream stays usable after disposing the deflate
            // stream flushes its last block.
            using (var deflate = new DeflateStream(deflated, CompressionMode.Compress, true))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(content);
                deflate.Write(bytes, 0, bytes.Length);
            }

            byte[] nameBytes = Encoding.UTF8.GetBytes(name);
            var archive = new MemoryStream();
            var writer = new BinaryWriter(archive);
            writer.Write((byte)4);                          // deflate
            writer.Write((short)1);                         // one entry
            // content.Length counts characters, and it equals the inflated byte count only because
            // the content is ASCII.
            writer.Write(content.Length);                   // size
            writer.Write((int)deflated.Length);             // compressed size
            writer.Write(0x4A210000);                       // DOS time: 2017-01-01
            writer.Write((short)nameBytes.Length);
            // Sixteen zero bytes fill the CRC slot.
            writer.Write(new byte[16]);                     // CRC
            writer.Write(nameBytes);
            writer.Write(deflated.ToArray());

            var file = new MemoryStream();
            file.Write(new byte[] { 0x4D, 0x5A, 0x90, 0x00, 0x03 }, 0, 5);  // the extractor before it
            archive.WriteTo(file);
            // With this length, a reader finds the archive start by counting back from the end:
            // file length minus 4 minus archive length, which is 5 here.
            file.Write(BitConverter.GetBytes((int)archive.Length), 0, 4);
            return file.ToArray();
        }

        [Fact]
        public void TheArchiveIsFoundBehindTheExtractorAndItsDefinitionInflated()
        {
            byte[] source = SelfExtracting("Process.kprx", "<Process Name=\"Leave\" />");

            Assert.True(ProcessSourceFile.TestProcessSource(new MemoryStream(source), true));
            using (var file = new ProcessSourceFile(new MemoryStream(source), true))
            {
                // The offset 5 is the length of the prefix bytes.
                Assert.Equal(5, file.cabOffset);
                ProcessSourceEntry entry = Assert.Single(file.Entries);
                Assert.Equal("Process.kprx", entry.Name);
                Assert.Equal(new DateTime(2017, 1, 1), entry.DateTime);
                using (var reader = new StreamReader(file.GetStream(entry)))
                {
                    Assert.Equal("<Process Name=\"Leave\" />", reader.ReadToEnd());
                }
            }

            // Without the trailer, and for bytes that hold no archive, there is no process source.
            Assert.False(ProcessSourceFile.TestProcessSource(new MemoryStream(source, 0, source.Length - 4), true));
            // Plain text has no trailer giving a valid archive length, so it is rejected.
            Assert.False(ProcessSourceFile.TestProcessSource(new MemoryStream(Encoding.UTF8.GetBytes("PK not a process")), false));
        }
    }
}
