namespace SourceCode.SharePoint15.Client.CopyService
{

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18033")]
    [System.SerializableAttribute()]
    public enum FieldType
    {
        /// <remarks/>
        Invalid,

        /// <remarks/>
        Integer,

        /// <remarks/>
        Text,

        /// <remarks/>
        Note,

        /// <remarks/>
        DateTime,

        /// <remarks/>
        Counter,

        /// <remarks/>
        Choice,

        /// <remarks/>
        Lookup,

        /// <remarks/>
        Boolean,

        /// <remarks/>
        Number,

        /// <remarks/>
        Currency,

        /// <remarks/>
        URL,

        /// <remarks/>
        Computed,

        /// <remarks/>
        Threading,

        /// <remarks/>
        Guid,

        /// <remarks/>
        MultiChoice,

        /// <remarks/>
        GridChoice,

        /// <remarks/>
        Calculated,

        /// <remarks/>
        File,

        /// <remarks/>
        Attachments,

        /// <remarks/>
        User,

        /// <remarks/>
        Recurrence,

        /// <remarks/>
        CrossProjectLink,

        /// <remarks/>
        ModStat,

        /// <remarks/>
        AllDayEvent,

        /// <remarks/>
        Error,
    }
}
