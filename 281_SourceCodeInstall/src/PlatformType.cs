/*
 * Distinguishes on-premises K2Five builds, value 0, from K2Cloud builds.
 */
namespace SourceCode.Install
{
    public enum PlatformType
    {
        K2Five =0,
        K2Cloud
    }
}
