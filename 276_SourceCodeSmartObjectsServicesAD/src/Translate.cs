using System;
using System.Text;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.DirectoryServices;

namespace SourceCode.SmartObjects.Services.AD
{
		/// <summary>
		/// Converts between an nt4account\loginname and an Active Directory distinguished name
		/// </summary>
		public class Translate 
		{
			/// <summary>
			/// SetLastError lets Marshal.GetLastWin32Error read the failure code after a false
			/// return, and the result is marshalled as a one-byte boolean.
			/// </summary>
			[DllImport("Secur32.dll", SetLastError=true)]
            [return: MarshalAs(UnmanagedType.U1)]
            private static extern bool TranslateName
            (
                String lpAccountName,
                EXTENDED_NAME_FORMAT AccountNameFormat,
                EXTENDED_NAME_FORMAT DesiredNameFormat,
                StringBuilder lpTranslatedName,
                out int nSize
            );
 
            /// <summary>
            /// Name transulation enumerator
            /// </summary>
            enum EXTENDED_NAME_FORMAT
            {
                NameUnknown = 0,
                NameFullyQualifiedDN = 1,
                NameSamCompatible = 2,
                NameDisplay = 3,
                NameUniqueId = 6,
                NameCanonical = 7,
                NameUserPrincipal = 8,
                NameCanonicalEx = 9,
                NameServicePrincipal = 10,
                NameDnsDomain = 12
             }
 
             public static string NameToDN(string Name)
             {
                  string strResult = "";
                  StringBuilder result = new StringBuilder(4096);
                  int resultSize = result.Capacity;
                  try
                  {
					  Version OSVersion = System.Environment.OSVersion.Version;
					  // Major and minor are summed. Version 6.1 gives 7 and declares the input as
					  // SAM-compatible, while 5.0 gives 5 and passes NameUnknown so the system
					  // detects the input format.
					  if (OSVersion.Major + OSVersion.Minor > 5) //Vista/2008 and above
					  {
						  if (TranslateName(Name, EXTENDED_NAME_FORMAT.NameSamCompatible, EXTENDED_NAME_FORMAT.NameFullyQualifiedDN, result, out resultSize))
						  {
							  strResult = result.ToString();;
						  }
						  else
						  {
							  throw new Win32Exception(Marshal.GetLastWin32Error());
						  }
					  }
					  else //W2K and XP
					  {
						  if (TranslateName(Name, EXTENDED_NAME_FORMAT.NameUnknown, EXTENDED_NAME_FORMAT.NameFullyQualifiedDN, result, out resultSize))
						  {
							  strResult = result.ToString();;
						  }
						  else
						  {
							  throw new Win32Exception(Marshal.GetLastWin32Error());
						  }
					  }
                  }
                  catch (Exception ex)
                  {
                      throw ex;
                  }
                  return strResult;
 
             }

				public static string DNToName(string DN)
				{
					string strResult = "";
					StringBuilder result = new StringBuilder(4096);
					int resultSize = result.Capacity;
					try
					{
						if (TranslateName(DN, EXTENDED_NAME_FORMAT.NameFullyQualifiedDN, EXTENDED_NAME_FORMAT.NameSamCompatible, result, out resultSize))
						{
							strResult = result.ToString();
						}
						else
						{
							throw new Win32Exception(Marshal.GetLastWin32Error());
						}
 
					}
					catch (Exception ex)
					{
						throw ex;
					}
					return strResult;
				}

        }
}
