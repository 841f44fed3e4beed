namespace SourceCode.Install.Common
{
    /// <summary>
    /// The kind of run a dialog belongs to; a registry value of 1 reads as SETUP and 2 as CONFIG.
    /// </summary>
    public enum UITYPE
    {
        GENERIC = 0,
        SETUP = 1,
        CONFIG = 2
    }
}
