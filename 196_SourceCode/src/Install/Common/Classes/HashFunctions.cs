using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;

namespace SourceCode.Install.Common.Classes
{
	public class HashFunctions
	{
		/// <summary>
		/// Calculate the MD5 hash of a file
		/// </summary>
		/// <param name="filename">Path to file including extension.</param>
		/// <returns>Base64 file hash, or empty when it could not be calculated</returns>
		public static string GetFileHash( string filename )
		{
			SC_Trace.WriteIndent("Start Get File Hash");
			SC_Trace.Write("File to hash: '{0}'", filename);
			string hash = String.Empty;

			// A missing file yields an empty string rather than an exception, so callers must
			// treat empty as "no hash", not as a match.
			if ( File.Exists(filename) )
			{
				try
				{
					using ( Stream fsread = new FileStream(filename, FileMode.Open, FileAccess.Read ) )
					{
						// MD5 digests are 16 bytes, so a successful result is always 24 Base64
						// characters.
						hash = Convert.ToBase64String(MD5.Create().ComputeHash(fsread));
					}
				}
				catch ( Exception ex )
				{
					// Any read or hash failure is logged and swallowed, leaving the result empty.
					SC_Trace.Write("Error calculating hash, Error: '{0}'", ex.ToString());
				}

			}

			SC_Trace.Write("File Hash: '{0}'", hash);
			SC_Trace.WriteUnindent("End Get File Hash");
			return hash;
		}
	}
}
