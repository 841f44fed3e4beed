namespace SourceCode.Install.Common.Classes
{
    /// <summary>
    /// The Reporting Services WMI provider versions probed: 2005 (V9) to 2016 (V16).
    /// </summary>
    public enum SSRS_WMI_Version
    {
        Any,
        V9,
        V10,
        V11,
        V12,
        V16
    }
}
