/*
 * Static helpers that convert between files, byte arrays, Base64 text and UTF-8 strings on top of
 * Convert.ToBase64String and Convert.FromBase64String. The file helpers read a whole file into one
 * array or write an array out in one call, and the combined methods chain these steps. Read and
 * write errors are rethrown as a plain Exception that carries only the original message.
 */
using System;
using System.IO;
using System.Text;

namespace SourceCode.Workflow.Common.Encoding
{
    public static class Base64
    {
        #region public methods

        /// <summary>
        /// Reads the whole file through FileToByteArray and then encodes it; for example, three
        /// bytes become four Base64 characters.
        /// </summary>
        public static string FileToBase64String(string filePath)
        {
            byte[] binaryData = FileToByteArray(filePath);

            try
            {
                return Convert.ToBase64String(binaryData);
            }
            catch (ArgumentNullException)
            {
                throw new Exception("Binary data array is null.");
            }
            finally
            {
                binaryData = null;
            }
        }

        public static byte[] FileToByteArray(string filePath)
        {
            byte[] data;
            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    data = new byte[fs.Length];
                    int BytesRead = fs.Read(data, 0, (int)fs.Length);
                    fs.Close();
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept, so callers that catch FileNotFoundException or
                // IOException receive a plain Exception instead.
                throw new Exception(ex.Message);
            }

            return data;
        }

        /// <summary>
        /// Decoding happens before the file is opened, so invalid Base64 throws FormatException
        /// without creating or changing the file.
        /// </summary>
        public static void Base64StringToFile(string base64File, string filePath)
        {
            ByteArrayToFile(Base64StringToByteArray(base64File), filePath);
        }

        public static byte[] Base64StringToByteArray(string base64File)
        {
            return Convert.FromBase64String(base64File);
        }

        public static void ByteArrayToFile(byte[] InArray, string filePath)
        {
            try
            {
                // FileMode.Create truncates an existing file or creates a new one.
                FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                fs.Write(InArray, 0, InArray.Length);
                fs.Close();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public static string ByteArrayToBase64String(byte[] InArray)
        {
            return Convert.ToBase64String(InArray);
        }

        /// <summary>
        /// Encodes the string as UTF-8 before Base64, so the output length follows the byte count
        /// rather than the character count; for example, "é" becomes two bytes and four Base64
        /// characters.
        /// </summary>
        public static string EncodeStringToBase64(string stringData)
        {
            byte[] data = new byte[stringData.Length];
            data = System.Text.Encoding.UTF8.GetBytes(stringData);
            string base64String = Convert.ToBase64String(data);
            return base64String;
        }

        /// <summary>
        /// Reverses EncodeStringToBase64: it decodes the Base64 to bytes, then turns them into
        /// UTF-8 characters with a Decoder whose buffer is sized by GetCharCount.
        /// </summary>
        public static string DecodeBase64ToString(string base64String)
        {
            System.Text.UTF8Encoding encoder = new System.Text.UTF8Encoding();
            Decoder utf8Decode = encoder.GetDecoder();
            byte[] todecode_byte = Convert.FromBase64String(base64String);
            int charCount = utf8Decode.GetCharCount(todecode_byte, 0, todecode_byte.Length);
            char[] decoded_char = new char[charCount];
            utf8Decode.GetChars(todecode_byte, 0, todecode_byte.Length, decoded_char, 0);
            string stringData = new string(decoded_char);
            return stringData;
        }

        #endregion public methods
    }
}
