using System;

namespace SourceCode.Workflow.Runtime
{
    /// <summary>
    /// Converts the values of data fields to and from the bytes the workflow database stores for
    /// every type but strings: numbers in little-endian order, a date as DateTime.ToBinary and a
    /// decimal as its four Int32 parts.
    /// </summary>
    public class K2Bytes
    {
        public K2Bytes()
        {
        }

        public static byte[] GetBytes(bool value) => BitConverter.GetBytes(value);
        public static byte[] GetBytes(int value) => BitConverter.GetBytes(value);
        public static byte[] GetBytes(long value) => BitConverter.GetBytes(value);
        public static byte[] GetBytes(double value) => BitConverter.GetBytes(value);
        public static byte[] GetBytes(DateTime value) => BitConverter.GetBytes(value.ToBinary());

        public static byte[] GetBytes(decimal value)
        {
            int[] parts = decimal.GetBits(value);
            byte[] bytes = new byte[16];
            for (int i = 0; i < 4; i++)
                Buffer.BlockCopy(BitConverter.GetBytes(parts[i]), 0, bytes, i * 4, 4);
            return bytes;
        }

        public static bool GetBool(byte[] value) => BitConverter.ToBoolean(value, 0);
        public static int GetInt32(byte[] value) => BitConverter.ToInt32(value, 0);
        public static long GetInt64(byte[] value) => BitConverter.ToInt64(value, 0);
        public static double GetDouble(byte[] value) => BitConverter.ToDouble(value, 0);
        public static DateTime GetDateTime(byte[] value) => DateTime.FromBinary(BitConverter.ToInt64(value, 0));

        public static decimal GetDecimal(byte[] value)
        {
            int[] parts = new int[4];
            for (int i = 0; i < 4; i++)
                parts[i] = BitConverter.ToInt32(value, i * 4);
            return new decimal(parts);
        }

        public static int Compare(byte[] a, byte[] b) => SourceCode.Workflow.Client.K2Bytes.Compare(a, b);
    }
}
