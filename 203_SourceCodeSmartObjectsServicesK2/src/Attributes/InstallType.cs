/*
 * The two InstallType values, which ExcludedInstallTypeAttribute lists.
 */
namespace SourceCode.SmartObjects.Services.K2Management.Attributes
{
    public enum InstallType
    {
        Belbera,
        Appit
    }
}
