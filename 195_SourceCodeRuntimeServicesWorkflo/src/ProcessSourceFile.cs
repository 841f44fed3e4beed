using SourceCode.IO;
using System;
using System.Collections.Generic;

namespace SourceCode.Runtime.Services.Workflow
{
    // Inside the namespace, so that IO names System.IO rather than SourceCode.IO.
    using IO = System.IO;

    /// <summary>
    /// Supports the managing and maintenance of a zip archive
    /// </summary>
    internal class ProcessSourceFile : IDisposable
    {
        #region Members
        private List<ProcessSourceEntry> zipEntries;
        private ProcessSourceReader thisReader;
        private IO.Stream baseStream;
        internal long cabOffset = 0;
        #endregion

        /// <summary>
        /// Returns the pass/fail result of evaluating a stream is a legitimate processsource file
        /// </summary>
        internal static bool TestProcessSource(IO.Stream stream, bool isSelfExtracting)
        {
            // Any exception while reading means the stream is not a process source file, so this
            // returns false rather than throwing.
            try
            {
                if (isSelfExtracting)
                {
                    //So most self-extracting zips won't open, unless we uncab it.
                    Int32 i = 0;
                    // In the self-extracting layout, the last four bytes hold the little-endian
                    // length of the embedded archive, which sits just before them. A length of
                    // 1000 means bytes Length-1004 to Length-5.
                    stream.Seek(-4, IO.SeekOrigin.End);
                    i = ReadLeInt32(stream);
                    byte[] zipBytes = new byte[i];
                    stream.Seek(-(i + 4), IO.SeekOrigin.End);
                    stream.Read(zipBytes, 0, i);

                    using (IO.MemoryStream zipStream = new IO.MemoryStream(zipBytes))
                    using (ProcessSourceFile pf = new ProcessSourceFile(zipStream))
                    {
						return pf.Entries.Count > 0;
                       
                    }
                }
                else
                {
                    // Disposing pf also closes the caller's stream.
                    using (ProcessSourceFile pf = new ProcessSourceFile(stream))
                    {
						return pf.Entries.Count > 0;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        internal static Int32 ReadLeInt32(IO.Stream baseStream)
        {
            // The low half is read first. The ushort casts stop the low half from sign-extending
            // over the high bits. Bytes E8 03 00 00 give 1000.
            return (ushort)ReadLeInt16(baseStream) | ((ushort)ReadLeInt16(baseStream) << 16);
        }

        internal static byte ReadLeByte(IO.Stream baseStream)
        {
            return (byte)baseStream.ReadByte();
        }

        internal static Int16 ReadLeInt16(IO.Stream baseStream)
        {
            return (Int16)(ReadLeByte(baseStream) | ReadLeByte(baseStream) << 8);
        }

        /// <summary>
        /// Finds uncabs a self extracting zip, then instantiates a regular Process Source file
        /// </summary>
        public ProcessSourceFile(IO.Stream stream, bool findOffset)
        {
            // cabOffset is where the embedded archive starts, for example 5000 - (1000 + 4) =
            // 3996. Without findOffset it stays 0.
            if (findOffset)
            {
                Int32 i = 0;
                stream.Seek(-4, IO.SeekOrigin.End);
                i = ReadLeInt32(stream);
                cabOffset = stream.Length - (i + 4);
            }

            baseStream = stream;
            thisReader = new ProcessSourceReader(baseStream, this);
            zipEntries = thisReader.GetAllEntries();
        }

        /// <summary>
        /// Reads a Process Source file.
        /// </summary>
        /// <param name="stream">The Process Source stream.</param>
        public ProcessSourceFile(IO.Stream stream)
        {
            // the preemptive loaded ZipFile would be overriden
            if (baseStream != null)
                baseStream.Close();

            baseStream = stream;
            thisReader = new ProcessSourceReader(baseStream, this);
            zipEntries = thisReader.GetAllEntries();
        }

        /// <summary>
        /// Opens the process source zipEntry for reading.
        /// </summary>
        /// <param name="entry">ProcessSource entry to open</param>
        /// <returns>An IO.Stream for the process source file</returns>
        public IO.Stream GetStream(ProcessSourceEntry entry)
        {
            // The window limits reads to this entry's compressed bytes. Passing leaveOpen true
            // keeps the shared base stream open when the returned stream is disposed.
            WindowStream bareStream = new WindowStream(baseStream, entry.Offset, entry.CompressedSize);
            if (thisReader.IsDeflate)
                return new IO.Compression.DeflateStream(bareStream, IO.Compression.CompressionMode.Decompress, true);
            else
                return new IO.Compression.GZipStream(bareStream, IO.Compression.CompressionMode.Decompress, true);
        }

        /// <summary>
        /// Closes the base stream.
        /// </summary>
        public void Close()
        {
            if (baseStream != null)
                baseStream.Close();
        }

        public List<ProcessSourceEntry> Entries { get { return zipEntries; } }

        public void Dispose()
        {
            Close();
            baseStream = null;
            // Entries returns this same list, so any reference obtained earlier becomes empty too.
            zipEntries.Clear();
        }
    }
}
