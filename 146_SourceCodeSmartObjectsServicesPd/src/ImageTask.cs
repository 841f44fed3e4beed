/*
 * Saves a downloaded image into the cache folder under a name taken from the MD5 of its bytes, and
 * returns a quoted file URI for that file. Identical images downloaded from different URLs or by
 * concurrent tasks end up as a single file. The bytes are streamed once into a GUID-named
 * temporary file through a hashing stream, then renamed to the hash. Any leftover temporary file
 * is removed in the finally block.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading.Tasks;

namespace SourceCode.SmartObjects.Services.PdfConverter
{
    class ImageTask : BaseWebProcessingTask, IWebProcessingTask
    {

        public override async Task<string> ProcessReponse(Stream result)
        {
            string hashString = string.Empty;
            bool fileMoved = false;
            // A GUID name keeps concurrent downloads from clashing before the hash is known.
            string tempFileName = FilePath + Guid.NewGuid().ToString() + "." + Extension;
            using (WindowsIdentity.Impersonate(System.IntPtr.Zero))
            {
                try
                {

                    using (FileStream fileStream = File.Create(tempFileName))
                    {
                        using (MD5 hashAlg = MD5.Create())
                        {
                            using (CryptoStream cs = new CryptoStream(fileStream,
                                hashAlg, CryptoStreamMode.Write))
                            {
                                // The bytes are copied unchanged, and the hash is finished by
                                // FlushFinalBlock.
                                result.CopyTo(cs);
                                cs.FlushFinalBlock();
                                hashString = BitConverter.ToString(hashAlg.Hash);
                            }
                        }
                    }

                    // FileName depends only on content, so the same image always maps to the same
                    // path.
                    FileName = FilePath + hashString + "." + Extension;

                    // A rename that fails because another task created the same file first is
                    // ignored, since the content is identical. Any other failure is rethrown.
                    if (!File.Exists(FileName))
                    {
                        try
                        {
                            File.Move(tempFileName, FileName);
                            fileMoved = true;
                        }
                        catch (IOException)
                        {
                            //If the file already exists (threads),
                            // we don't care (file contents are the same).
                            if (!File.Exists(FileName))
                            {
                                throw;
                            }
                        }
                    }

                }
                finally
                {
                    // Removes the temporary file whenever it was not renamed, including when an
                    // exception is propagating.
                    if (!fileMoved)
                    {
                        if (File.Exists(tempFileName))
                        {
                            File.Delete(tempFileName);
                        }
                    }
                }
            }
            // A quoted file URI is returned, which ResourceParser inserts in place of the original
            // URL.
            return "\"" + "file:///" + FileName + "\"";

        }
    }
}
