namespace SourceCode.SmartObjects.Services.K2Management.Extensions
{
    using System;
    using SourceCode.WebDesigner.Management;

    /// <summary>
    /// Extensions for the <see cref="SourceCode.WebDesigner.Management.ProcessInfo"/> class.
    /// </summary>
    internal static class ProcessInfoExtensions
    {
        /// <summary>
        /// Gets the Display Name.
        /// </summary>
        /// <param name="processInfo">The <see cref="ProcessInfo"/> object.</param>
        /// <returns>A <see cref="String"/> representing the Display Name.</returns>
        internal static string GetDisplayName(this ProcessInfo processInfo)
        {
            if (processInfo == null)
            {
                throw new ArgumentNullException(nameof(processInfo));
            }

            // Only text after the first backslash is kept, so "Folder\Proc" becomes "Proc".
            var pos = processInfo.Name.IndexOf('\\');
            // A backslash in position 0 is left as is, and the full name is returned.
            if (pos > 0)
            {
                return processInfo.Name.Substring(pos + 1);
            }

            return processInfo.Name;
        }
    }
}
