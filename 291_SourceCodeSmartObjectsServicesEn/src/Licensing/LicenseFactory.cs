/*
 * Implements ILicenseFactory by passing the nonce and identifier unchanged to License.Create and
 * returning its license.
 */
using System;
using SourceCode.Features.Licensing;

namespace SourceCode.SmartObjects.Services.Endpoints.Rest.Licensing
{
    internal class LicenseFactory : ILicenseFactory
    {
        public ILicense Create(Byte[] nonce, Byte[] identifier)
        {
            return License.Create(nonce, identifier);
        }
    }
}
