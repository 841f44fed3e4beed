namespace SourceCode.Workflow.Design
{
    /// <summary>
    /// Decorator part options.
    /// </summary>
    public enum DecoratorPartOptions
    {
        /// <summary>
        /// Simple list.
        /// </summary>
        SimpleList,

        /// <summary>
        /// Numbered list.
        /// </summary>
        NumberedList,

        /// <summary>
        /// Bulleted list.
        /// </summary>
        BulletedList,

        /// <summary>
        /// XML encode.
        /// </summary>
        XmlEncode,

        /// <summary>
        /// XML decode.
        /// </summary>
        XmlDecode,

        /// <summary>
        /// Flatten list.
        /// </summary>
        FlattenList,

        /// <summary>
        /// XML list.
        /// </summary>
        XmlList,

        /// <summary>
        /// Closes a decorated run of parts.
        /// </summary>
        EndDecorator,

        // How the SharePoint events write a picked value; combined as flags (Name | ID), each
        // above the list options.
        AppendValue = 0x100,
        AppendListValue = 0x200,
        ShowRoot = 0x400,
        AutoRemoveInvalidParts = 0x800,
        Name = 0x1000,
        ID = 0x2000,
        Property = 0x4000,
        Direct = 0x8000,
        Single = 0x10000,
        List = 0x20000,
        PreserveArtifacts = 0x40000,
        Variable = 0x80000,
        XMLSafe = 0x100000,
        InvariantCulture = 0x200000,

        FormatOptions = 0x400000,

        LeftIndent = 0x800000,

        None = 0x1000000,
        // The web designer's dynamic events decorate formatted text, images and context properties.
        Format = 0x2000000,
        Image = 0x4000000,
        ContextProperty = 0x8000000
    }
}
