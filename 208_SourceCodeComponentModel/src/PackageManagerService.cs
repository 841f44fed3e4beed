using System.IO;
using System.IO.Packaging;
using System.Linq;

namespace SourceCode.ComponentModel
{
	/// <summary>
	/// Checks the packages that sessions load: a package whose stored digital signatures all verify
	/// may deploy system items.
	/// </summary>
	public static class PackageManagerService
	{
		private const string DigitalSignatureOrigin = "http://schemas.openxmlformats.org/package/2006/relationships/digital-signature/origin";

		/// <summary>
		/// True when the package in the stream is signed and every signature verifies. The stream is
		/// read from its current position and is left open.
		/// </summary>
		public static bool VerifyStoredSignature(Stream packageStream)
		{
			using (var package = Package.Open(packageStream, FileMode.Open, FileAccess.Read))
			{
				// A package that names no signature origin holds no signature.
				if (!package.GetRelationshipsByType(DigitalSignatureOrigin).Any())
					return false;

				var signatures = new PackageDigitalSignatureManager(package);
				return signatures.IsSigned && signatures.VerifySignatures(false) == VerifyResult.Success;
			}
		}
	}
}
