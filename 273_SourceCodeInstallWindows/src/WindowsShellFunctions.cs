namespace SourceCode.Install.Windows
{
    using System;
    using System.Reflection;
    using SourceCode.Install.Logging;

    /// <summary>
    /// Shell links (.lnk files) through the Windows Script Host's shell object.
    /// </summary>
    public static class WindowsShellFunctions
    {
        /// <summary>
        /// Writes a shortcut at shortcutPath to targetPath with its arguments and icon. Never throws: without the
        /// Windows shell, or on any failure, the error is logged and false returned.
        /// </summary>
        public static bool CreateShortcut(string shortcutPath, string targetPath, string arguments, string iconPath)
        {
            try
            {
                var shellType = Type.GetTypeFromProgID("WScript.Shell")
                    ?? throw new PlatformNotSupportedException("The Windows Script Host shell is not available.");
                var shell = Activator.CreateInstance(shellType);
                var link = shellType.InvokeMember("CreateShortcut", BindingFlags.InvokeMethod, null, shell, new object[] { shortcutPath });
                var linkType = link.GetType();
                linkType.InvokeMember("TargetPath", BindingFlags.SetProperty, null, link, new object[] { targetPath });
                linkType.InvokeMember("Arguments", BindingFlags.SetProperty, null, link, new object[] { arguments ?? string.Empty });
                if (!string.IsNullOrEmpty(iconPath))
                {
                    linkType.InvokeMember("IconLocation", BindingFlags.SetProperty, null, link, new object[] { iconPath });
                }
                linkType.InvokeMember("Save", BindingFlags.InvokeMethod, null, link, null);
                Log.Write("Shortcut created: {0}", shortcutPath);
                return true;
            }
            catch (Exception ex)
            {
                Log.WriteError("Could not create shortcut {0}: {1}", shortcutPath, ex.Message);
                return false;
            }
        }
    }
}
