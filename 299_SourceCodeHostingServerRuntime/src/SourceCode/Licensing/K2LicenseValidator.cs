/*
 * Validates license strings against 16-character key strings. Server keys are built from the
 * calling assembly's folder and user keys from a user name and password. The license length then
 * selects the validation routine, and for the longest form a version digit inside the string
 * decides further. Also compares the public key tokens of two assemblies.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace SourceCode.Licensing
{
	/// <summary>
	/// Validates server and user license keys.
	/// </summary>
	internal sealed partial class K2LicenseValidator
	{
        internal static K2License ValidateServerLicenseKey(string LicenseString)
        {
            // GetCallingAssembly is the assembly of the method that called this one. Its CodeBase
            // URI becomes a local path whose directory goes to GetServerKey.
            string execPath = Path.GetDirectoryName(new Uri(Assembly.GetCallingAssembly().CodeBase).LocalPath);
            return ValidateLicenseKey(LicenseString, GetServerKey(execPath));
        }

	    internal static K2License ValidateUserLicenseKey(string LicenseString, string UserName, string Password)
	    {
	        return ValidateLicenseKey(LicenseString, GetUserKey(UserName, Password));
	    }

		internal static K2License ValidateLicenseKey(string LicenseString, string KeyString)
		{
			try
			{
				// Lengths 20 and 36 go to V1 and 53 to the versioned check, and the key must be 16
				// characters. Any other length throws. That exception, a null argument or any
				// validator failure is rethrown as "Error Validating License" with the original as
				// the inner exception.
				if ((LicenseString.Length == 20 ||
					LicenseString.Length == 36 ||
					LicenseString.Length == 53) &&
					(KeyString.Length == 16))
				{
					K2License valid = null;
					if ((LicenseString.Length == 20) || (LicenseString.Length == 36))
					{
						valid = ValidateLicenseKeyV1(LicenseString, KeyString);
						return valid;
					}
					else if (LicenseString.Length == 53)
					{
						valid = ValidateVersionedLicenseKey(LicenseString, KeyString);
						return valid;
					}
				}
				else
				{
					throw new Exception("License length not equal to key string. LicenseString: " + LicenseString + "; KeyString:" + KeyString);
				}

			}
			catch (Exception EX)
			{
				throw new Exception("Error Validating License", EX);
			}

            return null;
		}

		#region Key Pair Validation

		internal static bool ComparePublicKeys(Assembly executingAssembly, Assembly callingAssembly)
		{
            try
            {
                AssemblyName b1 = new AssemblyName(callingAssembly.FullName);
                AssemblyName b2 = new AssemblyName(executingAssembly.FullName);
                bool retVal = false;

                byte[] baCaller = b1.GetPublicKeyToken();
                byte[] baExecuting = b2.GetPublicKeyToken();

                // Returns true only when both tokens have the same length and every byte matches.
                // Two empty tokens compare equal, while tokens differing only in their last byte
                // do not.
                int baLen = baCaller.Length;
                if (baLen == baExecuting.Length)
                {
                    retVal = true;
                    for (int i = 0; i < baLen; i++)
                    {
                        if (baCaller[i] != baExecuting[i])
                        {
                            retVal = false;
                            break;
                        }
                    }
                }
                return retVal;
            }
            catch (Exception)
            {
                // The exception is rethrown with its original stack trace.
                Console.WriteLine("This is an unexpected exception");
                throw;
            }
		}

		#endregion //Key Pair Validation
		
		

		internal static K2License ValidateVersionedLicenseKey(string LicenseString, string KeyString)
		{
			// The third character is parsed as the version, and only 2 is handled: any other digit
			// returns null. A non-digit makes Convert throw FormatException.
			int version = Convert.ToInt32(LicenseString.Substring(2, 1));
			if (version == 2)
			{
				return ValidateLicenseKeyV2(LicenseString, KeyString);
			}
			else
				return null;
		}
	}
}
