/*
 * Implements ILicenseFactory by passing the nonce and identifier bytes, as given, to
 * License.Create.
 */
using SourceCode.Features.Licensing;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Licensing
{
    internal class LicenseFactory : ILicenseFactory
    {
        public ILicense Create(byte[] nonce, byte[] identifier)
        {
            return License.Create(nonce, identifier);
        }
    }
}
