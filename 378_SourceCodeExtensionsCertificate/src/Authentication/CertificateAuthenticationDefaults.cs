namespace SourceCode.Extensions.Certificate.Authentication;

/// <summary>
/// Default values related to <see cref="CertificateAuthenticationMiddleware"/>.
/// </summary>
public static class CertificateAuthenticationDefaults
{
    /// <summary>
    /// The default value used for <see cref="CertificateAuthenticationSchemeOptions.AuthenticationScheme"/>.
    /// </summary>
    public const string AuthenticationScheme = "EXTERNAL";

    /// <summary>
    /// Default value for <see cref="CertificateAuthenticationSchemeOptions.DisplayName"/>.
    /// </summary>
    internal const string DisplayName = "Certificate Authentication";

    /// <summary>
    /// Key used for scoping <see cref="CertificateAuthenticationSchemeOptions"/> in <see cref="AuthenticationProperties"/>.
    /// </summary>
    internal const string CertificateOptionsKey = "CertificateOptions";

    /// <summary>
    /// The policy name that correlates to the role name <see cref="EnvironmentOwnerRole"/>.
    /// </summary>
    public const string EnvironmentOwnerPolicyName = "EnvironmentOwnerPolicy";

    /// <summary>
    /// The name of the Environment Owner role, used for authentication/authorization with specific endpoints.
    /// </summary>
    public const string EnvironmentOwnerRole = "EnvironmentOwner";

    /// <summary>
    /// The default value of the subject that allows authentication/authorization with Environment Owner endpoints.
    /// </summary>
    public const string EnvironmentOwnerSubject = "Environment Owner";

    /// <summary>
    /// The policy name that correlates to the role name <see cref="RegionOwnerRole"/>.
    /// </summary>
    public const string RegionOwnerPolicyName = "RegionOwnerPolicy";

    /// <summary>
    /// The name of the Region role name, used for authentication/authorization with specific endpoints.
    /// </summary>
    public const string RegionOwnerRole = "RegionOwner";

    /// <summary>
    /// The default value of the subject that allows authentication/authorization with Region endpoints.
    /// </summary>
    public const string RegionOwnerSubject = "Region Owner";
}
