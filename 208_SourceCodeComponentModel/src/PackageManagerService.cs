using System.IO;
using System.IO.Packaging;

namespace SourceCode.ComponentModel
{
	/// <summary>
	/// Checks the packages that sessions load: a package whose stored digital signatures all verify
	/// may deploy system items.
	/// </summary>
	public static class PackageManagerService
	{
		/// <summary>
		/// True when the package in the stream is signed and every signature verifies. The stream is
		/// read from its current position and is left open.
		/// </summary>
		public static bool VerifyStoredSignature(Stream packageStream)
		{
			using (var package = Package.Open(packageStream, FileMode.Open, FileAccess.Read))
			{
				var signatures = new PackageDigitalSignatureManager(package);
				return signatures.IsSigned && signatures.VerifySignatures(false) == VerifyResult.Success;
			}
		}
	}
}
