using System.Runtime.InteropServices;

namespace SourceCode.Install.Common.Classes
{
    /// <summary>
    /// The Windows shell's shortcut object, created through COM.
    /// </summary>
    [ComImport]
    [Guid("00021401-0000-0000-C000-000000000046")]
    internal class CShellLink
    {
    }
}
