/*
 * Eighteen form context item types, written in hexadecimal and numbered consecutively from 0 to
 * 17; for example, 0xa is 10 and 0x11 is 17.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    public enum SmartFormContextItemTypes
    {
        Text = 0x0,
        Memo = 0x1,
        Number = 0x2,
        Decimal = 0x3,
        AutoNumber = 0x4,
        YesNo = 0x5,
        DateTime = 0x6,
        Image = 0x7,
        File = 0x8,
        Hyperlink = 0x9,
        MultiValue = 0xa,
        Xml = 0xb,
        Guid = 0xc,
        AutoGuid = 0xd,
        Date = 0xe,
        Time = 0xf,
        Boolean = 0x10,
        View = 0x11,
    }
}
