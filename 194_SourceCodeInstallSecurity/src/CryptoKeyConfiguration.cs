using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Cryptography;

namespace SourceCode.Install.Security
{
    /// <summary>
    /// Creates a machine RSA key container and grants the service account read access to its key
    /// file.
    /// </summary>
    public class CryptoKeyConfiguration
    {
        public string ServiceAccountUserName { get; set; }

        public CryptoKeyConfiguration(string serviceAccountUserName)
        {
            ServiceAccountUserName = serviceAccountUserName;
        }

        /// <summary>
        /// Create a new key container and pair
        /// </summary>
        public void CreateKeyAndSetPermission(string keyName, string containerName)
        {
            string uniqueKeyContainerName = CreateKey(keyName, containerName);

            SetPermissionForServiceAccountUser(uniqueKeyContainerName);
        }

        private string CreateKey(string keyName, string keyContainerName)
        {
            // Provider type 24 is PROV_RSA_AES. UseMachineKeyStore places the key file under
            // MachineKeys, which is the folder the permission step expects.
            var parms = new CspParameters(24, null, keyName);
            parms.KeyContainerName = keyContainerName;
            parms.Flags = CspProviderFlags.UseMachineKeyStore;

            using (var rsaProvider = new RSACryptoServiceProvider(parms))
            {
                // Constructing the provider creates the container if it does not exist. Its unique
                // name is the file name on disk.
                return rsaProvider.CspKeyContainerInfo.UniqueKeyContainerName;
            }
        }

        private void SetPermissionForServiceAccountUser(string keyContainerName)
        {
            var privateKeyLocation = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Microsoft\Crypto\RSA\MachineKeys"), keyContainerName);

            Permissions.SetFilePermissions(ServiceAccountUserName, privateKeyLocation, FileSystemRights.Read);
        }

        /// <summary>
        /// Use an alternative way for finding key container holder. Might not work but only solution if not running as System
        /// </summary>
        /// <param name="keyContainerOfflineName"></param>
        public void SetPermissionForServiceAccountUserAlternative(string keyContainerOfflineName)
        {
            // Throws NullReferenceException if the key or value cannot be read. The file name is
            // assumed to be the container name followed by an underscore and the machine GUID.
            var machineGuid = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography", false).GetValue("MachineGuid").ToString();
            //need to applender KeyContainerName and MachineGuid because we don't have access to the key and can not get its uniquename
            SetPermissionForServiceAccountUser($"{keyContainerOfflineName}_{machineGuid}");
        }
    }

}
