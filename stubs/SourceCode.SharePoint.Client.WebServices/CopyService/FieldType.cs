// Stand-in: the field types of SharePoint's copy web service, as the copy of this proxy in part 328 lists them.
namespace SourceCode.SharePoint.Client.CopyService
{

    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18033")]
    [System.SerializableAttribute()]
    public enum FieldType
    {
        Invalid,

        Integer,

        Text,

        Note,

        DateTime,

        Counter,

        Choice,

        Lookup,

        Boolean,

        Number,

        Currency,

        URL,

        Computed,

        Threading,

        Guid,

        MultiChoice,

        GridChoice,

        Calculated,

        File,

        Attachments,

        User,

        Recurrence,

        CrossProjectLink,

        ModStat,

        AllDayEvent,

        Error,
    }
}
