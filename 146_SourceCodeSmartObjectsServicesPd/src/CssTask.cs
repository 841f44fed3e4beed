/*
 * Turns a downloaded stylesheet into a file in the cache folder. It first runs the CSS through a
 * ResourceParser that finds url( references. That parser's tasks replace each reference, and this
 * task becomes their Parent for error reporting. The rewritten text is then written to a
 * GUID-named temporary file while an MD5 of it is computed. The file is renamed to that hash.
 * Identical stylesheets end up as one file, and the returned quoted file URI takes the place of
 * the original URL.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;

namespace SourceCode.SmartObjects.Services.PdfConverter
{
    class CssTask : BaseWebProcessingTask, IWebProcessingTask
    {

        public override async Task<string> ProcessReponse(Stream result)
        {
            string hashString = string.Empty;
            bool fileMoved = false;
            // A GUID name keeps concurrent tasks from writing to the same temporary file.
            string tempFileName = FilePath + Guid.NewGuid().ToString() + "." + Extension;

            // Nested references are replaced before hashing, so the hash covers the rewritten CSS.
            StringBuilder resultBuilder = await ProcessCssStream(result);
            
            using (WindowsIdentity.Impersonate(System.IntPtr.Zero))
            {
                try
                {

                    using (FileStream fileStream = File.Create(tempFileName))
                    {
                        using (MD5 hashAlg = MD5.Create())
                        {
                            // The CryptoStream hashes the bytes as it writes them to the file, so
                            // the text is encoded and written only once.
                            using (CryptoStream cs = new CryptoStream(fileStream,
                                hashAlg, CryptoStreamMode.Write))
                            {
                                byte[] buffer = Encoding.UTF8.GetBytes(resultBuilder.ToString());
                                cs.Write(buffer, 0, buffer.Length);
                                cs.FlushFinalBlock();
                                // BitConverter.ToString renders the digest as uppercase hex pairs
                                // joined by hyphens, and that string becomes the cache file name.
                                hashString = BitConverter.ToString(hashAlg.Hash);
                            }
                        }
                    }

                    FileName = FilePath + hashString + "." + Extension;

                    // When a file with this hash already exists, its content is the same, so the
                    // temporary file is left to the finally block and FileName points at the
                    // existing file.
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
                    // Runs on success, on a duplicate and on failure, so a temporary file is kept
                    // only when it was renamed.
                    if (!fileMoved)
                    {
                        if (File.Exists(tempFileName))
                        {
                            File.Delete(tempFileName);
                        }
                    }
                }
            }
            return "\"" + "file:///" + FileName + "\"";

        }

        public async Task<StringBuilder> ProcessCssStream(Stream cssStream)
        {

            List<IResourceUrlMatcher> resourceMatches = new List<IResourceUrlMatcher>();
            List<IMatchPattern> matchPatterns = new List<IMatchPattern>();
            // The parser uppercases characters and skips whitespace while matching, so "URL(" also
            // matches "url (" in the source.
            matchPatterns.Add(new IncludePattern("URL(".ToCharArray()));


            resourceMatches.Add(new CssResourceUrlMatcher(matchPatterns));

            ResourceParser parser = new ResourceParser(resourceMatches);
            // Parent links the nested parser to this task, so GetHierarchy can name the stylesheet
            // when a nested resource fails.
            parser.Parent = this;
            parser.MessageLogger = MessageLogger;
            // The closing ')' ends capture and is written back, so the inserted quoted path sits
            // between "url(" and ")".
            parser.IncludeLastCapture = true;
            StringBuilder parsedResult = await Task<StringBuilder>.Factory.StartNew(() =>
            {
                // The reader detects the encoding from a byte order mark, and the parse runs on a
                // pool thread.
                return parser.ProcessStream(new StreamReader(cssStream, true), CurrentUri);
            });
            return parsedResult;
        }
    }
}
