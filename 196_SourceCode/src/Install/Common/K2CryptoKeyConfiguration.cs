/*
 * Creates a machine-wide RSA key container and gives a service account read access to the file
 * that holds it. CreateKeyAndSetPermission creates or opens the container, takes its unique file
 * name, and builds the path under the common application data MachineKeys folder.
 * SetPermissionForServiceAccountUserAlternative skips key creation and instead rebuilds the file
 * name from a fixed prefix and the machine's MachineGuid registry value.
 */
using System;

namespace SourceCode.Install.Common
{
    using System.IO;
    using System.Security.AccessControl;
    using System.Security.Cryptography;
    using System.Security.Principal;

    public class K2CryptoKeyConfiguration
    {
         private static string KEYNAME = "K2Key";
         private static string KEYCONTAINERNAME = "K2ConfigurationKeys";
         private static string KEYCONTAINERDEFAULTSTARTOFFILENAME = "db8573807348096d6160652c022c7f1e";

         public string ServiceAccountUserName { get; set; }

         public K2CryptoKeyConfiguration(string serviceAccountUserName)
         {
             this.ServiceAccountUserName = serviceAccountUserName;
         }

         public void CreateKeyAndSetPermission()
         {
             string uniqueKeyContainerName = this.CreateKey();
             this.SetPermissionForServiceAccountUser(uniqueKeyContainerName);

         }

         private string CreateKey()
         {
             const int PROV_RSA_AES = 24;

             // The object initializer replaces the container name given to the constructor, so the
             // key lives in the container named by KEYCONTAINERNAME. UseMachineKeyStore places it
             // in the machine store, not the user profile.
             var cp = new CspParameters(PROV_RSA_AES, null, KEYNAME)
             {
                 KeyContainerName = KEYCONTAINERNAME,
                 Flags = CspProviderFlags.UseMachineKeyStore
             };

                // Constructing the provider creates the container when it is absent and opens it
                // otherwise. The unique container name returned is the key's file name on disk.
                using (var rsa = new RSACryptoServiceProvider(cp))
                {
                    return rsa.CspKeyContainerInfo.UniqueKeyContainerName;
                }
         }

        private void SetPermissionForServiceAccountUser(string keyContainerName)
        {

            // Machine-store RSA keys are files in this folder named by their unique container
            // name, so the combined path points at the key file itself.
            string keyContainerPath  = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Microsoft\Crypto\RSA\MachineKeys"), keyContainerName);

            Permissions.setFilePermissions(ServiceAccountUserName, keyContainerPath, FileSystemRights.Read);
        }

        public void SetPermissionForServiceAccountUserAlternative()
        {
            SC_Registry scReg = new SC_Registry();
            string machineGuid = scReg.GetHKLMKeyValue(@"SOFTWARE\Microsoft\Cryptography", "MachineGuid");
            // Builds the file name as the fixed prefix, an underscore, then the MachineGuid string
            // read from the registry.
            string keyContainerName = string.Format("{0}_{1}", KEYCONTAINERDEFAULTSTARTOFFILENAME, machineGuid);
            this.SetPermissionForServiceAccountUser(keyContainerName);
        }

    }
}
