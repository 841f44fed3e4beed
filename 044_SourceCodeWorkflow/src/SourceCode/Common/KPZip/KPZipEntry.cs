using System;

namespace SourceCode.Common.KPZip
{
    /// <summary>
    /// <para>Represents files in the zip file</para>
    /// </summary>
    internal class KPZipEntry
    {
        #region Fields

        private int size;
        private int compressedSize;
        private int dosTime;
        private short nameLength;
        private byte[] crc;

        private string name;

        #endregion

        #region Constructors

        /// <summary>
        /// Create a zip entry.
        /// </summary>
        /// <param name="name">The name of the entry.  Used in the local header in the zip spec.</param>
        /// <exception cref="ArgumentOutOfRangeException">Illegal entry name length</exception>
        /// <exception cref="ArgumentNullException">The name of the entry cannot be null</exception>
        public KPZipEntry(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException();
            }

            // Setting a time here keeps dosTime from staying 0, which the DateTime getter cannot
            // decode.
            DateTime = System.DateTime.Now;
            Name = name;
            size = 0;
            compressedSize = 0;

            // SetCrc accepts only arrays of this same length, 16 bytes.
            crc = new byte[16];
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get or set the DosTime.
        /// </summary>
        public int DosTime
        {
            get { return dosTime; }
            set { dosTime = value; }
        }

        /// <summary>
        /// Get the file name length. Read only.
        /// </summary>
        public short NameLength
        {
            get { return nameLength; }
        }

        /// <summary>
        /// Gets or sets the time of the entry.
        /// </summary>
        /// <value>The time.</value>
        public DateTime DateTime
        {
            get
            {
                // Decoding reverses the setter. A dosTime of 0 gives month 0 and day 0, which the
                // DateTime constructor rejects with ArgumentOutOfRangeException.
                int seconds = (dosTime & 0x1F) << 1;
                int minutes = (dosTime >> 5) & 0x3F;
                int hour = (dosTime >> 11) & 0x1F;
                int day = (dosTime >> 16) & 0x1F;
                int month = (dosTime >> 21) & 0x0F;
                int year = ((dosTime >> 25) & 0x7F) + 1980;

                return new DateTime(year, month, day, hour, minutes, seconds);
            }
            set
            {
                // Packs the DOS layout: years since 1980 in bits 25-31, month in bits 21-24, day
                // in bits 16-20, hour in bits 11-15, minute in bits 5-10, and halved seconds in
                // bits 0-4. Subtraction binds tighter than &, so years outside 1980-2107 wrap
                // modulo 128. For example, 14:30:21 stores 10 and reads back as 14:30:20.
                dosTime = (value.Year - 1980 & 0x7F) << 25 |
                value.Month << 21 |
                value.Day << 16 |
                value.Hour << 11 |
                value.Minute << 5 |
                value.Second >> 1;
            }
        }

        /// <summary>
        /// The entry name.
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                // A null name, or one over 65535 characters, throws. An empty name is ignored and
                // the previous name and nameLength are kept, so new KPZipEntry("") has a null
                // Name.
                if ((null == value) || (value.Length > 0xffff))
                {
                    throw new ArgumentOutOfRangeException();
                }
                if (value.Length != 0)
                {
                    name = value;
                    // nameLength is the byte count of the converted name, not its character count.
                    // KPZipFile computes record offsets from it.
                    nameLength = (short)KPZipWriter.ConvertToArray(value).Length;
                }
            }
        }

        /// <summary>
        /// Gets or set the size of the entry.
        /// </summary>
        /// <value>The size.</value>
        /// <exception cref="ArgumentOutOfRangeException">The size is invalid.</exception>
        public int Size
        {
            get { return size; }
            set
            {
                if ((long)(uint)value > 0xffffffffL)
                {
                    throw new ArgumentOutOfRangeException();
                }
                size = value;
            }
        }

        /// <summary>
        /// Gets or sets the size of the compressed entry.
        /// </summary>
        /// <value>The size of the compressed.</value>
        /// <exception cref="ArgumentOutOfRangeException">Compressed size is invalid.</exception>
        public int CompressedSize
        {
            get { return compressedSize; }
            set
            {
                if (((uint)value) > 0xffffffff)
                {
                    throw new ArgumentOutOfRangeException();
                }
                compressedSize = value;
            }
        }

        /// <summary>
        /// Returns the crc for this entry.
        /// </summary>
        /// <returns>The crc of the entry.</returns>
        public byte[] GetCrc()
        {
            return crc;
        }

        /// <summary>
        /// Sets the crc.
        /// </summary>
        /// <param name="value">The crc for this entry.</param>
        /// <exception cref="ArgumentOutOfRangeException">Crc length is invalid</exception>
        public void SetCrc(byte[] value)
        {
            // A null value throws NullReferenceException here. The array is stored, not copied, so
            // later changes by the caller show through GetCrc.
            if (value.Length != crc.Length)
            {
                throw new ArgumentOutOfRangeException();
            }

            crc = value;
        }

        #endregion
    }
}
