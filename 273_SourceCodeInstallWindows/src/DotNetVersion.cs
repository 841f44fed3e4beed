namespace SourceCode.Install.Windows
{
    /// <summary>
    /// .NET Framework 4.5 and later releases, in release order, so that versions compare by value.
    /// </summary>
    public enum DotNetVersion
    {
        Unknown,
        Net45,
        Net451,
        Net452,
        Net46,
        Net461,
        Net462,
        Net47,
        Net471,
        Net472,
        Net480
    }
}
