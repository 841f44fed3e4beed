/*
 * Declares the checks the installer makes about installed products: by exact name, by GUID, by
 * name fragments, or by product and version. It also declares lookups of a GUID or an installed
 * version, and a call that clears cached results.
 */
namespace SourceCode.Install.Windows.InstallChecking
{
    /// <summary>
    /// What the installers ask of the installed-product checker held by InstallCheckingService.
    /// </summary>
    public interface IInstallChecking
    {
        void ClearCache();
        bool IsProductInstalledByName(string name);
        bool IsProductInstalledByGUID(string guid);
        bool IsProductInstalledfromNamePart(string namePart);
        bool IsProductInstalledfromNamePart(string[] nameParts, bool bCaseSensitive, bool skipSpecialMatching = false);
        bool IsK2ProductInstalledFromVersionOnly(string productName, string version);
        string GetGUIDfromNamePart(string[] productNames, bool caseSensitive);
        string GetInstallVersionByGUID(string guid);
    }
}
