/*
 * Builds a data-access object for the host server database and throws ArgumentNullException when
 * no settings are produced.
 */
using SourceCode.Data;
using System;
using System.Security.Principal;

namespace SourceCode.SmartObjects.Services.WebApiSettings.Data
{
    internal static class K2DbDacFactory
    {
        internal static Dac CreateDac()
        {
            DacSettings dacSettings = CreateDacSettings();
            if (dacSettings == null)
            {
                throw new ArgumentNullException(Resources.ErrorDacSettingsCannotBeNull);
            }

            var dac = new Dac(dacSettings);
            return dac;
        }

        private static DacSettings CreateDacSettings()
        {
            // Impersonating IntPtr.Zero reverts to the process identity while the settings are
            // built, and disposing restores the caller's identity.
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                return new DacSettings("HostServerDB");
            }
        }
    }
}
