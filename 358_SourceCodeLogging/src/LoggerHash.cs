using System;
using System.Security.Cryptography;
using System.Text;
using System.IO;


namespace SourceCode.Logging
{
    public class LoggerHash
    {
        /// <summary>
        /// takes a string and hashes it with the provided hash algorithm
        /// </summary>
        /// <param name="hashAlgorithm">the hash algorithm to use (MD5,SHA1, etc)</param>
        /// <param name="StringToHash">the string to hash </param>
        public static string HashStringData(HashAlgorithm hashAlgorithm, string StringToHash)
        {
            // convert string to byte array for method
            byte[] btToHash = Encoding.UTF8.GetBytes(StringToHash);

            // hash the string into a byte array
            byte[] btHashed = hashAlgorithm.ComputeHash(btToHash);

            // Convert the byte array into a string for return
            string converted_hash = BitConverter.ToString(btHashed);
            // BitConverter gives pairs like "0A-1F"; dropping the dashes yields plain hex, e.g. a
            // 16-byte hash becomes 32 characters.
            converted_hash = converted_hash.Replace("-", "");

            return converted_hash;
        }

        /// <summary>
        /// Reads a file from the disk and hashes it with the provided hash method
        /// </summary>
        /// <param name="hashAlgorithm">the hash algorithm to use (MD5,SHA1, etc)</param>
        /// <param name="FileToHash">the absolute path (on disk) to the file to hash</param>
        public static string HashFile(HashAlgorithm hashAlgorithm, string FileToHash)
        {
            // This value is only returned if hashing completes; any failure propagates after the
            // streams are closed.
            string converted_hash = "";

            // 64 k buffer
            int bufferSize = 0x10000;
            byte[] buff = new byte[bufferSize];

            FileStream fStream = null;
            BinaryReader bReader = null;
            try
            {
                // prepare the hash provider for use
                hashAlgorithm.Initialize();

                // open the file in a file stream
                FileInfo fInfo = new FileInfo(FileToHash);
                fStream = fInfo.OpenRead();

                // read the file into the stream
                bReader = new BinaryReader(fStream);

                // progressively calculate hash while we read the file
                int bytesRead = 0;
                // A short read is taken as end of file, so the loop runs at least once and an
                // empty file hashes zero bytes.
                do
                {
                    bytesRead = bReader.Read(buff, 0, bufferSize);
                    hashAlgorithm.TransformBlock(buff, 0, bytesRead, buff, 0);
                } while (bytesRead == bufferSize);

                // Finalizing with zero bytes is required before Hash can be read; the data was
                // already fed block by block.
                hashAlgorithm.TransformFinalBlock(buff, bytesRead, 0);

                // get the hash
                byte[] final_hash = hashAlgorithm.Hash;

                // convert it to a string

                converted_hash = BitConverter.ToString(final_hash);
                converted_hash = converted_hash.Replace("-", "");
            }
            finally
            {
                // The reader is closed first because it wraps the stream; the stream is also
                // closed in case the reader was never created.
                if (bReader != null) { bReader.Close(); }
                if (fStream != null) { fStream.Close(); }
            }

            return converted_hash;
        }
    }
}
