/// <summary>
/// Each non-zero value is a distinct single bit, so these can be combined with OR. None is zero.
/// </summary>
public enum EnumDirectoryBrowseShowFlags
{
    None                = 0x00000000,
    Date                = 0x00000002,
    Time                = 0x00000004,
    Size                = 0x00000008,
    Extension           = 0x00000010,
    LongDate            = 0x00000020
}
