using System;

namespace SourceCode.Workflow.Common.IO
{
    /// <summary>
    /// Files.
    /// </summary>
    public class Files
    {
        /// <summary>
        /// Files to byte array.
        /// </summary>
        /// <param name="FileSource">The file source.</param>
        /// <returns></returns>
        public static byte[] FileToByteArray(string FileSource)
        {
            try
            {
                // Every error, including a missing file, yields null rather than an exception.
                System.IO.FileStream fStream = new System.IO.FileStream(FileSource, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                byte[] total = new byte[fStream.Length];
                // A single Read call is assumed to fill the buffer; its return count is not
                // checked. Convert.ToInt32 throws for files over 2 GB, which also ends in null.
                fStream.Read(total, 0, Convert.ToInt32(fStream.Length));
                fStream.Close();
                return total;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the string to file.
        /// </summary>
        /// <param name="Value">The value.</param>
        /// <param name="File">The file.</param>
        public static void WriteStringToFile(string Value, string File)
        {
            // Overwrites any existing file. Errors reach the caller, and the writer stays open if
            // Write throws.
            System.IO.StreamWriter sw = new System.IO.StreamWriter(File);
            sw.Write(Value);
            sw.Close();
        }

        /// <summary>
        /// Gets the file extension.
        /// </summary>
        /// <param name="File">The file.</param>
        /// <returns></returns>
        public static string GetFileExtension(string File)
        {
            System.IO.FileInfo fInfo = new System.IO.FileInfo(File);
            return fInfo.Extension;
        }

        /// <summary>
        /// Copies the bytes to file.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="output">The output.</param>
        public static void CopyBytesToFile(byte[] buffer, string output)
        {
            System.IO.FileStream fs = new System.IO.FileStream(output, System.IO.FileMode.Create, System.IO.FileAccess.Write);
            System.IO.BinaryWriter bw = new System.IO.BinaryWriter(fs);

            // Closing the writer happens only on success; if Write throws, the stream is left
            // open and the error is passed to the caller.
            bw.Write(buffer);
            bw.Close();
            fs.Close();
        }
    }
}
