/*
 * Converts directory account names between formats. DNToName goes from DN to a SAM-compatible name
 * through the Win32 TranslateName call in Secur32.dll, and NameToDN goes the other way through a
 * Translation object. Initialize must run before NameToDN, because Translation stays null until
 * then. Buffer sizes for the native call start from two static fields that grow to the largest
 * size seen, so every instance shares them.
 */
using System;
using System.Runtime.InteropServices;
using SourceCode.Security.ADManager;

namespace ADUM
{

    public class Translate : ITranslate
    {

        private SourceCode.Security.ADManager.Translation Translation;

        /// <summary>
        /// CharSet.Unicode binds the wide-character entry point, and SetLastError lets
        /// Marshal.GetLastWin32Error read the failure code afterwards.
        /// </summary>
        [DllImport("Secur32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int TranslateName(string lpAccountName, EXTENDED_NAME_FORMAT AccountNameFormat, EXTENDED_NAME_FORMAT DesiredNameFormat, System.Text.StringBuilder lpTranslatedName, ref int nSize);

        /// <summary>
        /// Starting buffer lengths in characters, not counting the terminator. They are raised
        /// after a successful resize and never lowered.
        /// </summary>
        private static int DNNameLength = 100;
        private static int SAMNameLength = 2;

        public Translate() : base()
        {
        }

        public void Initialize()
        {
            // The parameterless form always uses the PInvoke translation type.
            Translation = new SourceCode.Security.ADManager.Translation(SourceCode.Security.ADManager.K2UserManager2.eTranslationType.PInvoke);
        }

        public void Initialize(SourceCode.Security.ADManager.K2UserManager2.eTranslationType translationType)
        {
            Translation = new SourceCode.Security.ADManager.Translation(translationType);
        }

        //TRANSLATION FUNCTIONS

        public int TranslateNameToName(string lpAccountName, EXTENDED_NAME_FORMAT AccountNameFormat, EXTENDED_NAME_FORMAT DesiredNameFormat, System.Text.StringBuilder lpTranslatedName, ref int nSize)
        {

            return TranslateName(lpAccountName, AccountNameFormat, DesiredNameFormat, lpTranslatedName, ref nSize);

        }

        /// <summary>
        /// Only NameFullyQualifiedDN and NameSamCompatible targets get a buffer. nSize starts at
        /// the buffer length plus one for the terminating null.
        /// </summary>
        public string AllocTranslateName(string accountName, EXTENDED_NAME_FORMAT AccountNameFormat, EXTENDED_NAME_FORMAT DesiredNameFormat)
        {
            int nSize = 0;
            System.Text.StringBuilder lpTranslatedName = null;
            try
            {
                switch (DesiredNameFormat)
                {
                    case EXTENDED_NAME_FORMAT.NameFullyQualifiedDN:
                        nSize = DNNameLength + 1;
                        lpTranslatedName = new System.Text.StringBuilder(DNNameLength);
                        lpTranslatedName.Length = DNNameLength;
                        break;
                    case EXTENDED_NAME_FORMAT.NameSamCompatible:
                        nSize = SAMNameLength + 1;
                        lpTranslatedName = new System.Text.StringBuilder(SAMNameLength);
                        lpTranslatedName.Length = SAMNameLength;
                        break;
                }
                if (TranslateName(accountName, AccountNameFormat, DesiredNameFormat, lpTranslatedName, ref nSize) == 1)
                {
                    return lpTranslatedName.ToString();
                }
                else
                {
                    // On failure the call reports the required size in nSize. If that is more than
                    // the buffer holds, the buffer grows to nSize - 1, the shared length is raised
                    // and the call is tried once more. For example, a DN needing 150 characters
                    // fails with nSize 101 and returns 151; the retry uses length 150, and later
                    // calls start at 150.
                    if (nSize > lpTranslatedName.Length + 1)
                    {
                        lpTranslatedName.Length = nSize - 1;
                        switch (DesiredNameFormat)
                        {
                            case EXTENDED_NAME_FORMAT.NameFullyQualifiedDN:
                                DNNameLength = Math.Max(DNNameLength, nSize - 1);
                                break;
                            case EXTENDED_NAME_FORMAT.NameSamCompatible:
                                SAMNameLength = Math.Max(SAMNameLength, nSize - 1);
                                break;
                        }
                        if (TranslateName(accountName, AccountNameFormat, DesiredNameFormat, lpTranslatedName, ref nSize) == 1)
                        {
                            return lpTranslatedName.ToString();
                        }
                    }
                }
                // Reached when both attempts fail, or when the first fails without asking for more
                // space. The Win32 error code from the call becomes the exception.
                throw new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error());

            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                lpTranslatedName = null;
            }
        }

        public string NameToDN(string Name, System.Collections.Generic.List<Domain> domains)
        {
            System.Collections.Generic.List<SourceCode.Security.ADManager.Domain> ADUMDomains;
            // Each Domain is copied field by field into the library's Domain type through
            // ConvertDomains before translation.
            ADUMDomains = domains.ConvertAll(new System.Converter<Domain, SourceCode.Security.ADManager.Domain>(ConvertDomains));
            return Translation.TranslateNameToDN(Name, ADUMDomains);
        }

        public string DNToName(string DN)
        {
            // Win32 errors pass through unchanged. Any other failure is replaced by a plain
            // Exception whose message ends with the DN, and the original exception is not attached
            // as inner.
            try
            {
                // Translates a fully qualified DN into the SAM-compatible form.
                return AllocTranslateName(DN, EXTENDED_NAME_FORMAT.NameFullyQualifiedDN, EXTENDED_NAME_FORMAT.NameSamCompatible);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message + " Resolving User:" + DN);
            }
        }

        public static SourceCode.Security.ADManager.Domain ConvertDomains(Domain domain)
        {
            return new SourceCode.Security.ADManager.Domain(domain.Name, domain.Path, domain.UserName, domain.Password);
        }
    }

}
