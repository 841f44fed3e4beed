/// <summary>
/// Each non-zero value is a distinct single bit, so values can be OR-ed together. None is zero.
/// </summary>
public enum EnumAccessShowFlags
{
    None                = 0,
    Ssl                 = 0x00000008,
    SslNegotiateCert    = 0x00000020,
    SslRequireCert      = 0x00000040,
    Ssl128              = 0x00000100
}
