namespace SourceCode.Install.Common.Classes
{
    /// <summary>
    /// The Exchange releases the installer knows.
    /// </summary>
    public enum ExchangeMajorVersion
    {
        Exchange2007,
        Exchange2010,
        Exchange2013,
        Exchange2016
    }
}
