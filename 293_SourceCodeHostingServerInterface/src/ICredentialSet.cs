using System.Collections.Generic;

namespace SourceCode.Hosting.Server.Interfaces
{
    /// <summary>
    /// Credential set container.
    /// </summary>
    /// <remarks>This object holds a parent/child tree of credential objects. The root credential is the CALRELIO login, while the children are the security labels.</remarks>
    public interface ICredentialSet
    {
        /// <summary>
        /// Gets the credentials.
        /// </summary>
        IList<ICredential> Credentials { get; }

        /// <summary>
        /// Gets the primary credential.
        /// </summary>
        ICredential PrimaryCredential { get; }

        /// <summary>
        /// Gets the credentials.
        /// </summary>
        /// <param name="securityLabelName">Name of the security label.</param>
        /// <returns>A list of credentials.</returns>
        IList<ICredential> GetCredentials(string securityLabelName);
    }
}
