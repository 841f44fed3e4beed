/*
 * Records a server key derived from the service's install folder and validates the stored license
 * key, writing a readable status message to the registry configuration in every case. isValid
 * never returns false: it either returns true or throws. The wrong-product and expired checks
 * throw inside the try block, so they also reach the catch, which overwrites their message with a
 * generic "key not found" status.
 */
using System;
using System.ServiceProcess;
using System.IO;
using SourceCode.ServiceObjectModel.Core.Platform;
using SourceCode.ServiceObjectModel.Core.Reporting;
using System.Reflection;
using SourceCode.Licensing;
using SourceCode.ServiceObjectModel.Core.Configuration;

namespace SourceCode.ServiceObjectModel.Server.Runtime.Service
{
    internal sealed class ServerLicense
    {
        public static void SetServerKey()
        {
            // The key is computed from the directory that holds the executing assembly.
            Registry.SetServerKey(K2LicenseValidator.GetServerKey(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)));
        }

        public static bool isValid()
        {
            try
            {
            string LicKey = Registry.LicenseKey();
            K2License License = new K2License();
            License = K2LicenseValidator.ValidateServerLicenseKey(LicKey);
            if (License.LicensedProduct != LicenseProduct.K2CONNECT)
            {
                Registry.SetLicenseDetails("Not a valid CALRELIO connect license.");
                throw new Exception("Not a valid CALRELIO connect license");
            }
            // Only licenses with Expires set are date-checked. A non-expiring license skips
            // straight to recording its display string.
            if (License.Expires && License.ExpiryDate < DateTime.Now)
            {
                Registry.SetLicenseDetails("The CALRELIO connect License has expired.");
     		      throw new Exception("The CALRELIO connect License has expired");
    	      }
            Registry.SetLicenseDetails(License.GetDisplayString());
            }
            catch 
            {
                Registry.SetLicenseDetails("Valid CALRELIO connect License key not found.");
                throw new Exception("Valid CALRELIO connect License key not found.");
            }
            return true;
        }

    }
}
