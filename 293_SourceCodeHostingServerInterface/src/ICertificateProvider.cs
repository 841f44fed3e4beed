/*
 * Returns a user name's certificates, each as a raw byte array.
 */
using System.Collections.Generic;

namespace SourceCode.Hosting.Server.Interfaces
{
    public interface ICertificateProvider
    {
        List<byte[]> GetUserCertificates(string userName);
    }
}
