namespace SourceCode.Workflow.Common.IPC
{
    /// <summary>
    /// The kind of field the source of an IPC field mapping is bound to. IPCFieldMapping reads it
    /// from its member name.
    /// </summary>
    public enum BindFieldTypes
    {
        ProcInstId,
        XmlProcInstId,
        DestinationField,
        DestinationXmlField,
        Data,
        Xml
    }
}
