/*
 * Writes primitives to a Stream in a compact binary form and reads them back. Unsigned integers
 * become base-128 varints: seven bits per byte, with the high bit marking that more bytes follow.
 * Signed integers are zigzag-mapped first, so small negative values stay short. Floats are split
 * into a fraction part and a sign-and-exponent part, each sent as a varint. Strings and byte
 * arrays start with a varint header whose low two bits mark present and deflated, with the byte
 * count above them. Nothing is tagged, so the decode calls must match the encode calls in type and
 * order.
 */
using System;
using System.IO;
namespace SourceCode.Runtime.Serialization
{
    public static class PacketCoder
    {
        public static void Encode(Stream output, SByte value)
        {
            // Written as one raw byte, with its two's-complement bits unchanged.
            PacketCoder.Encode(output, (Byte)value);
        }
        public static void Encode(Stream output, Int16 value)
        {
            // Zigzag maps signed values to unsigned ones, so 0 becomes 0, -1 becomes 1, 1 becomes
            // 2 and -2 becomes 3; the arithmetic shift yields all ones for negatives.
            PacketCoder.Encode(output, (UInt64)((value << 1) ^ (value >> 15)));
        }
        public static void Encode(Stream output, Int32 value)
        {
            // The XOR is computed as Int32 and can be negative: Int32.MinValue gives -1, which
            // widens to all 64 bits set. The mask keeps the low 32 bits, so the varint is at most
            // five bytes.
            PacketCoder.Encode(output, (UInt64)((value << 1) ^ (value >> 31)) & 0xffffffff);
        }
        public static void Encode(Stream output, Int64 value)
        {
            PacketCoder.Encode(output, (UInt64)((value << 1) ^ (value >> 63)));
        }
        public static void Encode(Stream output, UInt16 value)
        {
            PacketCoder.Encode(output, (UInt64)value);
        }
        public static void Encode(Stream output, UInt32 value)
        {
            PacketCoder.Encode(output, (UInt64)value);
        }
        public static void Encode(Stream output, UInt64 value)
        {
            // Each byte carries the low seven bits, with the high bit set while more bytes follow,
            // so 300 becomes 0xAC 0x02. Zero takes one byte and a full 64-bit value ten.
            while (value > 0x7f)
            {
                PacketCoder.Encode(output, (Byte)((value & 0x7f) | 0x80));
                value >>= 7;
            }
            PacketCoder.Encode(output, (Byte)value);
        }
        public static void Encode(Stream output, Byte value)
        {
            output.WriteByte(value);
        }
        public static void Encode(Stream output, Boolean value)
        {
            // Any nonzero byte decodes as true.
            output.WriteByte(value ? (Byte)255 : (Byte)0);
        }
        public static void Encode(Stream output, Char value)
        {
            PacketCoder.Encode(output, (UInt64)value);
        }
        public static void Encode(Stream output, Single value)
        {
            UInt32 raw = SingleToUInt32.Convert(value);
            // The top nine bits hold the sign and exponent, the low 23 the fraction.
            UInt32 exponent = (raw & 0xff800000) >> 23;
            UInt32 mantissa = (raw & 0x007fffff);
            // Both parts are non-negative, so the shift term is zero and this only doubles them.
            // For 1.0f the exponent part 127 becomes 254 and the fraction stays 0, written as 0x00
            // then 0xFE 0x01.
            exponent = (exponent << 1) ^ (UInt32)(((Int32)exponent) >> 31);
            mantissa = (mantissa << 1) ^ (UInt32)(((Int32)mantissa) >> 31);
            // The fraction goes first and the exponent second; DecodeSingle reads them in that
            // order.
            PacketCoder.Encode(output, (UInt64)mantissa);
            PacketCoder.Encode(output, (UInt64)exponent);
        }
        public static void Encode(Stream output, Double value)
        {
            UInt64 raw = DoubleToUInt64.Convert(value);
            // Twelve bits of sign and exponent and 52 bits of fraction; 1.0 gives exponent part
            // 1023, doubled to 2046 (0xFE 0x0F), and fraction 0.
            UInt64 exponent = (raw & 0xfff0000000000000) >> 52;
            UInt64 mantissa = (raw & 0x000fffffffffffff);
            exponent = (exponent << 1) ^ (UInt64)(((Int64)exponent) >> 63);
            mantissa = (mantissa << 1) ^ (UInt64)(((Int64)mantissa) >> 63);
            PacketCoder.Encode(output, mantissa);
            PacketCoder.Encode(output, exponent);
        }
        public static void Encode(Stream output, Decimal value)
        {
            // Writes four Int32 values, each zigzag-encoded; the last holds the sign and scale, so
            // a negative decimal spends five bytes on it.
            Int32[] bits = Decimal.GetBits(value);
            PacketCoder.Encode(output, bits[0]);
            PacketCoder.Encode(output, bits[1]);
            PacketCoder.Encode(output, bits[2]);
            PacketCoder.Encode(output, bits[3]);
        }
        public static void Encode(Stream output, DateTime dateTime)
        {
            // The ToBinary result is reinterpreted as unsigned, not zigzagged, so negative values
            // take the full ten bytes.
            PacketCoder.Encode(output, (UInt64)dateTime.ToBinary());
        }
        public static void Encode(Stream output, String value)
        {
            if (value == null)
            {
                // Header 0 means absent; an empty string still gets header 1.
                PacketCoder.Encode(output, 0UL);
            }
            else
            {
                // The threshold counts chars, not UTF-8 bytes.
                if (value.Length > 2048)
                {
                    using (var buffer = new MemoryStream(value.Length))
                    {
                        using (var deflated = new System.IO.Compression.DeflateStream(buffer, System.IO.Compression.CompressionMode.Compress, true))
                        {
                            var data = System.Text.Encoding.UTF8.GetBytes(value);
                            deflated.Write(data, 0, data.Length);
                        }
                        // Once deflation is complete, we can write out the packet
                        UInt64 size = (UInt64)(buffer.Length << 2);
                        size |= 3;
                        // Go back to the start of the buffer so we can write it out
                        buffer.Seek(0, SeekOrigin.Begin);
                        PacketCoder.Encode(output, size);
                        // And just write out the buffer stream
                        buffer.CopyTo(output);
                    }
                }
                else
                {
                    var data = System.Text.Encoding.UTF8.GetBytes(value);
                    // The header is the byte length shifted left by two with bit 0 set: "abc"
                    // gives 13, written as one byte 0x0D followed by the three bytes.
                    UInt64 size = (UInt64)data.Length << 2;
                    size |= 1;
                    PacketCoder.Encode(output, size);
                    output.Write(data, 0, data.Length);
                }
            }
        }
        public static void Encode(Stream output, Byte[] value, Boolean compress = false)
        {
            if (value == null)
            {
                PacketCoder.Encode(output, 0UL);
            }
            else
            {
                // Compression happens only when requested and from 1024 bytes; otherwise the plain
                // header with only bit 0 set is used.
                if (compress && value.Length >= 1024)
                {
                    using (var bytes = new MemoryStream(value.Length))
                    {
                        using (var deflated = new System.IO.Compression.DeflateStream(bytes, System.IO.Compression.CompressionMode.Compress, true))
                        {
                            deflated.Write(value, 0, value.Length);
                        }

                        UInt64 size = (UInt64)(bytes.Length << 2);
                        size |= 3;
                        // Go back to the start of the buffer so we can write it out
                        bytes.Seek(0, SeekOrigin.Begin);
                        PacketCoder.Encode(output, size);
                        // And just write out the buffer stream
                        bytes.CopyTo(output);
                        // Skips the plain path below.
                        return;
                    }
                }
                UInt64 actual = (UInt64)value.Length << 2;
                actual |= 1;
                PacketCoder.Encode(output, actual);
                output.Write(value, 0, value.Length);
            }
        }
        public static SByte DecodeSByte(Stream input)
        {
            return (SByte)PacketCoder.DecodeByte(input);
        }
        public static Int16 DecodeInt16(Stream input)
        {
            var raw = PacketCoder.DecodeUInt(input, 16);
            // Inverse zigzag: raw 3 gives -1 ^ 1 = -2, and raw 4 gives 0 ^ 2 = 2.
            return (Int16)((-(Int64)(raw & 1)) ^ (Int64)(raw >> 1));
        }
        public static Int32 DecodeInt32(Stream input)
        {
            var raw = PacketCoder.DecodeUInt(input, 32);
            return (Int32)((-(Int64)(raw & 1)) ^ (Int64)(raw >> 1));
        }
        public static Int64 DecodeInt64(Stream input)
        {
            var raw = PacketCoder.DecodeUInt(input, 64);
            return (-(Int64)(raw & 1)) ^ (Int64)(raw >> 1);
        }
        public static UInt16 DecodeUInt16(Stream input)
        {
            return (UInt16)PacketCoder.DecodeUInt(input, 16);
        }
        public static UInt32 DecodeUInt32(Stream input)
        {
            return (UInt32)PacketCoder.DecodeUInt(input, 32);
        }
        public static UInt64 DecodeUInt64(Stream input)
        {
            return PacketCoder.DecodeUInt(input, 64);
        }
        static UInt64 DecodeUInt(Stream input, Int32 maxBits)
        {
            var shift = 0;
            var output = 0UL;
            // Allows maxBits/7 + 1 bytes: 3 for 16 bits, 5 for 32 or 34, and 10 for 64. A byte
            // still flagged as continued after that raises InvalidDataException.
            for (var i = 0; i <= maxBits; i += 7)
            {
                var value = PacketCoder.DecodeByte(input);
                output |= ((UInt64)(value & 0x7F) << shift);
                if ((value & 0x80) == 0)
                    return output;
                shift += 7;
            }
            throw new InvalidDataException();
        }
        public static Byte DecodeByte(Stream input)
        {
            var value = input.ReadByte();
            // ReadByte returns -1 at the end of input, which is reported as EndOfStreamException.
            if (value == -1)
                throw new EndOfStreamException();
            return (Byte)value;
        }
        public static Boolean DecodeBoolean(Stream input)
        {
            return PacketCoder.DecodeByte(input) > 0;
        }
        public static Char DecodeChar(Stream input)
        {
            // Read as a 32-bit varint, then truncated to a 16-bit char.
            return (Char)PacketCoder.DecodeUInt(input, 32);
        }
        public static Single DecodeSingle(Stream input)
        {
            // Despite the local names, the first value read is the fraction that Encode(Single)
            // wrote first, and the second is the sign-and-exponent part, which is later shifted to
            // the top nine bits.
            var exponent = (UInt32)PacketCoder.DecodeUInt(input, 32);
            var mantissa = (UInt32)PacketCoder.DecodeUInt(input, 32);

            // Halves each value, undoing the doubling done by the encoder.
            exponent = (UInt32)((Int32)((-(Int64)(exponent & 1)) ^ (Int64)(exponent >> 1)));
            mantissa = (UInt32)((Int32)((-(Int64)(mantissa & 1)) ^ (Int64)(mantissa >> 1)));
            mantissa <<= 23;

            return SingleToUInt32.Convert(mantissa | exponent);
        }
        public static Double DecodeDouble(Stream input)
        {
            var exponent = (UInt64)PacketCoder.DecodeUInt(input, 64);
            var mantissa = (UInt64)PacketCoder.DecodeUInt(input, 64);

            exponent = (UInt64)((-(Int64)(exponent & 1)) ^ (Int64)(exponent >> 1));
            mantissa = (UInt64)((-(Int64)(mantissa & 1)) ^ (Int64)(mantissa >> 1));
            mantissa <<= 52;

            return DoubleToUInt64.Convert(mantissa | exponent);
        }
        public static Decimal DecodeDecimal(Stream input)
        {
            // Array initializer elements are evaluated left to right, so the four reads keep the
            // order in which they were written.
            return new Decimal(new Int32[] { PacketCoder.DecodeInt32(input), PacketCoder.DecodeInt32(input), PacketCoder.DecodeInt32(input), PacketCoder.DecodeInt32(input) });
        }
        public static DateTime DecodeDateTime(Stream input)
        {
            return DateTime.FromBinary((Int64)PacketCoder.DecodeUInt(input, 64));
        }
        public static String DecodeString(Stream input)
        {
            // 34 bits cover a 32-bit length plus two flag bits, so up to five bytes are read.
            var preamble = PacketCoder.DecodeUInt(input, 34);
            var hasData = ((preamble & 1) == 1);
            var deflated = ((preamble & 2) == 2);
            var length = (Int32)(preamble >> 2);
            // Bit 0 clear means null, whatever bit 1 says.
            if (!hasData)
                return null;
            // The check uses the unshifted 64-bit value because length has already been truncated
            // to Int32.
            if ((preamble >> 2) > (UInt64)Int32.MaxValue)
                throw new InvalidDataException();
            if (deflated)
            {
                using (var input_part = new SourceCode.IO.WindowStream(input, length, false))
                {
                    using (var input_deflated = new System.IO.Compression.DeflateStream(input_part, System.IO.Compression.CompressionMode.Decompress))
                    {
                        using (var buffer = new MemoryStream())
                        {
                            input_deflated.CopyTo(buffer);
                            // GetBuffer returns the backing array without copying, and it may be
                            // longer than the data, so only Length bytes are decoded.
                            return System.Text.Encoding.UTF8.GetString(buffer.GetBuffer(), 0, (Int32)buffer.Length);
                        }
                    }
                }
            }
            else
            {
                using (var buffer = new MemoryStream())
                {
                    // The up-front allocation never exceeds 81920 bytes, whatever length the
                    // header claims; the MemoryStream grows only as data actually arrives.
                    var chunk = new Byte[Math.Min(length, 81920)];
                    var required = length;
                    while (required > 0)
                    {
                        var read = input.Read(chunk, 0, Math.Min(required, chunk.Length));
                        // Input that ends early raises EndOfStreamException instead of returning a
                        // partial string.
                        if (read == 0)
                            throw new EndOfStreamException();
                        buffer.Write(chunk, 0, read);
                        required -= read;
                    }
                    return System.Text.Encoding.UTF8.GetString(buffer.GetBuffer(), 0, (Int32)buffer.Length);
                }
            }
        }
        public static Byte[] DecodeBytes(Stream input)
        {
            var preamble = PacketCoder.DecodeUInt(input, 34);
            var hasData = ((preamble & 1) == 1);
            var deflated = ((preamble & 2) == 2);
            var length = (Int32)(preamble >> 2);
            // Header 0 yields null, and header 1 yields an empty array.
            if (!hasData)
                return null;
            if ((preamble >> 2) > (UInt64)Int32.MaxValue)
                throw new InvalidDataException();
            if (deflated)
            {
                using (var input_part = new SourceCode.IO.WindowStream(input, length, false))
                {
                    using (var input_deflated = new System.IO.Compression.DeflateStream(input_part, System.IO.Compression.CompressionMode.Decompress))
                    {
                        using (var buffer = new MemoryStream())
                        {
                            input_deflated.CopyTo(buffer);
                            return buffer.ToArray();
                        }
                    }
                }
            }
            else
            {
                using (var input_part = new SourceCode.IO.WindowStream(input, length, false))
                {
                    using (var buffer = new MemoryStream())
                    {
                        input_part.CopyTo(buffer);
                        return buffer.ToArray();
                    }
                }
            }
        }
    }
}
