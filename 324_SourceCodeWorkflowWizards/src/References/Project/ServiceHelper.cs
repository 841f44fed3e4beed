using System;
using System.Diagnostics;
using System.Text;
using System.IO;
using Microsoft.Win32;

namespace SourceCode.Workflow.Wizards.References.Project
{
    /// <summary>
    /// wrapping up the svcutil invoke
    /// </summary>
    public static class ServiceHelper
    {
        /// <summary>
        /// Cached after the first successful discovery. A failed discovery leaves it null, so the
        /// next call searches again.
        /// </summary>
        private static string _location = null;

        /// <summary>
        /// invoke the svcutil.exe
        /// </summary>
        /// <param name="args">arugments to run with svcutil.exe</param>
        /// <returns>process result</returns>
        /// <exception cref="System.Exception">the Svcutil.exe cannot be found.</exception>
        public static string SvcUtilInvoke(string args)
        {
            if (_location == null)
            {
                DiscoverLocation();
            }

            string result;
            using (Process p = new Process())
            {
                // Only standard error is captured, and it is the method's return value. It is
                // empty when svcutil writes nothing there.
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.Arguments = args;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.FileName = _location;
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;

                p.Start();
                // Standard error is read to the end before waiting. Waiting first could block
                // forever once the child fills the pipe buffer.
                result = p.StandardError.ReadToEnd();
                p.WaitForExit();
            }
            return result;
        }

        /// <summary>
        /// Read the Svcutil.exe location from the Windows SDK registry entry
        /// </summary>
        /// <exception cref="System.Exception"> when the Windows SDK or Svcutil.exe cannot be found.</exception>
        private static void DiscoverLocation()
        {
            // Looks up the SDK's CurrentInstallFolder and expects <folder>\bin\SvcUtil.exe. It
            // throws when the key, the value or the file is missing.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft SDKs\Windows");
            object path = null;

            if (key == null)
            {
                throw new Exception("Unable to discover the service. The Windows SDK installation cannot be found.");
            }

            path = key.GetValue("CurrentInstallFolder");
            if (path == null)
            {
                throw new Exception("Unable to discover the service. The Windows SDK installation cannot be found.");
            }

            string location = Path.Combine(path.ToString(), "bin");
            location = Path.Combine(location, "SvcUtil.exe");

            if (!File.Exists(location))
            {
                throw new Exception("Unable to discover the service. The ServiceModel Metadata Utility Tool (Svcutil.exe) cannot be found.");
            }
            _location = location;
        }

        /// <summary>
        /// Parse versions like "v3,0827"
        /// </summary>
        /// <param name="version">version string</param>
        /// <returns>float version</returns>
        private static float ParseVersion(string version)
        {
            // Keeps only digits and dots, so "v3.5" becomes "3.5" and parses to 3.5. Input with no
            // digits leaves an empty string, which float.Parse rejects with a FormatException.
            StringBuilder sb = new StringBuilder();
            foreach (char c in version)
            {
                if (char.IsDigit(c) || c == '.')
                {
                    sb.Append(c);
                }
            }
            return float.Parse(sb.ToString());
        }

        /// <summary>
        /// Read bytes from the given <see cref="System.IO.Stream"/>.
        /// </summary>
        /// <param name="stream">The stream to read from</param>
        /// <returns>The bytes read from the given stream</returns>
        public static byte[] ReadBytes(Stream stream)
        {
            //Must make sure the stream starts at the beginning before reading the bytes
            stream.Position = 0;

            // The stream must be seekable, because Position and Length are used.
            byte[] data = new byte[stream.Length]; //Be sure to use a long to state the length of the stream

            int length = (int)stream.Length; //Just int32 should work
            int read = 0;

            // Read may return fewer bytes than asked, so it loops. A return of 0 means end of
            // stream, and any unread tail of the buffer stays zero.
            while (length > 0)
            {
                int n = stream.Read(data, read, length);

                if (n == 0)
                {
                    break;
                }

                read += n;
                length -= n;
            }

            // Closes the caller's stream, so it cannot be used after this call.
            stream.Close();
            return data;
        }
    }
}
