/*
 * Declares a set of account-name formats and an interface for converting account names between
 * them. The interface also converts between a name and a distinguished name, using a list of
 * domains for that direction.
 */
#region 

using System.Collections.Generic;
using System.Security.Principal;
using System.Text;

#endregion

namespace ADUM
{
    public enum EXTENDED_NAME_FORMAT {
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

    /// <summary>
    /// interface used to convert a sAMAccountName to a
    /// distinguishedName and back
    /// </summary>
    public interface ITranslate
    {
        /// <summary>
        /// The caller supplies the output buffer and its capacity in nSize. nSize is passed by
        /// reference so an implementation can write a size back, and the int result carries the
        /// outcome.
        /// </summary>
        int TranslateNameToName(string lpAccountName,
                                    EXTENDED_NAME_FORMAT AccountNameFormat,
                                    EXTENDED_NAME_FORMAT DesiredNameFormat,
                                    StringBuilder lpTranslatedName,
                                    ref int nSize);

        /// <summary>
        /// Takes the same inputs as TranslateNameToName but returns the translated name as a
        /// string, so the caller does not size a buffer.
        /// </summary>
        string AllocTranslateName(string accountName,
                                            EXTENDED_NAME_FORMAT AccountNameFormat,
                                            EXTENDED_NAME_FORMAT DesiredNameFormat);

        string NameToDN(string Name, List<Domain> domains);

        string DNToName(string DN);
    }
}
