namespace SourceCode.SharePoint15.Client.CopyService
{
    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.microsoft.com/sharepoint/soap/")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18033")]
    [System.SerializableAttribute()]
    public enum CopyErrorCode
    {

        /// <remarks/>
        Success,

        /// <remarks/>
        DestinationInvalid,

        /// <remarks/>
        DestinationMWS,

        /// <remarks/>
        SourceInvalid,

        /// <remarks/>
        DestinationCheckedOut,

        /// <remarks/>
        InvalidUrl,

        /// <remarks/>
        Unknown,
    }
}
