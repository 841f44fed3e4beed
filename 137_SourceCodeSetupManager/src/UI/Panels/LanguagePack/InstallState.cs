/*
 * Keeps one static, settable list of install packages, starting empty, shared by the whole
 * process.
 */
using System.Collections.Generic;
using SourceCode.Install.Package;

namespace SourceCode.SetupManager.UI.Panels.LanguagePack
{
    public static class InstallState
    {
        public static List<InstallPackage> CurrentPackages { get; set; } = new List<InstallPackage>();
    }
}
