using System;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Licensing;

namespace SourceCode.Forms.Runtime
{
    internal class LicenseHelper
    {
        /// <summary>
        /// Returns the first license that passes validation, in dictionary order. Throws if none is
        /// valid.
        /// </summary>
        internal static K2License RetrieveLicense(ILicenseManager licenseManager)
        {
            foreach (K2License lic in licenseManager.GetLicenses().Values)
            {
                if (ValidateLicense(lic, false))
                {
                    return lic;
                }
            }

            throw new ApplicationException(SR.GetString("ErrorLicenseNotFoundOrExpired"));
        }

        internal static Boolean ValidateLicense(K2License license)
        {
            return ValidateLicense(license, true);
        }

        /// <summary>
        /// A license is valid for the forms product (K2BLACKJAX) when it either never expires or its
        /// expiry is at or after the current local time. With throwLicenseException false, it
        /// returns false instead of throwing.
        /// </summary>
        internal static Boolean ValidateLicense(K2License license, Boolean throwLicenseException)
        {
            if (license != null)
            {
                // Verify license is for Forms server
                if(license.LicensedProduct == LicenseProduct.K2BLACKJAX)
                {
                    if (license.Expires)
                    {
                        if (license.ExpiryDate >= DateTime.Now)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            if (throwLicenseException)
            {
                throw new ApplicationException(SR.GetString("ErrorLicenseNotFoundOrExpired"));
            }

            return false;
        }
    }
}
