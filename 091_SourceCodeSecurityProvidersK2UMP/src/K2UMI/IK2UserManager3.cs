using System.Collections.Generic;

namespace SourceCode.K2UMI
{
    /// <summary>
    /// A user manager that gives the certificates of a user.
    /// </summary>
    public interface IK2UserManager3
    {
        List<byte[]> GetUserCertificates(string UserName);
    }
}
