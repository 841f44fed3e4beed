namespace SourceCode.Install.Common.Classes.ProductConfig
{
    /// <summary>
    /// When an install file is put in place; PostConfig when the file names no window.
    /// </summary>
    public enum InstallWindow
    {
        BeforeConfigure,
        AfterConfigure,
        PostConfig
    }
}
