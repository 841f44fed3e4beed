using System;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using SourceCode.Install.Logging;
using static SourceCode.Install.Logging.CommonAttribute;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Security;

namespace SourceCode.Install.Package.Actions
{
	/// <summary>
	/// Add access to certificate to be able to use private key.
	/// </summary>
	public class AddAccessToCertificate : ActionBase
	{
		#region Code section you need to modify to pass in your paramaters and results

		/// <summary>
		/// Defines the target parameters used in the code.
		/// These are ALL the variables we expect to receive from the server xml file.
		/// </summary>
		public override TargetParameterCollection TargetParameters { get; set; } = new TargetParameterCollection
		{
			new TargetParameter(name: "ThumbPrint") { Required = true },
			new TargetParameter(name: "User") { Required = true },
			new TargetParameter(name: "Rights") { DefaultValue = "FullControl", Required = false },
			new TargetParameter(name: "StoreName") { Required = false },
		};

		#endregion

		#region Functional code

		/// <summary>
		/// Use the execute method to call the code you want to use to inject your settings.
		/// </summary>
		/// <param name="target">The current target.</param>
		public override bool Execute(Target target)
		{
			Log.WriteIndent("Start");
			bool success = true;
			try
			{
				var thumbPrint = target.GetValue(TargetParameters["ThumbPrint"]);
				var user = target.GetValue(TargetParameters["User"]);
				// Rights must be a FileSystemRights enum name such as FullControl. An invalid name
				// is caught below and the action returns false.
				var rights = (FileSystemRights) Enum.Parse(typeof(FileSystemRights), target.GetValue(TargetParameters["Rights"]));


				X509Certificate2 cert;
				var certStoreName = target.GetValue(TargetParameters["StoreName"]);
				// With StoreName, only that store under LocalMachine is searched. Without it, the
				// search uses FindCertificate's own defaults.
				if (!string.IsNullOrEmpty(certStoreName))
				{
					var storename = (StoreName)Enum.Parse(typeof(StoreName), certStoreName);
					cert = Certificates.FindCertificate(thumbPrint, storename, StoreLocation.LocalMachine);
				}
				else
				{
					cert = Certificates.FindCertificate(thumbPrint);
				}
			

				// The certificate's own thumbprint is passed on, not the input string. A
				// certificate that is not found makes this line throw, which is reported as a
				// failure.
				Certificates.AddAccessToCertificate(cert.Thumbprint, user, rights);

			}
			catch (Exception ex)
			{
				Log.Write($"Could not add access to cert: {ex}");
				success = false;
			}

			Log.WriteIndent($"Done. Successful: {success}");
			return success;
		}

		#endregion
	}
}
