using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SourceCode.Licensing
{
	/// <summary>
	/// Server, user and fixed keys, and the licence key formats. No licence key format is known
	/// to this build, so the format checks accept no key.
	/// </summary>
	internal sealed partial class K2LicenseValidator
	{
		internal static string GetServerKey(string execPath)
		{
			return GetServerKey(execPath, false);
		}

		/// <summary>
		/// The 16 character key of this server: taken from the machine name and, in the current
		/// format, also from the folder the server runs from.
		/// </summary>
		internal static string GetServerKey(string execPath, bool oldVersion)
		{
			string machine = Environment.MachineName.ToUpperInvariant();
			return GetFixedKey(oldVersion ? machine : machine + "|" + Path.GetFullPath(execPath ?? ".").TrimEnd(Path.DirectorySeparatorChar).ToUpperInvariant());
		}

		internal static string GetUserKey(string UserName, string Password)
		{
			return GetFixedKey(UserName + "|" + Password);
		}

		/// <summary>
		/// The first 16 hexadecimal characters of the SHA-256 hash of the data.
		/// </summary>
		internal static string GetFixedKey(string inData)
		{
			using (SHA256 sha = SHA256.Create())
			{
				byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(inData ?? string.Empty));
				return BitConverter.ToString(hash, 0, 8).Replace("-", "");
			}
		}

		internal static K2License ValidateLicenseKeyV1(string LicenseString, string KeyString)
		{
			return null;
		}

		internal static K2License ValidateLicenseKeyV2(string LicenseString, string KeyString)
		{
			return null;
		}
	}
}
