/*
 * Gives each Windows Installer state a name whose integer value matches the native constant, so
 * casting to or from int passes states to native calls unchanged.
 */
namespace SourceCode.SetupManager
{
    /// <summary>
    /// Windows Installer's INSTALLSTATE values (msi.h), as MsiConfigureProductEx takes them.
    /// </summary>
    public enum INSTALLSTATE
    {
        INSTALLSTATE_NOTUSED = -7,
        INSTALLSTATE_BADCONFIG = -6,
        INSTALLSTATE_INCOMPLETE = -5,
        INSTALLSTATE_SOURCEABSENT = -4,
        INSTALLSTATE_MOREDATA = -3,
        INSTALLSTATE_INVALIDARG = -2,
        INSTALLSTATE_UNKNOWN = -1,
        INSTALLSTATE_BROKEN = 0,
        INSTALLSTATE_ADVERTISED = 1,
        INSTALLSTATE_ABSENT = 2,
        INSTALLSTATE_LOCAL = 3,
        INSTALLSTATE_SOURCE = 4,
        INSTALLSTATE_DEFAULT = 5
    }
}
