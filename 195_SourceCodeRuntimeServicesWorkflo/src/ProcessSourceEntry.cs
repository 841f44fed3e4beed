using System; 

namespace SourceCode.Runtime.Services.Workflow
{
    /// <summary>
    /// Represents a File entry in a ProcessSource file
    /// </summary>
    internal class ProcessSourceEntry
    {
        #region Members
        private int size;
        private int compressedSize;
        private int dosTime;
        private Int16 nameLength;
        private Byte[] crc;
        private string name;
        private Int64 offset;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates a zip entry with the given name.
        /// </summary>
        public ProcessSourceEntry(string name)
        {
            if (name == null)
                throw new ArgumentNullException();

            // The start time is rounded down to even seconds. An empty name leaves Name null,
            // because the Name setter ignores empty strings.
            DateTime = System.DateTime.Now;
            Name = name;
            size = 0;
            compressedSize = 0;
            // The CRC is held as 16 bytes, and SetCrc accepts only arrays of that length.
            crc = new Byte[16];
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets the dos time.
        /// </summary>
        /// <value>The dos time.</value>
        public int DosTime
        {
            get { return dosTime; }
            set { dosTime = value; }
        }
        /// <summary>
        /// Returns the name length
        /// </summary>
        public Int16 NameLength
        {
            get { return nameLength; }
        }
        /// <summary>
        /// Returns the offset of this file
        /// </summary>
        public Int64 Offset
        {
            get { return offset; }
            set { offset = value; }
        }
        /// <summary>
        /// Filetime in DOS format.
        /// </summary>
        /// <remarks>
        /// DOS time is only accurate up to 2 seconds.
        /// </remarks>
        /// <seealso cref="DosTime">DosTime Property</seealso>
        public DateTime DateTime
        {
            get
            {
                // Bits 0-4 hold seconds/2, 5-10 minute, 11-15 hour, 16-20 day, 21-24 month and
                // 25-31 years since 1980. A zero DosTime gives month and day 0, so this getter
                // throws.
                int sec = 2 * (dosTime & 0x1f);
                int min = (dosTime >> 5) & 0x3f;
                int hrs = dosTime >> 11 & 0x1f;
                int day = dosTime >> 16 & 0x1f;
                int mon = (dosTime >> 21 & 0xf);
                int year = (dosTime >> 25 & 0x7f) + 1980;
                return new DateTime(year, mon, day, hrs, min, sec);
            }
            set
            {
                // The year is masked to 7 bits, so only 1980 to 2107 round-trip. A time of
                // 13:45:31 stores second 15 and reads back as 13:45:30.
                DosTime = ((value.Year - 1980 & 0x7f) << 25)
                               | (value.Month << 21)
                               | (value.Day << 16)
                               | (value.Hour << 11)
                               | (value.Minute << 5)
                               | (value.Second >> 1);
            }
        }

        /// <summary>
        /// Entry name in ZIP.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                // This limit counts characters, while nameLength counts UTF-8 bytes, which can
                // exceed the character count for non-ASCII names.
                if (value == null || value.Length > 0xffff)
                    throw new ArgumentOutOfRangeException();

                // An empty name is ignored, keeping the previous Name and NameLength.
                if (value.Length == 0) return;

                name = value;
                nameLength = (Int16)ConvertToArray(value).Length;

            }
        }

        private static byte[] ConvertToArray(string name)
        {
            return System.Text.Encoding.UTF8.GetBytes(name);
        }

        /// <summary>
        /// Size of the uncompressed data.
        /// </summary>
        public int Size
        {
            get { return size; }
            set
            {
                if ((uint)value > 0xffffffffL)
                    throw new ArgumentOutOfRangeException();

                size = value;
            }
        }
        /// <summary>
        /// Size compressed.
        /// </summary>
        public int CompressedSize
        {
            get { return compressedSize; }
            set
            {
                if ((uint)value > 0xffffffffL)
                    throw new ArgumentOutOfRangeException();

                compressedSize = value;
            }
        }
        #endregion

        /// <summary>
        /// Returns the Crc byte array
        /// </summary>
        public Byte[] GetCrc()
        {
            return crc;
        }

        /// <summary>
        /// Sets the Crc byte array
        /// </summary>
        public void SetCrc(Byte[] value)
        {
            if (value.Length != crc.Length)
                throw new ArgumentOutOfRangeException();

            crc = value;
        }

    }
}
