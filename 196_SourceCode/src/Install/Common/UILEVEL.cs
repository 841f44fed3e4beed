namespace SourceCode.Install.Common
{
    /// <summary>
    /// How a panel shows for one install type; stored as one digit per install type, so every value
    /// stays between 0 and 9.
    /// </summary>
    public enum UILEVEL
    {
        HIDE = 0,
        BASIC = 1,
        Advanced = 2
    }
}
