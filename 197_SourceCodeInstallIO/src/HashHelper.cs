/*
 * Produces comparison strings from two kinds of input: the text of an assembly's embedded ".hash"
 * resource, and the entries of a zip package. The assembly path loads the file's bytes, finds the
 * first resource ending in ".hash", then reads its lines, sorts them and joins them with a newline
 * after each. The package path turns each zip entry into a "name:crc" line and sorts and joins
 * those the same way. Missing files and unreadable resources or packages are logged and give an
 * empty string instead of an exception. GetHashForString separately returns the MD5 of a string as
 * uppercase hex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using SourceCode.Install.Logging;

namespace SourceCode.Install.IO
{
    public static class HashHelper
    {
        /// <summary>
        /// Gets the assembly hash data from an assembly file.
        /// </summary>
        /// <param name="assembly">Full path to the target assembly.</param>
        /// <returns></returns>
        public static string GetAssemblyHashFromFile(string assembly)
        {
            Log.Write($"Get hash from assembly: {assembly}");

            // An empty result stands for a missing file; an exception from Assembly.Load is not
            // caught here and reaches the caller.
            var outputHash = string.Empty;

            if (File.Exists(assembly))
            {
                var file = File.ReadAllBytes(assembly);
                // The assembly is loaded from the byte array read above, not from its path on
                // disk.
                var loadedAssembly = Assembly.Load(file);
                
                outputHash = GetHashFromAssembly(loadedAssembly);
            }
            else
            {
                Log.Write($"Target file does not exist: {assembly}");
            }

            return outputHash;
        }

        private static string GetHashListFromStream(Stream stream)
        {
            Log.WriteIndent("Get hash from stream");
            var hashList = new List<string>();
            // The stream is rewound so reading always starts at the first line, whatever position
            // it was handed over at.
            stream.Position = 0;
            using (var reader = new StreamReader(stream))
            {
                while (reader.ReadLine() is { } line)
                {
                    hashList.Add(line);
                    Log.WriteDebug($"Hash: {line}");
                }

                reader.Close();
                reader.Dispose();
            }

            // Sorting makes the result independent of line order in the resource: lines "b" then
            // "a" give "a\nb\n", with a newline after every line including the last.
            hashList.Sort();
            var tempHash = string.Empty;
            hashList.ForEach(s => tempHash += s + "\n");

            Log.WriteUnindent($"Hash retrieved, count: {hashList.Count}");
            return tempHash;
        }

        private static byte[] GetMd5Hash(string inputString)
        {
            var md5 = MD5.Create();
            return md5.ComputeHash(Encoding.UTF8.GetBytes(inputString));
        }

        public static string GetHashForString(string inputString)
        {
            var sb = new StringBuilder(); 
            foreach (var b in GetMd5Hash(inputString))
            {
                // Each of the 16 MD5 bytes becomes two uppercase hex digits, so the result is
                // always 32 characters; a byte of 10 becomes "0A".
                sb.Append(b.ToString("X2"));
            }

            return sb.ToString();
        }

        public static string GetHashFromAssembly(Assembly loadedAssembly)
        {
            Log.WriteIndent("Start");
            var hashString = string.Empty;
            try
            {
                var hashResourceName = GetHashResourceName(loadedAssembly);
                // With no ".hash" resource nothing is read and the empty string is returned.
                if (hashResourceName != null)
                {
                    using (var stream = loadedAssembly.GetManifestResourceStream(hashResourceName))
                    {
                        hashString = GetHashListFromStream(stream);
                    }
                    Log.Write("Assembly hash loaded.");
                }
            }
            catch (Exception e)
            {
                // Any failure while locating or reading the resource is logged and leaves the
                // result empty, so to the caller an unreadable resource looks the same as a
                // missing one.
                Log.Write($"Exception when trying to determine file hash: {e}");
            }
            Log.WriteUnindent($"End, {hashString.Length} length hash found.");
            return hashString;
        }

        private static string GetHashResourceName(Assembly loadedAssembly)
        {
            // Only the first manifest resource whose name ends in ".hash" is used; any others are
            // ignored.
            var result = loadedAssembly.GetManifestResourceNames().FirstOrDefault(r => r.EndsWith(".hash"));
            Log.Write(result != null ? $"Found resource name from assembly: {result}" : "Found no resource in given assembly.");
            return result;
        }

        public static string GetKspxHashFromFile(string fileName)
        {
            try
            {
                Log.Write($"Load package {fileName}");
                using (var fileStream = File.OpenRead(fileName))
                {
                    fileStream.Seek(0, SeekOrigin.Begin);
                    return GetKspxHashFromStream(fileStream);
                }
            }
            catch (Exception ex)
            {
                // A missing file or content that is not a readable zip ends here with an empty
                // result.
                Log.Write($"Could not read package from given file, returning empty string: {ex}");
            }

            return string.Empty;
        }

        public static string GetKspxHashFromStream(Stream filestream)
        {
            filestream.Seek(0, SeekOrigin.Begin);

            var hashList = new List<string>();
            using (var zip = Ionic.Zip.ZipFile.Read(filestream))
            {
                foreach (var entry in zip.Entries)
                {
                    // Entries whose names start with "Signature" are left out of the result.
                    if (entry.FileName.StartsWith("Signature"))
                    {
                        Log.Write($"Skipping {entry.FileName}");
                        continue;
                    }
                    // Each remaining entry contributes its name and CRC, e.g. "lib/a.dll:12345".
                    // The count logged below is zip.Entries.Count, so it includes the skipped
                    // entries.
                    hashList.Add($"{entry.FileName}:{entry.Crc}");
                }
                hashList.Sort();


                Log.Write($"Package data loaded, {zip.Entries.Count} objects added for comparison");
            }

            var returnHash = string.Empty;

            hashList.ForEach(s => returnHash += s + "\n");
            return returnHash;
        }

        

    }
}
