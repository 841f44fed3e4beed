/*
 * Installs an X.509 certificate into a chosen store and location. Execute first looks for the
 * certificate by thumbprint. Only if that finds nothing and a file path is given does it load the
 * certificate from the file, with an optional password that may be given encrypted or as is. A
 * found or loaded certificate is handed to Certificates.InstallCert, and the result then passes
 * through LogWarningsErrors; any exception is logged and counts as failure.
 */
using System;
using SourceCode.Install.Logging;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Security;
using Encryption = SourceCode.Install.Security.Encryption;
using SourceCode.Install.VariableStore;
using System.Security.Cryptography.X509Certificates;

namespace SourceCode.Install.Package.Actions.Security
{
	public class InstallCert : ActionBase
	{
		/// <summary>
		/// StoreName defaults to Root and StoreLocation to LocalMachine; ThumbPrint, File and
		/// Password are all optional.
		/// </summary>
		public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
		{
			new TargetParameter("ThumbPrint") { Required = false },
			new TargetParameter("File") { Required = false },
			new TargetParameter("Password") { Required = false },
			new TargetParameter("StoreName") {
				DefaultValue = StoreName.Root,
				Required = true
			},
			new TargetParameter("StoreLocation")
			{
				DefaultValue = StoreLocation.LocalMachine,
				Required = true
			}
		};

		public override bool Execute(Targets.Target target)
		{
			Log.WriteIndent("Start Install Cert");
			var isSuccess = false;

			try
			{
				//Thumbprint
				var thumbprintVariable = target.GetValue(TargetParameters["ThumbPrint"], true);
				Log.Write($"Thumbprint: {thumbprintVariable}");

				//file
				var fileVariable = target.GetValue(TargetParameters["File"], true);
                Log.Write($"File: {fileVariable}");

                //Make sure that the certificate password is not tokenized
				var tokenizedPassword = string.Empty;
                var passwordVariable = target.GetValue(TargetParameters["Password"], true);
				if (!string.IsNullOrEmpty(passwordVariable))
				{
					tokenizedPassword = Encryption.SaltedDecrypt(passwordVariable, "K2Salt");
				}
                // Only whether decryption produced a value is logged, never the password itself.
                Log.WriteDebug($"Password decrypted: {!string.IsNullOrEmpty(tokenizedPassword)}");

                // An empty decrypt result falls back to the raw value, so both encrypted and plain
                // passwords are accepted.
                if (string.IsNullOrEmpty(tokenizedPassword))
				{
					tokenizedPassword = passwordVariable;
				}

				//Store Name
				var storeNameVariable = target.GetValue(TargetParameters["StoreName"], true);
				// Enum.Parse here is case-sensitive and throws on unknown names, which the catch
				// turns into failure; the same applies to the store location below.
				var storeName = (StoreName)Enum.Parse(typeof(StoreName), storeNameVariable);
				Log.Write($"StoreName: {storeName}");

				//Store Location
				var storeLocationVariable = target.GetValue(TargetParameters["StoreLocation"], true);
				var storeLocation = (StoreLocation)Enum.Parse(typeof(StoreLocation), storeLocationVariable);
                Log.Write($"Store Location: {storeLocation}");

                // The first lookup searches the named store under LocalMachine. If that misses,
                // FindCertificate is tried with the thumbprint alone.
                var cert = Certificates.FindCertificate(thumbprintVariable, storeName, StoreLocation.LocalMachine) ??
						   Certificates.FindCertificate(thumbprintVariable);

				if (cert == null && !string.IsNullOrEmpty(fileVariable))
				{
					Log.Write("Could not find cert in store using the thumbprint. Retrieving the cert from the specified file.");
					if (string.IsNullOrEmpty(tokenizedPassword))
					{
						// Without a password, the file is opened with a null password, and any
						// private key goes to the machine key set and is persisted.
						cert = new X509Certificate2(fileVariable, (string)null, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet);
					}
					else
					{
						// We need this because of this bug:
                        // https://support-cs.microsoft.com/en-us/kb/950365
                        // https://connect.microsoft.com/PowerShell/feedback/details/474814/powershell-managed-to-bypass-certificate-private-key-acl-featured-denial-of-service-vulnerability
						var flags = X509KeyStorageFlags.MachineKeySet |
									X509KeyStorageFlags.Exportable |
									X509KeyStorageFlags.PersistKeySet;

						cert = new X509Certificate2(fileVariable, tokenizedPassword, flags);
					}
				}

				// If neither the lookups nor the file produce a certificate, isSuccess stays
				// false.
				if (cert != null)
				{
					isSuccess = Certificates.InstallCert(cert, storeName, storeLocation);
				}
			}
			catch (Exception ex)
			{
				Log.Write($"Could not install cert: {ex} ");
				isSuccess = false;
			}

			// LogWarningsErrors decides the final value returned.
			isSuccess = LogWarningsErrors(isSuccess, target);

			Log.WriteIndent($"End Install Cert. Success: {isSuccess}");

			return isSuccess;
		}
	}
}
