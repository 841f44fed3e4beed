/*
 * Hosting outcome for a type name; TypeHosted is 0, the default value.
 */
namespace SourceCode.Hosting.Server.Interfaces
{
    public enum HostedTypeStatus
    {
        TypeHosted = 0,
        TypeNotFound,
        TypeNotLicensed,
        TypeNotHosted,
    }
}
