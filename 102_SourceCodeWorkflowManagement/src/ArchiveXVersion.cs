/// <summary>
/// Named version markers stored as signed bytes. Their values rise in declaration order from 0x0a
/// to 50 but skip several numbers, so they are not contiguous.
/// </summary>
public enum ArchiveXVersion: sbyte
{
    BPVer = 0x0a,
    BPVerSP1 = 0x0b,
    BPVerSP1_0804 = 0xC, 
    BPVer807 = 0x0d,
    BPVer809 = 0x0e,
    BPVerSP1_0450 = 0xf,
    BPVerSP1_0904 = 16,
    BPVerSP1_46RTM = 17,
    BPVerSP1_45KB1200 = 0x13,
    BPVerSP1_45KB1290 = 20,
    BPVerSP1_45KB1370 = 21,
    BPVerSP1_45KB1420 = 22,
    BPVerSP1_46KB1550 = 23,
    BPVerSP1_46KB1590 = 24,
    BPVerSP1_4610RTM = 28, 
    BPVerSP1_47RTM = 30,
    BPVerAPPIT_15RTM = 31,  
    K2FiveRTM = 40, 
    BPVer_K2Five_2_Update_7 = 50,
}
