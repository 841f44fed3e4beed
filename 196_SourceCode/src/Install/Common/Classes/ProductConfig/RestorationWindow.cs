namespace SourceCode.Install.Common.Classes.ProductConfig
{
    /// <summary>
    /// When preserved XML values are written back.
    /// </summary>
    public enum RestorationWindow
    {
        AfterConfigure,
        EndOfInstall
    }
}
