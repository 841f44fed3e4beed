/*
 * Keeps one IInstallChecking in a static property and forwards each call to it. Instantiate or the
 * setter must run first; until then every forwarding method throws NullReferenceException because
 * InstallChecker is null.
 */
namespace SourceCode.Install.Windows.InstallChecking
{
    /// <summary>
    /// Holds the one installed-product checker that the installer steps ask.
    /// </summary>
    public static class InstallCheckingService
    {
        /// <summary>
        /// Publicly settable, so any caller can replace the checker that all later calls reach.
        /// </summary>
        public static IInstallChecking InstallChecker { get; set; }

        public static void Instantiate(IInstallChecking installChecker)
        {
            InstallChecker = installChecker;
        }

        public static void ClearCache()
        {
            InstallChecker.ClearCache();
        }

        public static bool IsProductInstalledByGUID(string guid)
        {
            return InstallChecker.IsProductInstalledByGUID(guid);
        }

        public static bool IsProductInstalledfromNamePart(string namePart)
        {
            return InstallChecker.IsProductInstalledfromNamePart(namePart);
        }

        /// <summary>
        /// Unlike the interface, caseSensitive defaults to false here.
        /// </summary>
        public static bool IsProductInstalledfromNamePart(string[] nameParts, bool caseSensitive = false, bool skipSpecialMatching = false)
        {
            return InstallChecker.IsProductInstalledfromNamePart(nameParts, caseSensitive, skipSpecialMatching);
        }

        /// <summary>
        /// Forwards to the interface's version-only check under a shorter name.
        /// </summary>
        public static bool IsProductInstalledfromVersionOnly(string productName, string version)
        {
            return InstallChecker.IsK2ProductInstalledFromVersionOnly(productName, version);
        }

        public static string GetGUIDfromNamePart(string[] productNames, bool caseSensitive)
        {
            return InstallChecker.GetGUIDfromNamePart(productNames, caseSensitive);
        }
    }
}
