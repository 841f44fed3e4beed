/*
 * An exception that wraps an inner exception with a message, and also reports whether any product
 * registered with Windows Installer, queried through its COM object, has a given name.
 */
using System;

namespace SourceCode.Install.Windows.InstallChecking
{
    public class InstallerApiException : Exception
    {
        public InstallerApiException(string msg, Exception innerException) : base(msg, innerException) { }

        public bool IsProductInstalledByName(string name)
        {
            var installer = (WindowsInstaller.Installer)Activator.CreateInstance(Type.GetTypeFromProgID("WindowsInstaller.Installer"));
            foreach (var p in installer.Products)
            {
                // The match ignores case, but only the installed name is trimmed, not the
                // argument.
                if (installer.get_ProductInfo(p.ToString(), "ProductName").Trim().ToLower().Equals(name.ToLower()))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
