/*
 * Converts text to and from Base64, using UTF-8 bytes in between so any Unicode string survives a
 * round trip through the two methods.
 */
using System;
using System.Text;

namespace SourceCode.SharePoint
{
    public class Base64
    {
        public static string EncodeStringToBase64(string stringData)
        {
            byte[] bytes = new byte[stringData.Length];
            bytes = System.Text.Encoding.UTF8.GetBytes(stringData);
            return Convert.ToBase64String(bytes);
        }

        public static string DecodeBase64ToString(string base64String)
        {
            System.Text.UTF8Encoding encoder = new System.Text.UTF8Encoding();
            System.Text.Decoder utf8Decode = encoder.GetDecoder();

            // Malformed Base64 throws FormatException here; for example "aGk=" yields bytes 0x68
            // 0x69, which decode to "hi".
            byte[] chDecode = Convert.FromBase64String(base64String);
            // Counting first sizes the char array exactly, so the string built below has no
            // padding.
            int charCount = utf8Decode.GetCharCount(chDecode, 0, chDecode.Length);
            char[] decodedChar = new char[charCount];
            utf8Decode.GetChars(chDecode, 0, chDecode.Length, decodedChar, 0);
            return new string(decodedChar);
        }
    }
}
