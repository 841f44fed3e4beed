/*
 * Reinterprets the bits of float and double values as same-sized unsigned integers and back, with
 * no numeric conversion. Each Convert overlays two fields at offset 0 in an explicit-layout
 * struct, writes one and reads the other. Under IEEE 754, for example, 1.0f becomes 0x3F800000 and
 * converts back to 1.0f.
 */
using System;
using System.Runtime.InteropServices;

namespace SourceCode.Runtime.Serialization
{
    [StructLayout(LayoutKind.Explicit, Size = 4)]
    struct SingleToUInt32
    {
        [FieldOffset(0)]
        float Single;

        [FieldOffset(0)]
        UInt32 UInt32;

        public static UInt32 Convert(float single)
        {
            SingleToUInt32 u = new SingleToUInt32 { Single = single };
            return u.UInt32;
        }

        public static float Convert(UInt32 uint32)
        {
            SingleToUInt32 u = new SingleToUInt32 { UInt32 = uint32 };
            return u.Single;
        }
    }

    /// <summary>
    /// This is the same overlay at eight bytes, so 1.0 maps to 0x3FF0000000000000.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 8)]
    struct DoubleToUInt64
    {
        [FieldOffset(0)]
        double Double;

        [FieldOffset(0)]
        UInt64 UInt64;

        public static UInt64 Convert(double value)
        {
            DoubleToUInt64 u = new DoubleToUInt64 { Double = value };
            return u.UInt64;
        }

        public static double Convert(UInt64 value)
        {
            DoubleToUInt64 u = new DoubleToUInt64 { UInt64 = value };
            return u.Double;
        }
    }
}
