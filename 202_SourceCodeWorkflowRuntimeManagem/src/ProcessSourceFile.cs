/*
 * Reads a packed archive of named, compressed entries from a stream and hands out decompressing
 * streams over individual entries. ProcessSourceFile builds a ProcessSourceReader over the stream
 * and lists all entries once, in its constructor; GetStream later reads one entry by its Offset
 * and CompressedSize, using Deflate or GZip as the reader reports. In a self-extracting stream the
 * archive sits at the end, and the stream's last four bytes give its length as a little-endian
 * integer. ProcessSourceEntry holds each entry's metadata, with its timestamp packed in DOS
 * format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;


namespace SourceCode.Workflow.Runtime.Management
{
    #region ProcessSourceFile
    internal class ProcessSourceFile : IDisposable
    {
        private List<ProcessSourceEntry> zipEntries;
        private ProcessSourceReader thisReader;
        private Stream baseStream;
        internal long cabOffset;

        /// <summary>
        /// Reports whether the stream holds at least one entry. Any exception, such as a bad
        /// trailer length or a read failure, makes it return false.
        /// </summary>
        internal static bool TestProcessSource(Stream stream, bool isSelfExtracting)
        {
            try
            {
                if (isSelfExtracting)
                {
                    int cabLength = 0;
                    stream.Seek(-4, SeekOrigin.End);
                    cabLength = ReadLeInt32(stream);

                    byte[] cabBytes = new byte[cabLength];
                    stream.Seek(-(cabLength + 4), SeekOrigin.End);
                    stream.Read(cabBytes, 0, cabLength);

                    // Only the trailing archive bytes are wrapped, so offsets the reader finds
                    // count from the start of the archive, not the start of the whole stream.
                    using (MemoryStream updatesStream = new MemoryStream(cabBytes))
                    {
                        using (ProcessSourceFile psSourceFile = new ProcessSourceFile(updatesStream))
                        {
                            return psSourceFile.Entries.Count > 0;
                        }
                    }
                }

                // Disposing this instance closes the caller's stream, because Dispose closes the
                // base stream.
                using (ProcessSourceFile psSourceFile = new ProcessSourceFile(stream))
                {
                    return psSourceFile.Entries.Count > 0;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the low 16 bits first, then the high 16 bits. The ushort casts stop a negative low
        /// half from sign-extending over the high half. For example, bytes 10 00 00 00 give 16.
        /// </summary>
        internal static int ReadLeInt32(Stream baseStream)
        {
            return ((ushort)ReadLeInt16(baseStream) | ((ushort)ReadLeInt16(baseStream) << 16));
        }

        internal static byte ReadLeByte(Stream baseStream)
        {
            return (byte)(baseStream.ReadByte());
        }

        internal static short ReadLeInt16(Stream baseStream)
        {
            return (short)(ReadLeByte(baseStream) | ReadLeByte(baseStream) << 8);
        }

        /// <summary>
        /// With findOffset, the archive's start is worked out from the trailer before the reader is
        /// built, so cabOffset is already set when the reader is given this instance.
        /// </summary>
        public ProcessSourceFile(Stream stream, bool findOffset)

        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            if (findOffset)
            {
                int cabLength = 0;
                stream.Seek(-4, SeekOrigin.End);
                cabLength = ReadLeInt32(stream);
                // For example, a 1000-byte stream whose trailer holds 200 gives an offset of 1000
                // - 204 = 796.
                cabOffset = (stream.Length - (cabLength + 4));
            }

            baseStream = stream;
            thisReader = new ProcessSourceReader(baseStream, this);
            zipEntries = thisReader.GetAllEntries();
        }

        public ProcessSourceFile(Stream stream)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            baseStream = stream;
            thisReader = new ProcessSourceReader(baseStream, this);
            zipEntries = thisReader.GetAllEntries();

        }

        public Stream GetStream(ProcessSourceEntry entry)
        {
            //Create a window onto the stream (so no other reads/writes occur on the base stream whilst we read this stream
            SourceCode.IO.WindowStream workEntryStream = new SourceCode.IO.WindowStream(baseStream, entry.Offset, entry.CompressedSize);

            //Return the appropriate stream
            if (thisReader.IsDeflate)
            {
                // The last argument leaves the window stream open when the decompressor is
                // disposed.
                return new DeflateStream(workEntryStream, CompressionMode.Decompress, true);
            }

            return new GZipStream(workEntryStream, CompressionMode.Decompress, true);
        }

        public void Close()
        {
            if (baseStream != null)
                baseStream.Close();
        }

        public List<ProcessSourceEntry> Entries
        {
            get { return zipEntries; }
        }

        #region IDisposable Members
        /// <summary>
        /// Dispose also empties the list that Entries returns, so callers that hold that list see
        /// it empty afterwards. Calling it twice is harmless, because Close skips a null stream.
        /// </summary>
        public void Dispose()
        {
            this.Close();
            this.baseStream = null;
            this.zipEntries.Clear();
        }
        #endregion
    }
    #endregion

    #region ProcessSourceEntry
    internal class ProcessSourceEntry
    {
        private int size;
        private int compressedSize;
        private int dosTime;
        private short nameLength;
        private byte[] crc;
        private string name;
        private long offset;

        /// <summary>
        /// Name must be non-empty here, because an empty name is ignored and leaves the field null.
        /// </summary>
        public ProcessSourceEntry(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException();
            }

            DateTime = DateTime.Now;
            Name = name;
            size = 0;
            compressedSize = 0;
            crc = new byte[16];
        }

        public int DosTime { get { return dosTime; } set { dosTime = value; } }
        public short NameLength { get { return nameLength; } }
        public long Offset
        {
            get { return offset; }
            set { offset = value; }
        }
  
        public DateTime DateTime
        {
            get
            {
                // Bits 0-4 hold seconds divided by two, bits 5-10 minutes, bits 11-15 hours, bits
                // 16-20 day, bits 21-24 month and bits 25-31 years after 1980. A packed value with
                // a zero day or month throws when the DateTime is built.
                int sec = 2 * (dosTime & 0x1f);
                int min = (dosTime >> 5) & 0x3F;
                int hrs = (dosTime >> 11) & 0x1f;
                int day = (dosTime >> 16) & 0x1f;
                int mon = (dosTime >> 21) & 0xf;
                int year = ((dosTime >> 25) & 0x7f) + 1980;
                return new DateTime(year, mon, day, hrs, min, sec);
            }

            set
            {
                // Seconds are halved, so odd seconds are lost. For example, 13:45:31 stores hour
                // 13, minute 45 and 15, which reads back as 13:45:30.
                DosTime = (((value.Year - 1980) & 0x7f) << 25) | (value.Month << 21) | (value.Day << 16) | (value.Hour << 11) | (value.Minute << 5) | (value.Second >> 1);
            }

        }

        public string Name
        {
            get { return name; }
            set
            {
                if (value == null || value.Length > 0xffff)
                {
                    throw new ArgumentOutOfRangeException();
                }

                // An empty string is accepted but changes nothing.
                if (value.Length > 0)
                {
                    name = value;
                    // Counts UTF-8 bytes, not characters. For example, "é" is one character but
                    // two bytes.
                    nameLength = (short)ConvertToArray(value).Length;
                }
            }
        }

        static byte[] ConvertToArray(string name)
        {
            return System.Text.Encoding.UTF8.GetBytes(name);
        }

        public int Size
        {
            get { return size; }
            set
            {
                if ((uint)value > uint.MaxValue)
                {
                    throw new ArgumentOutOfRangeException();
                }
                size = (int)value;
            }
        }

        public int CompressedSize
        {
            get { return compressedSize; }
            set
            {
                if ((uint)value > uint.MaxValue)
                {
                    throw new ArgumentOutOfRangeException();
                }
                compressedSize = (int)value;
            }
        }

        public byte[] GetCrc()
        {
            return crc;
        }

        /// <summary>
        /// Takes only a 16-byte array and keeps the reference it is given, and GetCrc returns that
        /// same array.
        /// </summary>
        public void SetCrc(byte[] value)
        {
            if (value.Length != crc.Length)
            {
                throw new ArgumentOutOfRangeException();
            }
            crc = value;
        }
    }
    #endregion

    #region ProcessSourceConstants
    sealed class ProcessSourceConstants
    {
        public const byte DEFLATE = 4;
        public const byte GZIP = 6;
        public const int FixedHeaderSize = 30;
        public const int SuperHeaderSize = 3;

        /// <summary>
        /// The private constructor leaves the class usable only through its constants.
        /// </summary>
        ProcessSourceConstants() { }
    }
    #endregion
}
